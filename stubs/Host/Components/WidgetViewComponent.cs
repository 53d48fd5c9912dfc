// Host stand-in: renders a widget zone through every active widget plugin that asks for it.
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;

namespace Nop.Web.Components
{
    public class WidgetViewComponent : ViewComponent
    {
        private readonly IPluginService _pluginService;
        private readonly WidgetSettings _widgetSettings;

        public WidgetViewComponent(IPluginService pluginService, WidgetSettings widgetSettings)
        {
            _pluginService = pluginService;
            _widgetSettings = widgetSettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            var content = new HtmlContentBuilder();
            var helper = HttpContext.RequestServices.GetRequiredService<IViewComponentHelper>();
            ((IViewContextAware)helper).Contextualize(ViewContext);
            // Only the active-widget list is checked here; nopCommerce's widget plugin manager
            // also limits widgets by the current customer and store.
            foreach (var widget in _pluginService.GetPlugins<IWidgetPlugin>()
                         .Where(w => _widgetSettings.ActiveWidgetSystemNames.Contains(w.PluginDescriptor.SystemName)))
            {
                if (!(await widget.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                    continue;
                var arguments = new { widgetZone, additionalData };
                var type = widget.GetWidgetViewComponent(widgetZone);
                content.AppendHtml(type != null
                    ? await helper.InvokeAsync(type, arguments)
                    : await helper.InvokeAsync(widget.GetWidgetViewComponentName(widgetZone), arguments));
            }
            return new HtmlContentViewComponentResult(content);
        }
    }
}
