/*
 * Starts the host program afresh for each test through WebApplicationFactory; with test
 * parallelization turned off, no two hosts run at once. Store hands out host services, the
 * in-memory store data and a way to change the plugin's settings. Browser keeps the last page and
 * response, so tests can post forms with their token and check redirects.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuestOrderWithdrawal.Tests;

/// <summary>The host as the README starts it, on its own store data; the licence server's stand-in is reached in
/// process, or, given an address, there.</summary>
public sealed class Store(string licenceServerUrl = null) : WebApplicationFactory<Program>
{
    public const string LookUp = "/guestorder/details-returns";
    public const string Order1 = "/guestorder/details-returns/details/1/6f1c2d1e-4c57-4b8e-9d4a-0a1b2c3d4e01";
    public const string Configure = "/Admin/GuestOrderWithdrawalSettings/Configure";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(AppContext.BaseDirectory);
        // Without an address, the plugin's named HttpClient sends its calls into this test server,
        // where /licence/ answers with a 403 refusal; Server is read inside the lambda, when the
        // handler is built.
        if (licenceServerUrl is not null)
            builder.UseSetting("LicenceServerUrl", licenceServerUrl);
        else
            builder.ConfigureServices(services => services.AddHttpClient(PluginLog.SystemName).ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler()));
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public NopData Data => Get<NopData>();

    /// <summary>
    /// Redirects are not followed, so tests can read Location. The host name, such as
    /// store2.localhost, goes into the URL of every request.
    /// </summary>
    public Browser Browser(string host = "localhost") => new(CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri($"http://{host}/") }));

    public async Task<Browser> SignedInAsync(string email)
    {
        var browser = Browser();
        // No page has been read yet, so the login form goes out with an empty token.
        await browser.PostAsync("/login", "email=" + email);
        return browser;
    }

    /// <summary>
    /// Loads and saves without a store id. The host loads settings per request, so the change shows
    /// on the next one.
    /// </summary>
    public async Task ChangeSettingsAsync(Action<GuestOrderWithdrawalSettings> change)
    {
        var settings = await Get<ISettingService>().LoadSettingAsync<GuestOrderWithdrawalSettings>();
        change(settings);
        await Get<ISettingService>().SaveSettingAsync(settings);
    }
}

public sealed class Browser(HttpClient client)
{
    public string Page { get; private set; } = "";
    public HttpResponseMessage Response { get; private set; }
    /// <summary>
    /// OriginalString keeps a relative redirect as it was sent, such as "/"; the value is null when
    /// there is no Location header.
    /// </summary>
    public string Location => Response.Headers.Location?.OriginalString;
    public HttpStatusCode Status => Response.StatusCode;

    public async Task<string> GetAsync(string url)
    {
        Response = await client.GetAsync(url);
        return Page = await Response.Content.ReadAsStringAsync();
    }

    /// <summary>Posts "name=value" fields with the antiforgery token of the page last read.</summary>
    public async Task<string> PostAsync(string url, params string[] fields)
    {
        // When the page has no token the group is empty, and an empty token is sent.
        var token = Regex.Match(Page, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // Each field splits at its first '=', so "send-order=" sends an empty value, and every
        // field must contain an '='.
        var form = fields.Select(f => f.Split('=', 2)).Select(f => KeyValuePair.Create(f[0], f[1])).Append(KeyValuePair.Create("__RequestVerificationToken", token));
        Response = await client.PostAsync(url, new FormUrlEncodedContent(form));
        return Page = await Response.Content.ReadAsStringAsync();
    }

    /// <summary>Saves the Configure page: the fields given first, then the installed defaults.</summary>
    public async Task<string> SaveConfigurationAsync(params string[] fields)
    {
        await GetAsync(Store.Configure);
        // ASP.NET Core binds a simple property from the first value, so WithdrawalPeriod=30 wins
        // over the appended 14, while CheckedWidgetZones keeps both values. Boxes left out, such
        // as IncludeInTopMenu or showDebugInfo, are saved as false.
        return await PostAsync(Store.Configure, [.. fields, "Enabled=true", "WithdrawalPeriod=14", "ShowCaptcha=true", "CheckedWidgetZones=order_details_page_bottom", "save="]);
    }
}
