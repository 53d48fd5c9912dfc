/*
 * Resolves a view name to a path under the plugin folder, preferring a copy kept inside the
 * working theme's folder.
 */
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Helpers
{
    public class ResolveViewPathHelper
    {
        /// <summary>
        /// The view of the working theme when the plugin has one, else the plugin's own view
        /// </summary>
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // Adds .cshtml when missing, ignoring case, so "List" and "List.cshtml" resolve alike.
            if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
                viewname += ".cshtml";

            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var viewPath = $"~/Plugins/{PluginLog.Folder}/Themes/{currentThemeName}/Views/{viewname}";
            // The theme path is checked on disk; when it is missing, the path in the plugin's own
            // Views folder is returned without any check.
            if (!fileProvider.FileExists(fileProvider.MapPath(viewPath)))
                viewPath = $"~/Plugins/{PluginLog.Folder}/Views/{viewname}";
            return viewPath;
        }
    }
}
