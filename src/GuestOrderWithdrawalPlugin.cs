/*
 * This is the plugin's entry point. The platform calls it to get the widget zones, the view
 * component, the configuration URL and to install or uninstall. Zones are read from the settings
 * and are offered only while Enabled is true, and one view component renders all of them. Install
 * writes locale resources, default settings and the widget activation. Uninstall removes the same
 * items plus the plugin's menu items. Both call the base method last.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Messages;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public class GuestOrderWithdrawalPlugin(
        IWebHelper webHelper,
        GuestOrderWithdrawalSettings guestOrderWithdrawalSettings) : BasePlugin, 
                                                                     IMiscPlugin,
                                                                     IWidgetPlugin
    {
        public override string GetConfigurationPageUrl() => $"{webHelper.GetStoreLocation()}Admin/GuestOrderWithdrawalSettings/Configure";

        /// <summary>
        /// Returns an empty list when disabled, so no zone renders. Otherwise the WidgetZones
        /// setting is split on commas with empty entries dropped, so "a,,b" gives "a", "b", and
        /// then the order details bottom zone is always appended. With the install defaults, that
        /// zone therefore appears twice.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            var widgetZones = new List<string>();

            if (guestOrderWithdrawalSettings.Enabled)
            {
                if (!string.IsNullOrWhiteSpace(guestOrderWithdrawalSettings.WidgetZones))
                {
                    foreach (var widgetZone in guestOrderWithdrawalSettings.WidgetZones.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        widgetZones.Add(widgetZone);
                    }
                }
                widgetZones.Add(PublicWidgetZones.OrderDetailsPageBottom);
            }
            return Task.FromResult(widgetZones as IList<string>);

        }

        /// <summary>
        /// The zone argument is not used; every zone maps to the same component.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            return typeof(Components.GuestOrderWithdrawalViewComponent);
        }

        public bool HideInWidgetList => false;
        

        /// <summary>
        /// Locale resources come first, then default settings such as a 14-value WithdrawalPeriod
        /// and captcha on, then widget activation.
        /// </summary>
        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            await settingService.SaveSettingAsync(new GuestOrderWithdrawalSettings()
            {                                
                Enabled = true,
                WithdrawalPeriod = 14,
                ShowCaptcha = true,
                SerialNumber = "",
                showDebugInfo = false,
                WidgetZones = PublicWidgetZones.OrderDetailsPageBottom
            });


            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The Contains check keeps a reinstall from listing the system name twice, and
            // WidgetSettings is saved only when it changes.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            // Locale resources are removed by PluginLog.SystemName.
            await InstallLocaleResources.UnInstallAsync(PluginLog.SystemName);
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            await settingService.DeleteSettingAsync<GuestOrderWithdrawalSettings>();
            await EngineContext.Current.Resolve<Nop.Services.Menus.IMenuService>().DeleteMenuItemsByPluginAsync();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Mirrors install: WidgetSettings is saved only if the name was actually present.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }


            await base.UninstallAsync();
        }

    }
}
