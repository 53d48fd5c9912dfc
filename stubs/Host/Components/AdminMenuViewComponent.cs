// Host stand-in: the admin menu, built from the host's root nodes and every installed menu plugin.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Nop.Web.Areas.Admin.Components
{
    /// <summary>
    /// The menu tree here is a fixed handful of nodes built in code, far fewer than the nodes of
    /// nopCommerce's admin menu.
    /// </summary>
    public class AdminMenuViewComponent : ViewComponent
    {
        private readonly IPluginService _pluginService;
        private readonly Nop.Services.Events.IEventPublisher _eventPublisher;

        public AdminMenuViewComponent(IPluginService pluginService, Nop.Services.Events.IEventPublisher eventPublisher)
        {
            _pluginService = pluginService;
            _eventPublisher = eventPublisher;
        }

        private static SiteMapNode ToNode(AdminMenuItem item) => new()
        {
            SystemName = item.SystemName, Title = item.Title, Url = item.Url, IconClass = item.IconClass, Visible = item.Visible,
            ChildNodes = item.ChildNodes.Select(ToNode).ToList()
        };

        public async Task<IViewComponentResult> InvokeAsync()
        {
            var root = new SiteMapNode { SystemName = "Home", Title = "Home" };
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Dashboard", Title = "Dashboard", ControllerName = "Home", ActionName = "Index" });
            var configuration = new SiteMapNode { SystemName = "Configuration", Title = "Configuration" };
            configuration.ChildNodes.Add(new SiteMapNode { SystemName = "Local plugins", Title = "Local plugins", ControllerName = "Plugin", ActionName = "List" });
            configuration.ChildNodes.Add(new SiteMapNode { SystemName = "Schedule tasks", Title = "Schedule tasks", ControllerName = "ScheduleTask", ActionName = "List" });
            root.ChildNodes.Add(configuration);
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Discounts", Title = "Discounts", ControllerName = "Discount", ActionName = "List" });
            root.ChildNodes.Add(new SiteMapNode { SystemName = "System warnings", Title = "System warnings", ControllerName = "Common", ActionName = "Warnings" });
            root.ChildNodes.Add(new SiteMapNode { SystemName = "Third party plugins", Title = "Plugins" });
            foreach (var plugin in _pluginService.GetPlugins<IAdminMenuPlugin>())
                await plugin.ManageSiteMapAsync(root);
            var menu = new AdminMenuItem { SystemName = "Home", Title = "Home" };
            await _eventPublisher.PublishAsync(new Nop.Web.Framework.Events.AdminMenuCreatedEvent(menu));
            foreach (var item in menu.ChildNodes)
                root.ChildNodes.Add(ToNode(item));
            return View("~/Areas/Admin/Views/Shared/Components/AdminMenu/Default.cshtml", root);
        }
    }
}
