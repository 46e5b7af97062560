/*
 * Keeps the plugin's resource strings in one key-to-text table and writes them through the host's
 * localization service. Installing adds or overwrites every entry, an update adds back only the
 * entries that read as missing, and removal deletes every key in the table. Each method fetches
 * the localization service from the engine context on its own, so none of them depends on another
 * having run first.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal;

/// <summary>
/// The resource strings that the plugin, its models, its validator and its views read
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// An expression-bodied property, so each read builds a fresh dictionary and nothing one caller
    /// does to it reaches another. The initializer uses indexer assignment, so a key written twice
    /// would keep its last text instead of throwing.
    /// </summary>
    private static Dictionary<string, string> Resources => new()
    {
        ["MelveVo.Plugin.Misc.GuestOrderWithdrawal.Field.CustomOrderNumber"] = "Order number",
        ["MelveVo.Plugin.Misc.GuestOrderWithdrawal.Field.PhoneOrEmail"] = "E-mail or phone",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.Enabled"] = "Enabled",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInTopMenu"] = "Include in top menu",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn1"] = "Include in footer (column 1)",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn2"] = "Include in footer (column 2)",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn3"] = "Include in footer (column 3)",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.ShowCaptcha"] = "Show captcha",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.WithdrawalPeriod"] = "Withdrawal period (days, 0: no limit)",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.WidgetZones"] = "Widget zones",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.SerialNumber"] = "Serial number",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.showDebugInfo"] = "Show debug info",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.StoreUrl"] = "Store URL",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.LicenseStatus"] = "Licence status",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.TrialPeriodEnd"] = "Trial period ends",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.OverrideForStore"] = "override for this store",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.Save"] = "Save",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.GetLogFile"] = "Get log file",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.ClearLogFile"] = "Clear log file",
        ["Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.ExtendTrial"] = "Extend trial",
        ["Plugins.Misc.GuestOrderWithdrawal.TopMenu.Label"] = "Withdraw from an order",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.Unregistered"] = "Guest order withdrawal: the plugin is not registered. Enter its serial number on the Configure page.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.Expired"] = "Guest order withdrawal: the licence has expired.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.BadProof"] = "Guest order withdrawal: the licence server's answer could not be verified.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.BadSerialNumber"] = "Guest order withdrawal: the serial number is not valid for this store.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.Development"] = "Guest order withdrawal: development licence.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.ContactToSupport"] = "Guest order withdrawal: the licence server could not be reached. Please contact support.",
        ["Plugins.Misc.GuestOrderWithdrawal.Licence.TrialExpired"] = "Guest order withdrawal: the trial period has expired.",
        ["GuestOrderWithdrawal.EmptyOrderNumber"] = "Enter the order number.",
        ["GuestOrderWithdrawal.EmptyPhoneOrEmail"] = "Enter the e-mail or phone given at checkout.",
        ["OrderWithdrawal.Title"] = "Withdraw from an order",
        ["OrderWithdrawal.Send"] = "Find the order",
        ["OrderWithdrawal.Button"] = "Withdraw from this order",
        ["OrderWithdrawal.ReturnRequest.Title"] = "Return items of order #{0}",
        ["OrderWithdrawal.ReturnRequest.Quantity"] = "Quantity to return",
        ["OrderWithdrawal.ReturnRequest.Reason"] = "Reason",
        ["OrderWithdrawal.ReturnRequest.Action"] = "Requested action",
        ["OrderWithdrawal.ReturnRequest.Comments"] = "Comments",
        ["OrderWithdrawal.ReturnRequest.Submit"] = "Submit return request",
        ["OrderWithdrawal.Error.EnterPhoneOrEmail"] = "Enter the e-mail or phone given at checkout.",
        ["OrderWithdrawal.Error.NotFound"] = "No order within its withdrawal period was found with this number and e-mail or phone.",
        ["OrderWithdrawal.Error.NoOrderItemForReturn"] = "No item was chosen for return.",
        ["OrderWithdrawal.Result"] = "Your return request has been submitted."
    };

    public static async Task InstallAsync()
    {
        // Add-or-update: texts already stored under these keys, including ones an admin has
        // edited, are replaced by the table's texts.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    /// <summary>
    /// Adds again the resource strings that are missing
    /// </summary>
    public static async Task UpdateAsync()
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var missing = new Dictionary<string, string>();
        // A resource counts as missing when the lookup returns its own key. Stored texts are never
        // compared with the table, so edited texts survive an update. For example, if only
        // OrderWithdrawal.Result is absent, just that one pair is written.
        foreach (var resource in Resources)
            if (await localizationService.GetResourceAsync(resource.Key) == resource.Key)
                missing.Add(resource.Key, resource.Value);

        // Skips the call when nothing is missing, so repeating an update on a complete set writes
        // nothing.
        if (missing.Count > 0)
            await localizationService.AddOrUpdateLocaleResourceAsync(missing);
    }

    public static async Task UnInstallAsync(string systemName)
    {
        // Deletes by this table's keys only, so resources not listed here stay behind; the keys
        // are copied into a list for the call.
        await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(Resources.Keys.ToList());
    }
}
