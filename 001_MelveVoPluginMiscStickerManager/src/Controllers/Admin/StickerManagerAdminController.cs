/*
 * Serves the admin pages and AJAX endpoints for stickers. It creates, edits and deletes sticker
 * records and links each sticker to products, categories, manufacturers, display conditions, a
 * gallery picture, stores and customer roles. Every public action first checks the ManageSettings
 * permission, then uses IStickerManagerService to persist data and IStickerModelFactory to build
 * page, popup and grid models. Grid endpoints return JSON, while pages and popups render views
 * from the plugin's Views/Admin/StickerManagerAdmin folder. A sticker save runs in a fixed order:
 * insert or update the record, then write store mappings, ACL and localized values against it,
 * then update it again. Popups tell the opener to reload through ViewBag.RefreshPage.
 */
using MelveVo.Plugin.Misc.StickerManager.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;
using MelveVo.Plugin.Misc.StickerManager.Services;
using AutoMapper;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Security;
using System.Linq.Expressions;
using LinqToDB;
using MelveVo.Plugin.Misc.StickerManager.Extensions;
using Nop.Data.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Discounts;
using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Misc.StickerManager.Controllers.Admin;

public class StickerManagerAdminController : BaseAdminController
{
	#region Fields

    private readonly IStickerModelFactory _stickerModelFactory;
    private readonly ICategoryModelFactory _categoryModelFactory;
    private readonly StickerManagerSettings _stickersSettings;
    private readonly IStickerManagerService _stickerService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ICustomerService _customerService;
    private readonly ICustomerActivityService _customerActivityService;
    private readonly Nop.Services.Catalog.IProductService _productService;
    private readonly IPermissionService _permissionService;
    private readonly IAclService _aclService;
    private readonly IStoreService _storeService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly Nop.Services.Catalog.ISpecificationAttributeService _specificationAttributeService;
    private readonly IPictureService _pictureService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly IDiscountService _discountService;
    private readonly INopFileProvider _fileProvider;
    private readonly Nop.Services.Logging.ILogger _logger;
    /// <summary>
    /// Created by the controller rather than injected. Its IsRegisted and IsExpired flags cap how
    /// many stickers and product links can be created and choose which warning the pages show.
    /// </summary>
    private readonly TestDataPlugin _testDataPlugin;
    /// <summary>
    /// Built with the debug flag. LogAsync only sends messages here when that flag is on.
    /// </summary>
    private readonly AllaVex _allaVex;
    /// <summary>
    /// Read once from the settings when the controller is constructed, so each request uses the
    /// value current at that moment.
    /// </summary>
    private bool _showDebugInfo;

    #endregion Fields

	#region Ctor

    public StickerManagerAdminController(IStickerModelFactory stickerModelFactory,
            ICategoryModelFactory categoryModelFactory,
            StickerManagerSettings stickersSettings,
            IStickerManagerService stickerService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ICustomerService customerService,
            ICustomerActivityService customerActivityService,
            Nop.Services.Catalog.IProductService productService,
            IPermissionService permissionService,
            IAclService aclService,
            IStoreService storeService,
            IStoreMappingService storeMappingService,
            Nop.Services.Catalog.ISpecificationAttributeService specificationAttributeService,
            IPictureService pictureService,
            ILocalizedEntityService localizedEntityService,
            IDiscountService discountService,
            INopFileProvider nopFileProvider,
            Nop.Services.Logging.ILogger logger)
	{
		_stickerModelFactory = stickerModelFactory;
        _categoryModelFactory = categoryModelFactory;
        _stickersSettings = stickersSettings;
        _stickerService = stickerService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _customerService = customerService;
        _customerActivityService = customerActivityService;
        _productService = productService;
        _aclService = aclService;
        _permissionService = permissionService;
        _storeService = storeService;
        _storeMappingService = storeMappingService;
        _specificationAttributeService = specificationAttributeService;
        _pictureService = pictureService;
        _localizedEntityService = localizedEntityService;
        _discountService = discountService;
        _fileProvider = nopFileProvider;
        _logger = logger;

        // A new instance per controller instance, so its state is read fresh for every request
        // that creates the controller.
        _testDataPlugin = new TestDataPlugin();
        _showDebugInfo = _stickersSettings.showDebugInfo;
        _allaVex = new AllaVex(_showDebugInfo);
	}

    #endregion

    #region Utility

