// Stand-in of the host's web program (nopCommerce 4.90 is served by no registry): registers the stand-in
// services, finds the plugin in its folder, installs it at start and serves the store from memory.
using System.Reflection;
using System.Text.Json;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Framework.Mvc.Routing;
using NopHost;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var services = builder.Services;
var contentRoot = builder.Environment.ContentRootPath;

// the plugin: its descriptor in its folder, then the assembly that the descriptor names
var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(contentRoot, "Plugins", "Plugin.Misc.GuestOrderWithdrawal", "plugin.json")));
var pluginAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
var pluginTypes = pluginAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
descriptor.PluginType = pluginTypes.Single(t => typeof(IPlugin).IsAssignableFrom(t));
services.AddSingleton(descriptor);

// the stand-in services over the store data: each class, as itself and as each of its interfaces
var nop = typeof(NopData).Assembly;
services.AddSingleton(NopData.Load(Path.Combine(contentRoot, builder.Configuration["StoreDataFile"])));
foreach (var type in nop.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && !typeof(ISettings).IsAssignableFrom(t) && !typeof(BaseEntity).IsAssignableFrom(t)))
{
    var interfaces = type.GetInterfaces().Where(i => i.Assembly == nop && !i.IsGenericType).ToList();
    if (interfaces.Count > 0)
        services.AddSingleton(type);
    foreach (var serviceType in interfaces)
        services.AddSingleton(serviceType, provider => provider.GetRequiredService(type));
}

// every settings class, loaded per request for the current store
foreach (var type in nop.GetExportedTypes().Concat(pluginTypes).Where(t => t.IsClass && typeof(ISettings).IsAssignableFrom(t)))
    services.AddScoped(type, provider => provider.GetRequiredService<SettingService>().LoadSetting(type, provider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id));

// the plugin's startup, event consumers, validators and mapper profiles
var startups = pluginTypes.Where(typeof(INopStartup).IsAssignableFrom).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
startups.ForEach(startup => startup.ConfigureServices(services, builder.Configuration));
foreach (var type in pluginTypes)
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
services.AddValidatorsFromAssembly(pluginAssembly, ServiceLifetime.Scoped);
services.AddFluentValidationAutoValidation();
AutoMapperConfiguration.Init(new MapperConfiguration(config =>
{
    foreach (var profile in pluginTypes.Where(typeof(Profile).IsAssignableFrom).Select(t => (Profile)Activator.CreateInstance(t)).OrderBy(p => (p as IOrderedMapperProfile)?.Order))
        config.AddProfile(profile);
}));

services.AddHttpContextAccessor();
services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    .AddApplicationPart(pluginAssembly)
    .AddRazorRuntimeCompilation();

var app = builder.Build();
EngineContext.Current = new EngineContext(app.Services);
startups.ForEach(startup => startup.Configure(app));
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action=Index}");
foreach (var routeProvider in pluginTypes.Where(typeof(IRouteProvider).IsAssignableFrom).Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllers();

// the licence server's stand-in: it refuses every request, always
app.Map("/licence/{**action}", () => Results.Json(new { Accepted = false, Reason = "The licence server refuses this request." }, statusCode: StatusCodes.Status403Forbidden));

await PluginHost.RunInScopeAsync(app.Services, provider => PluginHost.InstallAsync(provider, descriptor));
app.Run();

public partial class Program;
