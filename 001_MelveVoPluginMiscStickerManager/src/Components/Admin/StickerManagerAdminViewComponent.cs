/*
 * Renders the sticker tab inside the admin product, category and manufacturer edit pages.
 * InvokeAsync first requires the ManageSettings permission. It then reads the entity id from the
 * model passed for the widget zone and fills a TabContentSearchModel with the entity group, the id
 * and a zone-specific form id. Finally it returns the TabContent view found through GetViewPath.
 * An unauthorised user, a missing or mismatched model, or an id of zero gets empty content instead
 * of the tab.
 */
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Components.Admin
{
    /// <summary>
    /// Views and widget registration invoke this component by the Name given here, not by the class
    /// name.
    /// </summary>
    [ViewComponent(Name = "StickerManagerAdmin")]
    public class StickerManagerAdminViewComponent : NopViewComponent
    {
        private readonly IPermissionService _permissionService;

        public StickerManagerAdminViewComponent(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        private string GetViewPath(string viewName)
        {
            // For viewName "TabContent" this yields PluginLog.Folder followed by
            // "Areas/Admin/Views/TabContent.cshtml", so Folder must end with a path separator for
            // the path to join correctly.
            return PluginLog.Folder + "Areas/Admin/Views/" + viewName + ".cshtml";
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            {
                return Content("");
            }

            var tabContentSearchModel = new TabContentSearchModel();

            // widgetZone must not be null, since Equals is called on it directly.
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
            {
                var productModel = additionalData as ProductModel;

                if (productModel == null)
                {
                    return Content("");
                }

                var productId = productModel.Id;

                // An id of zero gives no tab, so stickers are only offered for an entity that
                // already has an id.
                if (productId == 0)
                {
                    return Content("");
                }

                tabContentSearchModel.EntityGroup = StickerManagerEntityGroup.Product;
                tabContentSearchModel.EntityId = productId;
                tabContentSearchModel.FormId = "stickers-form";
            }
            else if (widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock))
            {
                var categoryModel = additionalData as CategoryModel;

                if (categoryModel == null)
                {
                    return Content("");
                }

                var categoryId = categoryModel.Id;

                if (categoryId == 0)
                {
                    return Content("");
                }

                tabContentSearchModel.EntityGroup = StickerManagerEntityGroup.Category;
                tabContentSearchModel.EntityId = categoryId;
                tabContentSearchModel.FormId = "stickers-category-form";
            }
            else if (widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock))
            {
                var manufacturerModel = additionalData as ManufacturerModel;

                if (manufacturerModel == null)
                {
                    return Content("");
                }

                var manufacturerId = manufacturerModel.Id;

                if (manufacturerId == 0)
                {
                    return Content("");
                }

                tabContentSearchModel.EntityGroup = StickerManagerEntityGroup.Manufacturer;
                tabContentSearchModel.EntityId = manufacturerId;
                tabContentSearchModel.FormId = "stickers-manufacturer-form";
            }    

            // A zone matching none of the three branches still renders the view, with the search
            // model left at its defaults.
            return View(GetViewPath("TabContent"), tabContentSearchModel);
        }
    }
}
