// Stand-in of the host's services library (nopCommerce 4.90 is served by no registry): the services the
// plugin calls, each doing its work over the in-memory store data (Nop.Data.NopData).
using System.Linq.Expressions;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Menus;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings as "type.property" keys per store (0: all stores); a store's value overrides the shared one.</summary>
    public class SettingService(NopData data) : ISettingService
    {
        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();
        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) => Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);
        private Setting Find(string key, int storeId) => data.Settings.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);

        public ISettings LoadSetting(Type type, int storeId)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            lock (data)
                foreach (var property in type.GetProperties().Where(p => p.CanWrite))
                {
                    var setting = Find(Key(type, property.Name), storeId) ?? Find(Key(type, property.Name), 0);
                    if (setting is not null)
                        property.SetValue(settings, property.PropertyType == typeof(string) ? setting.Value : JsonSerializer.Deserialize(setting.Value, property.PropertyType));
                }
            return settings;
        }

        private void Set(string key, object value, int storeId)
        {
            lock (data)
            {
                var setting = Find(key, storeId);
                if (setting is null)
                    data.Settings.Add(setting = new Setting { Name = key, StoreId = storeId });
                // Non-string values are written and read back as JSON here, so a string list is
                // stored as a JSON array. nopCommerce converts values through type converters,
                // which write such a list as comma-separated text.
                setting.Value = value as string ?? (value is null ? "" : JsonSerializer.Serialize(value));
            }
        }

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T), storeId));

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                Set(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            Set(Key(keySelector), keySelector.Compile()(settings), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                return SaveSettingAsync(settings, keySelector, storeId, clearCache);
            lock (data)
                data.Settings.RemoveAll(s => s.Name == Key(keySelector) && s.StoreId == storeId);
            return Task.CompletedTask;
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            lock (data)
                return Task.FromResult(Find(Key(keySelector), storeId) is not null);
        }

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            lock (data)
                data.Settings.RemoveAll(s => s.Name.StartsWith(typeof(T).Name.ToLowerInvariant() + "."));
            return Task.CompletedTask;
        }

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector) where TEntity : BaseEntity;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
    }

    /// <summary>Resource strings of the one language; a missing one reads as its key.</summary>
    public class LocalizationService(NopData data) : ILocalizationService
    {
        public Task<string> GetResourceAsync(string resourceKey)
        {
            lock (data)
                return Task.FromResult(data.LocaleResources.GetValueOrDefault(resourceKey, resourceKey));
        }

        /// <summary>
        /// Returns the property's own value, unlike nopCommerce, which first looks for a localized
        /// value in the current language and only then falls back to the property.
        /// </summary>
        public Task<string> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector) where TEntity : BaseEntity =>
            Task.FromResult(keySelector.Compile()(entity)?.ToString());

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            lock (data)
                foreach (var resource in resources)
                    data.LocaleResources[resource.Key] = resource.Value;
            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            lock (data)
                foreach (var name in resourceNames)
                    data.LocaleResources.Remove(name);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger { Task ErrorAsync(string message, Exception exception = null, Customer customer = null); }

    public class Logger(Microsoft.Extensions.Logging.ILogger<Logger> logger) : ILogger
    {
        /// <summary>
        /// Writes to the ASP.NET Core logger and ignores the customer, where nopCommerce stores a
        /// log record, with the customer, in the database.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T> { Task HandleEventAsync(T eventMessage); }

    public interface IEventPublisher { Task PublishAsync<TEvent>(TEvent @event); }

    /// <summary>Publishes to every registered consumer, but those of a plugin that is not installed.</summary>
    public class EventPublisher(IEnumerable<PluginDescriptor> plugins) : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var services = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IServiceProvider>();
            // A consumer's exception propagates to the publisher's caller here. nopCommerce
            // catches and logs each consumer's exception and goes on to the next consumer.
            foreach (var consumer in services.GetServices<IConsumer<TEvent>>())
                if (plugins.All(p => p.Installed || p.PluginType?.Assembly != consumer.GetType().Assembly))
                    await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Group { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public Type PluginType { get; set; }
        public bool Installed { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public interface IMiscPlugin : IPlugin;

    public abstract class BasePlugin : IPlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration { public const string MANAGE_SETTINGS = "ManageSettings"; }
    }
}

namespace Nop.Services.Orders
{
    public class ReturnableOrderItem
    {
        public OrderItem OrderItem { get; set; }
        public int AvailableQuantityForReturn { get; set; }
    }

    public class ReturnRequestAvailability
    {
        public IList<ReturnableOrderItem> ReturnableOrderItems { get; set; } = [];
        public bool IsAllowed => ReturnableOrderItems.Any();
    }

    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber);
    }

    public interface IReturnRequestService
    {
        Task<ReturnRequestAvailability> GetReturnRequestAvailabilityAsync(int orderId);
        Task<ReturnRequestReason> GetReturnRequestReasonByIdAsync(int returnRequestReasonId);
        Task<ReturnRequestAction> GetReturnRequestActionByIdAsync(int returnRequestActionId);
        Task InsertReturnRequestAsync(ReturnRequest returnRequest);
        Task UpdateReturnRequestAsync(ReturnRequest returnRequest);
    }

    public interface ICustomNumberFormatter { string GenerateReturnRequestCustomNumber(ReturnRequest returnRequest); }

    public class OrderService(NopData data) : IOrderService, IReturnRequestService, ICustomNumberFormatter
    {
        public Task<Order> GetOrderByIdAsync(int orderId) => Task.FromResult(data.Orders.FirstOrDefault(o => o.Id == orderId));

        public Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber) =>
            Task.FromResult(string.IsNullOrEmpty(customOrderNumber) ? null : data.Orders.FirstOrDefault(o => o.CustomOrderNumber == customOrderNumber));

        /// <summary>Each item of the order with its ordered quantity less the quantity already requested.</summary>
        public Task<ReturnRequestAvailability> GetReturnRequestAvailabilityAsync(int orderId)
        {
            lock (data)
                return Task.FromResult(new ReturnRequestAvailability
                {
                    ReturnableOrderItems = data.OrderItems.Where(i => i.OrderId == orderId)
                        .Select(i => new ReturnableOrderItem { OrderItem = i, AvailableQuantityForReturn = i.Quantity - data.ReturnRequests.Where(r => r.OrderItemId == i.Id).Sum(r => r.Quantity) })
                        .Where(i => i.AvailableQuantityForReturn > 0).ToList()
                });
        }

        public Task<ReturnRequestReason> GetReturnRequestReasonByIdAsync(int returnRequestReasonId) =>
            Task.FromResult(data.ReturnRequestReasons.FirstOrDefault(r => r.Id == returnRequestReasonId));

        public Task<ReturnRequestAction> GetReturnRequestActionByIdAsync(int returnRequestActionId) =>
            Task.FromResult(data.ReturnRequestActions.FirstOrDefault(a => a.Id == returnRequestActionId));

        public Task InsertReturnRequestAsync(ReturnRequest returnRequest)
        {
            data.Insert(data.ReturnRequests, returnRequest);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing: any change already sits on the in-memory object that
        /// InsertReturnRequestAsync stored, while nopCommerce writes the change to the database.
        /// </summary>
        public Task UpdateReturnRequestAsync(ReturnRequest returnRequest) => Task.CompletedTask;

        /// <summary>
        /// Gives "RR-" plus the id, for example "RR-7", while nopCommerce builds the number from
        /// the return request number mask in the order settings.
        /// </summary>
        public string GenerateReturnRequestCustomNumber(ReturnRequest returnRequest) => $"RR-{returnRequest.Id}";
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService { Task<Address> GetAddressByIdAsync(int addressId); }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<bool> IsRegisteredAsync(Customer customer);
        Task UpdateCustomerAsync(Customer customer);
    }
}

