/*
 * Serves public storefront pages for sticker records: a product carousel, a paged virtual category
 * page, and a partial view holding that category's product list. Each action first fetches the
 * sticker record by system name or id and returns a not-found result when it is missing. It then
 * passes the record to the processing service or the block model factory. The view path is built
 * from shared default names and resolved against the theme. Debug logging is switched on or off
 * once, from the showDebugInfo setting, and gates every log message.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Factories;
using MelveVo.Plugin.Misc.StickerManager.Helpers;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.UI.Paging;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Controllers;

public class StickerManagerController : BasePublicController
{
    private readonly IStickerManagerProcessingService _productReviewer;
    private readonly IStickerBlockModelFactory _stickerBlockModelFactory;
    private readonly IProductModelFactory _productModelFactory;
    private readonly IWebHelper _webHelper;
    private readonly IStickerManagerService _stickerService;
    private readonly IWorkContext _workContext;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IStoreContext _storeContext;
    private readonly StickerManagerSettings _stickerSettings;
    private readonly AllaVex _logger;
    /// <summary>
    /// Copied from settings when the controller is built, so later changes to the settings object
    /// are not seen by this instance.
    /// </summary>
    private bool _enableLogging;

    public StickerManagerController(
        IStickerManagerProcessingService stickerManagerProcessingService,
        IStickerBlockModelFactory stickerBlockModelFactory,
        IProductModelFactory productModelFactory,
        IWebHelper webHelper,
        IStickerManagerService stickerService,
        IWorkContext workContext,
        IGenericAttributeService genericAttributeService,
        IStoreContext storeContext,
        StickerManagerSettings stickerSettings)
    {
        _productReviewer = stickerManagerProcessingService;
        _stickerBlockModelFactory = stickerBlockModelFactory;
        _productModelFactory = productModelFactory;
        _webHelper = webHelper;
        _stickerService = stickerService;
        _workContext = workContext;
        _genericAttributeService = genericAttributeService;
        _storeContext = storeContext;
        _stickerSettings = stickerSettings;

        _enableLogging = _stickerSettings.showDebugInfo;
        // The logger is created here rather than injected, and it receives the same flag.
        _logger = new AllaVex(_enableLogging);
    }

    /// <summary>
    /// Returns without logging when the flag is off.
    /// </summary>
    private async Task LogMessageIfEnabledAsync(string message)
    {
        if (!_enableLogging)
            return;

        await _logger.LogMessageAsync(message);
    }




    /// <summary>
    /// Products Carousel
    /// </summary>
    /// <param name="systemName"></param>
    /// <returns></returns>
    public async Task<IActionResult> Content_JCarouse(string systemName)
    {
        var record = await _stickerService.GetStickerRecordBySystemNameAsync(systemName);
        if (record is null)
        {
            return InvokeHttp404();
        }

        var model = new CarouselModel
        {
            CarouselName = systemName
        };

        // Page index 0 with a page size of int.MaxValue loads every matching product for the
        // current store in one page, sorted by position, so the carousel has no paging.
        IPagedList<Product> products = await _productReviewer
             .GetAllProductsByStickerSystemNameAsync(record, await _storeContext.GetCurrentStoreAsync(), ProductSortingEnum.Position, 0, int.MaxValue);

        model.CustomProductModels = await _productModelFactory
            .PrepareProductOverviewModelsAsync(products);

        // This outer check skips building the interpolated message and counting the products when
        // logging is off, even though the helper checks the flag again.
        if (_enableLogging)
        {
            // Logs the raw product count next to the prepared model count so the two can be
            // compared.
            await LogMessageIfEnabledAsync(
                    $"Sticker SystemName: {systemName}, " +
                    $"Products Loaded from Product Reviewer: {products.Count()}, " +
                    $"Products Loaded to View : {model.CustomProductModels.Count()}");
        }

        // The view name constant and the extension are joined first, then resolved through the
        // theme helper.
        var path = await ResolveViewPathHelper.GetThemesPathAsync($"{StickerManagerSharedDefaults.PublicLayoutsCarouselView}{StickerManagerSharedDefaults.DefaultViewExtenstion}");

        return View(path, model);
    }



    /// <summary>
    /// Virtual products list
    /// </summary>
    /// <param name="systemName"></param>
    /// <param name="command"></param>
    /// <returns></returns>
    public async Task<IActionResult> VirtualCategory(string systemName, CatalogProductsCommand command)
    {
        var record = await _stickerService.GetStickerRecordBySystemNameAsync(systemName);
        if (record is null)
        {
            return InvokeHttp404();
        }

        if (_enableLogging)
        {
            await LogMessageIfEnabledAsync($"Sticker Found, Preparing VirtualCategoryModel for {systemName}");
        }

        // Save continue page attribute
        await _genericAttributeService.SaveAttributeAsync(
            await _workContext.GetCurrentCustomerAsync(),
            NopCustomerDefaults.LastContinueShoppingPageAttribute,
            _webHelper.GetThisPageUrl(false),
            (await _storeContext.GetCurrentStoreAsync()).Id
        );
        // The factory gets a page number of at least 1; for example, a request with PageNumber 0
        // or -3 is treated as page 1.
        if (command.PageNumber <= 0)
            command.PageNumber = 1;

        var model = await _stickerBlockModelFactory.PrepareVirtualCategoryModelAsync(record, command);

        var path = await ResolveViewPathHelper.GetThemesPathAsync($"{StickerManagerSharedDefaults.PublicLayoutsVirtualCategoriesView}{StickerManagerSharedDefaults.DefaultViewExtenstion}");

        return View(path, model);
    }



    /// <summary>
    /// Products for virtual category
    /// </summary>
    /// <param name="stickerRecordId"></param>
    /// <param name="command"></param>
    /// <returns></returns>
    [CheckLanguageSeoCode(ignore: true)]
    public virtual async Task<IActionResult> GetCategoryProducts(int stickerRecordId, CatalogProductsCommand command)
    {
        // Looks the record up by numeric id, unlike the other two actions, which use the system
        // name.
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(stickerRecordId);

        if (stickerRecord == null)
            return NotFound();

        var model = await _stickerBlockModelFactory.PrepareCategoryProductsModelAsync(stickerRecord, command);

        var path = await ResolveViewPathHelper.GetThemesPathAsync($"{StickerManagerSharedDefaults.PublicLayoutsCategoryProductsView}{StickerManagerSharedDefaults.DefaultViewExtenstion}");

        // Rendered as a partial view without the layout, so the result can replace just the
        // product list.
        return PartialView(path, model);
    }

}
