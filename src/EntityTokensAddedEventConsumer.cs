/*
 * Adds message tokens through the platform's event system. For store tokens it adds Store.Url,
 * which is the store URL wrapped in an HTML link. For order tokens it adds Order.WithdrawInfo, a
 * link to the guest order details page. It also adds %Order.WithdrawInfo% to the list of extra
 * tokens, so templates are offered it with the built-in ones.
 */
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Stores;
using Nop.Services.Events;
using Nop.Services.Messages;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal
{
    public class EntityTokensAddedEventConsumer :
        IConsumer<EntityTokensAddedEvent<Store>>,
        IConsumer<EntityTokensAddedEvent<Order>>,
        IConsumer<AdditionalTokensAddedEvent>
    {
        public Task HandleEventAsync(EntityTokensAddedEvent<Store> eventMessage)
        {
            // The third Token argument is true, so the anchor markup is not HTML-encoded when a
            // message is rendered.
            eventMessage.Tokens.Add(new Token("Store.Url", string.Format("<a href=\"{0}\">{0}</a>", eventMessage.Entity.Url), true));
            return Task.CompletedTask;
        }
        public Task HandleEventAsync(EntityTokensAddedEvent<Order> eventMessage)
        {
            // The path takes the form "{store
            // location}guestorder/details-returns/details/{Id}/{OrderGuid}", with both the numeric
            // Id and the GUID in the path.
            var url = $"{EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation()}{GuestOrderWithdrawalDefaults.LookForOrderPath}/details/{eventMessage.Entity.Id}/{eventMessage.Entity.OrderGuid}";
            eventMessage.Tokens.Add(new Token("Order.WithdrawInfo", string.Format("<a href=\"{0}\">{0}</a>", url), true));
            return Task.CompletedTask;
        }
        public Task HandleEventAsync(AdditionalTokensAddedEvent eventMessage)
        {
            eventMessage.AddTokens(["%Order.WithdrawInfo%"]);
            return Task.CompletedTask;
        }
    }
}
