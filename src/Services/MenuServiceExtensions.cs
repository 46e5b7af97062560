using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Menus;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Menus;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;

/// <summary>
/// Provides extension methods for the <see cref="IMenuService"/>.
/// </summary>
public static class MenuServiceExtensions
{
    #region GetMenuItem methods

    /// <summary>
    /// Gets a menu item of the top menu.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the menu item.</returns>
    public static async Task<MenuItem> GetTopMenuItemAsync(this IMenuService menuService, int storeId)
    {
        return await menuService.GetMenuItemAsync(MenuType.Main, storeId, level: 1);
    }

    /// <summary>
    /// Gets a menu item of the footer menu.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="level">The menu level.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the menu item.</returns>
    public static async Task<MenuItem> GetFooterMenuItemAsync(this IMenuService menuService, int storeId, int level)
    {
        return await menuService.GetMenuItemAsync(MenuType.Footer, storeId, level);
    }

    /// <summary>
    /// Gets a menu item.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="menuType">The menu type.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="level">The menu level.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the menu item.</returns>
    static async Task<MenuItem> GetMenuItemAsync(this IMenuService menuService, MenuType menuType, int storeId, int level)
    {
        var menu = await menuService.GetMenuAsync(menuType, level);

        if (menu is null)
            return null;

        var storeMappingService = EngineContext.Current.Resolve<IStoreMappingService>();
        var menuItems = await menuService.GetMenuItemsAsync(menu.Id);
        foreach (var menuItem in menuItems)
        {
            if (!menuItem.LimitedToStores)
                return menuItem;

            if (storeId > 0)
            {
                var hasAccess = (await storeMappingService.GetStoresIdsWithAccessAsync(menuItem)).Any(id => id == storeId);
                if (hasAccess)
                    return menuItem;
            }
        }

        return null;
    }

    #endregion

    #region SaveMenuItem methods

    /// <summary>
    /// Saves or deletes a menu item of the top menu.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="include">Indicates whether to include a saved or deleted menu item in the menu</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public static async Task SaveTopMenuItemAsync(this IMenuService menuService, int storeId, bool include)
    {
        await menuService.SaveMenuItemAsync(MenuType.Main, storeId, level: 1, include);
    }

    /// <summary>
    /// Saves or deletes a menu item of the footer menu.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="level">The menu level.</param>
    /// <param name="include">Indicates whether to include a saved or deleted menu item in the menu</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public static async Task SaveFooterMenuItemAsync(this IMenuService menuService, int storeId, int level, bool include)
    {
        await menuService.SaveMenuItemAsync(MenuType.Footer, storeId, level, include);
    }

    /// <summary>
    /// Saves or deletes a menu item.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="menuType">The menu type.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="level">The menu level.</param>
    /// <param name="include">Indicates whether to include a saved or deleted menu item in the menu</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    static async Task SaveMenuItemAsync(this IMenuService menuService, MenuType menuType, int storeId, int level, bool include)
    {
        var menu = await menuService.GetMenuAsync(menuType, level);

        if (menu is null)
            return;

        var url = GetMenuItemUrl();
        var menuItem = (await menuService.GetMenuItemAsync(menuType, storeId, level));
        if (!include)
        {
            if (menuItem is not null)
                await menuService.DeleteStoreMenuItemAsync(menuItem, storeId);

            return;
        }

        if (menuItem is not null)
        {
            if (!menuItem.Url.Equals(url, StringComparison.InvariantCultureIgnoreCase))
            {
                menuItem.Url = url;
                await menuService.UpdateMenuItemAsync(menuItem);
            }

            return;
        }

        if (storeId == 0)
        {
            // Delete limited items if stores are not selected
            var items = (await menuService.GetMenuItemsAsync(menu.Id)).Where(item => item.LimitedToStores);
            foreach (var item in items)
                await menuService.DeleteMenuItemAsync(item);
        }

        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        menuItem = new MenuItem
        {
            MenuId = menu.Id,
            MenuItemType = MenuItemType.CustomLink,
            Title = await localizationService.GetResourceAsync("Plugins.Misc.GuestOrderWithdrawal.TopMenu.Label"),
            Url = url,
            Published = true
        };

        await menuService.InsertMenuItemAsync(menuItem);
        if (storeId > 0)
        {
            var storeMappingService = EngineContext.Current.Resolve<IStoreMappingService>();
            await storeMappingService.SaveStoreMappingsAsync(menuItem, new int[] { storeId });

            await menuService.UpdateMenuItemAsync(menuItem);
        }
    }

