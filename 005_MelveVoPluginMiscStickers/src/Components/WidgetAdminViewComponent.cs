using MelveVo.Plugin.Misc.Stickers.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Misc.Stickers.Components
{
    /// <summary>
    /// The stickers tab of the admin product, category and manufacturer pages
    /// </summary>
    [ViewComponent(Name = "WidgetAdmin")]
    public class WidgetAdminViewComponent : NopViewComponent
    {
        private readonly IPermissionService _permissionService;

        public WidgetAdminViewComponent(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        public IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return Content("");

            var model = additionalData switch
            {
                ProductModel product => new TabContentModel { EntityGroup = Core.LibGlobalData.EntityGroupProductsQ, EntityId = product.Id },
                CategoryModel category => new TabContentModel { EntityGroup = Core.LibGlobalData.EntityGroupCategoriesQ, EntityId = category.Id },
                ManufacturerModel manufacturer => new TabContentModel { EntityGroup = Core.LibGlobalData.EntityGroupManufacturersQ, EntityId = manufacturer.Id },
                _ => null
            };
            if (model == null || model.EntityId == 0)
                return Content("");

            model.FormId = model.EntityGroup.ToLower() + Core.LibGlobalData.PageDefaultSearchModeForm;
            return View("~/Plugins/Misc.Stickers/Views/WidgetAdmin.cshtml", model);
        }
    }
}
