/*
 * Holds route names and the path segment shared by the plugin; the order token consumer adds
 * "/details/{id}/{guid}" after LookForOrderPath.
 */
namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public static class GuestOrderWithdrawalDefaults
    {
        public static string RouteNameLookForOrder => "LookForOrder";
        public static string LookForOrderPath => "guestorder/details-returns";
        public static string RouteNameOrderDetails => "GuestOrderDetails";
    }
}
