/*
 * Static name and path constants. The plugin class uses SystemName to remove locale resources at
 * uninstall, and Folder and SystemName2All point under the same plugin directory name.
 */
using System;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public static class PluginLog
    {
        public static string SystemName => "MelveVo.GuestOrderWithdrawal";
        public static string SystemName2 => "Plugin.Misc.GuestOrderWithdrawal";
        public static string SystemName2All => "Plugins/Plugin.Misc.GuestOrderWithdrawal";
        public static string SystemName3 => "GuestOrderWithdrawal";
        public static string Folder => "~/Plugins/Plugin.Misc.GuestOrderWithdrawal";
        public static string File => "widgetZone.xml";
        public static DateTime NopCommerceReleaseDate => new DateTime(2025, 10, 20);
    }
}
