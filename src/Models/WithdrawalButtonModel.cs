/*
 * Carries the order id and GUID string to the withdrawal button form view.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models;

public record WithdrawalButtonModel : BaseNopModel
{
    public int Id { get; set; }

    public string OrderGuid { get; set; }
}
