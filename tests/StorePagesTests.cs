/*
 * Checks what the installed plugin adds to the store: its defaults and resources at start, the
 * button on order details, the widget and menu links, warnings and message tokens. It also checks
 * that uninstalling removes each of these. Pages are read through Browser, and the effects are
 * checked in the store data and host services.
 */
using MelveVo.Plugin.Misc.GuestOrderWithdrawal;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;
using static GuestOrderWithdrawal.Tests.Store;

namespace GuestOrderWithdrawal.Tests;

public class StorePagesTests
{
    private const string LookUpLink = "href=\"/guestorder/details-returns\"";

    [Fact]
    public async Task PluginIsInstalledAtStartWithItsDefaults()
    {
        using var store = new Store();
        var settings = await store.Get<ISettingService>().LoadSettingAsync<GuestOrderWithdrawalSettings>();
        // The host installs the plugin before serving, so a fresh Store already has these
        // defaults: enabled, 14 days, captcha on, only the order details zone, and debug off.
        Assert.Equal((true, 14, true, "order_details_page_bottom", false), (settings.Enabled, settings.WithdrawalPeriod, settings.ShowCaptcha, settings.WidgetZones, settings.showDebugInfo));
        Assert.Equal("Withdraw from an order", await store.Get<ILocalizationService>().GetResourceAsync("Plugins.Misc.GuestOrderWithdrawal.TopMenu.Label"));
        Assert.Contains(PluginLog.SystemName, (await store.Get<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        Assert.Contains("Installed", await store.Browser().GetAsync("/Admin/System/Plugins"));
    }

    [Fact]
    public async Task OrderDetailsShowTheWithdrawalButton()
    {
        using var store = new Store();
        var shopper = store.Browser();
        Assert.Contains($"href=\"{Order1}\">Withdraw from this order</a>", await shopper.GetAsync("/orderdetails/1"));
        Assert.Contains("Blue shirt", await shopper.GetAsync(Order1));
    }

    [Fact]
    public async Task NoButtonForACancelledOrAnotherStoresOrderNorInPrintMode()
    {
        using var store = new Store();
        var shopper = store.Browser();
        // Orders 3, 4 and 5 and print mode show no button in store 1, while order 4 shows one on
        // store 2's host.
        foreach (var url in new[] { "/orderdetails/3", "/orderdetails/4", "/orderdetails/1?print=true", "/orderdetails/5" })
            Assert.DoesNotContain("Withdraw from this order", await shopper.GetAsync(url));
        Assert.Contains("Withdraw from this order", await store.Browser("store2.localhost").GetAsync("/orderdetails/4"));
    }

    [Fact]
    public async Task TickedZoneAndMenusLinkToTheLookUpPage()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.SaveConfigurationAsync("CheckedWidgetZones=home_page_top", "IncludeInTopMenu=true", "IncludeInFooterColumn1=true");
        var home = await store.Browser().GetAsync("/");
        Assert.Contains($"class=\"guest-order-withdrawal\" {LookUpLink}", home);
        // [^/]+ cannot cross a closing tag, so the link must follow Home inside the Main menu
        // block.
        Assert.Matches($"menu-1\">[^/]+<h2>Main menu</h2>[^/]+<a href=\"/\">Home</a>\\s+<a {LookUpLink}>Withdraw from an order</a>", home);
        Assert.Matches($"menu-2\">\\s+<h2>Footer column 1</h2>\\s+<a {LookUpLink}>", home);

        // Saving again without home_page_top or IncludeInTopMenu unticks both. The widget and top
        // menu links go, the footer link stays, and the lookup URL is left in one menu item only.
        await admin.SaveConfigurationAsync("IncludeInFooterColumn1=true");
        home = await store.Browser().GetAsync("/");
        Assert.DoesNotContain("class=\"guest-order-withdrawal\"", home);
        Assert.Single(store.Data.MenuItems, i => i.Url == "/guestorder/details-returns");
        Assert.Matches($"menu-2\">\\s+<h2>Footer column 1</h2>\\s+<a {LookUpLink}>", home);
    }

    [Fact]
    public async Task SystemWarningsListTheLicenceMessageWhileEnabled()
    {
        using var store = new Store();
        var admin = store.Browser();
        // Each warning starts with the plugin's key, and it is listed only while the plugin is
        // enabled.
        Assert.Contains("MelveVo.GuestOrderWithdrawal_Guest order withdrawal: the plugin is not registered.", await admin.GetAsync("/Admin/System/Warnings"));
        await store.ChangeSettingsAsync(s => s.Enabled = false);
        Assert.DoesNotContain("MelveVo.GuestOrderWithdrawal_", await admin.GetAsync("/Admin/System/Warnings"));
    }

    [Fact]
    public async Task MessageTokensGiveTheStoreUrlAndTheWithdrawalLink()
    {
        using var store = new Store();
        Assert.Contains("%Order.WithdrawInfo%", await store.Browser().GetAsync("/Admin/System/MessageTokens"));

        var guest = store.Browser();
        await guest.GetAsync(Order1);
        await guest.PostAsync(Order1, "quantity2=1", "ReturnRequestReasonId=1", "ReturnRequestActionId=2", "Comments=");
        var body = store.Data.QueuedEmails.Single(e => e.To == "john@example.com").Body;
        // The store URL is store 1's, while the withdrawal link uses the host the request came in
        // on, localhost.
        Assert.Contains("<p><a href=\"http://127.0.0.1:5000/\">http://127.0.0.1:5000/</a></p>", body);
        Assert.Contains($"<a href=\"http://localhost{Order1}\">http://localhost{Order1}</a>", body);
    }

    [Fact]
    public async Task UninstallRemovesTheResourcesSettingsMenuLinksAndWidget()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.SaveConfigurationAsync("CheckedWidgetZones=home_page_top", "IncludeInTopMenu=true");
        // The post takes its token from the Configure page that the save returned.
        await admin.PostAsync("/Admin/System/Uninstall");

        Assert.Contains("Not installed", await admin.GetAsync("/Admin/System/Plugins"));
        // A lookup that returns its own key shows the resource is gone.
        Assert.Equal("OrderWithdrawal.Result", await store.Get<ILocalizationService>().GetResourceAsync("OrderWithdrawal.Result"));
        // Setting names are matched in lower case.
        Assert.DoesNotContain(store.Data.Settings, s => s.Name.StartsWith("guestorderwithdrawalsettings."));
        Assert.DoesNotContain(store.Data.MenuItems, i => i.Url.EndsWith("guestorder/details-returns"));
        Assert.DoesNotContain(PluginLog.SystemName, (await store.Get<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        Assert.DoesNotContain("guest-order-withdrawal", await admin.GetAsync("/orderdetails/1"));
        Assert.DoesNotContain("guestorder", await admin.GetAsync("/"));
        Assert.DoesNotContain("MelveVo.GuestOrderWithdrawal_", await admin.GetAsync("/Admin/System/Warnings"));
        Assert.DoesNotContain("%Order.WithdrawInfo%", await admin.GetAsync("/Admin/System/MessageTokens"));
    }
}
