// Stand-in of the host's core library (nopCommerce 4.90 is served by no registry): only the types and
// members that the plugin uses, written from its calls, with in-memory implementations.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity { public int Id { get; set; } }

    public interface IWebHelper { string GetStoreLocation(); }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext { Task<Customer> GetCurrentCustomerAsync(); }

    /// <summary>Request context: the store whose URL's host is the request's (else the first), the visitor
    /// signed in by the sign-in stand-in's cookie (else the guest), the admin's store scope cookie.</summary>
    public class WebContext(NopData data, IHttpContextAccessor accessor) : IWebHelper, IStoreContext, IWorkContext
    {
        public const string CustomerCookie = "customer", StoreScopeCookie = "storescope";
        private HttpContext Http => accessor.HttpContext;

        public string GetStoreLocation() => Http is null
            ? data.Stores[0].Url
            : $"{Http.Request.Scheme}://{Http.Request.Host}{Http.Request.PathBase}/";

        /// <summary>
        /// Matches a store by the host of its Url and falls back to the first store. nopCommerce
        /// instead matches the request host against each store's Hosts list.
        /// </summary>
        public Task<Store> GetCurrentStoreAsync()
        {
            var host = Http?.Request.Host.Host;
            return Task.FromResult(data.Stores.FirstOrDefault(s => new Uri(s.Url).Host.Equals(host, StringComparison.OrdinalIgnoreCase)) ?? data.Stores[0]);
        }

        /// <summary>
        /// Reads the scope from a cookie and honours it even when there is a single store.
        /// nopCommerce keeps the scope in a customer attribute and returns 0 when there are fewer
        /// than two stores.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() =>
            Task.FromResult(int.TryParse(Http?.Request.Cookies[StoreScopeCookie], out var id) && data.Stores.Any(s => s.Id == id) ? id : 0);

        /// <summary>
        /// Picks an existing unregistered customer and throws when the data holds none, whereas
        /// nopCommerce creates a new guest customer for an unknown visitor.
        /// </summary>
        public Task<Customer> GetCurrentCustomerAsync()
        {
            var email = Http?.Request.Cookies[CustomerCookie];
            return Task.FromResult(data.Customers.FirstOrDefault(c => c.Registered && c.Email.Equals(email, StringComparison.OrdinalIgnoreCase))
                ?? data.Customers.First(c => !c.Registered));
        }
    }

    public static class CommonHelper
    {
        public static bool IsValidEmail(string email) =>
            !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    public static class MimeTypes { public const string TextXml = "text/xml"; }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key) { public string Key { get; } = key; }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters));

        /// <summary>
        /// Entries here never expire, unlike nopCommerce's cache, where an entry lapses after its
        /// key's cache time. A value cached once, such as a store's licence answer, stays until it
        /// is removed.
        /// </summary>
        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => Task.FromResult((T)_items.GetOrAdd(key.Key, _ => acquire()));

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _items.TryRemove(string.Format(cacheKey.Key, cacheKeyParameters), out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings;
}