    /// <summary>
    /// Removes a menu item from the specified store, or deletes it if no other store keeps it.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="menuItem">The menu item.</param>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    static async Task DeleteStoreMenuItemAsync(this IMenuService menuService, MenuItem menuItem, int storeId)
    {
        var storeIds = new List<int>();
        if (storeId > 0)
        {
            var storeMappingService = EngineContext.Current.Resolve<IStoreMappingService>();
            int[] allowedStoreIds;
            if (menuItem.LimitedToStores)
                allowedStoreIds = await storeMappingService.GetStoresIdsWithAccessAsync(menuItem);
            else
                allowedStoreIds = (await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync())
                    .Select(store => store.Id)
                    .ToArray();

            storeIds = allowedStoreIds.Where(id => id != storeId).ToList();
        }

        if (!storeIds.Any())
        {
            await menuService.DeleteMenuItemAsync(menuItem);
            return;
        }

        await EngineContext.Current.Resolve<IStoreMappingService>().SaveStoreMappingsAsync(menuItem, storeIds);
        await menuService.UpdateMenuItemAsync(menuItem);
    }

    #endregion

    #region DeleteMenuItem methods

    /// <summary>
    /// Deletes menu items created by the plugin.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public static async Task DeleteMenuItemsByPluginAsync(this IMenuService menuService)
    {
        foreach (var menuType in new[] { MenuType.Main, MenuType.Footer })
        {
            var menus = await menuService.GetAllMenusAsync(menuType, 0, true, 0, int.MaxValue);
            foreach (var menu in menus)
            {
                var items = await menuService.GetMenuItemsAsync(menu.Id);
                foreach (var item in items)
                    await menuService.DeleteMenuItemAsync(item);
            }
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets all menu items filtered by menu.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="menuId">The menu identifier.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the menu items.</returns>
    static async Task<IList<MenuItem>> GetMenuItemsAsync(this IMenuService menuService, int menuId)
    {
        var items = (await menuService.GetAllMenuItemsAsync(
            menuId, 0, 0, 0, false, true,
            0, int.MaxValue))
            .Where(IsMenuPluginDefaultMenuItem)
            .ToList();

        return items;
    }

    /// <summary>
    /// Gets the menu of the specified type and level.
    /// </summary>
    /// <param name="menuService">Instance of <see cref="IMenuService"/>.</param>
    /// <param name="menuType">The menu type.</param>
    /// <param name="level">The menu level.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the menu.</returns>
    static async Task<Menu> GetMenuAsync(this IMenuService menuService, MenuType menuType, int level)
    {
        var menus = await menuService.GetAllMenusAsync(menuType, 0, false, 0, int.MaxValue);

        return menus.ElementAtOrDefault(level - 1);
    }

    /// <summary>
    /// Determine if the specified menu item is a plugin menu item.
    /// </summary>
    /// <param name="menuItem">The menu item.</param>
    /// <returns>True if menu item is a plugin menu item; otherwise, false.</returns>
    static bool IsMenuPluginDefaultMenuItem(MenuItem menuItem)
    {
        if (menuItem.MenuItemType != MenuItemType.CustomLink)
            return false;

        if (string.IsNullOrWhiteSpace(menuItem.Url))
            return false;

        return menuItem.Url.Trim().TrimEnd('/').EndsWith(GuestOrderWithdrawalDefaults.LookForOrderPath, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Gets the menu item URL.
    /// </summary>
    /// <returns>The URL</returns>
    static string GetMenuItemUrl()
    {
        var httpContext = EngineContext.Current.Resolve<IHttpContextAccessor>().HttpContext;

        return httpContext?.Request.PathBase.Value + "/" + GuestOrderWithdrawalDefaults.LookForOrderPath;
    }

    #endregion
}
