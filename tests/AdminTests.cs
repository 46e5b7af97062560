/*
 * Drives the plugin's admin pages through a Store host with a Browser and checks the rendered
 * HTML, redirects and licence states. Saves go through SaveConfigurationAsync. Store scope is
 * picked with a GET to StoreScope, and the later requests of the same Browser keep it. Licence
 * results come from the host's licence route, which answers every request with 403 and a refusal
 * reason, or from an unreachable address given to Store.
 */
using System.Net;
using Xunit;
using static GuestOrderWithdrawal.Tests.Store;

namespace GuestOrderWithdrawal.Tests;

public class AdminTests
{
    /// <summary>
    /// Matches a ticked input as rendered, with name, value and checked in that order; the default
    /// "true" fits a boolean checkbox, and a zone such as "order_details_page_bottom" fits one
    /// CheckedWidgetZones box.
    /// </summary>
    private static string Checked(string name, string value = "true") => $"name=\"{name}\" value=\"{value}\" checked=\"checked\"";

    [Fact]
    public async Task ConfigureShowsTheSettingsZonesMenusAndLicence()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.GetAsync("/Admin/System/Plugins");
        Assert.Contains($"href=\"http://localhost/{Configure.TrimStart('/')}\"", admin.Page);

        var page = await admin.GetAsync(Configure);
        Assert.Contains("id=\"WithdrawalPeriod\" name=\"WithdrawalPeriod\" value=\"14\"", page);
        Assert.Contains(Checked("CheckedWidgetZones", "order_details_page_bottom"), page);
        // Here " />" follows the value directly, so the home_page_top box is unticked; a ticked
        // one would carry checked="checked" at that place.
        Assert.Contains("value=\"home_page_top\" />", page);
        Assert.Contains("name=\"IncludeInFooterColumn3\"", page);
        Assert.DoesNotContain("_OverrideForStore", page);
        Assert.Contains("<span id=\"store-url\">http://127.0.0.1:5000/</span>", page);
        // No serial number has been saved yet, so the status reads Unregistered and the page shows
        // the matching error.
        Assert.Contains("<span id=\"licence-status\">Unregistered</span>", page);
        Assert.Contains("notification-error\">Guest order withdrawal: the plugin is not registered.", page);
    }

    [Fact]
    public async Task SavingForAStoreKeepsItsOverrideApartUntilItsBoxIsCleared()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.GetAsync("/Admin/System/StoreScope?storeId=2");
        // WithdrawalPeriod and CheckedWidgetZones come with their _OverrideForStore boxes, so
        // store 2 keeps its own values for them.
        var page = await admin.SaveConfigurationAsync("WithdrawalPeriod=30", "WithdrawalPeriod_OverrideForStore=true", "CheckedWidgetZones=home_page_top",
            "CheckedWidgetZones_OverrideForStore=true", "IncludeInFooterColumn2=true", "SerialNumber=ABC-123");
        Assert.Contains("notification-success\">The new settings have been saved.", page);

        page = await admin.GetAsync(Configure);
        Assert.Contains("name=\"WithdrawalPeriod\" value=\"30\"", page);
        Assert.Contains(Checked("WithdrawalPeriod_OverrideForStore"), page);
        Assert.Contains(Checked("CheckedWidgetZones", "home_page_top"), page);
        Assert.Contains("checked=\"checked\" data-val=\"true\" data-val-required=\"The Include in footer (column 2) field is required.\"", page);
        Assert.Contains("value=\"ABC-123\"", page);
        Assert.Contains("Withdraw from an order", await store.Browser("store2.localhost").GetAsync("/"));

        await admin.GetAsync("/Admin/System/StoreScope?storeId=1");
        page = await admin.GetAsync(Configure);
        // Store 1 still sees the shared values: period 14, no home_page_top zone, and no link on
        // its home page.
        Assert.Contains("name=\"WithdrawalPeriod\" value=\"14\"", page);
        Assert.DoesNotContain(Checked("CheckedWidgetZones", "home_page_top"), page);
        Assert.DoesNotContain("Withdraw from an order", await store.Browser().GetAsync("/"));

        await admin.GetAsync("/Admin/System/StoreScope?storeId=2");
        // Posting 30 without WithdrawalPeriod_OverrideForStore drops store 2's own value. The page
        // then shows the shared 14, not 30, and no override box stays ticked.
        await admin.SaveConfigurationAsync("WithdrawalPeriod=30");
        page = await admin.GetAsync(Configure);
        Assert.Contains("name=\"WithdrawalPeriod\" value=\"14\"", page);
        Assert.DoesNotContain("_OverrideForStore\" value=\"true\" checked", page);
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/ClearLogFile");
        // Only this save turns debug output on, because the appended defaults carry no
        // showDebugInfo field.
        await admin.SaveConfigurationAsync("showDebugInfo=true");
        await admin.GetAsync(Configure);
        // A shopper's order details page renders the order_details_page_bottom widget, and the log
        // must record that call.
        await store.Browser().GetAsync("/orderdetails/1");

        var log = await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/GetLogFile");
        Assert.Equal("text/xml", admin.Response.Content.Headers.ContentType?.MediaType);
        Assert.Contains("InvokeAsync widgetZone=order_details_page_bottom", log);

        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/ClearLogFile");
        // Clearing redirects to Configure, and so does a download asked for once the log is
        // cleared.
        Assert.Equal(Configure, admin.Location);
        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/GetLogFile");
        Assert.Equal(Configure, admin.Location);
    }

    [Fact]
    public async Task NothingIsLoggedWithDebugInfoOff()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/ClearLogFile");
        // Saving only the defaults sends no showDebugInfo, so the widget call below logs nothing
        // and the download redirects.
        await admin.SaveConfigurationAsync();
        await admin.GetAsync(Configure);
        await store.Browser().GetAsync("/orderdetails/1");
        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/GetLogFile");
        Assert.Equal(Configure, admin.Location);
    }

    [Fact]
    public async Task ExtendingTheTrialShowsTheServersRefusal()
    {
        using var store = new Store();
        var admin = store.Browser();
        await admin.GetAsync("/Admin/GuestOrderWithdrawalSettings/ExtendTrial");
        // The action redirects back, and the next Configure page shows the Reason text that came
        // with the 403.
        Assert.Equal(Configure, admin.Location);
        Assert.Contains("notification-error\">The licence server refuses this request.", await admin.GetAsync(Configure));
    }

    [Fact]
    public async Task LicenceIsUnregisteredOrBadSerialNumberAsTheServerRefuses()
    {
        using var store = new Store();
        var admin = store.Browser();
        Assert.Contains("licence-status\">Unregistered<", await admin.GetAsync(Configure));
        // With a serial number saved, the refusal turns the status into BadSerialNumber on the
        // save response and on a fresh load.
        var page = await admin.SaveConfigurationAsync("SerialNumber=ABC-123");
        Assert.Contains("licence-status\">BadSerialNumber<", page);
        Assert.Contains("notification-error\">The licence server refuses this request.", page);
        Assert.Contains("licence-status\">BadSerialNumber<", await admin.GetAsync(Configure));
    }

    [Fact]
    public async Task LicenceAsksForSupportWhenTheServerCannotBeReached()
    {
        // The plugin is pointed at an address where no server answers, instead of the in-process
        // licence route.
        using var store = new Store("http://127.0.0.1:9/licence/");
        var admin = store.Browser();
        var page = await admin.GetAsync(Configure);
        // The failed call does not break the page: it still comes back with 200 and shows
        // ContactToSupport.
        Assert.Equal(HttpStatusCode.OK, admin.Status);
        Assert.Contains("licence-status\">ContactToSupport<", page);
        Assert.Contains("the licence server could not be reached", page);
    }
}