    /// <summary>
    /// Does nothing unless debug info is enabled, so callers can log unconditionally.
    /// </summary>
    private async Task LogAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _allaVex.LogMessageAsync(message);
        }
    }

    private void DisplaySuccessNotification(string message, bool encode = true)
    {
        _notificationService.SuccessNotification(message, encode);
    }

    private void DisplayErrorNotification(string message, bool encode = true)
    {
        _notificationService.ErrorNotification(message, encode);
    }

    /// <summary>
    /// For each locale entry in the model, saves seven localized properties of the record under
    /// that entry's LanguageId. Callers run it after the record is inserted or updated, so the
    /// values attach to an existing record with its Id.
    /// </summary>
    private async Task UpdateLocalesAsync(StickerRecord stickerRecord, StickerRecordModel model)
    {
        foreach (var local in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.Name,
                local.Name,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.Description,
                local.Description,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.MetaKeywords,
                local.MetaKeywords,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.MetaDescription,
                local.MetaDescription,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.MetaTitle,
                local.MetaTitle,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.TopMenuName,
                local.TopMenuName,
                local.LanguageId);

            await _localizedEntityService.SaveLocalizedValueAsync(stickerRecord,
                x => x.TextMessage,
                local.TextMessage,
                local.LanguageId);
        }
    }

    /// <summary>
    /// Syncs store mappings with the selection. LimitedToStores becomes true only when at least one
    /// store is selected. Every existing store is then visited: a selected store without a mapping
    /// gets one, and an unselected store with a mapping loses it. Example: existing mappings {1,2}
    /// and selection {2,3} insert 3, delete 1 and keep 2. Selected ids that match no store are
    /// ignored. The flag is only set on the entity here; the caller's later
    /// UpdateStickerRecordAsync persists it.
    /// </summary>
    private async Task SaveStoreMappingsAsync(StickerRecord stickerRecord, StickerRecordModel model)
    {
        stickerRecord.LimitedToStores = model.SelectedStoreIds.Any();

        var existingStoreMappings = await _storeMappingService.GetStoreMappingsAsync(stickerRecord);
        var allStores = await _storeService.GetAllStoresAsync();
        foreach (var store in allStores)
        {
            if (model.SelectedStoreIds.Contains(store.Id))
            {
                //new store
                if (existingStoreMappings.Count(sm => sm.StoreId == store.Id) == 0)
                    await _storeMappingService.InsertStoreMappingAsync(stickerRecord, store.Id);
            }
            else
            {
                //remove store
                var storeMappingToDelete = existingStoreMappings.FirstOrDefault(sm => sm.StoreId == store.Id);
                if (storeMappingToDelete != null)
                    await _storeMappingService.DeleteStoreMappingAsync(storeMappingToDelete);
            }
        }
    }

    /// <summary>
    /// Same sync pattern as SaveStoreMappingsAsync, applied to customer roles and ACL records.
    /// SubjectToAcl is true only when some role is selected, and the caller's later update saves
    /// the flag.
    /// </summary>
    private async Task SaveAclAsync(StickerRecord stickerRecord, StickerRecordModel model)
    {
        stickerRecord.SubjectToAcl = model.SelectedCustomerRoleIds.Any();

        var existingAclRecords = await _aclService.GetAclRecordsAsync(stickerRecord);
        // Passes true so hidden roles are included, letting their ACL records be added or removed
        // too.
        var allCustomerRoles = await _customerService.GetAllCustomerRolesAsync(true);
        foreach (var customerRole in allCustomerRoles)
        {
            if (model.SelectedCustomerRoleIds.Contains(customerRole.Id))
            {
                //new role
                if (existingAclRecords.Count(acl => acl.CustomerRoleId == customerRole.Id) == 0)
                    await _aclService.InsertAclRecordAsync(stickerRecord, customerRole.Id);
            }
            else
            {
                //remove role
                var aclRecordToDelete = existingAclRecords.FirstOrDefault(acl => acl.CustomerRoleId == customerRole.Id);
                if (aclRecordToDelete != null)
                    await _aclService.DeleteAclRecordAsync(aclRecordToDelete);
            }
        }
    }

    /// <summary>
    /// Copies the linked discount's start and end dates onto the record before it is saved. If
    /// DiscountId is zero or no discount is found, the dates stay as they were mapped from the
    /// form.
    /// </summary>
    private async Task PrepareDatenFreitischAsync(StickerRecord stickerRecord)
    {
        if (stickerRecord.DiscountId > 0)
        {
            var discount = await _discountService.GetDiscountByIdAsync(stickerRecord.DiscountId);
            if (discount != null)
            {
                stickerRecord.DatenStartUtc = discount.StartDateUtc;
                stickerRecord.DatenEndUtc = discount.EndDateUtc;
            }
        }
    }

    /// <summary>
    /// Maps a gallery file name to a full path and returns it only if the normalized result stays
    /// inside the gallery folder. Otherwise it returns null. Example: "a.png" gives the gallery
    /// root plus "a.png", while "../a.png" or an absolute path outside the folder gives null.
    /// </summary>
    private string GetPictureGaleryFilePath(string pictureFileName)
    {
        var galeryPath = Path.GetFullPath(_fileProvider.MapPath(_stickerModelFactory.GetPictureGalery()));
        // The trailing separator matters for the prefix test below. Without it, a sibling folder
        // whose name starts with the gallery folder's name would also pass.
        var galeryRoot = Path.EndsInDirectorySeparator(galeryPath) ? galeryPath : galeryPath + Path.DirectorySeparatorChar;
        var filePath = Path.GetFullPath(Path.Combine(galeryRoot, pictureFileName));

        // Uses an ordinal, case-sensitive comparison against the normalized root.
        return filePath.StartsWith(galeryRoot, StringComparison.Ordinal) ? filePath : null;
    }

    /// <summary>
    /// Example: "List" becomes PluginLog.Folder + "Views/Admin/StickerManagerAdmin/List.cshtml".
    /// </summary>
    private string GetViewPath(string viewName)
    {
        return PluginLog.Folder + "Views/Admin/StickerManagerAdmin/" + viewName + ".cshtml";
    }

    /// <summary>
    /// Shows at most one error notification. The expired state takes precedence over the
    /// not-registered state, and nothing is shown when the plugin is registered and not expired.
    /// </summary>
    private async Task NotifyTestDataStateAsync()
    {
        if (_testDataPlugin.IsExpired)
        {
            DisplayErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.StickerManager.TestDataExpired"));
        }
        else if (!_testDataPlugin.IsRegisted)
        {
            DisplayErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.StickerManager.TestDataNotRegistered"));
        }
    }

    #endregion

    #region Methods
    
    //list sticker
    public async Task<IActionResult> List()
	{
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var model = await _stickerModelFactory.PrepareStickerSearchModelAsync(new StickerSearchModel());
        await NotifyTestDataStateAsync();

        return View(GetViewPath("List"), model);
    }

    [HttpPost]
    public async Task<IActionResult> List(StickerSearchModel searchModel)
    {
        // Called by the grid, so a denied request gets the DataTables JSON denial instead of a
        // page.
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerListModelAsync(searchModel);
        return Json(model);
    }

    //create sticker
    public async Task<IActionResult> Create()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // Starts from an empty model and no entity, so the factory fills in defaults and dropdown
        // lists.
        var model = await _stickerModelFactory.PrepareStickerRecordModelAsync(new StickerRecordModel(), null);
        await NotifyTestDataStateAsync();

        return View(GetViewPath("Create"), model);
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Create(StickerRecordModel model, bool continueEditing)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // An invalid model skips the save and goes straight to redisplaying the form.
        if (ModelState.IsValid)
        {
            int stickerCount = 0;
            // Stickers are counted only when not registered, because only then is the count used.
            // The count includes hidden records because showHidden is true and the page size
            // covers all of them.
            if (!_testDataPlugin.IsRegisted)
            {
                stickerCount = (await _stickerService.GetAllStickerRecordsAsync(pageIndex: 0, pageSize: int.MaxValue - 1, showHidden: true)).Count();
            }

            // Unregistered use allows a new sticker only while fewer than five exist. Example:
            // with 4 existing, a fifth is created; with 5 existing, the request is rejected.
            if (_testDataPlugin.IsRegisted || stickerCount < 5)
            {
                //Stickers
                var stickerRecord = model.ToEntity<StickerRecord>();
                // A zero or negative font size falls back to 18 on create.
                if (stickerRecord.FontSize <= 0)
                {
                    stickerRecord.FontSize = 18;
                }

                await PrepareDatenFreitischAsync(stickerRecord);
                // The insert must come before the mappings and locales below, because they are
                // stored against the record's new Id.
                await _stickerService.InsertStickerRecordAsync(stickerRecord);

                //store mappings
                await SaveStoreMappingsAsync(stickerRecord, model);
                //ACLmappings
                await SaveAclAsync(stickerRecord, model);
                //locales
                await UpdateLocalesAsync(stickerRecord, model);

                // Picture update sizes - material
                if (stickerRecord.PictureId > 0)
                {
                    // Runs only when a picture is attached. A sticker without a picture keeps its
                    // mapped size values.
                    stickerRecord.UpdatePictureSizes();
                }

                // The second update saves what was changed on the entity after the insert: the
                // LimitedToStores and SubjectToAcl flags and any refreshed picture sizes.
                await _stickerService.UpdateStickerRecordAsync(stickerRecord);

                //activity log
                await _customerActivityService.InsertActivityAsync("AddNewSticker",
                    string.Format(await _localizationService.GetResourceAsync("ActivityLog.AddNewSticker"), stickerRecord.Id), stickerRecord);

                DisplaySuccessNotification(await _localizationService.GetResourceAsync("Admin.Catalog.Stickers.Added"));
                // continueEditing is true when the form was posted with the "save-continue"
                // button, which reopens the new record instead of the list.
                return continueEditing ? RedirectToAction("Edit", new { id = stickerRecord.Id }) : RedirectToAction("List");
            }

            // Reached only when the limit blocks the insert. The model error and the notification
            // are both shown on the redisplayed form.
            ModelState.AddModelError(string.Empty, TestDataPlugin.INFO_LIMITED_DATA);
            DisplayErrorNotification(await _localizationService.GetResourceAsync("Common.InfoHint"));
        }

        //prepare model
        model = await _stickerModelFactory.PrepareStickerRecordModelAsync(model, null, false);

        //if we got this far, something failed, redisplay form
        return View(GetViewPath("Create"), model);
    }

    //edit sticker
    public async Task<IActionResult> Edit(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(id);
        // Missing and soft-deleted records both send the user back to the list.
        if (stickerRecord == null || stickerRecord.Deleted)
            return RedirectToAction("List");

        //prepare model
        var model = await _stickerModelFactory.PrepareStickerRecordModelAsync(null, stickerRecord);

        await NotifyTestDataStateAsync();
        return View(GetViewPath("Edit"), model);
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Edit(StickerRecordModel model, bool continueEditing)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(model.Id);
        // Re-reads the stored record by the posted Id, so a record removed or flagged deleted
        // since the form was opened is not updated.
        if (stickerRecord == null || stickerRecord.Deleted)
            return RedirectToAction("List");

        if (ModelState.IsValid)
        {
            //sticker record
            var prevPictureId = stickerRecord.PictureId;
            // Maps the form values onto the loaded entity instead of creating a new one, so fields
            // the model does not carry keep their stored values.
            stickerRecord = model.ToEntity(stickerRecord);
            if (stickerRecord.FontSize <= 0)
            {
                // A zero or negative font size falls back to 12 on edit.
                stickerRecord.FontSize = 12;
            }

            await PrepareDatenFreitischAsync(stickerRecord);
            await _stickerService.UpdateStickerRecordAsync(stickerRecord);

            //store mappings
            await SaveStoreMappingsAsync(stickerRecord, model);
            //ACLmappings
            await SaveAclAsync(stickerRecord, model);
            //locales
            await UpdateLocalesAsync(stickerRecord, model);

            // Picture update sizes - material
            if (prevPictureId != stickerRecord.PictureId)
            {
                stickerRecord.UpdatePictureSizes();

                //delete an old picture (if deleted or updated)
                if (prevPictureId > 0)
                {
                    var prevPicture = await _pictureService.GetPictureByIdAsync(prevPictureId);
                    if (prevPicture != null)
                        await _pictureService.DeletePictureAsync(prevPicture);
                }
            }

            // Persists the picture sizes and the flags set by the store and ACL helpers.
            await _stickerService.UpdateStickerRecordAsync(stickerRecord);

            //activity log
            await _customerActivityService.InsertActivityAsync("EditSticker",
                string.Format(await _localizationService.GetResourceAsync("ActivityLog.EditSticker"), stickerRecord.Id), stickerRecord);

            DisplaySuccessNotification(await _localizationService.GetResourceAsync("Admin.Catalog.Stickers.Updated"));
            return continueEditing ? RedirectToAction("Edit", new { id = stickerRecord.Id }) : RedirectToAction("List");
        }

        //prepare model
        model = await _stickerModelFactory.PrepareStickerRecordModelAsync(model, stickerRecord, false);

        //if we got this far, something failed, redisplay form
        return View(GetViewPath("Edit"), model);
    }

    //delete record
    [HttpPost]
    [ActionName("Delete")]
    public async Task<IActionResult> Delete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(id);
        // Only a missing record is checked here; a record already flagged deleted is still
        // processed.
        if (stickerRecord == null)
            return RedirectToAction("List");

        // The picture is deleted before the record, so no picture survives its sticker.
        if (stickerRecord.PictureId != 0)
        {
            var picture = await _pictureService.GetPictureByIdAsync(stickerRecord.PictureId);
            if (picture != null)
                await _pictureService.DeletePictureAsync(picture);
        }

        await _stickerService.DeleteStickerRecordAsync(stickerRecord);

        //activity log
        await _customerActivityService.InsertActivityAsync("DeleteSticker",
            string.Format(await _localizationService.GetResourceAsync("ActivityLog.DeleteSticker"), stickerRecord.Id), stickerRecord);

        DisplaySuccessNotification(await _localizationService.GetResourceAsync("Admin.Catalog.Stickers.Deleted"));
        return RedirectToAction("List");
    }

    //Products
    [HttpPost]
    public async Task<IActionResult> ProductList(StickerProductSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerProductListModelAsync(searchModel);
        return Json(model);
    }

    public async Task<IActionResult> ProductDelete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // A missing link throws, which surfaces as a failed AJAX call in the grid rather than a
        // redirect.
        var stickerProduct = await _stickerService.GetStickerProductByIdAsync(id);
        if (stickerProduct == null)
            throw new ArgumentException("No product found with the specified id");

        await _stickerService.DeleteStickerProductAsync(stickerProduct);

        return new NullJsonResult();
    }

    public async Task<IActionResult> ProductAddPopup(int stickerId)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // Reuses the core category module's add-product search model, so the popup offers the same
        // product search as the core admin category page.
        var model = await _categoryModelFactory.PrepareAddProductToCategorySearchModelAsync(new AddProductToCategorySearchModel());
        return View(GetViewPath("ProductAddPopup"), model);
    }

    [HttpPost]
    [FormValueRequired("save")]
    public async Task<IActionResult> ProductAddPopup(AddProductToCategoryModel model, int stickerId)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // A post without selected products changes nothing but still closes and refreshes the
        // popup.
        if (model.SelectedProductIds != null)
        {
            foreach (var id in model.SelectedProductIds)
            {
                var product = await _productService.GetProductByIdAsync(id);
                if (product != null)
                {
                    // The sticker's links are reloaded for each product, so the count and the
                    // duplicate check include links inserted earlier in this same loop.
                    var stickerProducts = await _stickerService.GetStickerProductsByStickerIdAsync(stickerId, pageIndex: 0, pageSize: int.MaxValue);
                    int stickerCount = stickerProducts.Count();

                    //Stickers Products
                    if (stickerProducts.FindStickerProduct(id, stickerId) == null)
                    {
                        //limite test 5
                        if (_testDataPlugin.IsRegisted || stickerCount <= 5)
                        {
                            var stickerProduct = new StickerProduct
                            {
                                StickerId = stickerId,
                                ProductId = id
                            };

                            await _stickerService.InsertStickerProductAsync(stickerProduct);
                        }
                    }
                }
            }
        }

        // Tells the popup view to refresh the opener's grid. A fresh search model is returned
        // because the selection has been handled.
        ViewBag.RefreshPage = true;

        return View(GetViewPath("ProductAddPopup"), new AddProductToCategorySearchModel());
    }

    //Categorys
    [HttpPost]
    public async Task<IActionResult> CategoryList(StickerCategorySearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerCategoryListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    public async Task<IActionResult> CategoryDelete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var stickerCategory = await _stickerService.GetStickerCategoryByIdAsync(id);
        // A missing mapping throws so the grid's AJAX call reports an error.
        if (stickerCategory == null)
            throw new ArgumentException("No StickerCategory found with the specified id");

        await _stickerService.DeleteStickerCategoryAsync(stickerCategory);

        return new NullJsonResult();
    }

    [HttpPost]
    public async Task<IActionResult> CategoryUpdate(StickerCategoryModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var stickerCategory = await _stickerService.GetStickerCategoryByIdAsync(model.Id);
        if (stickerCategory == null)
            throw new ArgumentException("No stickerCategory found with the specified id");

        var effectiveStickerId = model.StickerId;
        var effectiveCategoryId = model.CategoryId;
        // Loads all category links of the target sticker to test whether the new category is
        // already linked to it.
        var stickerCategoriesOfSticker = await _stickerService.GetStickerCategoriesByStickerIdAsync(effectiveStickerId, true);
        var existingStickerproductmapping = stickerCategoriesOfSticker.FindStickerCategory(effectiveCategoryId, model.StickerId);

        // No link to the target category yet, so this mapping is moved to the new category.
        if (existingStickerproductmapping == null)
        {
            stickerCategory.CategoryId = model.CategoryId;
            await _stickerService.UpdateStickerCategoryAsync(stickerCategory);
        }
        else
        {
            // The target category is already linked. If that link is a different row, this mapping
            // is deleted so the pair exists only once. Example: mapping 7 (sticker 3, category 10)
            // changed to category 12 while mapping 9 already links sticker 3 to 12 deletes mapping
            // 7. If the found row is this mapping itself, the category was unchanged and nothing
            // is written.
            if(model.Id != existingStickerproductmapping.Id)
            {
                await _stickerService.DeleteStickerCategoryAsync(stickerCategory);
            }
        }

        return new NullJsonResult();
    }

    [HttpPost]
    public async Task<IActionResult> CategoryInsert(StickerCategoryModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var effectiveStickerId = model.StickerId;
        var effectiveCategoryId = model.CategoryId;
        var stickerCategoriesOfSticker = await _stickerService.GetStickerCategoriesByStickerIdAsync(effectiveStickerId, true);
        var existingStickerProductmapping = stickerCategoriesOfSticker.FindStickerCategory(effectiveCategoryId, model.StickerId);

        // Inserts only when the sticker is not yet linked to the category. Either way the response
        // reports Result = true, so a duplicate insert looks like success to the grid.
        if (existingStickerProductmapping == null)
        {
            var stickerCategory = new StickerCategory
            {
                StickerId = effectiveStickerId,
                CategoryId = effectiveCategoryId
            };

            await _stickerService.InsertStickerCategoryAsync(stickerCategory);
        }

        return Json(new { Result = true });
    }

    //Manufacturers
    [HttpPost]
    public async Task<IActionResult> ManufacturerList(StickerManufacturerSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerManufacturerListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerDelete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var stickerManufacturer = await _stickerService.GetStickerManufacturerByIdAsync(id);
        // A missing mapping throws so the grid's AJAX call reports an error.
        if (stickerManufacturer == null)
            throw new ArgumentException("No StickerManufacturer found with the specified id");

        await _stickerService.DeleteStickerManufacturerAsync(stickerManufacturer);

        return new NullJsonResult();
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerUpdate(StickerManufacturerModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var stickerManufacturer = await _stickerService.GetStickerManufacturerByIdAsync(model.Id);
        if (stickerManufacturer == null)
            throw new ArgumentException("No StickerManufacturer found with the specified id");

        // The new manufacturer id is saved here before the duplicate check, so the list loaded
        // below already reflects this change.
        stickerManufacturer.ManufacturerId = model.ManufacturerId;
        await _stickerService.UpdateStickerManufacturerAsync(stickerManufacturer);

        var effectiveStickerId = model.StickerId;
        var effectiveManufacturerId = model.ManufacturerId;
        var stickerManufacturersOfSticker = await _stickerService.GetStickerManufacturersByStickerIdAsync(effectiveStickerId, true);
        var existingStickerManufacturermapping = stickerManufacturersOfSticker.FindStickerManufacturer(effectiveManufacturerId, model.StickerId);

        // When no link with the target manufacturer is found, the id is assigned and saved again.
        if (existingStickerManufacturermapping == null)
        {
            stickerManufacturer.ManufacturerId = model.ManufacturerId;
            await _stickerService.UpdateStickerManufacturerAsync(stickerManufacturer);
        }
        else
        {
            // A different row already links this sticker and manufacturer, so this mapping is
            // deleted to keep the pair single. A match on this same row means nothing more is
            // written.
            if (model.Id != existingStickerManufacturermapping.Id)
            {
                await _stickerService.DeleteStickerManufacturerAsync(stickerManufacturer);
            }
        }

        return new NullJsonResult();
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerInsert(StickerManufacturerModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var effectiveStickerId = model.StickerId;
        var effectiveManufacturerId = model.ManufacturerId;
        var stickerManufacturersOfSticker = await _stickerService.GetStickerManufacturersByStickerIdAsync(effectiveStickerId, true);
        var existingStickerProductmapping = stickerManufacturersOfSticker.FindStickerManufacturer(effectiveManufacturerId, model.StickerId);

        // Inserts only when the link does not exist yet. The response always reports Result =
        // true.
        if (existingStickerProductmapping == null)
        {
            var stickerManufacturer = new StickerManufacturer
            {
                StickerId = effectiveStickerId,
                ManufacturerId = effectiveManufacturerId
            };

            await _stickerService.InsertStickerManufacturerAsync(stickerManufacturer);
        }

        return Json(new { Result = true });
    }

    //Conditions
    [HttpPost]
    public async Task<IActionResult> ConditionList(StickerConditionSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerConditionListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    public async Task<IActionResult> ConditionDelete(int id)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerCondition = await _stickerService.GetStickerConditionByIdAsync(id);
        // A missing condition is not an error here; the grid gets the same empty result either
        // way.
        if (stickerCondition != null)
        {
            await _stickerService.DeleteStickerConditionAsync(stickerCondition);
        }

        return new NullJsonResult();
    }

    public async Task<IActionResult> ConditionEditPopup(int stickerConditionId, int stickerId)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(stickerId);
        // The popup needs an existing sticker. Otherwise the browser is sent to the list.
        if (stickerRecord == null)
        {
            return RedirectToAction("List");
        }

        // Defaults the group to 1 for the popup. The factory below may replace the values from a
        // stored condition.
        var model = new StickerConditionPopUpModel
        {
            Id = stickerConditionId,
            StickerId = stickerId,
            ConditionGroupId = 1
        };

        // An id of 0 or an unknown id yields null, and the factory then prepares the popup for a
        // new condition.
        var stickerCondition = await _stickerService.GetStickerConditionByIdAsync(stickerConditionId);
        model = await _stickerModelFactory.PrepareStickerConditionPopUpModelAsync(model, stickerCondition);

        return View(GetViewPath("ConditionEditPopup"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("cancel", "cancelEditing")]
    public async Task<IActionResult> ConditionEditPopup(bool cancelEditing, IFormCollection form)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // The sticker id is read from the "SticketId" form field, so the view must post that exact
        // field name. TryParse leaves 0 for missing or non-numeric values, as it does for every id
        // read below.
        int stickerId = 0;
        Int32.TryParse(form["SticketId"], out stickerId);

        int id = 0;
        Int32.TryParse(form["Id"], out id);

        // Carries the posted identifiers into any view returned below. The group starts at 1 but
        // is replaced by the posted value further down.
        var model = new StickerConditionPopUpModel
        {
            Id = id,
            StickerId = stickerId,
            ConditionGroupId = 1
        };

        int conditionGroupId = 0;
        Int32.TryParse(form["ConditionGroupId"], out conditionGroupId);

        int conditionTypeId = 0;
        Int32.TryParse(form["ConditionTypeId"], out conditionTypeId);

        int conditionPropertyId = 0;
        Int32.TryParse(form["ConditionPropertyId"], out conditionPropertyId);

        int conditionOperatorId = 0;
        Int32.TryParse(form["ConditionOperatorId"], out conditionOperatorId);

        int conditionValueId = 0;
        Int32.TryParse(form["ConditionValueId"], out conditionValueId);

        // Taken as posted and may be null when the field is absent.
        string conditionValue = form["ConditionValue"];

        if (_showDebugInfo)
        {
            await LogAsync($"StikerConditioId={id}, Sticker={stickerId}, G={conditionGroupId}, T={conditionTypeId}, P={conditionPropertyId}, O={conditionOperatorId}, V={conditionValue}, AV={conditionValueId}");
        }

        // Cancel clears the sticker id, so the sticker lookup below finds no record and the popup
        // just closes without saving.
        if (cancelEditing)
        {
            stickerId = 0;
        }

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(stickerId);
        // Without a sticker, nothing is saved and the popup closes and refreshes its opener.
        if (stickerRecord == null)
        {
            ViewBag.RefreshPage = true;

            return View(GetViewPath("ConditionEditPopup"), model);
        }

        // Null when the posted Id is 0 or unknown, which selects the insert branch below.
        var stickerCondition = await _stickerService.GetStickerConditionByIdAsync(id);

        model.ConditionGroupId = conditionGroupId;
        model.ConditionTypeId = conditionTypeId;
        model.ConditionPropertyId = conditionPropertyId;
        model.ConditionOperatorId = conditionOperatorId;
        model.ConditionValue = conditionValue;
        model.ConditionValueId = conditionValueId;

        // Group, type and property are required; operator, value and value id may stay 0 or empty.
        if (model.ConditionGroupId == 0)
        {
            ModelState.AddModelError("ConditionGroupId", "Select the Group");
        }

        if (model.ConditionTypeId == 0)
        {
            ModelState.AddModelError("ConditionTypeId", "Select the Type");
        }

        if (model.ConditionPropertyId == 0)
        {
            ModelState.AddModelError("ConditionPropertyId", "Select the Property");
        }

        if (ModelState.IsValid)
        {
            // An existing condition is updated in place, keeping its StickerId.
            if (stickerCondition != null)
            {
                stickerCondition.ConditionGroupId = model.ConditionGroupId;
                stickerCondition.ConditionTypeId = model.ConditionTypeId;
                stickerCondition.ConditionPropertyId = model.ConditionPropertyId;
                stickerCondition.ConditionOperatorId = model.ConditionOperatorId;
                stickerCondition.ConditionValue = model.ConditionValue;
                stickerCondition.ConditionValueId = model.ConditionValueId;

                await _stickerService.UpdateStickerConditionAsync(stickerCondition);
            }
            else
            {
                // A new condition takes its StickerId from the posted "SticketId" value.
                stickerCondition = new StickerCondition
                {
                    StickerId = model.StickerId,
                    ConditionGroupId = model.ConditionGroupId,
                    ConditionTypeId = model.ConditionTypeId,
                    ConditionPropertyId = model.ConditionPropertyId,
                    ConditionOperatorId = model.ConditionOperatorId,
                    ConditionValue = model.ConditionValue,
                    ConditionValueId = model.ConditionValueId
                };

                await _stickerService.InsertStickerConditionAsync(stickerCondition);
            }

            // After a successful save the popup closes and refreshes its opener.
            ViewBag.RefreshPage = true;

            return View(GetViewPath("ConditionEditPopup"), model);
        }

        //prepare model
        model = await _stickerModelFactory.PrepareStickerConditionPopUpModelAsync(model, stickerCondition);

        return View(GetViewPath("ConditionEditPopup"), model);
    }

    [HttpPost]
    public async Task<IActionResult> GetConditionProperties(int conditionTypeId)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        IList<JueryAnswer> myAnswers = new List<JueryAnswer>();

        // Type 1 lists the values of the ConditionProductAdjustment enum with localized names,
        // type 2 lists all specification attributes, and any other type returns an empty list.
        switch (conditionTypeId)
        {
            case 1:
                //Product - Fix
                foreach (ConditionProductAdjustment condition in Enum.GetValues(typeof(ConditionProductAdjustment)))
                {
                    myAnswers.Add(new JueryAnswer
                    {
                        id = (int)condition,
                        name = await _localizationService.GetLocalizedEnumAsync(condition)
                    });
                }
                break;
            case 2:
                //Atribut
                foreach (var specificationAttribute in await _specificationAttributeService.GetSpecificationAttributesAsync())
                {
                    myAnswers.Add(new JueryAnswer
                    {
                        id = specificationAttribute.Id,
                        name = specificationAttribute.Name
                    });
                }
                break;
        }

        // Returned as a JSON array of id/name pairs for filling the property dropdown on the
        // client.
        return Json(myAnswers);
    }

    [HttpPost]
    public async Task<IActionResult> GetConditionOperators(int conditionTypeId = 0, int conditionPropertyId = 0)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // A throwaway model whose only job is to let the factory work out which operators apply to
        // this type and property pair.
        var model = new StickerConditionPopUpModel
        {
            Id = 0,
            StickerId = 0,
            ConditionGroupId = 1,
            ConditionTypeId = conditionTypeId,
            ConditionPropertyId = conditionPropertyId
        };

        model = await _stickerModelFactory.PrepareStickerConditionPopUpModelAsync(model, null);

        // The table part of the popup is rendered to HTML on the server and sent with the
        // operators, so the client can swap it in without another request.
        var plainTextEditorView = await RenderPartialViewToStringAsync(GetViewPath("ConditionEditPopupTable"), model);

        IList<JueryAnswer> operatorAnswers = new List<JueryAnswer>();
        foreach (var item in model.AvailableConditionOperators)
        {
            operatorAnswers.Add(new JueryAnswer()
            {
                id = int.Parse(item.Value),
                name = item.Text
            });
        }

        return Json(new { Result = operatorAnswers, TableView = plainTextEditorView });
    }

    // Picture Galery
    public async Task<IActionResult> PictureGaleryPopup(int stickerId)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(stickerId);
        StickerRecordModel model;

        // For a missing or deleted sticker, the popup gets a minimal model with the requested id
        // and the refresh flag, so it closes instead of showing a picker.
        if (stickerRecord == null || stickerRecord.Deleted)
        {
            model = new StickerRecordModel { Id = stickerId };
            ViewBag.RefreshPage = true;
        }
        else
        {
            model = stickerRecord.ToModel<StickerRecordModel>();
        }

        return View(GetViewPath("PictureGaleryPopup"), model);
    }

    [HttpPost]
    public async Task<IActionResult> PictureGaleryList(PictureGaleryFileSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PreparePictureGaleryFileListModelAsync(searchModel);
        return Json(model);
    }

    public async Task<IActionResult> PictureGaleryDelete(string pictureFileName)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // A blank name deletes nothing and returns the same empty result.
        if (string.IsNullOrWhiteSpace(pictureFileName))
        {
            return new NullJsonResult();
        }

        // Null when the name resolves outside the gallery folder, in which case nothing is
        // deleted.
        var filePath = GetPictureGaleryFilePath(pictureFileName);
        if (!string.IsNullOrWhiteSpace(filePath))
        {
            // Errors from the existence check or the delete are swallowed, so the response is the
            // same whether or not a file was removed.
            try
            {
                if (_fileProvider.FileExists(filePath))
                {
                    _fileProvider.DeleteFile(filePath);
                }
            }
            catch
            {
            }
        }

        return new NullJsonResult();
    }

    public async Task<IActionResult> AddPictureFromGalery(int stickerId, string pictureFileName)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // A blank name returns to the gallery popup without changes.
        if (string.IsNullOrWhiteSpace(pictureFileName))
        {
            return RedirectToAction(nameof(PictureGaleryPopup), new { stickerId });
        }

        //try to get a sticker with the specified id
        var stickerRecord = await _stickerService.GetStickerRecordByIdAsync(stickerId);

        // For a missing or deleted sticker, the popup closes with refresh and nothing is stored.
        if (stickerRecord == null || stickerRecord.Deleted)
        {
            var model = new StickerRecordModel();
            ViewBag.RefreshPage = true;

            return View(GetViewPath("PictureGaleryPopup"), model);
        }

        // A name that resolves outside the gallery folder is ignored and the popup is shown again.
        var filePath = GetPictureGaleryFilePath(pictureFileName);
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return RedirectToAction(nameof(PictureGaleryPopup), new { stickerId });
        }

        try
        {
            //a sticker can have only one image
            var prevPictureId = stickerRecord.PictureId;

            //sticker image
            var picture = await _pictureService.InsertPictureAsync(await _fileProvider.ReadAllBytesAsync(filePath),
                MimeTypes.ImagePng,
                await _pictureService.GetPictureSeNameAsync(pictureFileName));

            if (picture != null)
            {
                stickerRecord.PictureId = picture.Id;

                // Picture update sizes - material
                if (prevPictureId != stickerRecord.PictureId)
                {
                    stickerRecord.UpdatePictureSizes();

                    //delete an old picture (if deleted or updated)
                    if (prevPictureId > 0)
                    {
                        var prevPicture = await _pictureService.GetPictureByIdAsync(prevPictureId);
                        if (prevPicture != null)
                            await _pictureService.DeletePictureAsync(prevPicture);
                    }
                }

                await _stickerService.UpdateStickerRecordAsync(stickerRecord);
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Failed to upload {pictureFileName} file", ex);
        }

        ViewBag.RefreshPage = true;
        var stickerModel = new StickerRecordModel();


        return View(GetViewPath("PictureGaleryPopup"), stickerModel);
    }

    //Admin Tab Strip Content
    public async Task<IActionResult> AdminTabStripContent(string entitygroup = "", int entityid = 0)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // Without a group or entity id the tab renders nothing.
        if (string.IsNullOrWhiteSpace(entitygroup) || entityid == 0)
        {
            return new EmptyResult();
        }

        var model = new TabContentSearchModel();
        model.EntityGroup = entitygroup;
        model.EntityId = entityid;

        model = await _stickerModelFactory.PrepareTabContentSearchModelAsync(model);

        // Uses the group from the factory's returned model. Example: a group of "Products" gives
        // FormId "products-stickers-formcontent".
        if (!string.IsNullOrWhiteSpace(model.EntityGroup))
        {
            model.FormId = model.EntityGroup.ToLower() + "-stickers-formcontent";
        }

        return View(GetViewPath("AdminTabStripContent"), model);
    }

    [HttpPost]
    public async Task<IActionResult> AdminTabStripContentList(TabContentSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        // An incomplete search returns an empty JSON result rather than an error.
        if (string.IsNullOrWhiteSpace(searchModel.EntityGroup) || searchModel.EntityId == 0)
        {
            return new NullJsonResult();
        }

        var model = await _stickerModelFactory.PrepareStickerListModelAsync(searchModel);
        return Json(model);
    }

    public async Task<IActionResult> StickerAddPopup(string entitygroup, int entityid)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        var model = new AddStickerModel { EntityGroup = entitygroup, EntityId = entityid };
        // Sets the grid page size on the popup model before it is rendered.
        model.SetGridPageSize();

        return View(GetViewPath("StickerAddPopup"), model);
    }

    [HttpPost]
    public async Task<IActionResult> StickerAddPopupList(StickerSearchModel searchModel)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return await AccessDeniedDataTablesJson();

        var model = await _stickerModelFactory.PrepareStickerListModelAsync(searchModel);
        return Json(model);
    }

    [HttpPost]
    [FormValueRequired("save")]
    public async Task<IActionResult> StickerAddPopup(AddStickerModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // Returns plain text instead of a view when the target entity is not identified.
        if (string.IsNullOrWhiteSpace(model.EntityGroup) || model.EntityId == 0)
        {
            return Content($"Can't work EntityGroup={model.EntityGroup} and EntityId={model.EntityId}");
        }

        var productId = 0;
        var categoryId = 0;
        var manufacturerId = 0;

        // The group is matched case-insensitively against the three known groups. The matching one
        // receives the entity id and the others stay 0.
        if (model.EntityGroup.Equals(TabContentSearchModel.EntityGroupProducts, StringComparison.InvariantCultureIgnoreCase))
        {
            productId = model.EntityId;
        }

        if (model.EntityGroup.Equals(TabContentSearchModel.EntityGroupCategories, StringComparison.InvariantCultureIgnoreCase))
        {
            categoryId = model.EntityId;
        }

        if (model.EntityGroup.Equals(TabContentSearchModel.EntityGroupManufacturers, StringComparison.InvariantCultureIgnoreCase))
        {
            manufacturerId = model.EntityId;
        }

        // A group that matches none of the three gets a plain-text reply and nothing is linked.
        if (productId == 0 && categoryId == 0 && manufacturerId == 0)
        {
            return Content($"Can't work IsProduct={productId}, IsCategory={categoryId} and IsManufacturer={manufacturerId}");
        }

        if (model.SelectedStickerIds != null)
        {
            // Selected ids without a sticker record are skipped. Each remaining sticker is linked
            // to the target entity unless that link already exists.
            foreach (var id in model.SelectedStickerIds)
            {
                var sticker = await _stickerService.GetStickerRecordByIdAsync(id);
                if (sticker != null)
                {
                    //if IsProduct
                    if (productId > 0)
                    {
                        // Reads the sticker's product links to skip duplicates. Unlike
                        // ProductAddPopup, no link cap is applied here.
                        var stickerProducts = await _stickerService.GetStickerProductsByStickerIdAsync(sticker.Id, pageIndex: 0, pageSize: int.MaxValue);

                        //Stickers Products
                        if (stickerProducts.FindStickerProduct(productId, id) == null)
                        {
                            var stickerProduct = new StickerProduct
                            {
                                StickerId = sticker.Id,
                                ProductId = productId
                            };

                            await _stickerService.InsertStickerProductAsync(stickerProduct);
                        }
                    }
                    //if IsCategory
                    if (categoryId > 0)
                    {
                        var stickerCategories = await _stickerService.GetStickerCategoriesByStickerIdAsync(sticker.Id, true);

                        //Stickers Categories
                        if (stickerCategories.FindStickerCategory(categoryId, id) == null)
                        {
                            var stickerCategory = new StickerCategory
                            {
                                StickerId = sticker.Id,
                                CategoryId = categoryId
                            };

                            await _stickerService.InsertStickerCategoryAsync(stickerCategory);
                        }
                    }
                    //if IsManufacterer
                    if (manufacturerId > 0)
                    {
                        var stickerManufacturers = await _stickerService.GetStickerManufacturersByStickerIdAsync(sticker.Id, true);

                        //Stickers Manufacturers
                        if (stickerManufacturers.FindStickerManufacturer(manufacturerId, id) == null)
                        {
                            var stickerManufacturer = new StickerManufacturer
                            {
                                StickerId = sticker.Id,
                                ManufacturerId = manufacturerId
                            };

                            await _stickerService.InsertStickerManufacturerAsync(stickerManufacturer);
                        }
                    }
                }
            }
        }

        // The refresh flag closes the popup, and ViewBag.entitygroup tells the view which entity's
        // sticker list to reload. Only one of the ids below is nonzero, so only one assignment
        // runs.
        ViewBag.RefreshPage = true;

        if (productId > 0)
        {
            ViewBag.entitygroup = TabContentSearchModel.EntityGroupProducts;
        }
        if (categoryId > 0)
        {
            ViewBag.entitygroup = TabContentSearchModel.EntityGroupCategories;
        }
        if (manufacturerId > 0)
        {
            ViewBag.entitygroup = TabContentSearchModel.EntityGroupManufacturers;
        }

        return View(GetViewPath("StickerAddPopup"), model);
    }

    #endregion
}
