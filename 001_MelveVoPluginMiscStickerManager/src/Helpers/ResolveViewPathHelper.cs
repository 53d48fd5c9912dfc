using MelveVo.Plugin.Misc.StickerManager.Logger;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Misc.StickerManager.Helpers
{
    public class ResolveViewPathHelper
    {
        /// <summary>
        /// The view of the working theme when the plugin has one, else the plugin's own view
        /// </summary>
        public static async Task<string> GetThemesPathAsync(string file)
        {
            var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var viewPath = $"{PluginLog.Folder}Themes/{currentThemeName}/Views/{file}";
            if (!fileProvider.FileExists(fileProvider.MapPath(viewPath)))
                viewPath = $"{PluginLog.Folder}Views/{file}";
            return viewPath;
        }
    }
}
