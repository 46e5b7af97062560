// Stand-in of the host's web framework and web library (nopCommerce 4.90 is served by no registry): the MVC
// pieces, models and factories that the plugin uses, written from its calls.
using System.ComponentModel;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Order;

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string HomepageTop => "home_page_top";
        public static string OrderDetailsPageTop => "order_details_page_top";
        public static string OrderDetailsPageBottom => "order_details_page_bottom";
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent;
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller;

    public abstract class BasePublicController : BaseController;

    /// <summary>
    /// Only the Admin area is set here, while nopCommerce's admin base controller also carries its
    /// admin authorization filters.
    /// </summary>
    [Area("Admin")]
    public abstract class BaseAdminController : BaseController;

    /// <summary>Selects the action only when the posted form has one of the named values.</summary>
    public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action) =>
            routeContext.HttpContext.Request.HasFormContentType && submitButtonNames.Any(name => routeContext.HttpContext.Request.Form.ContainsKey(name));
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Captcha stand-in: the action's parameter tells whether the visitor ticked the captcha box.</summary>
    public class ValidateCaptchaAttribute(string actionParameterName = "captchaValid") : ActionFilterAttribute
    {
        public const string FormField = "captcha";

        public override void OnActionExecuting(ActionExecutingContext context) =>
            context.ActionArguments[actionParameterName] = context.HttpContext.Request.HasFormContentType && context.HttpContext.Request.Form[FormField] == "true";
    }

    /// <summary>Permissions stand-in: lets every request through.</summary>
    public class CheckPermissionAttribute(params string[] permissions) : Attribute;

    /// <summary>
    /// This attribute is empty and never redirects anything, unlike nopCommerce's, which is a
    /// filter that sends requests to the HTTPS or HTTP address the store calls for.
    /// </summary>
    public class HttpsRequirementAttribute(bool ignore = false) : Attribute;
}

namespace Nop.Web.Framework.TagHelpers.Public
{
    /// <summary>Captcha stand-in: a box that the visitor ticks.</summary>
    [HtmlTargetElement("nop-captcha", TagStructure = TagStructure.WithoutEndTag)]
    public class CaptchaTagHelper : TagHelper
    {
        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "label";
            output.TagMode = TagMode.StartTagAndEndTag;
            output.Content.SetHtmlContent($"<input type=\"checkbox\" name=\"{Mvc.Filters.ValidateCaptchaAttribute.FormField}\" value=\"true\" /> I am not a robot");
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public interface ISettingsModel { int ActiveStoreScopeConfiguration { get; set; } }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the resource strings.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(DisplayNameValue).Result;
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public abstract class BaseRouteProvider
    {
        /// <summary>No language in the URL: the store has one language.</summary>
        protected string GetLanguageRoutePattern() => "";
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext { Task<string> GetWorkingThemeNameAsync(); }

    public class ThemeContext : IThemeContext
    {
        /// <summary>
        /// The theme name is fixed in this stub, while nopCommerce's theme context works it out
        /// from the store's theme settings and, where allowed, the customer's own choice.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class;

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
            rule.WithMessage(errorMessage.Result);
    }
}

namespace Nop.Web.Models.Order
{
    public record OrderDetailsModel : BaseNopModel
    {
        public int Id { get; set; }
        public string CustomOrderNumber { get; set; }
        public bool PrintMode { get; set; }
        /// <summary>
        /// Items are plain text lines here, while nopCommerce's order details model holds a list of
        /// order item models.
        /// </summary>
        public IList<string> Items { get; set; } = [];
    }

    public record SubmitReturnRequestModel : BaseNopModel
    {
        public record OrderItemModel(int Id, string ProductName, int Quantity);
        public record ListItem(int Id, string Name);

        public int OrderId { get; set; }
        public string CustomOrderNumber { get; set; }
        public IList<OrderItemModel> Items { get; set; } = [];
        public int ReturnRequestReasonId { get; set; }
        public IList<ListItem> AvailableReturnReasons { get; set; } = [];
        public int ReturnRequestActionId { get; set; }
        public IList<ListItem> AvailableReturnActions { get; set; } = [];
        public string Comments { get; set; }
        public Guid UploadedFileGuid { get; set; }
        public string Result { get; set; }
    }
}

namespace Nop.Web.Factories
{
    public interface IReturnRequestModelFactory
    {
        Task<SubmitReturnRequestModel> PrepareSubmitReturnRequestModelAsync(SubmitReturnRequestModel model, Order order);
    }

    /// <summary>The order's items with the quantity still returnable, the reasons and the actions.</summary>
    public class ReturnRequestModelFactory(NopData data, Services.Orders.IReturnRequestService returnRequestService) : IReturnRequestModelFactory
    {
        public async Task<SubmitReturnRequestModel> PrepareSubmitReturnRequestModelAsync(SubmitReturnRequestModel model, Order order)
        {
            model.OrderId = order.Id;
            model.CustomOrderNumber = order.CustomOrderNumber;
            model.Items = (await returnRequestService.GetReturnRequestAvailabilityAsync(order.Id)).ReturnableOrderItems
                .Select(i => new SubmitReturnRequestModel.OrderItemModel(i.OrderItem.Id, i.OrderItem.ProductName, i.AvailableQuantityForReturn)).ToList();
            model.AvailableReturnReasons = data.ReturnRequestReasons.Select(r => new SubmitReturnRequestModel.ListItem(r.Id, r.Name)).ToList();
            model.AvailableReturnActions = data.ReturnRequestActions.Select(a => new SubmitReturnRequestModel.ListItem(a.Id, a.Name)).ToList();
            return model;
        }
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : ISettings where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Recommendation, CopyrightRemovalKey, Warning, Fail }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent(IList<SystemWarningModel> systemWarnings)
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = systemWarnings;
    }
}

// namespaces that the plugin imports and takes nothing from
namespace Nop.Web.Infrastructure { internal class Placeholder; }
namespace Nop.Web.Infrastructure.Cache { internal class Placeholder; }
namespace Nop.Web.Controllers { internal class Placeholder; }
namespace Nop.Web.Models.Common { internal class Placeholder; }
namespace Nop.Web.Models.Contacts { internal class Placeholder; }
namespace Nop.Web.Areas.Admin.Controllers { internal class Placeholder; }
