/*
 * Form model for the guest withdrawal lookup. It holds the order number and the phone or email,
 * with localized labels, plus captcha and registration flags and an optional result message.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models;

public record OrderWithdrawalModel : BaseNopModel
{
    #region Ctor

    #endregion

    #region Properties

    [NopResourceDisplayName("MelveVo.Plugin.Misc.GuestOrderWithdrawal.Field.CustomOrderNumber")]
    public string CustomOrderNumber { get; set; }

    [NopResourceDisplayName("MelveVo.Plugin.Misc.GuestOrderWithdrawal.Field.PhoneOrEmail")]
    public string PhoneOrEmail { get; set; }

    public bool DisplayCaptcha { get; set; }

    public bool IsRegistered { get; set; }

    public string? Result { get; set; }
    #endregion

}
