/*
 * Resolves view and stylesheet paths for the plugin, preferring files made for the working theme
 * and falling back to default ones. Each lookup checks the disk once and then keeps the chosen
 * path in the static cache, keyed by theme name and file. Later calls with the same theme and file
 * skip the file checks for as long as the cache entry lasts.
 */
using Nop.Core.Infrastructure;
using Nop.Core.Caching;
using Nop.Web.Framework.Themes;
using System;
using System.IO;

namespace MelveVo.Plugin.Misc.Stickers.Helpers
{
    public class ResolveViewPathHelper
    {
        public static string GetPluginFolder()
        {
            return "~/Plugins/Misc.Stickers";
        }

        /// <summary>
        /// Appends .css when it is missing, then returns the theme's copy under TemplatesJS if that
        /// file exists on disk, otherwise the Default copy, whose existence is not checked.
        /// </summary>
        public static string GetThemesCSSPath(string file)
        {
            if (!file.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase))
            {
                file = file + ".css";
            }
            string currentThemeName = EngineContext.Current.Resolve<IThemeContext>().WorkingThemeName;
            // The key joins the plugin folder to the file name, which keeps it apart from the view
            // keys that GetThemesPath builds for the same theme.
            return EngineContext.Current.Resolve<IStaticCacheManager>().Get(string.Format("MelveVo.Themes_Path-{0}-{1}", currentThemeName, GetPluginFolder() + file), () => {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                var redirect = GetPluginFolder() + $"/TemplatesJS/{currentThemeName}/{file}";

                return File.Exists(fileProvider.MapPath(redirect)) ? redirect : GetPluginFolder() + $"/TemplatesJS/Default/{file}";
            }, null);
        }

        /// <summary>
        /// Tries the theme's Views folder, then the file path as given, then a folder named after
        /// the theme inside the plugin, and finally the plugin's Default folder, which is returned
        /// without a check.
        /// </summary>
        public static string GetThemesPath(string file)
        {
            if (!file.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            {
                file = file + ".cshtml";
            }
            string currentThemeName = EngineContext.Current.Resolve<IThemeContext>().WorkingThemeName;
            return EngineContext.Current.Resolve<IStaticCacheManager>().Get(string.Format("MelveVo.Themes_Path-{0}-{1}", currentThemeName, file), () => {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                var redirect = $"Themes/{currentThemeName}/Views/{file}";

                if (File.Exists(fileProvider.MapPath(redirect)))
                {
                    return redirect;
                }
                // Prepending an empty string leaves the file unchanged, so this step tests the
                // caller's path itself after mapping.
                redirect = "" + file;
                if (File.Exists(fileProvider.MapPath(redirect)))
                {
                    return redirect;
                }
                redirect = GetPluginFolder() + $"/{currentThemeName}/{file}";
                if (!File.Exists(fileProvider.MapPath(redirect)))
                {
                    return GetPluginFolder() + $"/Default/{file}";
                }
                return redirect;
            }, null);
        }

        /// <summary>
        /// The extension is added here, so GetThemesPath sees a name already ending in .cshtml and
        /// does not add another.
        /// </summary>
        public static string GetViewPath(string viewname)
        {
            return GetThemesPath(viewname + ".cshtml");
        }
    }
}
