using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Infrastructure.Cache;

public static class ModelCacheEventConsumer
{
    /// <summary>
    /// Key for a resolved view path
    /// </summary>
    /// <remarks>
    /// {0} : theme name
    /// {1} : view file
    /// </remarks>
    public static CacheKey THEMES_PATH_CacheKey => new("MelveVo.GuestOrderWithdrawal.themes.path.{0}-{1}");
}
