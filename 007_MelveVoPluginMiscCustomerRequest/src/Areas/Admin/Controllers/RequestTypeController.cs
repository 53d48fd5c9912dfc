/*
 * Admin pages for request types: their lists, create and edit forms, linked products, categories
 * and manufacturers, attributes with values and display conditions, plus the request-type grid on
 * catalog pages. Every action first checks one permission: page actions answer a refusal with the
 * access-denied view, grid actions with the data-tables denial JSON. GET actions have the model
 * factory build the view model and render a view stored inside the plugin. POST actions map the
 * posted model onto an entity with ToEntity and save it through the customer request service. They
 * then save localized values and, for request types, role and store restrictions; that order
 * matters because those records need the entity's Id.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Controllers;

/// <summary>
/// The request types: their list, create and edit pages with the products, categories, manufacturers,
/// attributes (with values and conditions) and display conditions they are linked to, and the grid of the
/// request-type tab on the product, category and manufacturer pages
/// </summary>
public class RequestTypeController : BaseAdminController
{
    #region Fields

    private readonly IAclService _aclService;
    private readonly ICustomerRequestService _customerRequestService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly IPermissionService _permissionService;
    private readonly IProductService _productService;
    private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;
    /// <summary>
    /// Builds every view and grid model this controller returns, so this controller holds no
    /// display logic.
    /// </summary>
    private readonly IRequestTypeModelFactory _requestTypeModelFactory;
    private readonly IStoreMappingService _storeMappingService;

    #endregion

    #region Ctor

    public RequestTypeController(IAclService aclService,
        ICustomerRequestService customerRequestService,
        ILocalizedEntityService localizedEntityService,
        IPermissionService permissionService,
        IProductService productService,
        IRequestTypeAttributeParser requestTypeAttributeParser,
        IRequestTypeModelFactory requestTypeModelFactory,
        IStoreMappingService storeMappingService)
    {
        _aclService = aclService;
        _customerRequestService = customerRequestService;
        _localizedEntityService = localizedEntityService;
        _permissionService = permissionService;
        _productService = productService;
        _requestTypeAttributeParser = requestTypeAttributeParser;
        _requestTypeModelFactory = requestTypeModelFactory;
        _storeMappingService = storeMappingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Views live in the plugin folder, so each one is named by full path. For example "List"
    /// becomes ~/Plugins/{ProviderSystemName}/Areas/Admin/Views/RequestType/List.cshtml.
    /// </summary>
    private static string GetViewPath(string viewName) =>
        $"~/Plugins/{CustomerRequestDefaults.ProviderSystemName}/Areas/Admin/Views/RequestType/{viewName}.cshtml";

    /// <summary>
    /// All actions here share the settings-management permission rather than a permission of their
    /// own.
    /// </summary>
    private Task<bool> AuthorizeAsync() => _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings);

    /// <summary>
    /// Saves five localized text fields for each submitted language. The entity must already have
    /// an Id, which is why Create calls this only after the insert.
    /// </summary>
    private async Task UpdateLocalesAsync(RequestType requestType, RequestTypeModel model)
    {
        foreach (var localized in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(requestType, x => x.ButtonCaption, localized.ButtonCaption, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(requestType, x => x.PageTitle, localized.PageTitle, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(requestType, x => x.Description, localized.Description, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(requestType, x => x.ThankYouMessage, localized.ThankYouMessage, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(requestType, x => x.ButtonSendCaption, localized.ButtonSendCaption, localized.LanguageId);
        }
    }

    /// <summary>
    /// The SubjectToAcl and LimitedToStores flags are set from whether any role or store was
    /// picked, and then the records are reconciled against the selection. For example, existing
    /// roles {1, 2} with selection {2, 3} delete the record for role 1 and insert one for role 3.
    /// An empty selection clears the flag and deletes every existing record.
    /// </summary>
    private async Task SaveAclAndStoresAsync(RequestType requestType, RequestTypeModel model)
    {
        requestType.SubjectToAcl = model.SelectedCustomerRoleIds.Any();
        requestType.LimitedToStores = model.SelectedStoreIds.Any();
        // Persists the two flags. On Edit this is a second update after the one made in Edit
        // itself.
        await _customerRequestService.UpdateRequestTypeAsync(requestType);

        foreach (var aclRecord in await _aclService.GetAclRecordsAsync(requestType))
            if (!model.SelectedCustomerRoleIds.Contains(aclRecord.CustomerRoleId))
                await _aclService.DeleteAclRecordAsync(aclRecord);
        // Re-read after the deletions so that Except yields only roles not yet linked; Except also
        // drops repeated ids in the selection.
        var roleIds = await _aclService.GetCustomerRoleIdsWithAccessAsync(requestType);
        foreach (var roleId in model.SelectedCustomerRoleIds.Except(roleIds))
            await _aclService.InsertAclRecordAsync(requestType, roleId);

        // Store mappings go through synchronous service calls, unlike the awaited ACL calls above.
        foreach (var storeMapping in _storeMappingService.GetStoreMappings(requestType))
            if (!model.SelectedStoreIds.Contains(storeMapping.StoreId))
                _storeMappingService.DeleteStoreMapping(storeMapping);
        var storeIds = _storeMappingService.GetStoresIdsWithAccess(requestType);
        foreach (var storeId in model.SelectedStoreIds.Except(storeIds))
            _storeMappingService.InsertStoreMapping(requestType, storeId);
    }

    /// <summary>
    /// A null ConditionAttributeXml means the attribute has no condition. It stays null when
    /// conditions are disabled, the chosen attribute is not found, or it belongs to another request
    /// type. Otherwise the XML starts empty and gains one entry per posted value id.
    /// </summary>
    private async Task SaveConditionAttributesAsync(RequestTypeAttribute attribute, ConditionModel model)
    {
        string attributesXml = null;
        // The null-conditional guards against a missing ConditionModel; a disabled condition skips
        // the lookup entirely.
        var conditionAttribute = model?.EnableCondition == true
            ? await _customerRequestService.GetRequestTypeAttributeByIdAsync(model.SelectedAttributeId)
            : null;
        // Limiting the condition to attributes of the same request type keeps a form from
        // depending on a field it never shows.
        if (conditionAttribute != null && conditionAttribute.RequestTypeId == attribute.RequestTypeId)
        {
            attributesXml = string.Empty;
            // Values are read from the raw form, not the bound model; for attribute 7 the key is
            // "ConditionAttributeValues_7". Several values can arrive, as from checkboxes, and
            // blank entries are skipped.
            foreach (var valueId in Request.Form[$"ConditionAttributeValues_{conditionAttribute.Id}"].Where(v => !string.IsNullOrEmpty(v)))
                attributesXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(attributesXml, conditionAttribute, valueId);
        }
        attribute.ConditionAttributeXml = attributesXml;
    }

    #endregion

    #region Request types

    public async Task<IActionResult> List()
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        return View(GetViewPath("List"), await _requestTypeModelFactory.PrepareRequestTypeSearchModelAsync(new RequestTypeSearchModel()));
    }

    /// <summary>
    /// Answers the data-tables grid with JSON; a refused request gets the JSON denial, not a view.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> List(RequestTypeSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeListModelAsync(searchModel));
    }

    public async Task<IActionResult> Create()
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // New request types default to Published. The factory's last argument is false on first
        // display and true when a posted model is shown again after failed validation.
        return View(GetViewPath("Create"), await _requestTypeModelFactory.PrepareRequestTypeModelAsync(new RequestTypeModel { Published = true }, null, false));
    }

    /// <summary>
    /// continueEditing is true when the form was posted with the button named save-continue, which
    /// leads back to the edit page instead of the list.
    /// </summary>
    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Create(RequestTypeModel model, bool continueEditing)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // An invalid post redisplays the form with the user's input and saves nothing.
        if (!ModelState.IsValid)
            return View(GetViewPath("Create"), await _requestTypeModelFactory.PrepareRequestTypeModelAsync(model, null, true));

        var requestType = model.ToEntity<RequestType>();
        // The creation time is set on the server, never taken from the form.
        requestType.CreatedOnUtc = DateTime.UtcNow;
        // Insert first, so the Id exists for the locale, ACL and store records written next.
        await _customerRequestService.InsertRequestTypeAsync(requestType);
        await UpdateLocalesAsync(requestType, model);
        await SaveAclAndStoresAsync(requestType, model);

        return continueEditing ? RedirectToAction("Edit", new { id = requestType.Id }) : RedirectToAction("List");
    }

    public async Task<IActionResult> Edit(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var requestType = await _customerRequestService.GetRequestTypeByIdAsync(id);
        // A request type flagged Deleted is treated as missing, and the user is sent back to the
        // list.
        if (requestType == null || requestType.Deleted)
            return RedirectToAction("List");

        return View(GetViewPath("Edit"), await _requestTypeModelFactory.PrepareRequestTypeModelAsync(null, requestType, false));
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Edit(RequestTypeModel model, bool continueEditing)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var requestType = await _customerRequestService.GetRequestTypeByIdAsync(model.Id);
        if (requestType == null || requestType.Deleted)
            return RedirectToAction("List");

        if (!ModelState.IsValid)
            return View(GetViewPath("Edit"), await _requestTypeModelFactory.PrepareRequestTypeModelAsync(model, requestType, true));

        // ToEntity copies every mapped field from the model, so the stored creation time is kept
        // and restored after mapping.
        var createdOnUtc = requestType.CreatedOnUtc;
        requestType = model.ToEntity(requestType);
        requestType.CreatedOnUtc = createdOnUtc;
        await _customerRequestService.UpdateRequestTypeAsync(requestType);
        await UpdateLocalesAsync(requestType, model);
        await SaveAclAndStoresAsync(requestType, model);

        return continueEditing ? RedirectToAction("Edit", new { id = requestType.Id }) : RedirectToAction("List");
    }

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // An unknown id is ignored, and the user still lands on the list.
        var requestType = await _customerRequestService.GetRequestTypeByIdAsync(id);
        if (requestType != null)
            await _customerRequestService.DeleteRequestTypeAsync(requestType);

        return RedirectToAction("List");
    }

    #endregion

    #region Products, categories and manufacturers

    [HttpPost]
    public async Task<IActionResult> ProductList(RequestTypeProductSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeProductListModelAsync(searchModel));
    }

    [HttpPost]
    public async Task<IActionResult> ProductAdd(int requestTypeId, int[] selectedProductIds)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // Product ids already linked to the request type are skipped. Distinct and Except also
        // drop ids repeated in the selection, so for existing {5} and selection {5, 6, 6} only
        // product 6 is added. Ids with no product behind them are skipped too.
        var existing = (await _customerRequestService.GetRequestTypeProductByRequestTypeIdAsync(requestTypeId)).Select(p => p.ProductId).ToList();
        foreach (var productId in selectedProductIds.Distinct().Except(existing))
            if (await _productService.GetProductByIdAsync(productId) != null)
                await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestTypeId, ProductId = productId });

        return RedirectToAction("Edit", new { id = requestTypeId });
    }

    [HttpPost]
    public async Task<IActionResult> ProductDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var requestTypeProduct = await _customerRequestService.GetRequestTypeProductByIdAsync(id);
        if (requestTypeProduct != null)
            await _customerRequestService.DeleteRequestTypeProductAsync(requestTypeProduct);

        // Grid deletes answer true even when the id was not found, so the grid simply reloads.
        return Json(new { Result = true });
    }

    [HttpPost]
    public async Task<IActionResult> CategoryList(RequestTypeCategorySearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeCategoryListModelAsync(searchModel));
    }

    [HttpPost]
    public async Task<IActionResult> CategoryAdd(RequestTypeModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // A category is linked only when an id above zero was chosen and that category is not
        // linked yet, so posting the same category twice adds one link.
        var link = model.AddRequestTypeCategory;
        if (link.CategoryId > 0 && !(await _customerRequestService.GetRequestTypeCategoriesByRequestTypeIdAsync(model.Id)).Any(c => c.CategoryId == link.CategoryId))
            await _customerRequestService.InsertRequestTypeCategoryAsync(new RequestTypeCategory { RequestTypeId = model.Id, CategoryId = link.CategoryId });

        return RedirectToAction("Edit", new { id = model.Id });
    }

    [HttpPost]
    public async Task<IActionResult> CategoryDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var requestTypeCategory = await _customerRequestService.GetRequestTypeCategoryByIdAsync(id);
        if (requestTypeCategory != null)
            await _customerRequestService.DeleteRequestTypeCategoryAsync(requestTypeCategory);

        return Json(new { Result = true });
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerList(RequestTypeManufacturerSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeManufacturerListModelAsync(searchModel));
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerAdd(RequestTypeModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // Follows the same rules as CategoryAdd: the manufacturer id must be above zero and not
        // already linked.
        var link = model.AddRequestTypeManufacturer;
        if (link.ManufacturerId > 0 && !(await _customerRequestService.GetRequestTypeManufacturersByRequestTypeIdAsync(model.Id)).Any(m => m.ManufacturerId == link.ManufacturerId))
            await _customerRequestService.InsertRequestTypeManufacturerAsync(new RequestTypeManufacturer { RequestTypeId = model.Id, ManufacturerId = link.ManufacturerId });

        return RedirectToAction("Edit", new { id = model.Id });
    }

    [HttpPost]
    public async Task<IActionResult> ManufacturerDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var requestTypeManufacturer = await _customerRequestService.GetRequestTypeManufacturerByIdAsync(id);
        if (requestTypeManufacturer != null)
            await _customerRequestService.DeleteRequestTypeManufacturerAsync(requestTypeManufacturer);

        return Json(new { Result = true });
    }

    #endregion

    #region Attributes and their values

    [HttpPost]
    public async Task<IActionResult> AttributeList(RequestTypeAttributeSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeAttributeListModelAsync(searchModel));
    }

    public async Task<IActionResult> AttributeCreate(int requestTypeId)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // The new attribute form carries the parent request type id, so the post can attach the
        // attribute to it.
        var model = await _requestTypeModelFactory.PrepareRequestTypeAttributeModelAsync(new RequestTypeAttributeModel { RequestTypeId = requestTypeId }, null, false);
        return View(GetViewPath("AttributeCreate"), model);
    }

    [HttpPost]
    public async Task<IActionResult> AttributeCreate(RequestTypeAttributeModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // The parent request type must exist, otherwise nothing is saved.
        if (await _customerRequestService.GetRequestTypeByIdAsync(model.RequestTypeId) == null)
            return RedirectToAction("List");

        if (!ModelState.IsValid)
            return View(GetViewPath("AttributeCreate"), await _requestTypeModelFactory.PrepareRequestTypeAttributeModelAsync(model, null, true));

        // No condition is stored at creation; conditions are set in AttributeEdit once the
        // attribute exists.
        var attribute = model.ToEntity<RequestTypeAttribute>();
        await _customerRequestService.InsertRequestTypeAttributeAsync(attribute);
        foreach (var localized in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(attribute, x => x.Name, localized.Name, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(attribute, x => x.DefaultValue, localized.DefaultValue, localized.LanguageId);
        }

        // Opens the new attribute's edit page, where its values and condition are managed.
        return RedirectToAction("AttributeEdit", new { id = attribute.Id });
    }

    public async Task<IActionResult> AttributeEdit(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(id);
        // An unknown attribute id returns the user to the request type list.
        if (attribute == null)
            return RedirectToAction("List");

        return View(GetViewPath("AttributeEdit"), await _requestTypeModelFactory.PrepareRequestTypeAttributeModelAsync(null, attribute, false));
    }

    [HttpPost]
    public async Task<IActionResult> AttributeEdit(RequestTypeAttributeModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(model.Id);
        if (attribute == null)
            return RedirectToAction("List");

        if (!ModelState.IsValid)
            return View(GetViewPath("AttributeEdit"), await _requestTypeModelFactory.PrepareRequestTypeAttributeModelAsync(model, attribute, true));

        // The condition XML is set on the mapped entity before the single update below, so both
        // are saved together.
        attribute = model.ToEntity(attribute);
        await SaveConditionAttributesAsync(attribute, model.ConditionModel);
        await _customerRequestService.UpdateRequestTypeAttributeAsync(attribute);
        foreach (var localized in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(attribute, x => x.Name, localized.Name, localized.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(attribute, x => x.DefaultValue, localized.DefaultValue, localized.LanguageId);
        }

        return RedirectToAction("AttributeEdit", new { id = attribute.Id });
    }

    [HttpPost]
    public async Task<IActionResult> AttributeDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(id);
        if (attribute == null)
            return RedirectToAction("List");

        // The redirect reads RequestTypeId from the object already in memory, after the row is
        // deleted.
        await _customerRequestService.DeleteRequestTypeAttributeAsync(attribute);

        return RedirectToAction("Edit", new { id = attribute.RequestTypeId });
    }

    [HttpPost]
    public async Task<IActionResult> ValueList(RequestTypeAttributeValueSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeAttributeValueListModelAsync(searchModel));
    }

    public async Task<IActionResult> ValueCreatePopup(int requestTypeAttributeId)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // The popup model starts with only the parent attribute id; the factory fills in the rest.
        var model = await _requestTypeModelFactory.PrepareRequestTypeAttributeValueModelAsync(
            new RequestTypeAttributeValueModel { RequestTypeAttributeId = requestTypeAttributeId }, null, false);
        return View(GetViewPath("ValuePopup"), model);
    }

    public async Task<IActionResult> ValueEditPopup(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var value = await _customerRequestService.GetRequestTypeAttributeValueByIdAsync(id);
        if (value == null)
            return RedirectToAction("List");

        return View(GetViewPath("ValuePopup"), await _requestTypeModelFactory.PrepareRequestTypeAttributeValueModelAsync(null, value, false));
    }

    /// <summary>
    /// One post handler serves both popups: if no value with model.Id is found the value is
    /// inserted, otherwise it is updated.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> ValuePopup(RequestTypeAttributeValueModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(model.RequestTypeAttributeId);
        if (attribute == null)
            return RedirectToAction("List");

        // The value is read before validation so that an invalid post can redisplay it with the
        // existing entity.
        var value = await _customerRequestService.GetRequestTypeAttributeValueByIdAsync(model.Id);
        if (!ModelState.IsValid)
            return View(GetViewPath("ValuePopup"), await _requestTypeModelFactory.PrepareRequestTypeAttributeValueModelAsync(model, value, true));

        if (value == null)
        {
            value = model.ToEntity<RequestTypeAttributeValue>();
            await _customerRequestService.InsertRequestTypeAttributeValueAsync(value);
        }
        else
        {
            value = model.ToEntity(value);
            await _customerRequestService.UpdateRequestTypeAttributeValueAsync(value);
        }
        // Only the Name is localized for attribute values.
        foreach (var localized in model.Locales)
            await _localizedEntityService.SaveLocalizedValueAsync(value, x => x.Name, localized.Name, localized.LanguageId);

        return RedirectToAction("AttributeEdit", new { id = attribute.Id });
    }

    [HttpPost]
    public async Task<IActionResult> ValueDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var value = await _customerRequestService.GetRequestTypeAttributeValueByIdAsync(id);
        if (value != null)
            await _customerRequestService.DeleteRequestTypeAttributeValueAsync(value);

        return Json(new { Result = true });
    }

    #endregion

    #region Conditions

    [HttpPost]
    public async Task<IActionResult> ConditionList(RequestTypeConditionSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeConditionListModelAsync(searchModel));
    }

    /// <summary>
    /// The condition popup; posting a changed type or property reloads it with that choice's operators and values
    /// </summary>
    public async Task<IActionResult> ConditionPopup(int requestTypeId, int id = 0, int conditionTypeId = -1, int conditionPropertyId = -1)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // With no matching condition, the model describes a new one, and the request type id comes
        // from the query.
        var condition = await _customerRequestService.GetConditionByIdAsync(id);
        var model = await _requestTypeModelFactory.PrepareRequestTypeConditionPopUpModelAsync(null, condition);
        model.RequestTypeId = condition?.RequestTypeId ?? requestTypeId;
        // Here -1 means the parameter was not passed. For example, conditionTypeId 2 with
        // conditionPropertyId -1 sets the type to 2 and keeps the property. The model is then
        // rebuilt from a fresh popup model carrying only id, request type, group, type and
        // property, so the factory offers the operators and values that match the new choice, and
        // any earlier operator or value is dropped.
        if (conditionTypeId >= 0 || conditionPropertyId >= 0)
        {
            model.ConditionTypeId = conditionTypeId >= 0 ? conditionTypeId : model.ConditionTypeId;
            model.ConditionPropertyId = conditionPropertyId >= 0 ? conditionPropertyId : model.ConditionPropertyId;
            model = await _requestTypeModelFactory.PrepareRequestTypeConditionPopUpModelAsync(
                new RequestTypeConditionPopUpModel { Id = model.Id, RequestTypeId = model.RequestTypeId, ConditionGroupId = model.ConditionGroupId,
                    ConditionTypeId = model.ConditionTypeId, ConditionPropertyId = model.ConditionPropertyId }, null);
        }

        return View(GetViewPath("ConditionPopup"), model);
    }

    [HttpPost]
    public async Task<IActionResult> ConditionPopup(RequestTypeConditionPopUpModel model)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        // The request type named in the post must exist before a condition is saved for it.
        if (await _customerRequestService.GetRequestTypeByIdAsync(model.RequestTypeId) == null)
            return RedirectToAction("List");

        // An id with no matching condition starts a new one, which is inserted below.
        var condition = await _customerRequestService.GetConditionByIdAsync(model.Id) ?? new RequestTypeCondition();
        condition.RequestTypeId = model.RequestTypeId;
        // The group id is overwritten only when a positive one is posted; otherwise the condition
        // keeps the group it has.
        condition.ConditionGroupId = model.ConditionGroupId > 0 ? model.ConditionGroupId : condition.ConditionGroupId;
        condition.ConditionTypeId = model.ConditionTypeId;
        condition.ConditionPropertyId = model.ConditionPropertyId;
        condition.ConditionOperatorId = model.ConditionOperatorId;
        //the numeric conditions are entered as text and evaluated as the value id
        condition.ConditionValueId = model.ConditionValueId > 0 || !int.TryParse(model.ConditionValue, out var value) ? model.ConditionValueId : value;
        condition.ConditionValue = model.ConditionValue;
        // An Id of 0 marks a condition that was never saved.
        if (condition.Id == 0)
            await _customerRequestService.InsertConditionAsync(condition);
        else
            await _customerRequestService.UpdateConditionAsync(condition);

        return RedirectToAction("Edit", new { id = condition.RequestTypeId });
    }

    [HttpPost]
    public async Task<IActionResult> ConditionDelete(int id)
    {
        if (!await AuthorizeAsync())
            return AccessDeniedView();

        var condition = await _customerRequestService.GetConditionByIdAsync(id);
        if (condition != null)
            await _customerRequestService.DeleteConditionAsync(condition);

        return Json(new { Result = true });
    }

    #endregion

    #region Tab of the product, category and manufacturer pages

    /// <summary>
    /// Serves the request-type grid on the product, category and manufacturer pages. It calls the
    /// factory overload that takes the tab search model.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> TabList(TabContentSearchModel searchModel)
    {
        if (!await AuthorizeAsync())
            return await AccessDeniedDataTablesJson();

        return Json(await _requestTypeModelFactory.PrepareRequestTypeListModelAsync(searchModel));
    }

    #endregion
}
