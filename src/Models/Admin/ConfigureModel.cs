/*
 * Record that carries the guest order withdrawal plugin's settings to and from the admin
 * configuration form, built on the framework's base model and settings-model interface. Some
 * settings have a matching _OverrideForStore flag that goes with the store scope being edited,
 * while menu placement is a set of include flags, each with its own menu item id.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models.Admin;

public record ConfigureModel : BaseNopModel, ISettingsModel
{
    #region Ctor

    /// <summary>
    /// AvailableWidgetZones starts as an empty list so the form can enumerate it;
    /// CheckedWidgetZones and all strings stay null until set.
    /// </summary>
    public ConfigureModel()
    {
        AvailableWidgetZones = new List<string>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Store scope the form is editing; the _OverrideForStore flags only mean something relative to
    /// it.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.Enabled")]
    public bool Enabled { get; set; }
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInTopMenu")]
    public bool IncludeInTopMenu { get; set; }
    /// <summary>
    /// Each IncludeIn flag has its own menu item id beside it, and none of them has a store
    /// override flag.
    /// </summary>
    public int TopMenuItemId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn1")]
    public bool IncludeInFooterColumn1 { get; set; }
    public int FooterColumn1MenuItemId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn2")]
    public bool IncludeInFooterColumn2 { get; set; }
    public int FooterColumn2MenuItemId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.IncludeInFooterColumn3")]
    public bool IncludeInFooterColumn3 { get; set; }
    public int FooterColumn3MenuItemId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.ShowCaptcha")]
    public bool ShowCaptcha { get; set; }
    public bool ShowCaptcha_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.WithdrawalPeriod")]
    public int WithdrawalPeriod { get; set; }
    public bool WithdrawalPeriod_OverrideForStore { get; set; }

    /// <summary>
    /// Zones appear in three shapes: this string, the available list and the checked array.
    /// </summary>
    public string WidgetZones { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.WidgetZones")]
    public IList<string> AvailableWidgetZones { get; set; }
    public string[] CheckedWidgetZones { get; set; }

    public bool CheckedWidgetZones_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.GuestOrderWithdrawal.Settings.StoreUrl")]
    public string StoreUrl { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
    /// <summary>
    /// Kept as a string, not a date.
    /// </summary>
    public string TrialPeriodEnd { get; set; }
    public int MessageTemplateId { get; set; }

    #endregion
}