namespace Nop.Services.Media
{
    public interface IDownloadService { Task<Download> GetDownloadByGuidAsync(Guid downloadGuid); }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentService { Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId); }
}

namespace Nop.Services.Stores
{
    using Nop.Services.Common;
    using Nop.Services.Customers;
    using Nop.Services.Media;
    using Nop.Services.Shipping;

    public interface IStoreService { Task<IList<Store>> GetAllStoresAsync(); }

    public interface IStoreMappingService
    {
        Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
        Task SaveStoreMappingsAsync<TEntity>(TEntity entity, IEnumerable<int> storeIds) where TEntity : BaseEntity, IStoreMappingSupported;
    }

    /// <summary>Stores, store mappings, addresses, customers, downloads and shipments of the store data.</summary>
    public class StoreDataService(NopData data) : IStoreService, IStoreMappingService, IAddressService, ICustomerService, IDownloadService, IShipmentService
    {
        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(data.Stores.ToList());

        public Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported
        {
            lock (data)
                return Task.FromResult(data.StoreMappings.Where(m => m.EntityName == typeof(TEntity).Name && m.EntityId == entity.Id).Select(m => m.StoreId).ToArray());
        }

        public Task SaveStoreMappingsAsync<TEntity>(TEntity entity, IEnumerable<int> storeIds) where TEntity : BaseEntity, IStoreMappingSupported
        {
            lock (data)
                data.StoreMappings.RemoveAll(m => m.EntityName == typeof(TEntity).Name && m.EntityId == entity.Id);
            foreach (var storeId in storeIds)
                data.Insert(data.StoreMappings, new StoreMapping { EntityName = typeof(TEntity).Name, EntityId = entity.Id, StoreId = storeId });
            entity.LimitedToStores = storeIds.Any();
            return Task.CompletedTask;
        }

