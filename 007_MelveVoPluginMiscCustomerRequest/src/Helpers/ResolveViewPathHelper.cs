/*
 * Turns a view or stylesheet name into the path to load. It probes theme-specific locations before
 * general ones and caches the answer per theme and file, so the file-system checks run once per
 * key. GetViewPathAsync only appends the view extension and hands off to GetThemesPathAsync, while
 * the CSS method runs its own shorter search.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The case-insensitive check lets a name given with or without the extension resolve
            // to the same file.
            if (!viewname.EndsWith(Constants.cView, StringComparison.InvariantCultureIgnoreCase))
            {
                viewname += Constants.cView;
            }
            return await GetThemesPathAsync(viewname);
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            // Normalising here keeps one cache key per file whether or not the caller included the
            // extension.
            if (!file.EndsWith(Constants.cView, StringComparison.InvariantCultureIgnoreCase))
            {
                file += Constants.cView;
            }
            // The working theme is part of the cache key, so switching themes triggers a fresh
            // lookup instead of returning another theme's path.
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);
            // The factory runs only on a cache miss. The last candidate is returned without an
            // existence check, so the lookup always yields some path and that path is cached.
            return await cacheManager.GetAsync(cacheKey,
            () =>
            {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                var filepath = Constants.cFileThemeRoot + currentThemeName + Constants.csPViews + file;
                // Probe order is cFileThemeRoot plus theme plus csPViews, then cFilePluginViews,
                // then both forms again under PluginLog.Folder; the first path that exists is
                // used.
                if (!fileProvider.FileExists(fileProvider.MapPath(filepath)))
                {
                    filepath = Constants.cFilePluginViews + file; //isn't a theme specific
                    if (!fileProvider.FileExists(fileProvider.MapPath(filepath)))
                    {
                        filepath = PluginLog.Folder + Constants.cFileThemeRoot + currentThemeName + Constants.cFilePluginViews + file; //isn't a plugin specific
                        if (!fileProvider.FileExists(fileProvider.MapPath(filepath)))
                        {
                            // This is the last fallback and is taken without checking that it
                            // exists.
                            filepath = PluginLog.Folder + Constants.cFilePluginViews + file;
                        }
                    }
                }
                return filepath;
            });
        }

        /// <summary>
        /// Uses the same caching pattern for stylesheets, but with only two candidates, both under
        /// PluginLog.Folder.
        /// </summary>
        public static async Task<string> GetThemesCSSPathAsync(string file)
        {
            if (!file.EndsWith(Constants.cCss, StringComparison.InvariantCultureIgnoreCase))
            {
                file += Constants.cCss;
            }
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();

            var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // cFileContentCss is added to the key so that a stylesheet and a view with the same
            // name under one theme do not share a cache entry.
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, Constants.cFileContentCss + file);
            return await cacheManager.GetAsync(cacheKey,
             () =>
             {
                 var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                 var filepath = PluginLog.Folder + Constants.cFileThemeRoot + currentThemeName + Constants.cFileContentCss + file;
                 if (!fileProvider.FileExists(fileProvider.MapPath(filepath)))
                 {
                     // Falls back to the file directly under PluginLog.Folder, without an
                     // existence check.
                     filepath = PluginLog.Folder + file; //isn't a theme specific
                 }
                 return filepath;
             });
        }
    }
}
