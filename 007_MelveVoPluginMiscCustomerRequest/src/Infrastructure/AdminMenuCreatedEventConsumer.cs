using Nop.Core;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.CustomerRequests.Infrastructure;

/// <summary>
/// Admin menu created event consumer
/// </summary>
public class AdminMenuCreatedEventConsumer(
    ILocalizationService localizationService,
    IPermissionService permissionService,
    IWorkContext workContext) : IConsumer<AdminMenuCreatedEvent>
{
    #region Methods

    /// <summary>
    /// Handle admin menu created event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        if (eventMessage.RootMenuItem is null)
            return;

        if (!await permissionService.AuthorizeAsync(CustomerRequestManagementPermissionProvider.ManageCustomerRequests))
            return;

        var rootMenuItem = eventMessage.RootMenuItem;

        //determine top-level menu item
        var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Third party integrations");

        //create it if not exists
        if (companyNode is null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = "Third party integrations",
                Title = "Third party integrations",
                IconClass = "far fa-dot-circle"
            };

            //add to the tree
            rootMenuItem.ChildNodes.Add(companyNode);
        }

        //plugin menu item
        var pluginMenuItem = new AdminMenuItem()
        {
            Title = await localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Menu"),
            Visible = true,
            SystemName = "CustomerRequests.Menu",
            IconClass = "far fa-circle"
        };

        //add the plugin menu item to the company node
        companyNode.ChildNodes.Add(pluginMenuItem);

        companyNode.ChildNodes = [.. companyNode.ChildNodes.OrderBy(p => p.Title).ToList()];

        //main page menu item
        var mainPageMenuItem = new AdminMenuItem
        {
            Title = await localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Menu.CustomerRequests"),
            Url = "/Admin/CustomerRequestAdmin/List",
            Visible = true,
            SystemName = "CustomerRequests.List",
            IconClass = "far fa-dot-circle"
        };

        //add the main page menu item to the plugin node
        pluginMenuItem.ChildNodes.Add(mainPageMenuItem);

        //Report item
        var reportPageMenuItem = new AdminMenuItem
        {
            Title = await localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Menu.Reports"),
            Url = "/Admin/Report/CustomerRequests",
            Visible = true,
            SystemName = "CustomerRequests.Reports",
            IconClass = "far fa-dot-circle"
        };

        //add the report item to the plugin node
        pluginMenuItem.ChildNodes.Add(reportPageMenuItem);

        //settings page menu item
        var settingsPageMenuItem = new AdminMenuItem
        {
            Title = await localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Menu.Settings"),
            Url = "/Admin/CustomerRequestSettings/Configure",
            Visible = true,
            SystemName = "CustomerRequests.Settings",
            IconClass = "far fa-dot-circle"
        };

        //add the settings page menu item to the plugin node
        pluginMenuItem.ChildNodes.Add(settingsPageMenuItem);

        if (await workContext.GetCurrentVendorAsync() is not null)
        {
            //his own requests
            var myRequestsMenuItem = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Vendors");
            if (myRequestsMenuItem is not null)
            {
                var myRequestsChildren = myRequestsMenuItem.ChildNodes;
                myRequestsChildren.Add(new AdminMenuItem
                {
                    Title = await localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Menu.CustomerRequests"),
                    Url = "/Admin/CustomerRequestAdmin/List",
                    Visible = true,
                    SystemName = "CustomerRequests.List",
                    IconClass = "far fa-dot-circle"
                });
            }
        }
    }
    #endregion
}