        public Task<Address> GetAddressByIdAsync(int addressId) => Task.FromResult(data.Addresses.FirstOrDefault(a => a.Id == addressId));

        /// <summary>
        /// Reads a flag on the customer; nopCommerce checks whether the customer belongs to the
        /// Registered role.
        /// </summary>
        public Task<bool> IsRegisteredAsync(Customer customer) => Task.FromResult(customer?.Registered == true);

        public Task UpdateCustomerAsync(Customer customer) => Task.CompletedTask;

        public Task<Download> GetDownloadByGuidAsync(Guid downloadGuid) => Task.FromResult(data.Downloads.FirstOrDefault(d => d.DownloadGuid == downloadGuid));

        public Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId) => Task.FromResult<IList<Shipment>>(data.Shipments.Where(s => s.OrderId == orderId).ToList());
    }
}

namespace Nop.Services.Menus
{
    public interface IMenuService
    {
        Task<IList<Menu>> GetAllMenusAsync(MenuType menuType, int storeId = 0, bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue);
        Task<IList<MenuItem>> GetAllMenuItemsAsync(int menuId = 0, int parentMenuItemId = 0, int storeId = 0, int customerRoleId = 0, bool treeSorting = false, bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue);
        Task InsertMenuItemAsync(MenuItem menuItem);
        Task UpdateMenuItemAsync(MenuItem menuItem);
        Task DeleteMenuItemAsync(MenuItem menuItem);
    }

    public class MenuService(NopData data) : IMenuService
    {
        public Task<IList<Menu>> GetAllMenusAsync(MenuType menuType, int storeId = 0, bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IList<Menu>>(data.Menus.Where(m => m.MenuType == menuType && (showHidden || m.Published))
                .OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).Skip(pageIndex * pageSize).Take(pageSize).ToList());

        /// <summary>The items of a menu; with a store, only those that the store may show.</summary>
        public Task<IList<MenuItem>> GetAllMenuItemsAsync(int menuId = 0, int parentMenuItemId = 0, int storeId = 0, int customerRoleId = 0, bool treeSorting = false, bool showHidden = false, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            lock (data)
                return Task.FromResult<IList<MenuItem>>(data.MenuItems.Where(i => i.MenuId == menuId && (showHidden || i.Published)
                        && (storeId == 0 || !i.LimitedToStores || data.StoreMappings.Any(m => m.EntityName == nameof(MenuItem) && m.EntityId == i.Id && m.StoreId == storeId)))
                    .Skip(pageIndex * pageSize).Take(pageSize).ToList());
        }

        public Task InsertMenuItemAsync(MenuItem menuItem)
        {
            data.Insert(data.MenuItems, menuItem);
            return Task.CompletedTask;
        }

        public Task UpdateMenuItemAsync(MenuItem menuItem) => Task.CompletedTask;

        public Task DeleteMenuItemAsync(MenuItem menuItem)
        {
            lock (data)
            {
                data.MenuItems.Remove(menuItem);
                data.StoreMappings.RemoveAll(m => m.EntityName == nameof(MenuItem) && m.EntityId == menuItem.Id);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public class Token(string key, object value, bool neverHtmlEncoded = false)
    {
        public string Key { get; } = key;
        public object Value { get; } = value;
        public bool NeverHtmlEncoded { get; } = neverHtmlEncoded;
    }

    public class EntityTokensAddedEvent<T>(T entity, IList<Token> tokens) where T : BaseEntity
    {
        public T Entity { get; } = entity;
        public IList<Token> Tokens { get; } = tokens;
    }

    public class AdditionalTokensAddedEvent
    {
        public List<string> AdditionalTokens { get; } = [];
        public void AddTokens(params string[] additionalTokens) => AdditionalTokens.AddRange(additionalTokens);
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    public record Notification(string Type, string Message, bool Encode);

    /// <summary>Notifications kept in TempData, shown by the host's layouts.</summary>
    public class NotificationService(IHttpContextAccessor accessor, ITempDataDictionaryFactory tempDataFactory) : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        public static List<Notification> Read(ITempDataDictionary tempData) =>
            tempData[TempDataKey] is string json ? JsonSerializer.Deserialize<List<Notification>>(json) : [];

        private void Add(string type, string message, bool encode)
        {
            var tempData = tempDataFactory.GetTempData(accessor.HttpContext);
            var notifications = Read(tempData);
            notifications.Add(new Notification(type, message, encode));
            tempData[TempDataKey] = JsonSerializer.Serialize(notifications);
        }

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);
        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);
    }

