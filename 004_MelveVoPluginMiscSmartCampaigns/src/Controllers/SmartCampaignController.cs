/*
 * Admin back office for smart campaigns: GET actions render Razor views under the plugin folder,
 * and POST grid or ajax actions return JSON built by the model factory. Create and Edit both go
 * through SaveCampaignAsync, which converts local dates to UTC, inserts or updates the campaign,
 * and then writes localized texts and ACL records that need its Id. Requirements form a tree under
 * one "Root" group per campaign, which is created lazily the first time something is attached to
 * it. Sending actions hand the campaign to the processing service and report its queued count as
 * notifications. Every action carries the same campaign create/edit permission check.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Factories;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Controllers;

/// <summary>
/// The campaign back office: campaigns, their requirements, products, reports and message queue, and the e-mail log
/// </summary>
public class SmartCampaignController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Builds every view and grid model; the controller itself only maps, saves and redirects.
    /// </summary>
    private readonly ISmartCampaignModelFactory _smartCampaignModelFactory;
    private readonly ISmartCampaignService _smartCampaignService;
    /// <summary>
    /// Does the actual queueing of campaign e-mails; the controller only passes the campaign and
    /// reports the count it returns.
    /// </summary>
    private readonly ISmartCampaignProcessingService _smartCampaignProcessingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly INotificationService _notificationService;
    private readonly IAclService _aclService;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly IAttributeService<CheckoutAttribute, CheckoutAttributeValue> _checkoutAttributeService;
    private readonly IAttributeService<CustomerAttribute, CustomerAttributeValue> _customerAttributeService;
    /// <summary>
    /// Used only to fetch the licence notice shown on the List, Edit and EmailLog pages.
    /// </summary>
    private readonly TestDataPlugin _testDataPlugin;
    private readonly IProductService _productService;
    private readonly IProductAttributeService _productAttributeService;
    /// <summary>
    /// Turns the product attribute values posted by ProductAdd into the attributes XML stored with
    /// a campaign product.
    /// </summary>
    private readonly IProductAttributeParser _productAttributeParser;

    #endregion

    #region Ctor

    /// <summary>
    /// All services arrive through dependency injection; the constructor only stores them.
    /// </summary>
    public SmartCampaignController(ISmartCampaignModelFactory smartCampaignModelFactory,
        ISmartCampaignService smartCampaignService,
        ISmartCampaignProcessingService smartCampaignProcessingService,
        ILocalizationService localizationService,
        ILocalizedEntityService localizedEntityService,
        INotificationService notificationService,
        IAclService aclService,
        IDateTimeHelper dateTimeHelper,
        ISpecificationAttributeService specificationAttributeService,
        IAttributeService<CheckoutAttribute, CheckoutAttributeValue> checkoutAttributeService,
        IAttributeService<CustomerAttribute, CustomerAttributeValue> customerAttributeService,
        TestDataPlugin testDataPlugin,
        IProductService productService,
        IProductAttributeService productAttributeService,
        IProductAttributeParser productAttributeParser)
    {
        _productService = productService;
        _productAttributeService = productAttributeService;
        _productAttributeParser = productAttributeParser;
        _smartCampaignModelFactory = smartCampaignModelFactory;
        _smartCampaignService = smartCampaignService;
        _smartCampaignProcessingService = smartCampaignProcessingService;
        _localizationService = localizationService;
        _localizedEntityService = localizedEntityService;
        _notificationService = notificationService;
        _aclService = aclService;
        _dateTimeHelper = dateTimeHelper;
        _specificationAttributeService = specificationAttributeService;
        _checkoutAttributeService = checkoutAttributeService;
        _customerAttributeService = customerAttributeService;
        _testDataPlugin = testDataPlugin;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Maps a view name to its file in the plugin folder, e.g. "Edit" becomes
    /// ~/Plugins/{SystemName}/Views/Admin/SmartCampaign/Edit.cshtml.
    /// </summary>
    private static string ViewPath(string view) => $"~/Plugins/{SmartCampaignDefaults.SystemName}/Views/Admin/SmartCampaign/{view}.cshtml";

    /// <summary>
    /// Adds an error notification only when the licence check returns a non-empty message, so a
    /// registered state shows nothing.
    /// </summary>
    private async Task ShowLicenceMessageAsync()
    {
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
            _notificationService.ErrorNotification(message);
    }

    /// <summary>
    /// A null input stays null; any other value is read as a time in the zone returned by
    /// GetCurrentTimeZoneAsync and converted to UTC.
    /// </summary>
    private async Task<DateTime?> ToUtcAsync(DateTime? value) =>
        value.HasValue ? _dateTimeHelper.ConvertToUtcTime(value.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null;

    /// <summary>
    /// The campaign row is saved before the localized values and ACL records because both are keyed
    /// on its Id, which is still 0 for a new campaign until the insert runs.
    /// </summary>
    private async Task SaveCampaignAsync(SmartCampaign smartCampaign, SmartCampaignModel model)
    {
        smartCampaign.StartDateTimeUtc = await ToUtcAsync(model.StartDateTime);
        smartCampaign.EndDateTimeUtc = await ToUtcAsync(model.EndDateTime);
        smartCampaign.DontSendBeforeDateUtc = await ToUtcAsync(model.DontSendBeforeDate);
        // SubjectToAcl is true only when at least one role is selected; a null or empty selection
        // turns the restriction off.
        smartCampaign.SubjectToAcl = model.SelectedCustomerRoleIds?.Any() == true;

        // Id 0 marks a campaign mapped from the Create form, so it gets a creation time and an
        // insert; any other Id is updated.
        if (smartCampaign.Id == 0)
        {
            smartCampaign.CreatedOnUtc = DateTime.UtcNow;
            await _smartCampaignService.InsertSmartCampaignAsync(smartCampaign);
        }
        else
            await _smartCampaignService.UpdateSmartCampaignAsync(smartCampaign);

        // Each posted locale writes its own Subject and Body for its language.
        foreach (var locale in model.Locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(smartCampaign, x => x.Subject, locale.Subject, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(smartCampaign, x => x.Body, locale.Body, locale.LanguageId);
        }

        // Synchronises ACL in two passes: records for roles that are no longer selected are
        // deleted, then roles that are selected but lack a record are inserted. E.g. selected
        // {1,3} with existing {1,2} deletes role 2 and inserts role 3.
        var selectedRoleIds = model.SelectedCustomerRoleIds ?? new List<int>();
        foreach (var record in await _aclService.GetAclRecordsAsync(smartCampaign))
            if (!selectedRoleIds.Contains(record.CustomerRoleId))
                await _aclService.DeleteAclRecordAsync(record);
        var existingRoleIds = await _aclService.GetCustomerRoleIdsWithAccessAsync(smartCampaign);
        foreach (var roleId in selectedRoleIds.Except(existingRoleIds))
            await _aclService.InsertAclRecordAsync(smartCampaign, roleId);
    }

    /// <summary>
    /// Gets the top group of the campaign's requirements, the one the processing service starts from
    /// </summary>
    private async Task<SmartCampaignRequirement> GetRootRequirementAsync(int smartCampaignId)
    {
        // The root is the first group whose category is the literal "Root"; other groups and leaf
        // requirements hang below it.
        var root = (await _smartCampaignService.GetRequirementsBySmartCampaignIdAsync(smartCampaignId, true))
            .FirstOrDefault(requirement => requirement.IsGroup && requirement.RequirementCategory == "Root");
        if (root != null)
            return root;

        // With no root yet, one is created with And interaction and no parent, so every campaign
        // gains a root on its first requirement or group.
        root = new SmartCampaignRequirement
        {
            SmartCampaignId = smartCampaignId,
            IsGroup = true,
            RequirementCategory = "Root",
            InteractionType = GroupInteractionType.And
        };
        await _smartCampaignService.InsertRequirementAsync(root);
        return root;
    }

    /// <summary>
    /// Depth-first: each child subtree is removed before its parent, so no requirement is left
    /// pointing at a deleted parent.
    /// </summary>
    private async Task DeleteRequirementTreeAsync(SmartCampaignRequirement requirement)
    {
        foreach (var child in await _smartCampaignService.GetRequirementsByParentAsync(requirement))
            await DeleteRequirementTreeAsync(child);
        await _smartCampaignService.DeleteRequirementAsync(requirement);
    }

    #endregion

    #region Campaigns

    /// <summary>
    /// Renders the campaign list page with an empty search model and shows the licence notice.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> List()
    {
        var model = await _smartCampaignModelFactory.PrepareSmartCampaignSearchModelAsync(new SmartCampaignSearchModel());
        await ShowLicenceMessageAsync();
        return View(ViewPath("List"), model);
    }

    /// <summary>
    /// Grid endpoint: the posted search model (paging and filters) comes back as a JSON page of
    /// campaigns.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> List(SmartCampaignSearchModel searchModel) =>
        Json(await _smartCampaignModelFactory.PrepareSmartCampaignListModelAsync(searchModel));

    /// <summary>
    /// Renders the create form from a fresh model.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Create() =>
        View(ViewPath("Create"), await _smartCampaignModelFactory.PrepareSmartCampaignModelAsync(new SmartCampaignModel(), null, false));

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Create(SmartCampaignModel model)
    {
        // On validation failure the posted values are redisplayed through the factory, with true
        // as the last argument.
        if (!ModelState.IsValid)
            return View(ViewPath("Create"), await _smartCampaignModelFactory.PrepareSmartCampaignModelAsync(model, null, true));

        // The new entity has Id 0, which makes SaveCampaignAsync insert it.
        var smartCampaign = model.ToEntity<SmartCampaign>();
        await SaveCampaignAsync(smartCampaign, model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Added"));
        // The redirect uses the Id assigned by the insert, so the user lands on the new campaign's
        // edit page.
        return RedirectToAction(nameof(Edit), new { id = smartCampaign.Id });
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Edit(int id)
    {
        // An unknown id sends the user back to the list instead of showing an error.
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(id);
        if (smartCampaign == null)
            return RedirectToAction(nameof(List));

        await ShowLicenceMessageAsync();
        return View(ViewPath("Edit"), await _smartCampaignModelFactory.PrepareSmartCampaignModelAsync(null, smartCampaign, false));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Edit(SmartCampaignModel model)
    {
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(model.Id);
        if (smartCampaign == null)
            return RedirectToAction(nameof(List));

        if (!ModelState.IsValid)
            return View(ViewPath("Edit"), await _smartCampaignModelFactory.PrepareSmartCampaignModelAsync(model, smartCampaign, true));

        // ToEntity copies the posted fields onto the loaded entity, so it keeps its Id and is
        // updated, not inserted.
        smartCampaign = model.ToEntity(smartCampaign);
        await SaveCampaignAsync(smartCampaign, model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Updated"));
        return RedirectToAction(nameof(Edit), new { id = smartCampaign.Id });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> Delete(int id)
    {
        // Deleting a missing campaign is a silent no-op; either way the list is shown.
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(id);
        if (smartCampaign != null)
            await _smartCampaignService.DeleteSmartCampaignAsync(smartCampaign);
        return RedirectToAction(nameof(List));
    }

    #endregion

    #region Sending

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> SendNow(int id)
    {
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(id);
        if (smartCampaign == null)
            return RedirectToAction(nameof(List));

        // The returned count is put into the localized "Queued" message through string.Format.
        var count = await _smartCampaignProcessingService.SendEmailsSmartCampaignAsync(smartCampaign);
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Queued"), count));
        return RedirectToAction(nameof(Edit), new { id });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> SendToManualList(int id, string manualEmailList)
    {
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(id);
        if (smartCampaign == null)
            return RedirectToAction(nameof(List));

        // Entries that fail parsing are reported one by one, each as its own error notification,
        // while the valid addresses are still sent.
        var emails = SmartCampaignExtensions.ParseManualEmailList(manualEmailList, out var invalidEntries);
        foreach (var entry in invalidEntries)
            _notificationService.ErrorNotification($"{await _localizationService.GetResourceAsync("Admin.Common.WrongEmail")}: {entry}");

        // Any exception from queueing is shown as an error notification instead of failing the
        // request, and the edit page still loads.
        try
        {
            var count = await _smartCampaignProcessingService.SendEmailsToManualListAsync(smartCampaign, emails);
            _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Queued"), count));
        }
        catch (Exception exception)
        {
            _notificationService.ErrorNotification(exception.Message);
        }

        return RedirectToAction(nameof(Edit), new { id });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> SendTestEmail(int id, string testEmail)
    {
        var smartCampaign = await _smartCampaignService.GetSmartCampaignByIdAsync(id);
        if (smartCampaign == null)
            return RedirectToAction(nameof(List));

        try
        {
            // A true result is reported with the same "Queued" message and a count of 1; false
            // shows the "NotQueued" message.
            if (await _smartCampaignProcessingService.SendOneEmailSmartCampaignAsync(smartCampaign, testEmail))
                _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Queued"), 1));
            else
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SmartCampaigns.NotQueued"));
        }
        catch (Exception exception)
        {
            _notificationService.ErrorNotification(exception.Message);
        }

        return RedirectToAction(nameof(Edit), new { id });
    }

    #endregion

    #region Requirements

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> RequirementProperties(string requirementCategory)
    {
        // Local helper that lists an enum's member names with each name used as both id and label.
        IEnumerable<JueryAnswer> Names<TEnum>() where TEnum : struct, Enum =>
            Enum.GetNames<TEnum>().Select(name => new JueryAnswer { id = name, name = name });

        // A category name that does not parse, or a parsed category without a case, yields an
        // empty list. Billing and shipping address share one operator set. The attribute
        // categories return their attributes, with the entity Id as text for the id.
        var answers = Enum.TryParse<RequirementCategory>(requirementCategory, out var category) ? category switch
        {
            RequirementCategory.BillingAddress or RequirementCategory.ShippingAddress => Names<ShippingAddressOperators>(),
            RequirementCategory.Order => Names<OrderTotalOperators>(),
            RequirementCategory.Product => Names<ProductOperators>(),
            RequirementCategory.PaymentMethods => Names<PaymentMethodOperators>(),
            RequirementCategory.ShippingMethods => Names<ShipmentMethodOperators>(),
            RequirementCategory.CheckoutAttributes => (await _checkoutAttributeService.GetAllAttributesAsync())
                .Select(attribute => new JueryAnswer { id = attribute.Id.ToString(), name = attribute.Name }),
            RequirementCategory.CustomerAttributes => (await _customerAttributeService.GetAllAttributesAsync())
                .Select(attribute => new JueryAnswer { id = attribute.Id.ToString(), name = attribute.Name }),
            RequirementCategory.SpecificationAttributes => (await _specificationAttributeService.GetAllSpecificationAttributesAsync())
                .Select(attribute => new JueryAnswer { id = attribute.Id.ToString(), name = attribute.Name }),
            _ => []
        } : [];

        return Json(answers.ToList());
    }

    /// <summary>
    /// Returns the twelve fixed comparison operators, each constant used as both id and label.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public IActionResult RequirementOperators() => Json(new[]
    {
        SmartCampaignRequirement.EQUALS_OPERATOR, SmartCampaignRequirement.NOT_EQUALS_OPERATOR, SmartCampaignRequirement.CONTAINS_OPERATOR,
        SmartCampaignRequirement.NOT_CONTAINS_OPERATOR, SmartCampaignRequirement.STARTS_OPERATOR, SmartCampaignRequirement.NOT_STARTS_OPERATOR,
        SmartCampaignRequirement.ENDS_OPERATOR, SmartCampaignRequirement.NOT_ENDS_OPERATOR, SmartCampaignRequirement.GREATER_THEN_OPERATOR,
        SmartCampaignRequirement.GREATER_THEN_OR_EQUALS_OPERATOR, SmartCampaignRequirement.LESS_THEN_OPERATOR, SmartCampaignRequirement.LESS_THEN_OR_EQUALS_OPERATOR
    }.Select(name => new JueryAnswer { id = name, name = name }).ToList());

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> AddRequirementGroup(int smartCampaignId, string groupName, int interactionTypeId)
    {
        // Rejects an unknown campaign or a blank group name before anything is written.
        if (await _smartCampaignService.GetSmartCampaignByIdAsync(smartCampaignId) == null || string.IsNullOrWhiteSpace(groupName))
            return ErrorJson("Wrong campaign or group name");

        // New groups are always attached to the root, so this action places groups only one level
        // below it.
        var root = await GetRootRequirementAsync(smartCampaignId);
        var group = new SmartCampaignRequirement
        {
            SmartCampaignId = smartCampaignId,
            ParentId = root.Id,
            IsGroup = true,
            RequirementCategory = groupName.Trim(),
            InteractionType = (GroupInteractionType)interactionTypeId
        };
        await _smartCampaignService.InsertRequirementAsync(group);
        return Json(new JueryAnswer { id = group.Id.ToString(), name = group.RequirementCategory });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> AddRequirement(int smartCampaignId, int requirementGroupId, RequirementModel model)
    {
        // The category must be an exact RequirementCategory enum name, as RequirementProperties
        // expects.
        if (await _smartCampaignService.GetSmartCampaignByIdAsync(smartCampaignId) == null ||
            !Enum.TryParse<RequirementCategory>(model.RequirementCategory, out _))
            return ErrorJson("Wrong campaign or requirement type");

        // A group id of 0 or less, an id that is not found or not a group, or a group of another
        // campaign all fall back to the root. E.g. requirementGroupId 0 attaches the requirement
        // directly under Root.
        var parent = requirementGroupId > 0 ? await _smartCampaignService.GetRequirementByIdAsync(requirementGroupId) : null;
        parent = parent is { IsGroup: true } && parent.SmartCampaignId == smartCampaignId ? parent : await GetRootRequirementAsync(smartCampaignId);
        var requirement = new SmartCampaignRequirement
        {
            SmartCampaignId = smartCampaignId,
            ParentId = parent.Id,
            RequirementCategory = model.RequirementCategory,
            RequirementProperty = model.RequirementProperty,
            RequirementOperator = model.RequirementOperator,
            RequirementValue = model.RequirementValue,
            ForAllCart = model.ForAllCart
        };
        await _smartCampaignService.InsertRequirementAsync(requirement);
        return Json(new JueryAnswer { id = requirement.Id.ToString(), name = await requirement.GetRequirementNameAsync(_localizationService) });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> RequirementList(int smartCampaignId)
    {
        // The root has no ParentId, so the filter below leaves it out of the grid; every other
        // node shows its parent's category as its group, which is "Root" for top-level groups.
        var requirements = await _smartCampaignService.GetRequirementsBySmartCampaignIdAsync(smartCampaignId);
        return Json(new
        {
            data = await requirements.Where(requirement => requirement.ParentId.HasValue).SelectAwait(async requirement => new
            {
                id = requirement.Id,
                group = requirements.FirstOrDefault(parent => parent.Id == requirement.ParentId)?.RequirementCategory,
                name = requirement.IsGroup ? $"{requirement.RequirementCategory} ({requirement.InteractionType})"
                    : $"{await requirement.GetRequirementNameAsync(_localizationService)}: {requirement.RequirementProperty} {requirement.RequirementOperator} {requirement.RequirementValue}"
            }).ToListAsync()
        });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> DeleteRequirement(int id)
    {
        // Removes the whole subtree below the requirement, and an empty JSON result is returned
        // whether or not the id was found.
        var requirement = await _smartCampaignService.GetRequirementByIdAsync(id);
        if (requirement != null)
            await DeleteRequirementTreeAsync(requirement);
        return new NullJsonResult();
    }

    #endregion

    #region Products

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ProductList(SmartCampaignProductSearchModel searchModel) =>
        Json(await _smartCampaignModelFactory.PrepareSmartCampaignProductListModelAsync(searchModel));

    /// <summary>
    /// Ajax product lookup: the first page of up to 20 products matching the keywords, hidden
    /// products included.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public IActionResult ProductSearch(string keywords) =>
        Json(_productService.SearchProducts(0, 20, keywords: keywords, showHidden: true)
            .Select(product => new JueryAnswer { id = product.Id.ToString(), name = product.Name }).ToList());

    /// <summary>
    /// Builds a product model that holds only the ProductId so the factory fills in its attribute
    /// picker data, and only that attribute list is returned.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ProductAttributes(int productId) =>
        Json((await _smartCampaignModelFactory.PrepareSmartCampaignProductModelAsync(new SmartCampaignProduct { ProductId = productId })).ProductAttributes);

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ProductAdd(int smartCampaignId, int productId, IFormCollection form)
    {
        // Rejects an unknown campaign or a non-positive product id.
        if (await _smartCampaignService.GetSmartCampaignByIdAsync(smartCampaignId) == null || productId <= 0)
            return ErrorJson("Wrong campaign or product");

        //the values picked in the product's attribute picker
        var attributesXml = string.Empty;
        // Each attribute mapping of the product reads the form field named
        // product_attribute_{mappingId}; every non-empty value is appended, so a checkbox mapping
        // 7 posting "12" and "15" adds two values. With nothing selected an empty string is
        // stored.
        foreach (var mapping in await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(productId))
            foreach (var value in form[$"product_attribute_{mapping.Id}"].Where(value => !string.IsNullOrEmpty(value)))
                attributesXml = _productAttributeParser.AddProductAttribute(attributesXml, mapping, value);

        var smartCampaignProduct = new SmartCampaignProduct { SmartCampaignId = smartCampaignId, ProductId = productId, AttributesXml = attributesXml };
        await _smartCampaignService.InsertSmartCampaignProductAsync(smartCampaignProduct);
        // The response is the grid row built from the saved entity, including its new Id.
        return Json(await _smartCampaignModelFactory.PrepareSmartCampaignProductModelAsync(smartCampaignProduct));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ProductDelete(int id)
    {
        var smartCampaignProduct = await _smartCampaignService.GetSmartCampaignProductByIdAsync(id);
        if (smartCampaignProduct != null)
            await _smartCampaignService.DeleteSmartCampaignProductAsync(smartCampaignProduct);
        return new NullJsonResult();
    }

    #endregion

    #region Reports, message queue and e-mail log

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ReportList(SmartCampaignReportSearchModel searchModel) =>
        Json(await _smartCampaignModelFactory.PrepareSmartCampaignReportListModelAsync(searchModel));

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> MessageQueueList(MessageQueueSearchModel searchModel) =>
        Json(await _smartCampaignModelFactory.PrepareMessageQueueListModelAsync(searchModel));

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ClearMessages(int id, int clearMessageDays)
    {
        // The campaign id and the posted day count are passed unchanged to the service, and the
        // edit page is shown again.
        await _smartCampaignService.ClearMessagesAsync(id, clearMessageDays);
        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>
    /// Renders the e-mail log page and shows the licence notice.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> EmailLog()
    {
        var model = await _smartCampaignModelFactory.PrepareSmartCampaignLogSearchModelAsync(new SmartCampaignLogSearchModel());
        await ShowLicenceMessageAsync();
        return View(ViewPath("EmailLog"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> EmailLog(SmartCampaignLogSearchModel searchModel) =>
        Json(await _smartCampaignModelFactory.PrepareSmartCampaignLogListModelAsync(searchModel));

    /// <summary>
    /// Takes no campaign id and returns to the e-mail log page afterwards.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ClearReports()
    {
        await _smartCampaignService.ClearReportsAsync();
        return RedirectToAction(nameof(EmailLog));
    }

    #endregion
}
