namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public static class GuestOrderWithdrawalDefaults
    {
        public static string RouteNameLookFororder => "LookForOrder";
        public static string LookForOrderPath => "guestorder/details-returns";
        public static string RouteNameOrderDetails => "GuestOrderDetails";
    }
}
