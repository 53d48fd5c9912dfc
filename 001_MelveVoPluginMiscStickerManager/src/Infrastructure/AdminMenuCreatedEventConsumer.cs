/*
 * Adds the sticker manager entries to the admin menu each time the menu is built. When an
 * AdminMenuCreatedEvent arrives with a root menu and the current user holds the ManageStickerType
 * permission, it finds or creates a top-level parent node. It then hangs a localized navigation
 * node under that parent and two link items under the navigation node.
 */
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.StickerManager.Infrastructure;

/// <summary>
/// Represents plugin event consumer on admin menu created
/// </summary>
public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="localizationService">Localization service</param>
    /// <param name="permissionService">Permission service</param>
    public AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    /// <summary>
    /// Handle event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // Without a root node there is nothing to attach to, so the handler adds nothing.
        if (eventMessage.RootMenuItem == null)
            return;

        //check access
        if (!await _permissionService.AuthorizeAsync(StickerManagerPermissionProvider.StickerManagerPermission.ManageStickerType))
            return;

        var rootMenuItem = eventMessage.RootMenuItem;

        //plugin menu item
        var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Elearning");
        // The lookup matches the SystemName "Elearning", but a node created here gets
        // StickerManagerDefaults.Menu.Complete as both SystemName and Title.
        if (companyNode == null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = StickerManagerDefaults.Menu.Complete,
                Title = StickerManagerDefaults.Menu.Complete,
                IconClass = "far fa-dot-circle",
            };

            rootMenuItem.ChildNodes.Add(companyNode);
        }

        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("MelveVo.StickerManager.Admin.Nav"),
            Visible = true,
            SystemName = $"{StickerManagerDefaults.Menu.Complete}.Nav",
            IconClass = "far fa-dot-circle"
        };

        companyNode.ChildNodes.Add(pluginMenuItem);
        // This re-sorts the parent's children by their localized Title, so where the plugin entry
        // lands depends on the current language, and the parent's list is replaced by a new one.
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        //sticker type menu item
        var stickerTypeMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("MelveVo.StickerManager.Admin.Sticker"),
            Url = StickerPluginConstant.Plugin_Menu_URL_StickerManagement,
            Visible = true,
            SystemName = $"{StickerManagerDefaults.Menu.Complete}.Stickertype",
            IconClass = "far fa-circle",
        };

        // The navigation node is already attached to the parent, so adding children to it
        // afterwards still shows them in the menu.
        pluginMenuItem.ChildNodes.Add(stickerTypeMenuItem);

        // This item links to the sticker settings page and is listed after the sticker type item,
        // since these children are not sorted.
        var imageUploadMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("MelveVo.StickerManager.Admin.Stick"),
            Url = StickerPluginConstant.Plugin_Menu_URL_StickerSettings,
            Visible = true,
            SystemName = $"{StickerManagerDefaults.Menu.Complete}.Imageuploader",
            IconClass = "far fa-circle",
        };

        pluginMenuItem.ChildNodes.Add(imageUploadMenuItem);
    }
}
