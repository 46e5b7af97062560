/*
 * Lets a shopper, registered or guest, find an order by its custom number plus an email or phone,
 * then file return requests for that order's items within the plugin's withdrawal period. The
 * LookForOrder POST checks the captcha for guests and confirms the order exists, isn't deleted, is
 * withdrawable and belongs to the caller. It then redirects onward with the order id and guid.
 * Both ReturnRequest actions require that id and guid pair to match and recheck withdrawability
 * before building a model or inserting requests. Every action first checks the plugin's Enabled
 * setting.
 */
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Helpers;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.FileProviders.Physical;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Common;
using Nop.Web.Models.Contacts;
using Nop.Web.Models.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Nop.Web.Factories.IReturnRequestModelFactory;

#nullable disable

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Controllers
{
    /// <summary>
    /// Both POST actions must post the antiforgery token, because ASP.NET Core validates it on
    /// every non-GET request to this controller.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    public class GuestOrderWithdrawalController : BasePublicController
    {
        private readonly IReturnRequestModelFactory _returnRequestModelFactory;
        private readonly ICustomerService _customerService;
        private readonly IDownloadService _downloadService;
        private readonly IOrderService _orderService;
        private readonly IReturnRequestService _returnRequestService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomNumberFormatter _customNumberFormatter;
        private readonly INopFileProvider _fileProvider;
        private readonly CaptchaSettings _captchaSettings;
        private readonly OrderSettings _orderSettings;
        private readonly LocalizationSettings _localizationSettings;
        private readonly GuestOrderWithdrawalSettings _pluginSettings;
        /// <summary>
        /// Copied from the injected settings when the controller is constructed, so LogDebugInfo
        /// reads this value, not the live setting.
        /// </summary>
        private readonly bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;

        public GuestOrderWithdrawalController(IReturnRequestModelFactory returnRequestModelFactory,
           ICustomerService customerService,
           IDownloadService downloadService,
           IOrderService orderService,
           IReturnRequestService returnRequestService,
           IWorkflowMessageService workflowMessageService,
           IWorkContext workContext,
           IStoreContext storeContext,
           ILocalizationService localizationService,
           ICustomNumberFormatter customNumberFormatter,
           INopFileProvider fileProvider,
           CaptchaSettings captchaSettings,
           OrderSettings orderSettings,
           LocalizationSettings localizationSettings,
           GuestOrderWithdrawalSettings pluginSettings,
           ZENDATRALogger zendatraLogger)
        {
            _returnRequestModelFactory = returnRequestModelFactory;
            _customerService = customerService;
            _downloadService = downloadService;
            _orderService = orderService;
            _returnRequestService = returnRequestService;
            _workflowMessageService = workflowMessageService;
            _workContext = workContext;
            _storeContext = storeContext;
            _localizationService = localizationService;
            _customNumberFormatter = customNumberFormatter;
            _fileProvider = fileProvider;
            _captchaSettings = captchaSettings;
            _orderSettings = orderSettings;
            _localizationSettings = localizationSettings;
            _pluginSettings = pluginSettings;
            _showDebugInfo = _pluginSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        /// <summary>
        /// Writes to the plugin logger only when debug output is on; otherwise it does nothing.
        /// </summary>
        private async Task LogDebugInfo(string message)
        {
            if (_showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Passes the current store's Id and the configured withdrawal period to the Order
        /// extension. Each order-bound action uses it as a gate.
        /// </summary>
        private async Task<bool> IsWithdrawableAsync(Order order)
        {
            return await order.IsWithdrawableAsync((await _storeContext.GetCurrentStoreAsync()).Id, _pluginSettings.WithdrawalPeriod);
        }

        /// <summary>
        /// Registered customers get their account email prefilled and never see a captcha. Guests
        /// see it only when both the global captcha setting and the plugin's ShowCaptcha are on.
        /// </summary>
        public async Task<IActionResult> LookForOrder()
        {
            if(!_pluginSettings.Enabled)
            {
                return RedirectToRoute("Homepage");
            }
            var customer = await _workContext.GetCurrentCustomerAsync();
            var model = new OrderWithdrawalModel
            {
                IsRegistered = await _customerService.IsRegisteredAsync(customer)
            };
            if (model.IsRegistered)
            {
                model.PhoneOrEmail = customer.Email;
                model.DisplayCaptcha = false;
            }
            else
            {
                model.DisplayCaptcha = _captchaSettings.Enabled && _pluginSettings.ShowCaptcha;
            }

            var viewPath = await ResolveViewPathHelper.GetViewPathAsync("Plugins/GuestWithdrawal/Views/LookForOrder.cshtml");
            return View(viewPath, model);
        }

        /// <summary>
        /// This handler runs only when the posted form contains a field named send-order. The
        /// ValidateCaptcha filter supplies captchaValid.
        /// </summary>
        [HttpPost, ActionName("LookForOrder")]
        [FormValueRequired("send-order")]
        [ValidateCaptcha("captchaValid")]
        public async Task<IActionResult> LookForOrderSend(OrderWithdrawalModel model, bool captchaValid)
        {
            if (!_pluginSettings.Enabled)
            {
                return RedirectToRoute("Homepage");
            }
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Recomputed on the server, overriding any posted value, because it decides both the
            // captcha skip and the ownership rule below.
            model.IsRegistered = await _customerService.IsRegisteredAsync(customer);

            if (!model.IsRegistered)
            {
                // A failed captcha only adds a model error. Processing continues, so the
                // missing-contact error can also be added, and the invalid ModelState then skips
                // the order lookup.
                if (_captchaSettings.Enabled && _pluginSettings.ShowCaptcha)
                {
                    if (!captchaValid)
                    {
                        ModelState.AddModelError("", await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));
                    }
                }
            }
            string emailOrPhone = model.PhoneOrEmail ?? "";
            emailOrPhone = emailOrPhone.Trim().ToLower();
            if (model.IsRegistered) { emailOrPhone = customer.Email; }
            // Also catches a registered customer whose account has no email.
            if (string.IsNullOrWhiteSpace(emailOrPhone))
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("OrderWithdrawal.Error.EnterPhoneOrEmail"));
            }

            if (ModelState.IsValid)
                {
                    // A null custom order number is searched as an empty string.
                    var order = await _orderService.GetOrderByCustomOrderNumberAsync((model.CustomOrderNumber ?? "").Trim());
                    // Deleted orders and orders outside the withdrawal period fall through to the
                    // same not-found result as missing ones.
                    if (order != null && !order.Deleted && await IsWithdrawableAsync(order))
                    {
                        // && binds tighter than ||, so this reads: registered and owns the order,
                        // or the email or phone matches the order according to
                        // IsCustomerOrderAsync.
                        if (model.IsRegistered && order.CustomerId == customer.Id || await order.IsCustomerOrderAsync(emailOrPhone))
                        {
                            // Both the id and the guid are carried in the route, because the
                            // ReturnRequest actions reject an id without its matching guid.
                            return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameOrderDetails, new { orderId = order.Id, orderGuid = order.OrderGuid.ToString() });
                        }
                    }
                    // One message covers every failure: not found, deleted, not withdrawable, or
                    // ownership mismatch. It is set both as a model error and as Result.
                    ModelState.AddModelError("", await _localizationService.GetResourceAsync("OrderWithdrawal.Error.NotFound"));
                    model.Result = await _localizationService.GetResourceAsync("OrderWithdrawal.Error.NotFound");
                }

            // Recomputed because the posted model's DisplayCaptcha flag came from the form.
            if (model.IsRegistered)
            {
                model.DisplayCaptcha = false;
            }
            else
            {
                model.DisplayCaptcha = _captchaSettings.Enabled && _pluginSettings.ShowCaptcha;
            }
            // Failures render the OrderResult view, not the original LookForOrder view.
            var viewPath = await ResolveViewPathHelper.GetViewPathAsync("Plugins/GuestWithdrawal/Views/OrderResult.cshtml");
            return View(viewPath, model);
        }

        [HttpsRequirement(false)]
        public async Task<IActionResult> ReturnRequest(int orderId, string orderGuid)
        {
            // When the plugin is disabled, this action redirects to the lookup route, not to the
            // homepage as LookForOrder does.
            if (!_pluginSettings.Enabled)
            {
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);
            }
            // An unparsable guid, a missing or deleted order, a guid mismatch or an order outside
            // the period all send the caller back to the lookup page.
            if (!Guid.TryParse(orderGuid, out Guid orGuid))
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            var order = await _orderService.GetOrderByIdAsync(orderId);

            if (order == null || order.Deleted || order.OrderGuid != orGuid)
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            if (!await IsWithdrawableAsync(order))
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            var model = new SubmitReturnRequestModel();
            // The factory fills Items with the order's returnable lines. With none, the view still
            // renders but shows the error in Result.
            model = await _returnRequestModelFactory.PrepareSubmitReturnRequestModelAsync(model, order);
            if (!model.Items.Any())
                model.Result = await _localizationService.GetResourceAsync("OrderWithdrawal.Error.NoOrderItemForReturn");

            await SetOrderGuidViewDataAsync(order);

            var viewPath = await ResolveViewPathHelper.GetViewPathAsync("Plugins/GuestWithdrawal/Views/ReturnRequest.cshtml");
            return View(viewPath, model);
        }

        /// <summary>
        /// Stores the order guid in ViewData for the views. RegisteredCustomer is true only when
        /// the current customer both owns the order and is registered, so a guest viewing an order
        /// gets false.
        /// </summary>
        private async Task SetOrderGuidViewDataAsync(Order order)
        {
            ViewData["OrderGuid"] = order.OrderGuid.ToString();

            var customer = await _workContext.GetCurrentCustomerAsync();
            ViewData["RegisteredCustomer"] = order.CustomerId == customer.Id
                && await _customerService.IsRegisteredAsync(customer);
        }

        /// <summary>
        /// Repeats the GET gates, because the posted orderId and orderGuid are checked again here
        /// rather than relied on from the earlier page.
        /// </summary>
        [HttpPost, ActionName("ReturnRequest")]
        public virtual async Task<IActionResult> ReturnRequestSubmit(int orderId, string orderGuid, SubmitReturnRequestModel model, IFormCollection form)
        {
            if (!_pluginSettings.Enabled)
            {
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);
            }
            if (!Guid.TryParse(orderGuid, out Guid orGuid))
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            var order = await _orderService.GetOrderByIdAsync(orderId);

            var customer = await _workContext.GetCurrentCustomerAsync();

            if (order == null || order.Deleted || order.OrderGuid != orGuid)
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            if (!await IsWithdrawableAsync(order))
                return RedirectToRoute(GuestOrderWithdrawalDefaults.RouteNameLookForOrder);

            // Counts the return requests created; zero selects the error message at the end.
            var count = 0;

            var downloadId = 0;
            // One attachment id is shared by every request in this post. An unknown guid, or file
            // uploads being disabled, leaves it at 0.
            if (_orderSettings.ReturnRequestsAllowFiles)
            {
                var download = await _downloadService.GetDownloadByGuidAsync(model.UploadedFileGuid);
                if (download != null)
                    downloadId = download.Id;
            }
            // A null availability result, or one that is not allowed, yields an empty list, so
            // nothing is created and count stays 0.
            var availableRequestReturn = await _returnRequestService.GetReturnRequestAvailabilityAsync(order.Id);
            var returnableOrderItems = availableRequestReturn?.IsAllowed == true
                ? availableRequestReturn.ReturnableOrderItems
                : new List<ReturnableOrderItem>();
            foreach (var opv in returnableOrderItems)
            {
                var orderItem = opv.OrderItem;
                //parse quantity
                var quantity = 0;
                // Looks for a form key named quantity followed by the item id, ignoring case. If
                // the key is missing or unparsable, quantity stays 0 and the item is skipped.
                foreach (var formKey in form.Keys)
                    if (formKey.Equals($"quantity{orderItem.Id}", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int.TryParse(form[formKey], out quantity);
                        break;
                    }

                // Caps the quantity at what is still returnable; for example, a request for 5 with
                // 3 available becomes 3. Zero or negative values skip the item.
                quantity = Math.Min(quantity, opv.AvailableQuantityForReturn);
                if (quantity <= 0)
                    continue;

                //basic properties
                var rrr = await _returnRequestService.GetReturnRequestReasonByIdAsync(model.ReturnRequestReasonId);
                // The reason and action ids come from the model, so every item gets the same
                // values. An unknown id stores the literal text "not available".
                var rra = await _returnRequestService.GetReturnRequestActionByIdAsync(model.ReturnRequestActionId);
                var store = await _storeContext.GetCurrentStoreAsync();
                // CustomerId is taken from the order, not the current visitor, so a guest's
                // request is attached to the order's customer. CustomNumber starts empty and is
                // filled in after the insert.
                var rr = new ReturnRequest
                {
                    CustomNumber = "",
                    StoreId = store.Id,
                    OrderItemId = orderItem.Id,
                    Quantity = quantity,
                    CustomerId = order.CustomerId,
                    ReasonForReturn = rrr != null
                        ? await _localizationService.GetLocalizedAsync(rrr, x => x.Name)
                        : "not available",
                    RequestedAction = rra != null
                        ? await _localizationService.GetLocalizedAsync(rra, x => x.Name)
                        : "not available",
                    CustomerComments = model.Comments,
                    UploadedFileId = downloadId,
                    StaffNotes = string.Empty,
                    ReturnRequestStatus = ReturnRequestStatus.Pending,
                    CreatedOnUtc = DateTime.UtcNow,
                    UpdatedOnUtc = DateTime.UtcNow
                };

                //save return request
                await _returnRequestService.InsertReturnRequestAsync(rr);
                // Generated after the insert, once rr has its assigned Id, and saved by the update
                // two lines below.
                rr.CustomNumber = _customNumberFormatter.GenerateReturnRequestCustomNumber(rr);
                await _customerService.UpdateCustomerAsync(customer);
                await _returnRequestService.UpdateReturnRequestAsync(rr);

                // Two emails go out for each created request: one to the store owner in the
                // default admin language, and one to the customer.
                await _workflowMessageService.SendNewReturnRequestStoreOwnerNotificationAsync(rr, orderItem, order, _localizationSettings.DefaultAdminLanguageId);
                await _workflowMessageService.SendNewReturnRequestCustomerNotificationAsync(rr, orderItem, order);

                count++;

            }

            // The model is rebuilt from the order after the inserts so that its items are prepared
            // again for the done view.
            model = await _returnRequestModelFactory.PrepareSubmitReturnRequestModelAsync(model, order);

            // A nonzero count means at least one request was saved; otherwise the
            // no-returnable-items message is shown.
            if (count > 0)
                model.Result = await _localizationService.GetResourceAsync("OrderWithdrawal.Result");
            else
                model.Result = await _localizationService.GetResourceAsync("OrderWithdrawal.Error.NoOrderItemForReturn");

            await SetOrderGuidViewDataAsync(order);

            // Renders the ReturnRequestDone view whether or not any request was created.
            var viewPath = await ResolveViewPathHelper.GetViewPathAsync("Plugins/GuestWithdrawal/Views/ReturnRequestDone.cshtml");
            return View(viewPath, model);
        }

    }
}
