/*
 * Registers the plugin's services in the host container: the HTTP client factory, a per-scope
 * licence client, and a per-scope ZENDATRALogger built from the showDebugInfo value of the
 * settings resolved in that same scope.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Infrastructure;

public class PluginNopStartup : INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddHttpClient();
        services.AddScoped<TestDataPlugin>();
        services.AddScoped(serviceProvider => new ZENDATRALogger(serviceProvider.GetRequiredService<GuestOrderWithdrawalSettings>().showDebugInfo));
    }

    public void Configure(IApplicationBuilder application)
    {
    }

    public int Order => 3000;
}
