/*
 * Registers two MVC routes that point at actions on the GuestOrderWithdrawal controller: a lookup
 * page and a details page nested under the same path. Both routes are prefixed with the language
 * segment pattern from the base route provider.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            var lang = GetLanguageRoutePattern();
            // The separator is added once here so both templates below can append their paths
            // directly after the language pattern.
            lang += "/";

            endpointRouteBuilder.MapControllerRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder, lang + GuestOrderWithdrawalDefaults.LookForOrderPath, new { controller = "GuestOrderWithdrawal", action = "LookForOrder" });
            // This route matches only when both an orderId and an orderGuid segment follow
            // "/details/", and it sends them to ReturnRequest.
            endpointRouteBuilder.MapControllerRoute(GuestOrderWithdrawalDefaults.RouteNameOrderDetails, lang + GuestOrderWithdrawalDefaults.LookForOrderPath + "/details/{orderId}/{orderGuid}", new { controller = "GuestOrderWithdrawal", action = "ReturnRequest" });
        }

        public int Priority
        {
            get
            {
                return -1;

            }
        }
    }
}
