/*
 * Renders the sticker top-menu widget by asking the sticker block model factory for a top-menu
 * model and passing it to a view whose path is resolved through the theme helper. An empty result
 * is returned when the widget zone is blank or the model has no menu items, so nothing is drawn in
 * either case. The debug flag is read from settings once per component instance and gates all
 * logging.
 */
using MelveVo.Plugin.Misc.StickerManager.Factories;
using MelveVo.Plugin.Misc.StickerManager.Helpers;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Misc.StickerManager.Components
{
    /// <summary>
    /// Sticker Manager top menu view component
    /// </summary>
    [ViewComponent(Name = "StickerManagerTopMenu")]
    public class StickerManagerTopMenuViewComponent : NopViewComponent
    {
        #region Fields

        private readonly IStickerBlockModelFactory _stickerBlockModelFactory;
        private readonly StickerManagerSettings _settings;
        private readonly AllaVex _logger;
        private bool _showDebugInfo;

        #endregion

        #region Ctor

        public StickerManagerTopMenuViewComponent(
            IStickerBlockModelFactory stickerBlockModelFactory,
            StickerManagerSettings stickerManagerSettings)
        {
            _stickerBlockModelFactory = stickerBlockModelFactory;
            _settings = stickerManagerSettings;
            // The flag is copied here and also given to the logger, so later setting changes do
            // not affect this instance.
            _showDebugInfo = _settings.showDebugInfo;
            _logger = new AllaVex(_showDebugInfo);
        }

        #endregion
        
        private async Task DebugLogMessageAsync(string message)
        {
            if (_showDebugInfo)
                await _logger.LogMessageAsync(message);
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return Content("");
            }
            
            var model = await _stickerBlockModelFactory.PrepareStickerTopMenuModelAsync();

            // An empty item list yields empty content rather than an empty menu view.
            if (!model.TopMenuItems.Any())
            {
                return Content("");
            }

            if (_showDebugInfo)
                await DebugLogMessageAsync($"Prepared top menu model with {model.TopMenuItems.Count} items");

            // Only the file name is given; the helper decides which theme folder supplies the
            // actual view.
            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("StickerManager.TopMenu.cshtml");
            return View(viewPath, model);
        }
    }
}
