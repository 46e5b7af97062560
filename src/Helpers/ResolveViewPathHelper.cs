/*
 * Maps a plugin view name to a .cshtml path and caches the result per theme and file name. Several
 * locations are searched in a fixed order, so a site or a theme can override the plugin's own
 * template.
 */
using Microsoft.Extensions.DependencyInjection;

using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Helpers;

public class ResolveViewPathHelper
{
    public static async Task<string> GetViewPathAsync(string viewname)
    {
        // The extension check ignores case, so "GuestOrderWithdrawalForm" becomes
        // "GuestOrderWithdrawalForm.cshtml" and "X.CSHTML" stays unchanged.
        if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
        {
            viewname += ".cshtml";
        }
        return await GetThemesPathAsync ( viewname );
    }

    public static async Task<string> GetThemesPathAsync(string file)
    {
        var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
        
        var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        // The key includes the theme name, so each theme resolves its own path, and the file
        // checks run only on a cache miss.
        var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(
            ModelCacheEventConsumer.THEMES_PATH_CacheKey, 
            currentThemeName, 
            file);
        
        return await staticCacheManager.GetAsync(cacheKey, () =>
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            
            // Search order: the site theme, the site default, the plugin theme folder, then the
            // plugin default. The last path is returned without checking that it exists.
            var path = "Themes/" + currentThemeName + "/Views/Components/GuestOrderWithdrawal/" + file;
            if (!fileProvider.FileExists(fileProvider.MapPath(path)))
            {
                path = "Views/Components/GuestOrderWithdrawal/" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(path)))
                {
                    path = PluginLog.Folder + "/Themes/" + currentThemeName + "/Views/Components/GuestOrderWithdrawal/" + file;
                    if (!fileProvider.FileExists(fileProvider.MapPath(path)))
                    {
                        path = PluginLog.Folder + "/Views/Components/GuestOrderWithdrawal/" + file;
                    }
                }
            }

            return path;
        });
    }
}