    public interface IMessageTemplateService { Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null); }

    public interface IWorkflowMessageService
    {
        Task<IList<int>> SendNewReturnRequestStoreOwnerNotificationAsync(ReturnRequest returnRequest, OrderItem orderItem, Order order, int languageId);
        Task<IList<int>> SendNewReturnRequestCustomerNotificationAsync(ReturnRequest returnRequest, OrderItem orderItem, Order order);
    }

    /// <summary>Renders a message template with the store, order and return request tokens and queues the e-mail.</summary>
    public class WorkflowMessageService(NopData data, IEventPublisher eventPublisher) : IMessageTemplateService, IWorkflowMessageService
    {
        /// <summary>
        /// The storeId argument is ignored, so templates of every store are returned; nopCommerce
        /// limits them to templates mapped to that store.
        /// </summary>
        public Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null) =>
            Task.FromResult<IList<MessageTemplate>>(data.MessageTemplates.Where(t => t.Name == messageTemplateName).ToList());

        private async Task<IList<int>> SendAsync(string templateName, string to, ReturnRequest returnRequest, OrderItem orderItem, Order order)
        {
            // Takes the first template of that name without checking whether it is active or
            // mapped to the order's store, unlike nopCommerce, which skips an inactive template.
            var template = data.MessageTemplates.FirstOrDefault(t => t.Name == templateName);
            if (template is null || string.IsNullOrEmpty(to))
                return [];

            var store = data.Stores.First(s => s.Id == order.StoreId);
            var tokens = new List<Token> { new("Store.Name", store.Name), new("Store.URL", store.Url, true) };
            await eventPublisher.PublishAsync(new EntityTokensAddedEvent<Store>(store, tokens));
            var orderTokens = new List<Token> { new("Order.OrderNumber", order.CustomOrderNumber) };
            await eventPublisher.PublishAsync(new EntityTokensAddedEvent<Order>(order, orderTokens));
            tokens.AddRange(orderTokens);
            tokens.AddRange([
                new("ReturnRequest.CustomNumber", returnRequest.CustomNumber), new("ReturnRequest.Product.Name", orderItem.ProductName),
                new("ReturnRequest.Product.Quantity", returnRequest.Quantity), new("ReturnRequest.Reason", returnRequest.ReasonForReturn),
                new("ReturnRequest.RequestedAction", returnRequest.RequestedAction), new("ReturnRequest.CustomerComment", returnRequest.CustomerComments)
            ]);

            string Render(string text) => tokens.Aggregate(text, (result, token) => result.Replace($"%{token.Key}%",
                token.NeverHtmlEncoded ? token.Value?.ToString() : WebUtility.HtmlEncode(token.Value?.ToString())));

            var email = new QueuedEmail { To = to, Subject = Render(template.Subject), Body = Render(template.Body), CreatedOnUtc = DateTime.UtcNow };
            data.Insert(data.QueuedEmails, email);
            return [email.Id];
        }

        /// <summary>
        /// languageId is ignored here; nopCommerce renders the template in that language.
        /// </summary>
        public Task<IList<int>> SendNewReturnRequestStoreOwnerNotificationAsync(ReturnRequest returnRequest, OrderItem orderItem, Order order, int languageId) =>
            SendAsync("NewReturnRequest.StoreOwnerNotification", data.Stores.First(s => s.Id == order.StoreId).Email, returnRequest, orderItem, order);

        /// <summary>
        /// Always mails the billing address's e-mail. nopCommerce uses that address only for a
        /// guest and otherwise the customer's own e-mail.
        /// </summary>
        public Task<IList<int>> SendNewReturnRequestCustomerNotificationAsync(ReturnRequest returnRequest, OrderItem orderItem, Order order) =>
            SendAsync("NewReturnRequest.CustomerNotification", data.Addresses.FirstOrDefault(a => a.Id == order.BillingAddressId)?.Email, returnRequest, orderItem, order);
    }
}

// namespaces that the plugin imports and takes nothing from
namespace Nop.Services.Catalog { internal class Placeholder; }
namespace Nop.Services.Directory { internal class Placeholder; }
namespace Nop.Services.Helpers { internal class Placeholder; }
namespace Nop.Services.ScheduleTasks { internal class Placeholder; }
