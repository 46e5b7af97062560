// Stand-in of the host's pages (nopCommerce 4.90 is served by no registry): the public and admin pages
// that a person needs to see the plugin's work, the widget zones, and the plugin's install state.
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Menus;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Events;
using Nop.Services.Menus;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Models.Order;

namespace NopHost;

public static class PluginHost
{
    public static IPlugin Create(IServiceProvider services, PluginDescriptor descriptor)
    {
        var plugin = (IPlugin)ActivatorUtilities.CreateInstance(services, descriptor.PluginType);
        plugin.PluginDescriptor = descriptor;
        return plugin;
    }

    public static async Task InstallAsync(IServiceProvider services, PluginDescriptor descriptor)
    {
        await Create(services, descriptor).InstallAsync();
        // The plugin counts as installed as soon as its install method returns, while nopCommerce
        // only marks it and applies the change after the application restarts.
        descriptor.Installed = true;
    }

    public static async Task UninstallAsync(IServiceProvider services, PluginDescriptor descriptor)
    {
        await Create(services, descriptor).UninstallAsync();
        descriptor.Installed = false;
    }

    /// <summary>Runs work outside a request, in a scope of its own, as a request would.</summary>
    public static async Task RunInScopeAsync(IServiceProvider services, Func<IServiceProvider, Task> work)
    {
        using var scope = services.CreateScope();
        var accessor = services.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        await work(scope.ServiceProvider);
        accessor.HttpContext = null;
    }
}

/// <summary>Renders a widget zone: the view component of each active widget plugin that lists the zone.</summary>
public class WidgetViewComponent(PluginDescriptor descriptor, WidgetSettings widgetSettings) : ViewComponent
{
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        var components = new List<Type>();
        // Only the single plugin in the descriptor is checked here, while nopCommerce's widget
        // component gathers the components of every active widget plugin for the zone.
        if (descriptor.Installed && widgetSettings.ActiveWidgetSystemNames.Contains(descriptor.SystemName)
            && PluginHost.Create(HttpContext.RequestServices, descriptor) is IWidgetPlugin plugin
            && (await plugin.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
            components.Add(plugin.GetWidgetViewComponent(widgetZone));
        return View((widgetZone, additionalData, components));
    }
}

public class HomeController(NopData data, IStoreContext storeContext, IMenuService menuService) : Controller
{
    [HttpGet("", Name = "Homepage")]
    public async Task<IActionResult> Index()
    {
        var store = await storeContext.GetCurrentStoreAsync();
        var menus = new List<(Menu Menu, IList<MenuItem> Items)>();
        foreach (var menu in (await menuService.GetAllMenusAsync(MenuType.Main)).Concat(await menuService.GetAllMenusAsync(MenuType.Footer)))
            menus.Add((menu, await menuService.GetAllMenuItemsAsync(menu.Id, storeId: store.Id)));
        return View(menus);
    }

    [HttpGet("orderdetails/{orderId:int}")]
    public IActionResult OrderDetails(int orderId, bool print = false)
    {
        var order = data.Orders.FirstOrDefault(o => o.Id == orderId && !o.Deleted);
        if (order is null)
            return NotFound();
        return View(new OrderDetailsModel
        {
            Id = order.Id,
            CustomOrderNumber = order.CustomOrderNumber,
            PrintMode = print,
            Items = data.OrderItems.Where(i => i.OrderId == order.Id).Select(i => $"{i.ProductName} x {i.Quantity}").ToList()
        });
    }

    /// <summary>Sign-in stand-in: the visitor becomes the registered customer with this e-mail, else a guest.</summary>
    [HttpGet("login")]
    public IActionResult Login() => View();

    [HttpPost("login")]
    public IActionResult Login(string email)
    {
        if (data.Customers.Any(c => c.Registered && c.Email.Equals(email?.Trim(), StringComparison.OrdinalIgnoreCase)))
            Response.Cookies.Append(WebContext.CustomerCookie, email.Trim());
        else
            Response.Cookies.Delete(WebContext.CustomerCookie);
        return RedirectToRoute("Homepage");
    }
}

[Area("Admin")]
public class SystemController(NopData data, PluginDescriptor descriptor, IEventPublisher eventPublisher) : Controller
{
    public IActionResult Plugins()
    {
        ViewBag.ConfigurationPageUrl = PluginHost.Create(HttpContext.RequestServices, descriptor).GetConfigurationPageUrl();
        return View(descriptor);
    }

    [HttpPost]
    public async Task<IActionResult> Install()
    {
        if (!descriptor.Installed)
            await PluginHost.InstallAsync(HttpContext.RequestServices, descriptor);
        return RedirectToAction(nameof(Plugins));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (descriptor.Installed)
            await PluginHost.UninstallAsync(HttpContext.RequestServices, descriptor);
        return RedirectToAction(nameof(Plugins));
    }

    /// <summary>The admin's store scope stand-in: 0 is all stores.</summary>
    public IActionResult StoreScope(int storeId, string returnUrl)
    {
        Response.Cookies.Append(WebContext.StoreScopeCookie, storeId.ToString());
        return LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/Admin/System/Plugins" : returnUrl);
    }

    public async Task<IActionResult> Warnings()
    {
        var warnings = new List<SystemWarningModel>();
        await eventPublisher.PublishAsync(new SystemWarningCreatedEvent(warnings));
        return View("Table", ("System warnings", warnings.Select(w => new object[] { w.Level, w.DontEncode ? new HtmlString(w.Text) : w.Text })));
    }

    public async Task<IActionResult> MessageTokens()
    {
        var additionalTokens = new AdditionalTokensAddedEvent();
        await eventPublisher.PublishAsync(additionalTokens);
        var tokens = new[] { "%Store.Name%", "%Store.URL%", "%Order.OrderNumber%", "%ReturnRequest.CustomNumber%", "%ReturnRequest.Product.Name%",
            "%ReturnRequest.Product.Quantity%", "%ReturnRequest.Reason%", "%ReturnRequest.RequestedAction%", "%ReturnRequest.CustomerComment%" };
        return View("Table", ("Allowed message tokens", tokens.Concat(additionalTokens.AdditionalTokens).Select(t => new object[] { t })));
    }

    public IActionResult QueuedEmails() =>
        View("Table", ("Queued e-mails", data.QueuedEmails.Select(e => new object[] { e.Id, e.To, e.Subject, new HtmlString(e.Body) })));

    public IActionResult ReturnRequests() =>
        View("Table", ("Return requests", data.ReturnRequests.Select(r => new object[] { r.CustomNumber, r.StoreId, r.OrderItemId, r.Quantity, r.ReasonForReturn, r.RequestedAction, r.CustomerComments, r.ReturnRequestStatus })));
}
