/*
 * Renders an article tab inside the admin edit pages for products, categories, manufacturers and
 * customers. Invoke first checks the article management permission. It then matches the widget
 * zone against four detail-page zones and reads the edited entity's Id from additionalData. From
 * these it fills a TabContentModel with a group key, that Id and the id of the host page's HTML
 * form, and renders it from the plugin's Widget view folder. A failed permission, type or Id check
 * returns empty content, so the host page shows no tab. A zone that matches none of the four still
 * renders the view, with an unfilled model.
 */
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Security;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.Articles.Areas.Admin.Components
{
    /// <summary>
    /// The registered name "ArticleAdmin" is what callers use to invoke this component, not the
    /// class name.
    /// </summary>
    [ViewComponent(Name = "ArticleAdmin")]
    public class ArticleAdminViewComponent : NopViewComponent
    {
        /// <summary>
        /// Read only by the permission check at the start of Invoke.
        /// </summary>
        private readonly IPermissionService                _permissionService;

        public ArticleAdminViewComponent(   IPermissionService      permissionService)
        {
            _permissionService                  = permissionService;
        }

        /// <summary>
        /// Get view path
        /// </summary>
        /// <param name="viewname"></param>
        /// <returns>Returns view path</returns>
        private string ViewPath(string viewname)
        {
            // For example, "ArticleAdminTabContent" becomes
            // ~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/Widget/ArticleAdminTabContent.cshtml.
            return  $"~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/Widget/{viewname}.cshtml";
        }

        /// <summary>
        /// Render widget core
        /// </summary>
        public IViewComponentResult Invoke(string widgetZone, object additionalData = null)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return Content("");

            // Keeps its default values unless one of the four zone branches below fills it.
            var model                               = new TabContentModel();

            
            //product details page
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
            {
                // The as cast yields null both for a null argument and for any other type, so the
                // single null check covers both cases.
                var productModel = additionalData as Nop.Web.Areas.Admin.Models.Catalog.ProductModel;
                if (productModel == null)
                    return Content("");
                var productId = ((Nop.Web.Areas.Admin.Models.Catalog.ProductModel)additionalData).Id;
                // An Id of 0 is treated as having no entity to attach articles to, so the tab is
                // hidden.
                if (productId == 0)
                    return Content("");
                // The group key, entity Id and form id are passed to the tab view; FormId names
                // the host page's form for that entity type.
                model.EntityGroup           = "p.productid";
                model.EntityId              = productId;
                model.FormId                = "product-form";
            }
            //category details page
            else if (widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock))
            {
                // The is test is also false when additionalData is null, so the cast on the next
                // line cannot fail.
                if (!(additionalData is Nop.Web.Areas.Admin.Models.Catalog.CategoryModel))
                    return Content("");
                var categoryId = ((Nop.Web.Areas.Admin.Models.Catalog.CategoryModel)additionalData).Id;
                if (categoryId == 0)
                    return Content("");

                model.EntityGroup           = "c.categoryid";
                model.EntityId              = categoryId;
                model.FormId                = "category-form";
            }
            //manufacturer details page
            else if (widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock))
            {
                if (!(additionalData is Nop.Web.Areas.Admin.Models.Catalog.ManufacturerModel))
                    return Content("");
                var manufacturerId = ((Nop.Web.Areas.Admin.Models.Catalog.ManufacturerModel)additionalData).Id;
                if (manufacturerId == 0)
                    return Content("");

                // The manufacturer group key carries the "p." prefix exactly as written here.
                model.EntityGroup           = "p.manufacturerid";
                model.EntityId              = manufacturerId;
                model.FormId                = "manufacturer-form";
            }
            //customer details page
            else if (widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock))
            {
                if (!(additionalData is Nop.Web.Areas.Admin.Models.Customers.CustomerModel))
                    return Content("");
                var customerId = ((Nop.Web.Areas.Admin.Models.Customers.CustomerModel)additionalData).Id;
                if (customerId == 0)
                    return Content("");

                // Unlike the other three branches, the customer group key is the widget zone name
                // itself.
                model.EntityGroup           = AdminWidgetZones.CustomerDetailsBlock;
                model.EntityId              = customerId;
                model.FormId                = "customer-form";
            }

            return View(ViewPath("ArticleAdminTabContent"), model);
        }
    }
}
