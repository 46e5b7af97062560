/*
 * Serves the plugin's admin configuration page: a GET action builds a ConfigureModel from the
 * store-scoped GuestOrderWithdrawalSettings, menu entries, the withdrawal message template and
 * licence state, and a POST action writes them back. After saving, the POST action calls the GET
 * action directly, so the page is redrawn from what was stored and not from the posted form.
 * Widget zone choices are read as text nodes from an XML file, and licence and trial data come
 * from the injected TestDataPlugin, whose errors are shown as admin notifications. Further actions
 * clear or download the plugin log, or extend the trial, and then return to the configuration
 * page.
 */
using System.Xml;

using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Infrastructure;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models.Admin;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;

using Microsoft.AspNetCore.Mvc;

using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Menus;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;


namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Controllers.Admin
{
    public class GuestOrderWithdrawalSettingsController : BaseAdminController
    {
        #region Private Fields

        private readonly ISettingService _settingService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IMenuService _menuService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IStoreContext _storeContext;
        private readonly INopFileProvider _fileProvider;
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _zendatraLogger;
        /// <summary>
        /// Not readonly, but it is only set in the constructor. It holds the debug flag as it was
        /// when this controller was built.
        /// </summary>
        private bool _showDebugInfo;

        #endregion Private Fields

        #region Ctor

        public GuestOrderWithdrawalSettingsController(ISettingService settingService,
            IStaticCacheManager staticCacheManager,
            IMenuService menuService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IMessageTemplateService messageTemplateService,
            IStoreContext storeContext,
            INopFileProvider fileProvider,
            GuestOrderWithdrawalSettings guestOrderWithdrawalSettings,
            TestDataPlugin testDataPlugin,
            ZENDATRALogger zendatraLogger)
        {
            _settingService = settingService;
            _staticCacheManager = staticCacheManager;
            _menuService = menuService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _messageTemplateService = messageTemplateService;
            _storeContext = storeContext;
            _fileProvider = fileProvider;
            _testDataPlugin = testDataPlugin;

            // The flag is copied once here. When the POST action saves a new showDebugInfo value
            // and then calls Configure(), logging in that same call still follows the old value.
            _showDebugInfo = guestOrderWithdrawalSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        #endregion Ctor

        #region Private Methods

        /// <summary>
        /// Log message if "showDebugInfo" is enabled
        /// </summary>
        /// <param name="message">Message</param>
        private async Task LogMessageAsync(string message)
        {
            // With debug info switched off, debug text from the licence helper is dropped and
            // nothing is written to the plugin log.
            if (!_showDebugInfo)
                return;

            await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Add error notification in the Administration area
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="encode">A value indicating whether to encode notification message</param>
        private void DisplayErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }
        /// <summary>
        /// Add success notification in the Administration area
        /// </summary>
        /// <param name="message">Success message</param>
        /// <param name="encode">A value indicating whether to encode notification message</param>
        private void DisplaySuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Gets the route path for the plugin view component
        /// </summary>
        /// <param name="viewName">View component name</param>
        /// <returns>Route path</returns>
        private string GetRouteViewComponentPath(string viewName)
        {
            // Joins the configuration route name and the view name with a slash. Both calls in
            // this controller use it to build the view path passed to View().
            return $"{ZENDATRAWebDefaults.ConfigurationRouteName}/{viewName}";
        }

        /// <summary>
        /// Get the available widget zones
        /// </summary>
        /// <returns>The available widget zones</returns>
        private async Task<IList<string>> GetAvailableWidgetZonesAsync()
        {
            // The list is returned even when reading fails, so the caller may get some of the
            // zones or none at all.
            var result = new List<string>();

            // The file location is taken from PluginLog.Folder and PluginLog.File and mapped to a
            // physical path by the file provider.
            var dir = _fileProvider.MapPath(PluginLog.Folder + "/" + PluginLog.File);
            try
            {
                using (var reader = new XmlTextReader(dir))
                {
                    // Clearing the resolver stops the reader from fetching external entities or
                    // DTDs that the file refers to.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                break;
                            // Only text node values become zones, and the element tags themselves
                            // are ignored. For example,
                            // <zones><z>home_page_top</z><z>footer</z></zones> yields
                            // "home_page_top" and "footer".
                            case XmlNodeType.Text:
                                result.Add(reader.Value);
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The logger is resolved from the engine only when an exception occurs. If no
                // logger can be resolved, the failure is dropped without any message.
                var _logger = EngineContext.Current.Resolve<ILogger>();
                if (_logger != null)
                {
                    await _logger.ErrorAsync(e.Message, e);
                }
            }
            return result;
        }

        /// <summary>
        /// Display the licence message, if any
        /// </summary>
        private async Task DisplayLicenceMessageAsync()
        {
            var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
            // A null or empty message means there is no licence notice to show.
            if (!string.IsNullOrEmpty(message))
                DisplayErrorNotification(message);
        }

        #endregion Private Methods

        #region Actions

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure()
        {
            // Locale resources are updated before anything else, so the page is built with current
            // resource strings.
            await InstallLocaleResources.UpdateAsync();

            var activeStoreScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var guestOrderWithdrawalSettings = await _settingService.LoadSettingAsync<GuestOrderWithdrawalSettings>(activeStoreScope);
            var model = guestOrderWithdrawalSettings.ToSettingsModel<ConfigureModel>();
            // The scope is stored in the model so the view can show the per-store override
            // checkboxes for the store being edited.
            model.ActiveStoreScopeConfiguration = activeStoreScope;
            
            //set plugin registration variables
            model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
            model.StoreUrl = await _testDataPlugin.GetStoreUrlAsync();
            model.TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd();


            // A scope of 0 means the shared settings for all stores, so override flags are looked
            // up only for a specific store. Each flag is true when a store-level value exists for
            // that setting.
            if (activeStoreScope > 0)
            {
                model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(guestOrderWithdrawalSettings, x => x.Enabled, activeStoreScope);
                model.CheckedWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(guestOrderWithdrawalSettings, x => x.WidgetZones, activeStoreScope);
                model.ShowCaptcha_OverrideForStore = await _settingService.SettingExistsAsync(guestOrderWithdrawalSettings, x => x.ShowCaptcha, activeStoreScope);
                model.WithdrawalPeriod_OverrideForStore = await _settingService.SettingExistsAsync(guestOrderWithdrawalSettings, x => x.WithdrawalPeriod, activeStoreScope);
            }

            var topMenu = await _menuService.GetTopMenuItemAsync(activeStoreScope);
            if (topMenu is not null)
                model.TopMenuItemId = topMenu.Id;

            var footerColumn1 = await _menuService.GetFooterMenuItemAsync(activeStoreScope, 1);
            if (footerColumn1 is not null)
                model.FooterColumn1MenuItemId = footerColumn1.Id;

            var footerColumn2 = await _menuService.GetFooterMenuItemAsync(activeStoreScope, 2);
            if (footerColumn2 is not null)
                model.FooterColumn2MenuItemId = footerColumn2.Id;

            var footerColumn3 = await _menuService.GetFooterMenuItemAsync(activeStoreScope, 3);
            if (footerColumn3 is not null)
                model.FooterColumn3MenuItemId = footerColumn3.Id;

            // Each Include flag is derived from the matching menu item id. A lookup that returned
            // null leaves the id at the model's value, so the box is shown as ticked only when
            // that id is non-zero.
            model.IncludeInTopMenu = model.TopMenuItemId != 0;
            model.IncludeInFooterColumn1 = model.FooterColumn1MenuItemId != 0;
            model.IncludeInFooterColumn2 = model.FooterColumn2MenuItemId != 0;
            model.IncludeInFooterColumn3 = model.FooterColumn3MenuItemId != 0;
            
            //prepare model widget zones
            foreach (var widgetZone in await GetAvailableWidgetZonesAsync())
                model.AvailableWidgetZones.Add(widgetZone);


            // The template is searched by system name with store id 0. If several templates match,
            // only the first one's id is put into the model.
            var messageTemplate = (await _messageTemplateService.GetMessageTemplatesByNameAsync(ZENDATRAWebDefaults.OrderWithdrawnMessageTemplateSystemName, 0)).FirstOrDefault();
            if (messageTemplate is not null)
                model.MessageTemplateId = messageTemplate.Id;

            await LogMessageAsync(_testDataPlugin.GetDebug());

            // Errors collected by the licence helper during this request are each shown as a
            // separate error notification.
            if (_testDataPlugin.HasErrors())
            {
                foreach (var error in _testDataPlugin.GetErrors())
                    DisplayErrorNotification(error);
            }

            await DisplayLicenceMessageAsync();

            return View(GetRouteViewComponentPath(ZENDATRAWebDefaults.ApplicationView), model);
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            // When validation fails, the GET action rebuilds the page from the saved settings, so
            // the values the admin posted are not shown again.
            if (!ModelState.IsValid)
                return await Configure();

            var activeStoreScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var guestOrderWithdrawalSettings = await _settingService.LoadSettingAsync<GuestOrderWithdrawalSettings>(activeStoreScope);
            // The posted values are mapped onto settings loaded for the same scope, so any
            // properties the model does not carry keep their stored values.
            guestOrderWithdrawalSettings = model.ToSettings(guestOrderWithdrawalSettings);

            // Null or empty input is stored as an empty string; any other value is trimmed before
            // it is saved.
            guestOrderWithdrawalSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

            string checkedWidgetZones = "";
            if (model.CheckedWidgetZones is not null)
            {
                checkedWidgetZones = string.Join(",", model.CheckedWidgetZones);
            }
            // A non-empty zone list gets a trailing comma. For example, ["a","b"] becomes "a,b,"
            // and null or empty becomes "". A list whose joined text is only whitespace gets no
            // comma.
            guestOrderWithdrawalSettings.WidgetZones = checkedWidgetZones + (!string.IsNullOrWhiteSpace(checkedWidgetZones) ? "," : "");

            /* We do not clear cache after each setting update.
             * This behavior can increase performance because cached settings will not be cleared 
             * and loaded from database after each update */

            await _settingService.SaveSettingAsync(guestOrderWithdrawalSettings, x => x.showDebugInfo, clearCache: false);

            /* Account Registration Settings */
            await _settingService.SaveSettingAsync(guestOrderWithdrawalSettings, x => x.SerialNumber, clearCache: false);

            /* We do not clear cache after each setting update.
            * This behavior can increase performance because cached settings will not be cleared 
            * and loaded from database after each update */

            await _settingService.SaveSettingOverridablePerStoreAsync(guestOrderWithdrawalSettings, x => x.Enabled, model.Enabled_OverrideForStore, activeStoreScope, false);
            // These settings are saved for the active scope. When a specific store is selected and
            // its override box is unticked, the library removes that store's value so the shared
            // value applies.
            await _settingService.SaveSettingOverridablePerStoreAsync(guestOrderWithdrawalSettings, x => x.ShowCaptcha, model.ShowCaptcha_OverrideForStore, activeStoreScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(guestOrderWithdrawalSettings, x => x.WithdrawalPeriod, model.WithdrawalPeriod_OverrideForStore, activeStoreScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(guestOrderWithdrawalSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, activeStoreScope, false);
            
            // Every save above passed clearCache false, so the cache is cleared once here after
            // all of them.
            await _settingService.ClearCacheAsync();

            //now clear settings cache
            await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            // Each call gets the scope and its include flag, so the menu entry for that store is
            // added or removed to match the checkbox.
            await _menuService.SaveTopMenuItemAsync(activeStoreScope, model.IncludeInTopMenu);
            await _menuService.SaveFooterMenuItemAsync(activeStoreScope, 1, model.IncludeInFooterColumn1);
            await _menuService.SaveFooterMenuItemAsync(activeStoreScope, 2, model.IncludeInFooterColumn2);
            await _menuService.SaveFooterMenuItemAsync(activeStoreScope, 3, model.IncludeInFooterColumn3);

            // This registration refresh runs only after the new serial number and other settings
            // have been saved.
            await _testDataPlugin.RefreshRegisterAsync();

            var successMessage = await _localizationService.GetResourceAsync("Configuration.Saved");
            DisplaySuccessNotification(successMessage);

            // The page is returned directly instead of by redirect, so the browser stays on the
            // POST request and the success notice appears in this response.
            return await Configure();

        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public IActionResult ClearLogFile()
        {
            // After the log is cleared, the admin is redirected back to the configuration page.
            _zendatraLogger.ClearLogFile();
            return RedirectToAction("Configure", null, new { area = "Admin" });
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> GetLogFile()
        {
            var data = await _zendatraLogger.ReadAllBytesAsync();
            // When the logger returns no bytes, nothing is downloaded and the admin goes back to
            // the configuration page.
            if (data is not null)
            {
                // The log is sent as text/xml under the file name taken from the logger's own file
                // path.
                return File(data, MimeTypes.TextXml, _fileProvider.GetFileName(_zendatraLogger.GetLogFilePath()));
            }
            return RedirectToAction("Configure", null, new { area = "Admin" });
        }

        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ExtendTrial()
        {
            // On failure, the helper's debug text is logged when debug info is on, and its errors
            // are shown. On success, a fixed English message is displayed instead of a localized
            // resource.
            if (!await _testDataPlugin.RenewTrialPeriodAsync())
            {
                await LogMessageAsync(_testDataPlugin.GetDebug());

                if (_testDataPlugin.HasErrors())
                {
                    foreach (var error in _testDataPlugin.GetErrors())
                        DisplayErrorNotification(error);
                }
            }
            else
            {
                DisplaySuccessNotification("Trial Extended");
            }

            return RedirectToAction("Configure", null, new { area = "Admin" });
        }

        #endregion Actions
    }
}
