/*
 * Decides whether customer request buttons appear in a storefront widget zone, and which buttons.
 * Two product-detail zones render a fixed view straight away. For other zones, InvokeAsync takes a
 * product, category or manufacturer Id from additionalData when the zone carries one of the button
 * prefixes, and reads the Id from the current route when none was found. It then asks
 * ICustomerRequestProcessingService for the button model. Debug logging through AllaVex runs only
 * if showDebugInfo was true when the component was built, and every view path goes through
 * ResolveViewPathHelper.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Helpers;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests.Components;

[ViewComponent(Name = "CustomerRequests")]
public class CustomerRequestsViewComponent : NopViewComponent
{

    #region Private Properties
    private readonly ICustomerRequestProcessingService _customerRequestProcessingService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly CustomerRequestsSettings _customerRequestsSettings;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly AllaVex _allaVex;
    /// <summary>
    /// Copied from showDebugInfo in the constructor, so it keeps that setting as it was when this
    /// instance was created, and it gates all LogAsync calls.
    /// </summary>
    private bool Debu = false;
    #endregion
    #region Ctor
    public CustomerRequestsViewComponent(    ICustomerRequestProcessingService customerRequestProcessingService,
        IShoppingCartService shoppingCartService, 
        IWorkContext workContext, 
        IStoreContext storeContext, 
        CustomerRequestsSettings customerRequestsSettings)
    {
        _customerRequestProcessingService = customerRequestProcessingService;
        _shoppingCartService = shoppingCartService;
        _workContext = workContext;
        _storeContext = storeContext;
        _customerRequestsSettings = customerRequestsSettings;
        Debu = _customerRequestsSettings.showDebugInfo;
        // AllaVex gets the same flag and is built here rather than injected.
        _allaVex = new AllaVex(Debu);
    }

    /// <summary>
    /// Log message.
    /// </summary>
    /// <param name="message"> Text for logging </param>
    private async  Task LogAsync(string message)
    {
        if (Debu)
        {
            await _allaVex.LogMessageAsync(message);
        }

    }
    #endregion

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Check if the plugin is enabled
        if (!_customerRequestsSettings.Enabled)
        {
            return Content("");
        }


        // The prefix matching below calls StartsWith on the zone, so a null or blank zone is
        // turned away first.
        if (string.IsNullOrWhiteSpace(widgetZone))
        {
            return Content("");
        }



        if (Debu)
        {
            await LogAsync($"{nameof(InvokeAsync)}: WidgetZone: {widgetZone}");
        }


        // These two zones render the button view without a model and skip all Id resolution; the
        // first uses the below-full-description view, the second the off-canvas one.
        switch (widgetZone)
        {
            case DefaultValueProduct.PRODUCT_DETAILS_BELOW_FULL_DESCRIPTION_ZONE:
                widgetZone = await ResolveViewPathHelper.GetThemesPathAsync(DefaultValueProduct.RENDER_CUSTOM_REQUEST_BUTTON_VIEW_PATH);
                return View(widgetZone);
            case DefaultValueProduct.PRODUCT_DETAILS_BELOW_RELATED_PRODUCTS_ZONE:
                widgetZone = await ResolveViewPathHelper.GetThemesPathAsync(DefaultValueProduct.RENDER_CUSTOM_REQUEST_BUTTON_VIEW_PATH_OFF_CANVAS);
                return View(widgetZone);
            }




        int productId = 0;
        int categoryId = 0;
        int manufacturerId = 0;

        // Box and details button zones accept either a boxed int or a storefront product model.
        // The type checks exclude each other, so at most one assignment happens; for example, a
        // ProductOverviewModel with Id 15 gives productId 15.
        if (widgetZone.StartsWith(DefaultValueCustomerRequestButton.PRODUCT_BOX_BUTTON_PREFIX) 
            || widgetZone.StartsWith(DefaultValueCustomerRequestButton.PRODUCT_DETAILS_BUTTON_PREFIX))
        {
            try
            {
                if (additionalData != null)
                {
                    if (additionalData is int)
                    {
                        productId = (int)additionalData;
                    }
                    if (additionalData is ProductOverviewModel)
                    {
                        productId = (additionalData as ProductOverviewModel).Id;
                    }
                    if (additionalData is ProductDetailsModel)
                    {
                        productId = (additionalData as ProductDetailsModel).Id;
                    }
                }
            }
            catch
            {
                productId = 0;
            }
        }




        // Category header zones accept a boxed int or a CategoryModel.
        if (widgetZone.StartsWith(DefaultValueCustomerRequestButton.CATEGORY_HEADER_BUTTON_PREFIX))
        {
            try
            {
                if (additionalData != null)
                {
                    if (additionalData is int)
                    {
                        categoryId = (int)additionalData;
                    }
                    if (additionalData is CategoryModel)
                    {
                        categoryId = (additionalData as CategoryModel).Id;
                    }
                }
            }
            catch
            {
                categoryId = 0;
            }
        }



        // Manufacturer header zones accept a boxed int or a ManufacturerModel.
        if (widgetZone.StartsWith(DefaultValueCustomerRequestButton.MANUFACTURER_HEADER_BUTTON_PREFIX))
        {
            try
            {
                if (additionalData != null)
                {
                    if (additionalData is int)
                    {
                        manufacturerId = (int)additionalData;
                    }
                    if (additionalData is ManufacturerModel)
                    {
                        manufacturerId = (additionalData as ManufacturerModel).Id;
                    }
                }
            }
            catch
            {
                manufacturerId = 0;
            }
        }

        if (Debu)
        {
            await LogAsync($"{nameof(InvokeAsync)}: Product: {productId}, Category: {categoryId}, Manufacturer: {manufacturerId}");
        }
        // No Id came from additionalData, so the current route is read instead, since product
        // details, category and manufacturer pages carry their Id in route values.
        if (productId == 0 && categoryId == 0 && manufacturerId == 0)
        {
            var routeData = ViewContext.RouteData;
            string controller = "";
            string action = "";
            try
            {
                // A missing key gives null, which the check below treats as no route; a value that
                // is not a string makes the cast throw, which ends in empty content.
                controller = (string)routeData.Values["controller"];
                action = (string)routeData.Values["action"];
            }
            catch
            {
                return Content("");
            }

            if (string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
            {
                return Content("");
            }

            if (Debu)
            {
                await LogAsync($"{nameof(InvokeAsync)}: Controller: {controller}, Action: {action}");
            }

            // On catalog pages, the route values are populated with the entity id
            if (!string.IsNullOrEmpty(controller) && !string.IsNullOrEmpty(action))
            {
                if (controller.Equals("Product", System.StringComparison.InvariantCultureIgnoreCase) && action.Equals("ProductDetails", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0 and parses a string such as
                        // "42" into 42; a non-numeric value throws and productId is reset to 0.
                        productId = Convert.ToInt32(routeData.Values["productId"]);
                    }
                    catch
                    {
                        productId = 0;
                    }

                }

                if (controller.Equals("Catalog", System.StringComparison.InvariantCultureIgnoreCase) && action.Equals("Category", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        categoryId = Convert.ToInt32(routeData.Values["categoryId"]);
                    }
                    catch
                    {
                        categoryId = 0;
                    }
                }


                if (controller.Equals("Catalog", System.StringComparison.InvariantCultureIgnoreCase) && action.Equals("Manufacturer", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        manufacturerId = Convert.ToInt32(routeData.Values["manufacturerId"]);
                    }
                    catch
                    {
                        manufacturerId = 0;
                    }
                }

            }



            // The before-cart-form zone is kept only on the ShoppingCart controller, compared
            // case-sensitively, and only when the current customer's cart in the current store has
            // items.
            if (widgetZone.StartsWith(DefaultValueCustomerRequestButton.BEFORE_SHOPPING_CART_FORM))
            {
                if (string.IsNullOrEmpty(controller) || !controller.Equals("ShoppingCart"))
                {
                    return Content("");
                }
                var shoppingCart = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), shoppingCartType: ShoppingCartType.ShoppingCart, (await _storeContext.GetCurrentStoreAsync()).Id);
                if (!shoppingCart.Any())
                {
                    return Content("");
                }




            }


        }

        // The cart zone is the one case allowed through with all three Ids at 0; every other zone
        // needs at least one Id.
        if (productId == 0 && categoryId == 0 && manufacturerId == 0 && !widgetZone.StartsWith(DefaultValueCustomerRequestButton.BEFORE_SHOPPING_CART_FORM))
        {
            return Content("");
        }


        // The service receives the zone as well as the Ids, and an empty result means no button
        // applies here.
        var model = await _customerRequestProcessingService.GetCustomerRequestButtonModelAsync(productId, categoryId, manufacturerId, widgetZone);
        if (Debu)
        {
            await LogAsync($"{nameof(InvokeAsync)}: Model: {productId}, {categoryId}, {manufacturerId}, {widgetZone}, Count =" + model.Count());
        }
        // Check if buttons are available
        if (!model.Any())
        {
            return Content("");
        }

        // The shared buttons view path goes through ResolveViewPathHelper, like the fixed-zone
        // views above.
        widgetZone = await ResolveViewPathHelper.GetThemesPathAsync(DefaultValueCommon.RENDER_CUSTOM_REQUEST_BUTTONS_VIEW_PATH);
        return View(widgetZone, model);
        
    }

  
}
