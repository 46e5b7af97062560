/*
 * Plays a shopper through the lookup form and the return request page. The tests read redirects,
 * and also the return requests and queued emails the plugin writes into the store data. Each post
 * needs the antiforgery token of the page read just before it, so it follows a GET of the form or
 * the page a previous post returned. Settings changed with ChangeSettingsAsync take effect on the
 * next request, since the host loads settings per request.
 */
using System.Net;
using Xunit;
using static GuestOrderWithdrawal.Tests.Store;

namespace GuestOrderWithdrawal.Tests;

public class ShopperTests
{
    /// <summary>
    /// The captcha input's name; whether it appears shows whether the form asks for a captcha.
    /// </summary>
    private const string Captcha = "name=\"captcha\"";

    [Fact]
    public async Task GuestFindsAnOrderByItsNumberAndAnotherFormOfItsPhone()
    {
        using var store = new Store();
        var guest = store.Browser();
        var page = await guest.GetAsync(LookUp);
        Assert.Contains("name=\"CustomOrderNumber\"", page);
        Assert.Contains("name=\"PhoneOrEmail\"", page);

        // captcha=true stands for the ticked box and send-order names the submit button; the phone
        // is in a spaced international form.
        await guest.PostAsync(LookUp, "CustomOrderNumber=1001", "PhoneOrEmail=+90 531 987-65-43", "captcha=true", "send-order=");
        Assert.Equal(Order1, guest.Location);
    }

    [Fact]
    public async Task CaptchaIsAskedOfGuestsWhenStoreAndPluginBothWantIt()
    {
        using var store = new Store();
        var guest = store.Browser();
        Assert.Contains(Captcha, await guest.GetAsync(LookUp));

        await store.ChangeSettingsAsync(s => s.ShowCaptcha = false);
        Assert.DoesNotContain(Captcha, await guest.GetAsync(LookUp));
        await guest.PostAsync(LookUp, "CustomOrderNumber=1001", "PhoneOrEmail=john@example.com", "send-order=");
        Assert.Equal(Order1, guest.Location);

        await store.ChangeSettingsAsync(s => s.ShowCaptcha = true);
        // A signed-in customer gets no captcha even with ShowCaptcha on, and the form is filled
        // with the customer's email.
        var customer = await store.SignedInAsync("jane@example.com");
        var page = await customer.GetAsync(LookUp);
        Assert.DoesNotContain(Captcha, page);
        Assert.Contains("value=\"jane@example.com\"", page);
    }

    [Fact]
    public async Task LookUpShowsWhatIsWrong()
    {
        using var store = new Store();
        var guest = store.Browser();
        await guest.GetAsync(LookUp);

        Assert.Contains("Enter the order number.", await guest.PostAsync(LookUp, "CustomOrderNumber=", "PhoneOrEmail=john@example.com", "captcha=true", "send-order="));
        Assert.Contains("Enter the e-mail or phone given at checkout.", await guest.PostAsync(LookUp, "CustomOrderNumber=1001", "PhoneOrEmail=", "captcha=true", "send-order="));
        Assert.Contains("The captcha box was not ticked.", await guest.PostAsync(LookUp, "CustomOrderNumber=1001", "PhoneOrEmail=john@example.com", "send-order="));
        // Unknown number 1009, a wrong email for 1001, and orders 1003 and 1004 each get the same
        // message with status 200, so the page does not say which check failed.
        foreach (var (number, emailOrPhone) in new[] { ("1009", "john@example.com"), ("1001", "jane@example.com"), ("1003", "john@example.com"), ("1004", "john@example.com") })
        {
            var page = await guest.PostAsync(LookUp, "CustomOrderNumber=" + number, "PhoneOrEmail=" + emailOrPhone, "captcha=true", "send-order=");
            Assert.Equal(HttpStatusCode.OK, guest.Status);
            Assert.Contains("No order within its withdrawal period was found", page);
        }
    }

    [Fact]
    public async Task SignedInCustomerFindsOwnOrderThoughCheckoutHadAnotherEmail()
    {
        using var store = new Store();
        var customer = await store.SignedInAsync("jane@example.com");
        await customer.GetAsync(LookUp);
        // Signed in, the customer reaches order 2 without a captcha, while a guest who posts the
        // same email below finds nothing.
        await customer.PostAsync(LookUp, "CustomOrderNumber=1002", "PhoneOrEmail=jane@example.com", "send-order=");
        Assert.Equal("/guestorder/details-returns/details/2/6f1c2d1e-4c57-4b8e-9d4a-0a1b2c3d4e02", customer.Location);

        var guest = store.Browser();
        await guest.GetAsync(LookUp);
        Assert.Contains("No order within", await guest.PostAsync(LookUp, "CustomOrderNumber=1002", "PhoneOrEmail=jane@example.com", "captcha=true", "send-order="));
    }