namespace Nop.Core.Infrastructure
{
    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        string GetFileName(string path);
    }

    /// <summary>Maps "~/" and "/" paths onto the content root.</summary>
    public class NopFileProvider(IWebHostEnvironment environment) : INopFileProvider
    {
        public string MapPath(string path) => Path.Combine(environment.ContentRootPath, path.TrimStart('~', '/'));
        public bool FileExists(string filePath) => File.Exists(filePath);
        public string GetFileName(string path) => Path.GetFileName(path);
    }

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public class EngineContext(IServiceProvider rootProvider)
    {
        public static EngineContext Current { get; set; }

        public T Resolve<T>() where T : class =>
            (T)(rootProvider.GetRequiredService<IHttpContextAccessor>().HttpContext?.RequestServices ?? rootProvider).GetService(typeof(T));
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile { int Order { get; } }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }
        public static void Init(MapperConfiguration config) => Mapper = config.CreateMapper();
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Email { get; set; }
    }

    public interface IStoreMappingSupported { bool LimitedToStores { get; set; } }

    public class StoreMapping : BaseEntity
    {
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public bool Registered { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    using Nop.Core.Configuration;
    using Nop.Core.Domain.Shipping;

    public enum OrderStatus { Pending = 10, Processing = 20, Complete = 30, Cancelled = 40 }

    public enum ReturnRequestStatus { Pending = 0, Received = 10, ReturnAuthorized = 20, ItemsRepaired = 30, ItemsRefunded = 40, RequestRejected = 50, Cancelled = 60 }

    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public string CustomOrderNumber { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public ShippingStatus ShippingStatus { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
    }

    public class ReturnRequest : BaseEntity
    {
        public string CustomNumber { get; set; }
        public int StoreId { get; set; }
        public int OrderItemId { get; set; }
        public int CustomerId { get; set; }
        public int Quantity { get; set; }
        public string ReasonForReturn { get; set; }
        public string RequestedAction { get; set; }
        public string CustomerComments { get; set; }
        public int UploadedFileId { get; set; }
        public string StaffNotes { get; set; }
        public ReturnRequestStatus ReturnRequestStatus { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
    }

    public class ReturnRequestReason : BaseEntity { public string Name { get; set; } }

    public class ReturnRequestAction : BaseEntity { public string Name { get; set; } }

    public class OrderSettings : ISettings { public bool ReturnRequestsAllowFiles { get; set; } }
}

namespace Nop.Core.Domain.Shipping
{
    public enum ShippingStatus { ShippingNotRequired = 10, NotYetShipped = 20, PartiallyShipped = 25, Shipped = 30, Delivered = 40 }

    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public DateTime? DeliveryDateUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : Configuration.ISettings { public List<string> ActiveWidgetSystemNames { get; set; } = []; }
}

namespace Nop.Core.Domain.Security
{
    public class CaptchaSettings : Configuration.ISettings { public bool Enabled { get; set; } }
}

namespace Nop.Core.Domain.Localization
{
    public class LocalizationSettings : Configuration.ISettings { public int DefaultAdminLanguageId { get; set; } }
}

namespace Nop.Core.Domain.Media
{
    public class Download : BaseEntity { public Guid DownloadGuid { get; set; } }
}

namespace Nop.Core.Domain.Messages
{
    public class MessageTemplate : BaseEntity
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class QueuedEmail : BaseEntity
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Menus
{
    public enum MenuType { Main = 0, Footer = 10 }

    public enum MenuItemType { StandardPage = 0, CustomLink = 10 }

    public class Menu : BaseEntity
    {
        public string Name { get; set; }
        public MenuType MenuType { get; set; }
        public int DisplayOrder { get; set; }
        public bool Published { get; set; }
    }

    public class MenuItem : BaseEntity, Stores.IStoreMappingSupported
    {
        public int MenuId { get; set; }
        public MenuItemType MenuItemType { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Published { get; set; }
        public bool LimitedToStores { get; set; }
    }
}

// namespaces that the plugin imports and takes nothing from
namespace Nop.Core.Domain.Catalog { internal class Placeholder; }
namespace Nop.Core.Domain.Tax { internal class Placeholder; }

namespace Nop.Data
{
    using Nop.Core;
    using Nop.Core.Domain.Common;
    using Nop.Core.Domain.Media;
    using Nop.Core.Domain.Menus;
    using Nop.Core.Domain.Messages;
    using Nop.Core.Domain.Orders;
    using Nop.Core.Domain.Shipping;

    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }

    /// <summary>The store's data, in memory, loaded from a JSON file. Its dates are moved by the time
    /// passed since <see cref="DataDate"/>, so that no date in the file ever passes.</summary>
    public class NopData
    {
        public DateTime DataDate { get; set; }
        public List<Store> Stores { get; set; } = [];
        public List<Customer> Customers { get; set; } = [];
        public List<Address> Addresses { get; set; } = [];
        public List<Order> Orders { get; set; } = [];
        public List<OrderItem> OrderItems { get; set; } = [];
        public List<Shipment> Shipments { get; set; } = [];
        public List<ReturnRequest> ReturnRequests { get; set; } = [];
        public List<ReturnRequestReason> ReturnRequestReasons { get; set; } = [];
        public List<ReturnRequestAction> ReturnRequestActions { get; set; } = [];
        public List<MessageTemplate> MessageTemplates { get; set; } = [];
        public List<QueuedEmail> QueuedEmails { get; set; } = [];
        public List<Menu> Menus { get; set; } = [];
        public List<MenuItem> MenuItems { get; set; } = [];
        public List<StoreMapping> StoreMappings { get; set; } = [];
        public List<Download> Downloads { get; set; } = [];
        public List<Setting> Settings { get; set; } = [];
        public Dictionary<string, string> LocaleResources { get; set; } = [];

        public static NopData Load(string path)
        {
            var data = JsonSerializer.Deserialize<NopData>(File.ReadAllText(path), JsonSerializerOptions.Web);
            var shift = DateTime.UtcNow - data.DataDate;
            data.Orders.ForEach(o => o.CreatedOnUtc += shift);
            data.Shipments.ForEach(s => s.DeliveryDateUtc += shift);
            data.LocaleResources = new(data.LocaleResources, StringComparer.OrdinalIgnoreCase);
            return data;
        }

        public void Insert<T>(List<T> table, T entity) where T : BaseEntity
        {
            lock (this)
            {
                entity.Id = table.Count == 0 ? 1 : table.Max(e => e.Id) + 1;
                table.Add(entity);
            }
        }
    }
}
