/*
 * Resolves the paths of the plugin's Razor views and stylesheets so that a copy in the working
 * theme or the site's plugin folders can take the place of the plugin's own file. Each resolver
 * adds the file extension if it is missing, then checks candidate locations in a fixed order
 * through the file provider and returns the first one that exists. If none exists, it returns the
 * plugin's default folder. The result is cached under a key built from the theme name and the
 * file, so the disk is checked once per key until that cache entry is cleared.
 */
using Nop.Core.Caching;
using Nop.Web.Framework.Themes;
using System;
using Nop.Core.Infrastructure;
using Nop.Core;

namespace MelveVo.Plugin.Misc.Articles.Helpers
{
    public class ResolveViewPathHelper
    {
        /// <summary>
        /// Adding ".cshtml" here does no harm, because GetThemesPath adds the extension only when
        /// it is absent; "Index" and "Index.cshtml" resolve to the same path.
        /// </summary>
        public static string GetViewPath(string viewname)
        {
            return GetThemesPath(viewname + ".cshtml");
        }

        /// <summary>
        /// Plugin folder
        /// </summary>
        public static string GetPluginFolder()
        {
            return "Plugins/MelveVo.Plugin.Misc.Articles";
        }

        /// <summary>
        /// Get the themes file path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetThemesPath(string file)
        {
            if (!file.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            {
                file += ".cshtml";
            }
      
            // The theme name is part of the cache key, so each theme gets its own cached entry for
            // the same file.
            var currentThemeName = EngineContext.Current.Resolve<IThemeContext>().WorkingThemeName;

            var fileProvider = EngineContext.Current.Resolve<IStaticCacheManager>();
            var cacheKey = String.Format(MelveVo.Plugin.Misc.Articles.Infrastructure.Cache.ModelCacheEventConsumer.THEMES_PATH, currentThemeName, file);
            return fileProvider.Get(cacheKey, () =>
            {

                //fallback 
                var fp = EngineContext.Current.Resolve<INopFileProvider>();
                // Locations are checked in this order: the theme's Plugins folder, the site's
                // Plugins folder, the plugin's per-theme Views folder, and finally the plugin's
                // Views folder.
                var p = "Themes/" + currentThemeName + "/Plugins/" + file;

                if (!System.IO.File.Exists(fp.MapPath(p)))
                {
                    p = "Plugins/" + file;
                    if (!System.IO.File.Exists(fp.MapPath(p)))
                    {
                        p = GetPluginFolder() + "/Views/Themes/" + currentThemeName + "/" + file;
                        if (!System.IO.File.Exists(fp.MapPath(p)))
                        {
                            // This last location is not checked for existence; it is returned even
                            // when no file is there.
                            p = GetPluginFolder() + "/Views/" + file;
                        }
                    }
                }
    
                // The "~/" prefix makes the path relative to the application root, as Razor view
                // lookup expects.
                return "~/" + p;
            });
        }

        public static string GetThemesCSSPath(string file)
        {
            if (!file.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase))
            {
                file += ".css";
            }

            var currentThemeName = EngineContext.Current.Resolve<IThemeContext>().WorkingThemeName;

            var fileProvider = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The plugin folder is joined into the key, so these keys stay apart from the
            // view-path keys.
            var cacheKey = String.Format("MelveVo.Themes_CSS_Path-{0}-{1}", currentThemeName, GetPluginFolder() + file);
            return fileProvider.Get(cacheKey, () =>
            {

                //fallback 
                var fp = EngineContext.Current.Resolve<INopFileProvider>();
                // Locations are checked in this order: the theme folder under Content, then its
                // css subfolder, then Content itself. The result has no "~/" prefix, unlike the
                // view paths.
                var p = GetPluginFolder() + "/Content/Themes/" + currentThemeName + "/" + file;
                if (!System.IO.File.Exists(fp.MapPath(p)))
                {
                    p = GetPluginFolder() + "/Content/Themes/" + currentThemeName + "/css/" + file;
                    if (!System.IO.File.Exists(fp.MapPath(p)))
                    {
                        p = GetPluginFolder() + "/Content/" + file;
                    }
                }

                return p;
            });
        }
    }
}
