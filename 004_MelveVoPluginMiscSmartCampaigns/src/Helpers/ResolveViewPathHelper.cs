/*
 * Resolves the Razor view path used to render a smart campaign from a bare or ".cshtml" view name.
 * GetViewPathAsync appends the extension and hands off to GetThemesPathAsync, which tries four
 * locations in turn: the working theme's render folder, the shared render folder, then the plugin
 * folder's theme and plain Views folders. The chosen path is cached per theme name and file name.
 */
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;
using System.Threading.Tasks;
using System;
using MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The check ignores case, so "Banner.CSHTML" is kept as is while "Banner" becomes
            // "Banner.cshtml"; a null name throws here.
            if (!viewname.EndsWith(".cshtml", System.StringComparison.InvariantCultureIgnoreCase))
            {
                viewname += ".cshtml";
            }

            var path = await GetThemesPathAsync(viewname);
            return path;
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            var services = EngineContext.Current.Resolve<IThemeContext>();
            var currentThemeName = await services.GetWorkingThemeNameAsync();
            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);

            // The factory runs only on a cache miss, so a view added or removed later is not seen
            // until this key leaves the cache.
            var viewPath = await cacheManager.GetAsync(cacheKey, () =>
            {
                var fileprovider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                var viewpath = $"Themes/{currentThemeName}/Views/Smart.Campaign.Render/{file}";
                if (!fileprovider.FileExists(fileprovider.MapPath(viewpath)))
                {
                    viewpath = "Views/Smart.Campaign.Render/" + file;
                }

                //to be able to render view from plugin view location
                if (!fileprovider.FileExists(fileprovider.MapPath(viewpath)))
                {
                    viewpath = PluginLog.Folder + $"/Themes/{currentThemeName}/Views/{file}";
                    if (!fileprovider.FileExists(fileprovider.MapPath(viewpath)))
                    {
                        // This last fallback is returned without an existence check.
                        viewpath = PluginLog.Folder + $"/Views/{file}";
                    }
                }

                return viewpath;
            });

            return viewPath;

        }
    }
}
