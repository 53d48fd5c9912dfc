/*
 * Renders the customer-request tab in admin on product, category and manufacturer detail pages,
 * and returns empty content to users without the ManageSettings permission. InvokeAsync matches
 * the widget zone and checks that additionalData is the edit model for that zone with a non-zero
 * Id. It then fills a TabContentSearchModel with the entity group, that Id and the id of the
 * page's form, and renders the shared TabContent view from the plugin folder.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests.Components.Admin;

[ViewComponent(Name = "CustomerRequestsAdmin")]
public class CustomerRequestsAdminViewComponent : NopViewComponent
{

	private readonly IPermissionService _permissionService;

	public CustomerRequestsAdminViewComponent(IPermissionService permissionService)
	{
		_permissionService = permissionService;
	}

	/// <summary>
	/// Builds an app-relative view path under the plugin folder named by
	/// CustomerRequestDefaults.SystemName; for "TabContent" the path ends in
	/// Components/TabContent/Default.cshtml.
	/// </summary>
	private string GetAdminViewComponentPath(string viewComponentName)
	{
		return $"~/Plugins/{CustomerRequestDefaults.SystemName}/Areas/Admin/Views/Shared/Components/{viewComponentName}/Default.cshtml";
	}

	public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
	{
		// Check if the user has the necessary permissions
		if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
		{
			return Content("");
		}

		var searchModel = new TabContentSearchModel();

		if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
		{
			if (!(additionalData is ProductModel))
			{
				return Content("");
			}

			int entityId = (additionalData as ProductModel).Id;

			// An Id of 0 leaves no entity to attach requests to, so nothing is rendered.
			if (entityId == 0)
			{
				return Content("");
			}

			searchModel.EntityGroup = CustomerRequestDefaults.ProductEntityGroup;
			searchModel.EntityId = entityId;
			// FormId names the admin page's form element; the category and manufacturer branches
			// each set their own.
			searchModel.FormId = "product-form";
		}
		else if (widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock))
		{
			if (!(additionalData is CategoryModel))
			{
				return Content("");
			}

			int entityId = (additionalData as CategoryModel).Id;

			if (entityId == 0)
			{
				return Content("");
			}

			searchModel.EntityGroup = CustomerRequestDefaults.CategoryEntityGroup;
			searchModel.EntityId = entityId;
			searchModel.FormId = "category-form";
		}
		else if (widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock))
		{
			if (!(additionalData is ManufacturerModel))
			{
				return Content("");
			}

			int entityId = (additionalData as ManufacturerModel).Id;

			if (entityId == 0)
			{
				return Content("");
			}

			searchModel.EntityGroup = CustomerRequestDefaults.ManufacturerEntityGroup;
			searchModel.EntityId = entityId;
			searchModel.FormId = "manufacturer-form";
		}

		// A zone that matches none of the three branches also reaches this line and renders with
		// the search model's default values.
		return View(GetAdminViewComponentPath("TabContent"), searchModel);

	}
}