    [Fact]
    public async Task ReturnRequestPageListsReturnableItemsReasonsAndActions()
    {
        using var store = new Store();
        var page = await store.Browser().GetAsync(Order1);
        Assert.Contains("Blue shirt", page);
        // Each item's max is its returnable quantity: 2 for item 1 and 1 for item 2.
        Assert.Contains("name=\"quantity1\" min=\"0\" max=\"2\"", page);
        Assert.Contains("name=\"quantity2\" min=\"0\" max=\"1\"", page);
        Assert.Contains("Changed my mind", page);
        Assert.Contains("Replacement", page);
        Assert.Contains("name=\"Comments\"", page);
    }

    [Fact]
    public async Task ReturnRequestPageSendsBackToLookUpForWrongGuidOrPastPeriod()
    {
        using var store = new Store();
        var guest = store.Browser();
        // Order 2's guid on order 1, a guid that does not parse, and order 5, which is past its
        // period, each redirect to the lookup page.
        foreach (var url in new[] { "/guestorder/details-returns/details/1/6f1c2d1e-4c57-4b8e-9d4a-0a1b2c3d4e02", "/guestorder/details-returns/details/1/not-a-guid",
                     "/guestorder/details-returns/details/5/6f1c2d1e-4c57-4b8e-9d4a-0a1b2c3d4e05" })
        {
            await guest.GetAsync(url);
            Assert.Equal(LookUp, guest.Location);
        }
    }

    [Fact]
    public async Task FilingReturnsOneItemAndQueuesBothEmails()
    {
        using var store = new Store();
        var guest = store.Browser();
        await guest.GetAsync(Order1);
        // Reason 2 and action 1 are stored by name, as asserted below, and the request gets the
        // custom number RR-1.
        var page = await guest.PostAsync(Order1, "quantity1=1", "quantity2=0", "ReturnRequestReasonId=2", "ReturnRequestActionId=1", "Comments=Too small");

        Assert.Contains("Your return request has been submitted.", page);
        var request = Assert.Single(store.Data.ReturnRequests);
        Assert.Equal((1, 1, "RR-1", "Changed my mind", "Refund", "Too small"),
            (request.OrderItemId, request.Quantity, request.CustomNumber, request.ReasonForReturn, request.RequestedAction, request.CustomerComments));
        // The store owner's email is queued before the customer's.
        Assert.Equal(["owner@demo-store.example", "john@example.com"], store.Data.QueuedEmails.Select(e => e.To));
        Assert.Contains("RR-1", (await store.Browser().GetAsync("/Admin/System/ReturnRequests")));
    }

    [Fact]
    public async Task QuantityIsCappedAtWhatIsReturnableAndNeeded()
    {
        using var store = new Store();
        var guest = store.Browser();
        await guest.GetAsync(Order1);
        // Asking for 5 of item 1 files only the 2 it has.
        await guest.PostAsync(Order1, "quantity1=5", "ReturnRequestReasonId=1", "ReturnRequestActionId=1", "Comments=");
        Assert.Equal(2, Assert.Single(store.Data.ReturnRequests).Quantity);

        // The token comes from the page the previous post returned. Item 1 has nothing left to
        // return and item 2 gets 0, so nothing is filed.
        var page = await guest.PostAsync(Order1, "quantity1=1", "quantity2=0", "ReturnRequestReasonId=1", "ReturnRequestActionId=1", "Comments=");
        Assert.Contains("No item was chosen for return.", page);
        Assert.Single(store.Data.ReturnRequests);
    }

    [Fact]
    public async Task DisabledPluginSendsShopperHome()
    {
        using var store = new Store();
        var guest = store.Browser();
        await guest.GetAsync(LookUp);
        // The form was read while the plugin was still on, and its token serves the post below.
        await store.ChangeSettingsAsync(s => s.Enabled = false);

        await guest.PostAsync(LookUp, "CustomOrderNumber=1001", "PhoneOrEmail=john@example.com", "captcha=true", "send-order=");
        // While the plugin is disabled, the lookup post and the lookup page redirect home, and a
        // details link redirects to the lookup page.
        Assert.Equal("/", guest.Location);
        await guest.GetAsync(LookUp);
        Assert.Equal("/", guest.Location);
        await guest.GetAsync(Order1);
        Assert.Equal(LookUp, guest.Location);
    }
}
