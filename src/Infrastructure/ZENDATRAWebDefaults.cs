/*
 * Fixed names the plugin reads: its Configure view folder under PluginLog.Folder, that view's file
 * name, and a message template's system name.
 */
namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Infrastructure;

public static class ZENDATRAWebDefaults
{
    /// <summary>
    /// Folder of the Configure view
    /// </summary>
    public static string ConfigurationRouteName => PluginLog.Folder + "/Views";

    public static string ApplicationView => "Configure.cshtml";

    public static string OrderWithdrawnMessageTemplateSystemName => "NewReturnRequest.CustomerNotification";
}
