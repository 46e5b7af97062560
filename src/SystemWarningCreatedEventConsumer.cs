/*
 * Adds one warning to the list carried by SystemWarningCreatedEvent, but only when the plugin
 * settings are enabled and TestDataPlugin returns a non-empty message. The warning text is
 * PluginLog.SystemName, an underscore, then that message.
 */
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        #region Fields

        private readonly GuestOrderWithdrawalSettings _guestOrderWithdrawalSettings;
        private readonly TestDataPlugin _testDataPlugin;

        #endregion


        #region Ctor
        public SystemWarningCreatedEventConsumer(GuestOrderWithdrawalSettings guestOrderWithdrawalSettings, TestDataPlugin testDataPlugin)
        {
            _guestOrderWithdrawalSettings = guestOrderWithdrawalSettings;
            _testDataPlugin = testDataPlugin;
        }
        #endregion

        #region Methods
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            // This is checked first, so TestDataPlugin is never called while the plugin is
            // disabled.
            if (!_guestOrderWithdrawalSettings.Enabled)
                return;


            var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
            // A null or empty message leaves the warning list unchanged.
            if (string.IsNullOrEmpty(message))
                return;


              // For example, message "abc" gives the text SystemName + "_abc"; DontEncode marks
              // the text to be shown without HTML encoding.
              eventMessage.SystemWarnings.Add(new SystemWarningModel
                {
                    Level = SystemWarningLevel.CopyrightRemovalKey,
                    Text = PluginLog.SystemName + "_" + message,
                    DontEncode = true
                });


        }
        #endregion
    }
}
