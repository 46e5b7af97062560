/*
 * Calls the plugin's order extension methods directly on orders from the in-memory store data. The
 * tests check how a shopper's email or phone is matched to an order, in which store and state an
 * order can be withdrawn, and from which date its withdrawal period counts.
 */
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;
using Nop.Core.Domain.Orders;
using Xunit;

namespace GuestOrderWithdrawal.Tests;

public class OrderExtensionsTests
{
    [Fact]
    public async Task OrderIsTheCustomersByBillingOrShippingEmailInAnyCase()
    {
        using var store = new Store();
        var order = store.Data.Orders.Single(o => o.Id == 1);
        // Matching ignores case and surrounding spaces and takes either the billing or the
        // shipping email; a blank entry matches nothing.
        Assert.True(await order.IsCustomerOrderAsync("JOHN@Example.com"));
        Assert.True(await order.IsCustomerOrderAsync(" john.shipping@example.com "));
        Assert.False(await order.IsCustomerOrderAsync("jane@example.com"));
        Assert.False(await order.IsCustomerOrderAsync(" "));
    }

    [Fact]
    public async Task OrderIsTheCustomersByPhoneInItsForms()
    {
        using var store = new Store();
        var order = store.Data.Orders.Single(o => o.Id == 1);
        // A number matches in national, +90 or 0090 form with spaces and dashes ignored. A
        // different last digit does not match, nor do only its trailing digits.
        foreach (var phone in new[] { "05319876543", "+905319876543", "00905319876543", "0531 987-65-43", "020 7946 0958" })
            Assert.True(await order.IsCustomerOrderAsync(phone), phone);
        foreach (var phone in new[] { "05319876544", "876543", "+90 876543" })
            Assert.False(await order.IsCustomerOrderAsync(phone), phone);
        store.Data.Addresses.Single(a => a.Id == order.ShippingAddressId).PhoneNumber = "(212) 555-0147";
        Assert.True(await order.IsCustomerOrderAsync("+1 212 555 0147")); // single-digit calling code
    }

    [Fact]
    public async Task WithdrawableOnlyInItsStoreWhenNeitherCancelledNorDeleted()
    {
        using var store = new Store();
        Order Order(int id) => store.Data.Orders.Single(o => o.Id == id);
        // Order 4 can be withdrawn only when asked for store 2. Orders 3 and 8 fail for store 1,
        // which covers the cancelled and deleted cases.
        Assert.True(await Order(2).IsWithdrawableAsync(1, 14));
        Assert.False(await Order(4).IsWithdrawableAsync(1, 14));
        Assert.True(await Order(4).IsWithdrawableAsync(2, 14));
        Assert.False(await Order(3).IsWithdrawableAsync(1, 14));
        Assert.False(await Order(8).IsWithdrawableAsync(1, 14));
    }

    [Fact]
    public async Task PeriodCountsFromCreationOrLastDeliveryAndStaysOpenOnTheWay()
    {
        using var store = new Store();
        Order Order(int id) => store.Data.Orders.Single(o => o.Id == id);
        Assert.True(await Order(7).IsValidForWithdrawalAsync(0));   // no limit
        Assert.False(await Order(7).IsValidForWithdrawalAsync(14)); // created 6 weeks ago, no shipping
        Assert.True(await Order(2).IsValidForWithdrawalAsync(14));  // created 3 days ago, no shipping
        Assert.False(await Order(2).IsValidForWithdrawalAsync(1));
        // The date counted from matters here: seven days since creation is past a 3-day period,
        // but two days since delivery is within it.
        Assert.True(await Order(1).IsValidForWithdrawalAsync(3));   // created a week ago, delivered 2 days ago
        Assert.False(await Order(5).IsValidForWithdrawalAsync(14)); // delivered 7 weeks ago
        Assert.True(await Order(6).IsValidForWithdrawalAsync(14));  // shipped 3 months ago, not delivered yet
    }
}
