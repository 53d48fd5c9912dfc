/*
 * Resolves a view file name to a virtual path. A copy under the working theme's folder inside the
 * plugin is preferred over the plugin's own view.
 */
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;
using System;

namespace MelveVo.Plugin.Misc.SocialWidget.Helpers
{
    public class ResolveViewPathHelper
    {
        /// <summary>
        /// The view of the working theme when the plugin has one, else the plugin's own view
        /// </summary>
        public static string GetThemesPath(string file)
        {
            // The extension is added unless it is already there in any letter case, so Buttons and
            // Buttons.CSHTML both end in a valid name.
            if (!file.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
                file += ".cshtml";

            var currentThemeName = EngineContext.Current.Resolve<IThemeContext>().WorkingThemeName;
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            // For theme X and file Buttons, the first path tried is
            // ~/Plugins/MelveVo.Plugin.Misc.SocialWidget/Themes/X/Views/Buttons.cshtml. That path
            // is mapped to disk to test whether it exists. When it is absent, the plugin's Views
            // path is returned without any check.
            var viewPath = $"~/Plugins/{PluginLog.SystemName}/Themes/{currentThemeName}/Views/{file}";
            if (!fileProvider.FileExists(fileProvider.MapPath(viewPath)))
                viewPath = $"~/Plugins/{PluginLog.SystemName}/Views/{file}";
            return viewPath;
        }
    }
}
