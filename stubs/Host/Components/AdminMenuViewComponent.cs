// Host stand-in: the admin menu, built from the host's root nodes and every installed menu plugin.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Nop.Web.Areas.Admin.Components
{
    public class AdminMenuViewComponent : ViewComponent
    {
        private readonly IPluginService _pluginService;

        public AdminMenuViewComponent(IPluginService pluginService) => _pluginService = pluginService;

        public async Task<IViewComponentResult> InvokeAsync()
        {
            var root = new SiteMapNode { SystemName = "Home", Title = "Home" };
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Dashboard", Title = "Dashboard", ControllerName = "Home", ActionName = "Index" });
            var configuration = new SiteMapNode { SystemName = "Configuration", Title = "Configuration" };
            configuration.ChildNodes.Add(new SiteMapNode { SystemName = "Local plugins", Title = "Local plugins", ControllerName = "Plugin", ActionName = "List" });
            root.ChildNodes.Add(configuration);
            root.ChildNodes.Add(new SiteMapNode { SystemName = "System warnings", Title = "System warnings", ControllerName = "Common", ActionName = "Warnings" });
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Third party plugins", Title = "Plugins" });
            foreach (var plugin in _pluginService.GetPlugins<IAdminMenuPlugin>())
                await plugin.ManageSiteMapAsync(root);
            return View("~/Areas/Admin/Views/Shared/Components/AdminMenu/Default.cshtml", root);
        }
    }
}
