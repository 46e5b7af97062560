/*
 * Renders the guest order withdrawal widget into nopCommerce public widget zones. On the bottom of
 * the order details page it builds a button model, but only for an order that passes the
 * withdrawal-period check for the current store and allows return requests. Every other zone gets
 * the plain view with no model. Any failed check, license problem or expired license returns empty
 * content, so nothing renders. The view path comes from ResolveViewPathHelper, so a theme can
 * supply its own template.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Models.Order;

using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Helpers;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Components;

[ViewComponent(Name = "GuestOrderWithdrawal")]
public class GuestOrderWithdrawalViewComponent : NopViewComponent
{
    private readonly IOrderService _orderService;
    private readonly IReturnRequestService _returnRequestService;
    private readonly IStoreContext _storeContext;
    private readonly ILogger _logger;
    private readonly GuestOrderWithdrawalSettings _guestOrderWithdrawalSettings;
    private readonly TestDataPlugin _tdp;
    private readonly ZENDATRALogger _zendatraLogger;
    /// <summary>
    /// Copied from settings once in the constructor, and debug_log reads this copy.
    /// </summary>
    private bool _showDebugInfo;


    public GuestOrderWithdrawalViewComponent(
        IOrderService orderService, 
        IReturnRequestService returnRequestService,
        IStoreContext storeContext,
        ILogger logger, 
        GuestOrderWithdrawalSettings guestOrderWithdrawalSettings,
        TestDataPlugin vsn, 
        ZENDATRALogger zendatraLogger
        )
    {
        _orderService = orderService;
        _returnRequestService = returnRequestService;
        _storeContext = storeContext;
        _logger = logger;
        _guestOrderWithdrawalSettings = guestOrderWithdrawalSettings;
        _tdp = vsn;
        _showDebugInfo = _guestOrderWithdrawalSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }

    /// <summary>
    /// Sends the message to the ZENDATRALogger only when the debug flag is on; otherwise it does
    /// nothing.
    /// </summary>
    private async Task debug_log(string message)
    {
        if (_showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData)
    {
        // A blank zone or a disabled plugin renders nothing, before any logging or lookups.
        if (string.IsNullOrWhiteSpace(widgetZone))
            return Content("");
        if (!_guestOrderWithdrawalSettings.Enabled)
            return Content("");

        await debug_log($"InvokeAsync widgetZone={widgetZone}");
        object? viewModel = null;
        string viewName;
        // Only this zone gets a model; the form view needs the order id and GUID.
        if (widgetZone == PublicWidgetZones.OrderDetailsPageBottom)
        {
            if (additionalData is not OrderDetailsModel ctx)
                return Content("");
            // Print mode skips the button, so it stays off the printed order page.
            if (ctx.PrintMode)
                return Content("");
            WithdrawalButtonModel model = new()
            {
                Id = ctx.Id
            };
            
            var order = await _orderService.GetOrderByIdAsync(model.Id);
            var store = await _storeContext.GetCurrentStoreAsync();
            // The order must pass the configured WithdrawalPeriod check for the current store, and
            // return requests must also be allowed. A null availability counts as not allowed,
            // because the comparison with true fails.
            if (!await order.IsWithdrawableAsync(store.Id, _guestOrderWithdrawalSettings.WithdrawalPeriod))
                return Content("");
            var availability = await _returnRequestService.GetReturnRequestAvailabilityAsync(order.Id);
            if (availability?.IsAllowed != true)
                return Content("");
            // The GUID is passed to the form view as a string.
            model.OrderGuid = order.OrderGuid.ToString();
            viewName = "GuestOrderWithdrawalForm";
            viewModel = model;
        }
        else
        {
            viewName = "GuestOrderWithdrawal";
        }

        LicenseStatus licenseStatus;
        try
        {
            // The license is checked only after the view is chosen, so both branches are gated the
            // same way.
            licenseStatus = await _tdp.GetLicenseStatusAsync();
        }
        catch (Exception ex)
        {
            // A failure while logging is swallowed, so a broken logger cannot turn a license error
            // into a page error.
            try
            {
                await _logger.ErrorAsync(ex.Message, ex);
            }
            catch
            {
                // ignore
            }

            return Content("");
        }
        
        // Any other status goes on to render.
        if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
        {
            await debug_log($"LicenseStatus {licenseStatus}");
            return Content("");
        }
        
        var viewPath = await ResolveViewPathHelper.GetViewPathAsync(viewName);
        // Only the form view receives a model.
        return viewModel is null
            ? View(viewPath)
            : View(viewPath, viewModel);
    }

}
