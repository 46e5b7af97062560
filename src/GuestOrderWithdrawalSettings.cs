/*
 * Settings stored through the platform's setting service. They are written with defaults at
 * install and deleted at uninstall. WidgetZones holds comma-separated zone names that the plugin
 * class splits.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public class GuestOrderWithdrawalSettings : ISettings
    {
        public bool Enabled { get; set; }
        public string WidgetZones { get; set; }
        public bool ShowCaptcha { get; set; }
        public int WithdrawalPeriod { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
    }
}
