/*
 * Adds the plugin's admin menu branch whenever the admin menu is built. HandleEventAsync leaves
 * the menu untouched when there is no root item or the current user lacks the plugin's manage
 * permission. Otherwise it finds or creates a top-level "Company" node and adds a localized plugin
 * entry under it. It then re-sorts that node's children by title and hangs five localized links
 * off the plugin entry: configuration, campaign list, email log, unsubscribers and email
 * redirects.
 */
using Nop.Core;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure
{
    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IWorkContext _workContext;

        public AdminMenuCreatedEventConsumer(ILocalizationService localizationService,
            IPermissionService permissionService,
            IWorkContext workContext)           
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _workContext = workContext;
        }

        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // A null root leaves nowhere to attach the items, so nothing is added.
            if (eventMessage.RootMenuItem == null)
                return;

            // Without the permission the whole branch is left out of the menu.
            if (!await _permissionService.AuthorizeAsync(SmartCampaignPermissionProvider.ManagePlugin))
                return;

            var rootNode = eventMessage.RootMenuItem;

            // Matching on SystemName "Company" (ordinal, case-sensitive) lets the branch join an
            // existing node instead of adding a second one with the same name.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Company");
            if (companyNode == null)
            {
                companyNode = new AdminMenuItem
                {
                    Visible = true,
                    SystemName = "Company",
                    Title = "Company",
                    IconClass = "far fa-dot-circle"
                };
                rootNode.ChildNodes.Add(companyNode);
            }

            var pluginMenuItem = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaigns.Menu"),
                Visible = true,
                SystemName = "SmartCampaigns",
                IconClass = "fa fa-microphone-alt",
            };

            companyNode.ChildNodes.Add(pluginMenuItem);
            // The sort replaces the list with a new one ordered by localized title, so the plugin
            // entry's position depends on the current language. pluginMenuItem still refers to the
            // same object, so the children added below land under it.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            // Child links are added in a fixed order and are not sorted: configuration, campaigns,
            // email log, unsubscribers, then email redirects.
            var childNode1 = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaigns.Configuration"),
                Url = "/Admin/SmartCampaignSettings/Configure",
                Visible = true,
                SystemName = "Smart.Campaign.Configuration",
                IconClass = "far fa-dot-circle"
            };
            pluginMenuItem.ChildNodes.Add(childNode1);

            var childNode2 = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaign.SmartCampaigns"),
                Url = "/Admin/SmartCampaign/List",
                Visible = true,
                SystemName = "Smart.Campaign.SmartCampaigns",
                IconClass = "far fa-dot-circle"
            };
            pluginMenuItem.ChildNodes.Add(childNode2);

            var childNode3 = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaign.EmailLogs"),
                Url = "/Admin/SmartCampaign/EmailLog",
                Visible = true,
                SystemName = "Smart.Campaign.EmailLog",
                IconClass = "far fa-dot-circle"
            };
            pluginMenuItem.ChildNodes.Add(childNode3);

            // This item and the next use SystemNames without the "Smart.Campaign." prefix carried
            // by the earlier children.
            var childNode4 = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaign.Unsubscribers"),
                Url = "/Admin/SmartCampaignUnsubscriberAdmin/List",
                Visible = true,
                SystemName = "Unsubscribers",
                IconClass = "far fa-dot-circle"
            };
            pluginMenuItem.ChildNodes.Add(childNode4);

            var childNode5 = new AdminMenuItem
            {
                Title = await _localizationService.GetResourceAsync("SmartCampaign.EmailRedirect"),
                Url = "/Admin/SmartCampaignEmailRedirectAdmin/List",
                Visible = true,
                SystemName = "Email.Redirect",
                IconClass = "far fa-dot-circle"
            };
            pluginMenuItem.ChildNodes.Add(childNode5);
        }
    }
}
