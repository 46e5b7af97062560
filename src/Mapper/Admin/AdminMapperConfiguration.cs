/*
 * Registers AutoMapper maps in both directions between the plugin's settings object and its admin
 * configuration model. The settings-to-model map skips a fixed set of model members: store URL,
 * license status, message template id, menu placement flags and item ids, per-store override flags
 * and the active store scope. The reverse map relies on AutoMapper's default name matching. The
 * profile reports order 0 through IOrderedMapperProfile.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Mapper.Admin
{
    /// <summary>
    /// Represents AutoMapper configuration for admin area models
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        #region Ctor
        public AdminMapperConfiguration()
        {
            #region Config Entity To Model

            // Ignored members are not written by this map, so they keep whatever the destination
            // model already holds and must be set after mapping.
            CreateMap<GuestOrderWithdrawalSettings, ConfigureModel>()
                .ForMember(model => model.StoreUrl, options => options.Ignore())
                .ForMember(model => model.LicenseStatus, options => options.Ignore())
                .ForMember(model => model.MessageTemplateId, options => options.Ignore())
                .ForMember(model => model.Enabled_OverrideForStore, options => options.Ignore())
                .ForMember(model => model.IncludeInTopMenu, options => options.Ignore())
                .ForMember(model => model.IncludeInFooterColumn1, options => options.Ignore())
                .ForMember(model => model.IncludeInFooterColumn2, options => options.Ignore())
                .ForMember(model => model.IncludeInFooterColumn3, options => options.Ignore())
                .ForMember(model => model.TopMenuItemId, options => options.Ignore())
                .ForMember(model => model.FooterColumn1MenuItemId, options => options.Ignore())
                .ForMember(model => model.FooterColumn2MenuItemId, options => options.Ignore())
                .ForMember(model => model.FooterColumn3MenuItemId, options => options.Ignore())
                .ForMember(model => model.ShowCaptcha_OverrideForStore, options => options.Ignore())
                .ForMember(model => model.WithdrawalPeriod_OverrideForStore, options => options.Ignore())
                .ForMember(model => model.CheckedWidgetZones_OverrideForStore, options => options.Ignore())
                .ForMember(model => model.ActiveStoreScopeConfiguration, options => options.Ignore());

            #endregion

            #region Config Model To Entity

            // No members are ignored here, so every model member whose name matches a settings
            // member is copied back onto the settings object.
            CreateMap<ConfigureModel, GuestOrderWithdrawalSettings>();

            #endregion
        }

        /// <summary>
        /// Order of this mapper implementation
        /// </summary>
        public int Order => 0;
        #endregion
    }
}
