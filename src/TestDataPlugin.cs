/*
 * Asks a remote licence server about the current store's serial number and URL, and turns the
 * answers into a licence status, a trial end and an admin message. Each store's answer is kept in
 * the static cache and changed in place, and the server is asked for a status only while that
 * answer has none. Each instance also collects its own request log and error texts.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal;

/// <summary>
/// Licence client: asks the licence server (setting "LicenceServerUrl") about the serial number and the store URL
/// </summary>
public class TestDataPlugin(IHttpClientFactory httpClientFactory,
    IConfiguration configuration,
    ISettingService settingService,
    IStoreContext storeContext,
    IStaticCacheManager staticCacheManager,
    ILocalizationService localizationService)
{
    private static readonly CacheKey LicenceCacheKey = new("MelveVo.GuestOrderWithdrawal.licence.{0}");

    /// <summary>
    /// The licence server's answer, kept per store
    /// </summary>
    private class LicenceAnswer
    {
        public bool Accepted { get; set; }
        public LicenseStatus? Status { get; set; }
        public string? TrialEnd { get; set; }
        public string? Reason { get; set; }
    }

    private readonly StringBuilder _debug = new();
    private readonly List<string> _errors = [];
    private LicenceAnswer? _kept;

    private async Task<LicenceAnswer> GetKeptAnswerAsync()
    {
        var store = await storeContext.GetCurrentStoreAsync();
        // A cache miss stores a new empty answer with a null Status, which is what makes
        // GetLicenseStatusAsync go to the server.
        return _kept ??= await staticCacheManager.GetAsync(staticCacheManager.PrepareKeyForDefaultCache(LicenceCacheKey, store.Id), () => new LicenceAnswer());
    }

    private async Task<string> GetSerialNumberAsync()
    {
        var store = await storeContext.GetCurrentStoreAsync();
        return (await settingService.LoadSettingAsync<GuestOrderWithdrawalSettings>(store.Id)).SerialNumber?.Trim() ?? "";
    }

    /// <summary>
    /// Sends the serial number, the store URL and the system name to the server
    /// </summary>
    /// <returns>The server's answer, or null when it can't be reached</returns>
    private async Task<LicenceAnswer?> AskAsync(string action, string serialNumber)
    {
        var request = new { SerialNumber = serialNumber, StoreUrl = await GetStoreUrlAsync(), SystemName = PluginLog.SystemName };
        try
        {
            // Standard relative Uri resolution: with a base ending in "/api/", the action
            // "register" is appended after it, while a base ending in "/api" has that last segment
            // replaced, giving "/register". A missing setting makes the Uri constructor throw,
            // which lands in the catch below.
            var url = new Uri(new Uri(configuration["LicenceServerUrl"] ?? ""), action);
            _debug.AppendLine($"POST {url} {JsonSerializer.Serialize(request)}");
            using var response = await httpClientFactory.CreateClient(PluginLog.SystemName).PostAsJsonAsync(url, request);
            var text = await response.Content.ReadAsStringAsync();
            _debug.AppendLine($"{(int)response.StatusCode} {text}");

            // An empty answer object comes out with Accepted false. A body that is not JSON
            // throws, so an HTML error page ends in the catch and is treated like an unreachable
            // server.
            var answer = JsonSerializer.Deserialize<LicenceAnswer>(text, JsonSerializerOptions.Web) ?? new LicenceAnswer();
            // Accepted stays true only when the body says so and the HTTP status is 2xx; a 500
            // carrying accepted true counts as rejected.
            answer.Accepted &= response.IsSuccessStatusCode;
            if (!answer.Accepted)
                _errors.Add(answer.Reason ?? response.ReasonPhrase ?? response.StatusCode.ToString());
            return answer;
        }
        catch (Exception ex)
        {
            _debug.AppendLine(ex.Message);
            _errors.Add(ex.Message);
            return null;
        }
    }

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        var kept = await GetKeptAnswerAsync();
        if (kept.Status is null)
            await RefreshRegisterAsync();

        return kept.Status ?? LicenseStatus.ContactToSupport;
    }

    public async Task RefreshRegisterAsync()
    {
        var kept = await GetKeptAnswerAsync();
        var serialNumber = await GetSerialNumberAsync();
        var answer = await AskAsync("register", serialNumber);
        // No answer gives ContactToSupport. An accepted answer gives the server's status, or
        // Unregistered if it sent none, together with its trial end. A rejection gives
        // Unregistered for an empty serial number, else BadSerialNumber.
        if (answer is null)
            kept.Status = LicenseStatus.ContactToSupport;
        else if (answer.Accepted)
        {
            kept.Status = answer.Status ?? LicenseStatus.Unregistered;
            kept.TrialEnd = answer.TrialEnd;
        }
        else
            kept.Status = serialNumber.Length == 0 ? LicenseStatus.Unregistered : LicenseStatus.BadSerialNumber;
    }

    /// <summary>
    /// Asks the server to extend the trial period
    /// </summary>
    /// <returns>True when the server agrees</returns>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var answer = await AskAsync("trial", await GetSerialNumberAsync());
        // On success only the trial end changes; the kept status stays until the next register
        // call.
        if (answer?.Accepted != true)
            return false;

        (await GetKeptAnswerAsync()).TrialEnd = answer.TrialEnd;
        return true;
    }

    /// <summary>
    /// Reads only the answer this instance has already loaded, so it gives "" until an earlier call
    /// has fetched it.
    /// </summary>
    public string GetTrialPeriodEnd() => _kept?.TrialEnd ?? "";

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var status = await GetLicenseStatusAsync();
        // The key is built from the status name; for example, BadSerialNumber reads
        // Plugins.Misc.GuestOrderWithdrawal.Licence.BadSerialNumber.
        return status == LicenseStatus.Registered
            ? ""
            : await localizationService.GetResourceAsync($"Plugins.Misc.GuestOrderWithdrawal.Licence.{status}");
    }

    public async Task<string> GetStoreUrlAsync() => (await storeContext.GetCurrentStoreAsync()).Url;

    public string GetDebug() => _debug.ToString();

    public bool HasErrors() => _errors.Count > 0;

    public IList<string> GetErrors() => _errors;
}
