/*
 * Builds the admin view models for the smart campaign plugin. These are search models with store,
 * type, report-level and paging choices, paged grid list models for campaigns, logs, reports,
 * products, queued messages, unsubscribers and email redirects, and the full edit model for one
 * campaign. Each list method turns the 1-based grid page into a 0-based page index and queries the
 * matching plugin or platform service. It then passes the paged result to PrepareToGridAsync with
 * a lambda that maps each row to its model, resolving store names, user-time dates and localized
 * enum text per row. Filter values of 0 offered by the search methods, such as the "All" entries,
 * are turned into a null filter by the campaign and log list methods. The factory keeps no mutable
 * state of its own: every field is readonly and set once from injected services and settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Messages;
using Nop.Services.Attributes;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Gdpr;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Services;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using System.Linq;
using System.Text;
using Nop.Core.Domain.Media;
using Nop.Services.Media;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Factories
{
    /// <summary>
    /// Represents the smart campaign model factory
    /// </summary>
    public partial class SmartCampaignModelFactory : ISmartCampaignModelFactory
    {
        #region Fields

        /// <summary>
        /// Only IgnoreStoreLimitations is read from these settings; it decides whether search forms
        /// hide their store dropdown.
        /// </summary>
        private readonly CatalogSettings _catalogSettings;
        /// <summary>
        /// The accessor and the URL helper factory below are used together in the message queue
        /// list to build admin links, which needs an active MVC action context at call time.
        /// </summary>
        private readonly IActionContextAccessor _actionContextAccessor;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly IAttributeService<CheckoutAttribute, CheckoutAttributeValue> _checkoutAttributeService;
        private readonly IAttributeService<CustomerAttribute, CustomerAttributeValue> _customerAttributeService;
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly ICustomerService _customerService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IGdprService _gdprService;
        private readonly ILocalizationService _localizationService;
        private readonly ILocalizedModelFactory _localizedModelFactory;
        private readonly IMessageTokenProvider _messageTokenProvider;
        private readonly IProductAttributeFormatter _productAttributeFormatter;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IProductService _productService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly ISettingService _settingService;
        private readonly ISmartCampaignEmailRedirectService _smartCampaignEmailRedirectService;
        private readonly ISmartCampaignService _smartCampaignService;
        private readonly ISmartCampaignUnsubscriberService _smartCampaignUnsubscriberService;
        private readonly IStoreService _storeService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly IUrlHelperFactory _urlHelperFactory;

        /// <summary>
        /// Plugin settings captured at construction; only RespectGdprConsent is read from them.
        /// GdprSettings, by contrast, are loaded fresh through ISettingService on every edit-model
        /// call.
        /// </summary>
        private readonly SmartCampaignSettings _smartCampaignSettings;

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency is injected and stored unchanged; the constructor does no work beyond
        /// these assignments.
        /// </summary>
        public SmartCampaignModelFactory(IActionContextAccessor actionContextAccessor,
        IUrlHelperFactory urlHelperFactory,
        IBaseAdminModelFactory baseAdminModelFactory,
        IAclSupportedModelFactory aclSupportedModelFactory,
        ILocalizedModelFactory localizedModelFactory,
        ISmartCampaignService smartCampaignService,
        ISmartCampaignUnsubscriberService smartCampaignUnsubscriberService,
        ISmartCampaignEmailRedirectService smartCampaignEmailRedirectService,
        IAttributeService<CheckoutAttribute, CheckoutAttributeValue> checkoutAttributeService,
        IAttributeService<CustomerAttribute, CustomerAttributeValue> customerAttributeService,
        ICustomerService customerService,
        IQueuedEmailService queuedEmailService,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IStoreService storeService,
        ILocalizationService localizationService,
        ISpecificationAttributeService specificationAttributeService,
        IProductAttributeFormatter productAttributeFormatter,
        IMessageTokenProvider messageTokenProvider,
        IDateTimeHelper dateTimeHelper,
        IGdprService gdprService,
        ISettingService settingService,
        CatalogSettings catalogSettings,
        SmartCampaignSettings smartCampaignSettings)
        {
            _storeService = storeService;
            _actionContextAccessor = actionContextAccessor;
            _urlHelperFactory = urlHelperFactory;
            _dateTimeHelper = dateTimeHelper;
            _aclSupportedModelFactory = aclSupportedModelFactory;
            _baseAdminModelFactory = baseAdminModelFactory;
            _localizedModelFactory = localizedModelFactory;
            _smartCampaignService = smartCampaignService;
            _smartCampaignUnsubscriberService = smartCampaignUnsubscriberService;
            _smartCampaignEmailRedirectService = smartCampaignEmailRedirectService;
            _checkoutAttributeService = checkoutAttributeService;
            _customerAttributeService = customerAttributeService;
            _customerService = customerService;
            _queuedEmailService = queuedEmailService;
            _productService = productService;
            _productAttributeService = productAttributeService;
            _localizationService = localizationService;
            _specificationAttributeService = specificationAttributeService;
            _productAttributeFormatter = productAttributeFormatter;
            _messageTokenProvider = messageTokenProvider;
            _gdprService = gdprService;
            _settingService = settingService;
            _catalogSettings = catalogSettings;
            _smartCampaignSettings = smartCampaignSettings;
        }
        #endregion

        #region Utility

        /// <summary>
        /// Get string
        /// </summary>
        /// <param name="args">Object Array</param>
        /// <returns>string</returns>
        private string GetString(string[] args)
        {
            // Joins the strings with ", " between neighbours and none after the last. For example,
            // ["%A%", "%B%", "%C%"] gives "%A%, %B%, %C%", a single item gives just that item, and
            // an empty array gives an empty string. A null array throws when Length is read.
            StringBuilder str = new StringBuilder();
            for(int i =0 ; i < args.Length; i++)
            {
                string arg = args[i];
                str.Append(arg);
                // The separator is skipped on the last index so the result carries no trailing
                // comma.
                if(i != args.Length - 1)
                {
                    str.Append(", ");
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Prepare smartCampaign search model
        /// </summary>
        /// <param name="searchModel">Smart campaign search model</param>
        /// <param name="smartCampaign">Smart campaign</param>
        protected virtual void PrepareSmartCampaignSearchModel(SmartCampaignSearchModel searchModel, SmartCampaign smartCampaign)
        {
            // Both arguments are required: a null search model or campaign throws before anything
            // is set.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            if (smartCampaign == null)
                throw new ArgumentNullException(nameof(smartCampaign));

            // The campaign id is stored on the nested search model so that the grids on the edit
            // page query rows for this campaign only.
            searchModel.SmartCampaignId = smartCampaign.Id;

            //prepare page parameters
            searchModel.SetGridPageSize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare smartCampaign search model
        /// </summary>
        /// <param name="searchModel">Smart campaign search model</param>
        /// <returns>Smart campaign search model</returns>
        public virtual async Task<SmartCampaignSearchModel> PrepareSmartCampaignSearchModelAsync(SmartCampaignSearchModel searchModel)
        {
            // Fills the campaign search form: store dropdown, page size and the type filter list.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            // The store list is hidden either when the catalog ignores store limitations or when
            // SelectionIsNotPossible reports that the prepared list gives nothing to choose.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();

            //prepare page parameters
            searchModel.SetGridPageSize();

            //prepare available smart campaign types
            searchModel.AvailableSmartCampaignTypes = (await SmartCampaignType.ByBuyersOfTheProduct.ToSelectListAsync(false)).ToList();
            // An "All" entry with value 0 goes first. PrepareSmartCampaignListModelAsync turns a
            // type id of 0 into a null type list, so choosing "All" sends no type id.
            searchModel.AvailableSmartCampaignTypes.Insert(0, new SelectListItem { Text = await _localizationService.GetResourceAsync("Admin.Common.All"), Value = "0" });

            return searchModel;
        }

        /// <summary>
        /// Prepare paged smartCampaign list model
        /// </summary>
        /// <param name="searchModel">smartCampaign search model</param>
        /// <returns>smartCampaign list model</returns>
        public virtual async Task<SmartCampaignListModel> PrepareSmartCampaignListModelAsync(SmartCampaignSearchModel searchModel)
        {
            // Returns one grid page of campaigns filtered by type, store and name keywords.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // Only a positive type id becomes a one-element filter list; 0 or a negative id yields
            // null.
            List<int> smartCampaignTypeIds = searchModel.SearchSmartCampaignTypeId > 0 ? new List<int> { searchModel.SearchSmartCampaignTypeId } : null;

            //get campaigns
            var campaigns = await _smartCampaignService.GetAllSmartCampaignsAsync(
                scTypeIds: smartCampaignTypeIds,
                storeId: searchModel.SearchStoreId,
                keywords: searchModel.SearchSmartCampaignName,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                true);

            //prepare grid model
            var model = await new SmartCampaignListModel().PrepareToGridAsync(searchModel, campaigns, () =>
            {
                //fill in model values from the entity
                return campaigns.SelectAwait(async x =>
                {
                    var campaignModel = x.ToModel<SmartCampaignModel>();
                    // A store id of 0 shows the localized "all stores" text. Otherwise the store
                    // name is looked up per row, and "Deleted" is shown when no store with that id
                    // exists any more.
                    campaignModel.StoreName = x.StoreId == 0 ?
                        await _localizationService.GetResourceAsync("Admin.Catalog.SmartCampaign.Fields.Store.AllStores") : (await _storeService.GetStoreByIdAsync(x.StoreId))?.Name ?? "Deleted";
                    // Creation time is stored in UTC and converted to the current user's time zone
                    // for display.
                    campaignModel.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc);
                    campaignModel.SmartCampaignTypeName = await _localizationService.GetLocalizedEnumAsync(x.SmartCampaignType);

                    // The earliest-send date is optional; when it is absent the model property is
                    // left at whatever ToModel produced.
                    if (x.DontSendBeforeDateUtc.HasValue)
                        campaignModel.DontSendBeforeDate = await _dateTimeHelper.ConvertToUserTimeAsync(x.DontSendBeforeDateUtc.Value, DateTimeKind.Utc);

                    return campaignModel;
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare smart campaign model
        /// </summary>
        /// <param name="model">Smart campaign model</param>
        /// <param name="smartCampaign">Smart campaign</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>Smart campaign model</returns>
        public virtual async Task<SmartCampaignModel> PrepareSmartCampaignModelAsync(SmartCampaignModel model, SmartCampaign smartCampaign, bool excludeProperties = false)
        {
            // Stays null unless an existing campaign is being edited, in which case it is set to a
            // callback that copies the campaign's translated subject and body into each language
            // tab.
            Func<SmartCampaignLocalizedModel, int, Task> localizedModelConfiguration = null;

            // When no posted model is given, a new campaign gets an empty model and an existing
            // one is mapped from the entity. A posted model is kept as is, so redisplayed form
            // values win over stored ones.
            if (model == null)
                model = smartCampaign == null ? new SmartCampaignModel() : smartCampaign.ToModel<SmartCampaignModel>();

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(model.AvailableStores);
            // Email accounts are loaded without a default placeholder item, so the dropdown lists
            // only real accounts.
            await _baseAdminModelFactory.PrepareEmailAccountsAsync(model.AvailableEmailAccounts, loadDefaultItem: false);
            // One dropdown item per IntervalTypeAdjustment value, in declaration order, with its
            // integer as value. The item equal to SendViaIntervalTypeId is marked selected.
            foreach (IntervalTypeAdjustment typeTag in Enum.GetValues(typeof(IntervalTypeAdjustment)))
            {
                var availableSendViaIntervalTypes = model.AvailableSendViaIntervalTypes;
                var intervalTypeItem = new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(typeTag),
                    Value = ((int)typeTag).ToString(),
                    Selected = (int)typeTag == model.SendViaIntervalTypeId
                };
                availableSendViaIntervalTypes.Add(intervalTypeItem);
            }

            // The GDPR switch is read from stored GdprSettings on each call, while
            // RespectGdprConsent comes from the plugin settings snapshot.
            model.GdprEnabled = (await _settingService.LoadSettingAsync<GdprSettings>()).GdprEnabled;
            model.RespectGdprConsent = _smartCampaignSettings.RespectGdprConsent;
            // All consents are loaded once and used both for the dropdown items and for the
            // missing-consent check below.
            IList<GdprConsent> consents = await _gdprService.GetAllConsentsAsync();
            var availableGdprConsents = model.AvailableGdprConsents;
            // The leading "make a selection" item has value 0 and is selected when no consent is
            // required, i.e. RequiredGdprConsentId is 0.
            var gconsentItem = new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("Common.MakeSelection"),
                Value = "0",
                Selected = model.RequiredGdprConsentId == 0
            };
            availableGdprConsents.Add(gconsentItem);
            foreach (GdprConsent consent in consents)
            {
                var availableConsents = model.AvailableGdprConsents;
                var item = new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedAsync(consent, x => x.Message, returnDefaultValue: true),
                    Value = consent.Id.ToString(),
                    Selected = consent.Id == model.RequiredGdprConsentId
                };
                availableConsents.Add(item);
            }

            // A required consent counts as missing only when an id above 0 is stored and no loaded
            // consent has that id. For example, id 7 with consents 1 and 2 gives true, while id 0
            // always gives false.
            model.RequiredGdprConsentIsMissing = model.RequiredGdprConsentId > 0 && !consents.Any(x => x.Id == model.RequiredGdprConsentId);
            // For a missing consent, an extra selected item carries the stored id and a formatted
            // warning text. The dropdown then still shows and holds that id instead of falling
            // back to the placeholder.
            if (model.RequiredGdprConsentIsMissing)
            {
                var availableConsents = model.AvailableGdprConsents;
                var item = new SelectListItem 
                { 
                    Text = string.Format(await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.Admin.SmartCampaign.Fields.RequiredGdprConsent.Missing"), model.RequiredGdprConsentId), 
                    Value = model.RequiredGdprConsentId.ToString(), 
                    Selected = true 
                };
                availableConsents.Add(item);
            }

            // Consent modes are listed like the interval types: one item per enum value, with the
            // one matching GdprConsentModeId selected.
            foreach (GdprConsentMode typeTag in Enum.GetValues(typeof(GdprConsentMode)))
            {
                var availableGdprConsentModes = model.AvailableGdprConsentModes;
                var item = new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(typeTag),
                    Value = ((int)typeTag).ToString(),
                    Selected = (int)typeTag == model.GdprConsentModeId
                };
                availableGdprConsentModes.Add(item);
            }

            // An attached download exists only for a positive download id; 0 means none.
            model.HasAttachedDownload = model.AttachedDownloadId > 0;

            //prepare available smart campaign types
            model.AvailableSmartCampaignTypes = (await ((SmartCampaignType)model.SmartCampaignTypeId).ToSelectListAsync(true)).ToList();

            //prepare available message tokens
            model.AllowedTokens = GetString(_messageTokenProvider.GetListOfSmartCampaignAllowedTokens());
            // Both token lists are flattened into comma-separated strings with GetString so the
            // edit page can show them as plain text.
            model.OrderAllowedTokens = GetString(_messageTokenProvider.GetListOfOrderAllowedTokens());

            //prepare model customer roles
            await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model, nameof(SmartCampaign));

            // The requirements dropdown starts with a prompt item whose value is an empty string,
            // not "0", so it cannot be mistaken for a category.
            var availableRequirements = model.AvailableRequirements;
            var requirementItem = new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.Admin.SmartCampaign.Fields.RequirementType"),
                Value = ""
            };
            availableRequirements.Add(requirementItem);

            // The three attribute lists are loaded once, only to decide which requirement
            // categories have anything to offer.
            IList<CheckoutAttribute> checkoutAttributes = await _checkoutAttributeService.GetAllAttributesAsync();
            IList<CustomerAttribute> customerAttributes = await _customerAttributeService.GetAllAttributesAsync();
            var specificationAttributes = await _specificationAttributeService.GetAllSpecificationAttributesAsync(0, int.MaxValue);

            // Requirement items use the enum name from ToString as their value, unlike the other
            // dropdowns here, which use the integer value.
            foreach (RequirementCategory typeTag in Enum.GetValues(typeof(RequirementCategory)))
            {
                // The default enum value is never offered. An attribute-based category is left out
                // when no attributes of that kind exist; for example, with no checkout attributes
                // defined, CheckoutAttributes does not appear.
                if (typeTag == default(RequirementCategory) ||
                    (typeTag == RequirementCategory.CheckoutAttributes && !checkoutAttributes.Any()) ||
                    (typeTag == RequirementCategory.CustomerAttributes && !customerAttributes.Any()) ||
                    (typeTag == RequirementCategory.SpecificationAttributes && !specificationAttributes.Any()))
                    continue;

                var availableRequirementTypes = model.AvailableRequirements;
                var item = new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(typeTag),
                    Value = typeTag.ToString()
                };
                availableRequirementTypes.Add(item);
            }

            // With excludeProperties set, the nested search model, requirement groups and locales
            // are all left untouched.
            if (!excludeProperties)
            {
                // The nested grid search model and requirement groups depend on a saved campaign,
                // so they are only prepared when one is passed.
                if (smartCampaign != null)
                {
                    PrepareSmartCampaignSearchModel(model.SmartCampaignSearchModel, smartCampaign);

                    // Of the campaign's requirements, only those flagged IsGroup are kept; they
                    // become the choices for which group a new requirement joins.
                    IEnumerable<SmartCampaignRequirement> groupRequirements = (await _smartCampaignService.GetRequirementsBySmartCampaignIdAsync(smartCampaign.Id, false)).Where(requirement => requirement.IsGroup);

                    // Each group item shows the requirement's localized name and uses the
                    // requirement id as its value.
                    model.AvailableRequirementGroups = await groupRequirements.SelectAwait(async requirement =>
                                new SelectListItem { Text = await requirement.GetRequirementNameAsync(_localizationService), Value = requirement.Id.ToString() }).ToListAsync();

                    // Reads the translated subject and body for one language without falling back
                    // to the default value, so a language with no translation gets an empty field
                    // rather than a copy of the main text.
                    async Task localizedModelConfig(SmartCampaignLocalizedModel locale, int languageId)
                    {
                        locale.Subject = await _localizationService.GetLocalizedAsync(smartCampaign, x => x.Subject, languageId, false, false);
                        locale.Body = await _localizationService.GetLocalizedAsync(smartCampaign, x => x.Body, languageId, false, false);
                    }

                    localizedModelConfiguration = localizedModelConfig;
                }

                // Locales are prepared even for a new campaign; the configuration callback is then
                // null, so no subject or body is copied from an entity.
                model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);
            }

            return model;
        }

        /// <summary>
        /// Prepare smart campaign log search model
        /// </summary>
        /// <param name="searchModel">Smart campaign log search model</param>
        public virtual async Task<SmartCampaignLogSearchModel> PrepareSmartCampaignLogSearchModelAsync(SmartCampaignLogSearchModel searchModel)
        {
            // Sets the page size and builds the report-level filter, starting with "All" (value 0)
            // followed by every ReportLevel value as its integer.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            // The "All" value 0 is what PrepareSmartCampaignLogListModelAsync maps to a null
            // report-level filter.
            searchModel.AvailableReportLevels.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("Admin.Common.All"), Value = "0" });
            foreach (ReportLevel rlevel in Enum.GetValues(typeof(ReportLevel)))
            {
                searchModel.AvailableReportLevels.Add(new SelectListItem { Text = await _localizationService.GetLocalizedEnumAsync(rlevel), Value = ((int)rlevel).ToString() });
            }

            return searchModel;
        }

        /// <summary>
        /// Prepare paged smart campaign log list model
        /// </summary>
        /// <param name="searchModel">Smart campaign log search model</param>
        /// <returns>Smart campaign log list model</returns>
        public virtual async Task<SmartCampaignLogListModel> PrepareSmartCampaignLogListModelAsync(SmartCampaignLogSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // Filter dates are entered in the user's time zone and converted to UTC before
            // querying; a missing date stays null.
            var createdOnFromValue = searchModel.CreatedOnFrom == null ? (DateTime?)null
                        : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync());
            // One day is added to the converted end date so that the whole chosen day is included.
            // Picking the same day for From and To therefore covers that full day.
            var createdOnToValue = searchModel.CreatedOnTo == null ? (DateTime?)null
                : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnTo.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1);
            // A level id of 0 or below means no level filter; any positive id is cast straight to
            // ReportLevel.
            ReportLevel? reportLevel = searchModel.ReportLevelId <= 0 ? null : (ReportLevel?)searchModel.ReportLevelId;

            // Campaign id 0 is passed here, unlike the per-campaign report list, which passes the
            // selected campaign's id.
            var importReports = await _smartCampaignService.GetAllReportsAsync(
                fromUtc: createdOnFromValue,
                toUtc: createdOnToValue,
                reportLevel: reportLevel,
                smartCampaignId: 0,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            var model = await new SmartCampaignLogListModel().PrepareToGridAsync(searchModel, importReports, () =>
            {
                //fill in model values from the entity
                return importReports.SelectAwait(async x =>
                {
                    // The campaign is loaded per row only for its name; a removed campaign leaves
                    // the name null.
                    var campaign = await _smartCampaignService.GetSmartCampaignByIdAsync(x.SmartCampaignId);
                    //fill in model values from the entity
                    return new SmartCampaignReportModel
                    {
                        Id = x.Id,
                        SmartCampaignId = x.SmartCampaignId,
                        SmartCampaign = campaign?.Name,
                        ReportLevel = await _localizationService.GetLocalizedEnumAsync(x.ReportLevel),
                        FullMessage = x.FullMessage,
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc)
                    };
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare paged smart campaign product list model
        /// </summary>
        /// <param name="searchModel">Smart campaign product search model</param>
        /// <returns>Smart campaign product list model</returns>
        public virtual async Task<SmartCampaignProductListModel> PrepareSmartCampaignProductListModelAsync(SmartCampaignProductSearchModel searchModel)
        {
            // Loads one page of the campaign's product links, converting the 1-based grid page to
            // a 0-based index.
            var productSmartCampaigns = await _smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(searchModel.SmartCampaignId, searchModel.Page - 1, searchModel.PageSize);

            var model = await new SmartCampaignProductListModel().PrepareToGridAsync(searchModel, productSmartCampaigns, () =>
            {
                //fill in model values from the entity
                return productSmartCampaigns.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    string attributeDescription = "";
                    // Product details are fetched per row because each link row only stores the
                    // product id and the chosen attribute XML.
                    var product = await _productService.GetProductByIdAsync(x.ProductId);
                    // These defaults stand when the product no longer exists: name "Deleted",
                    // unpublished, no attributes and an empty attribute description.
                    bool hasAttributes = false;
                    string prodName = "Deleted";
                    bool isPub = false;
                    if (product != null)
                    {
                        // The row's own attribute XML is formatted against the product, describing
                        // the specific attribute combination linked to the campaign.
                        attributeDescription = await _productAttributeFormatter.FormatAttributesAsync(product, x.AttributesXml);
                        // This flag only records whether the product has any attribute mappings at
                        // all, whatever was selected in this row.
                        hasAttributes = (await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id)).Any();
                        prodName = product.Name;
                        isPub = product.Published;
                    }
                    return new SmartCampaignProductModel
                    {
                        Id = x.Id,
                        SmartCampaignId = x.SmartCampaignId,
                        ProductId = x.ProductId,
                        ProductName = prodName,
                        Published = isPub,
                        HasProductAttributes = hasAttributes,
                        AttributeInfo = attributeDescription
                    };
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare paged smart campaign report list model
        /// </summary>
        /// <param name="searchModel">Smart campaign report search model</param>
        /// <returns>Smart campaign report list model</returns>
        public virtual async Task<SmartCampaignReportListModel> PrepareSmartCampaignReportListModelAsync(SmartCampaignReportSearchModel searchModel)
        {
            // The campaign must exist; an unknown id throws ArgumentException before any reports
            // are queried.
            if (await _smartCampaignService.GetSmartCampaignByIdAsync(searchModel.SmartCampaignId) == null)
                throw new ArgumentException("Invalid smart campaign ID");

            // All report levels are returned for this campaign; no level filter is applied.
            var smartCampaignReports = await _smartCampaignService.GetAllReportsAsync(smartCampaignId: searchModel.SmartCampaignId,
                pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize, reportLevel: null);

            //prepare grid model
            return await new SmartCampaignReportListModel().PrepareToGridAsync(searchModel, smartCampaignReports, () =>
            {
                //fill in model values from the entity
                return smartCampaignReports.SelectAwait(async x =>
                {
                    // Rows are mapped with ToModel, then the UTC creation time and the level are
                    // replaced with user-time and localized values.
                    var m = x.ToModel<SmartCampaignReportModel>();
                    m.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc);
                    m.ReportLevel = await _localizationService.GetLocalizedEnumAsync(x.ReportLevel);
                    return m;
                });
            });
        }

        /// <summary>
        /// Prepare paged message queue list model
        /// </summary>
        /// <param name="searchModel">Message queue search model</param>
        /// <returns>Message queue list model</returns>
        public virtual async Task<MessageQueueListModel> PrepareMessageQueueListModelAsync(MessageQueueSearchModel searchModel)
        {
            // Loads the queued-message rows of one campaign page by page; order id 0 is passed
            // alongside the campaign id.
            var blockMessags = await _smartCampaignService.GetMessageQueuesBySmartCampaignIdAsync(smartCampaignId: searchModel.SmartCampaignId,
                orderId: 0, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

            // The order caption is resolved once per call and reused for every row.
            var orderCaption = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.MessageQueue.Order");

            // Each generated link is prefixed with an HTML line break so that it appears on its
            // own line within the grid cell.
            string separator = "<br />";
            // One URL helper is created per call from the current action context and shared by all
            // rows for the link building below.
            var urlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);

            //prepare grid model
            var model = await new MessageQueueListModel().PrepareToGridAsync(searchModel, blockMessags, () =>
            {
                return blockMessags.SelectAwait(async x =>
                {
                    // The message caption is reloaded per row because it is extended in place with
                    // the message id and status; a single shared string would pile up text from
                    // earlier rows.
                    var messageCaption = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.MessageQueue.Queued");

                    //fill in model values from the entity
                    var cust = await _customerService.GetCustomerByEmailAsync(x.Email);
                    // Customer id falls back to 0 when no customer has the queued email address.
                    MessageQueueModel mqModel = new MessageQueueModel()
                    {
                        Id = x.Id,
                        SmartCampaignId = x.SmartCampaignId,
                        CustomerId = cust?.Id ?? 0,
                        CustomerEmail = x.Email,
                        MessageId = x.MessageId,
                        OrderId = x.OrderId,
                        OrderHTML = "",
                        MessageHTML = "",
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc)
                    };

                    // Only a non-zero order id gets a link. For order 42 the cell holds the break,
                    // then an anchor to the admin order edit page for 42 with text made of the
                    // order caption followed by 42.
                    if (mqModel.OrderId != 0)
                    {
                        // Content resolves the "~/" path against the application's base path, so
                        // the link still works when the site runs under a virtual directory.
                        mqModel.OrderHTML = $"{separator} <a href=\"{urlHelper.Content("~/Admin/Order/Edit/" + mqModel.OrderId.ToString())}\">{orderCaption}{mqModel.OrderId}</a>";
                    }
                    // Without a message id, MessageHTML stays empty and no queued email is looked
                    // up.
                    if (mqModel.MessageId != 0)
                    {
                        // The caption becomes the queued text followed by the message id, and a
                        // status suffix may be added after it.
                        messageCaption += mqModel.MessageId.ToString();
                        QueuedEmail messageModel = await _queuedEmailService.GetQueuedEmailByIdAsync(mqModel.MessageId);
                        if (messageModel != null)
                        {
                            // A sent message gets its send time appended, converted to user time
                            // and formatted with the general "G" pattern of the current culture.
                            if (messageModel.SentOnUtc.HasValue)
                            {
                                // The earliest-send date of the queued email, when set, is also
                                // shown in user time on the row.
                                messageCaption += $" (Sent at {(await _dateTimeHelper.ConvertToUserTimeAsync(messageModel.SentOnUtc.Value, DateTimeKind.Utc)).ToString("G")})";
                            }
                            if (messageModel.DontSendBeforeDateUtc.HasValue)
                            {
                                mqModel.DontSendBeforeDate = await _dateTimeHelper.ConvertToUserTimeAsync(messageModel.DontSendBeforeDateUtc.Value, DateTimeKind.Utc);
                            }
                        }
                        else
                        {
                            // When the queued email id no longer resolves, the caption is marked
                            // as deleted but the link is still built.
                            messageCaption += " (deleted)";
                        }
                        // The link points to the admin queued email edit page for this message id.
                        mqModel.MessageHTML = $"{separator} <a href=\"{urlHelper.Content("~/Admin/QueuedEmail/Edit/" + mqModel.MessageId.ToString())}\">{messageCaption}</a>";
                    }

                    return mqModel;
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare smart campaign product model
        /// </summary>
        /// <param name="smartCampaignProduct">Smart campaign product</param>
        /// <returns>Smart campaign product model</returns>
        public virtual async Task<SmartCampaignProductModel> PrepareSmartCampaignProductModelAsync(SmartCampaignProduct smartCampaignProduct)
        {
            // A null link yields a null model rather than an exception, while a link to a missing
            // product throws below.
            if (smartCampaignProduct == null)
                return null;

            //fill in model values from the entity
            var product = await _productService.GetProductByIdAsync(smartCampaignProduct.ProductId);

            // The linked product must exist: the model needs its name, SKU, type and published
            // flag.
            if (product == null)
                throw new ArgumentException("No product found with the specified id");

            // This model is filled directly from the link and the product, with no ToModel
            // mapping.
            var model = new SmartCampaignProductModel()
            {
                Id = smartCampaignProduct.Id,
                ProductId = smartCampaignProduct.ProductId,
                SmartCampaignId = smartCampaignProduct.SmartCampaignId,
                ProductName = product.Name,
                ProductSku = product.Sku,
                ProductType = product.ProductType,
                Published = product.Published
            };

            // Every attribute mapping of the product becomes an attribute model, so the edit form
            // can offer the same choices as the product page.
            var pAttributes = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);
            foreach (var attribute in pAttributes)
            {
                // The attribute definition is looked up per mapping only for its name, which stays
                // null if the definition is gone.
                var productAttribute = await _productAttributeService.GetProductAttributeByIdAsync(attribute.ProductAttributeId);
                var pvaModel = new SmartCampaignProductModel.ProductAttributeModel()
                {
                    Id = attribute.Id,
                    ProductAttributeId = attribute.ProductAttributeId,
                    Name = productAttribute?.Name,
                    TextPrompt = attribute.TextPrompt,
                    IsRequired = attribute.IsRequired,
                    AttributeControlType = attribute.AttributeControlType,
                };

                // Values are loaded only for mappings whose control type takes predefined values,
                // as decided by ShouldHaveValues; other mappings get an empty value list.
                if (attribute.ShouldHaveValues())
                {
                    //values
                    var pvaValues = await _productAttributeService.GetProductAttributeValuesAsync(attribute.Id);
                    foreach (var pvaValue in pvaValues)
                    {
                        var pvaValueModel = new SmartCampaignProductModel.ProductAttributeValueModel()
                        {
                            Id = pvaValue.Id,
                            Name = pvaValue.Name,
                            ColorSquaresRgb = pvaValue.ColorSquaresRgb,
                            IsPreSelected = pvaValue.IsPreSelected
                        };

                        // Values keep the order returned by the service, along with their
                        // pre-selected flags and colour square RGB text.
                        pvaModel.Values.Add(pvaValueModel);
                    }
                }

                model.ProductAttributes.Add(pvaModel);
            }

            return model;
        }

        /// <summary>
        /// Prepare unsubscriber search model
        /// </summary>
        /// <param name="searchModel">Unsubscriber search model</param>
        /// <returns>Smart campaign unsubscriber search model</returns>
        public virtual async Task<UnsubscriberSearchModel> PrepareUnsubscriberSearchModelAsync(UnsubscriberSearchModel searchModel)
        {
            // Prepares the unsubscriber grid filters and the store dropdown of the embedded
            // add-unsubscriber form.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            // The store list is hidden under the same rule as on the campaign search form.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();

            //prepare page parameters
            searchModel.SetGridPageSize();

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);

            //prepare available stores for new unsubscriber
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AddUnsubscriber.AvailableStores);

            return searchModel;
        }

        /// <summary>
        /// Prepare paged unsubscriber list model
        /// </summary>
        /// <param name="searchModel">Unsubscriber search model</param>
        /// <returns>Unsubscriber list model</returns>
        public virtual async Task<UnsubscriberListModel> PrepareUnsubscriberListModelAsync(UnsubscriberSearchModel searchModel)
        {
            // Returns one page of unsubscribers filtered by store and email.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get unsubscribers

            var unsubscribers = await _smartCampaignUnsubscriberService.GetUnsubscribersAsync(storeId: searchModel.SearchStoreId,
                email: searchModel.SearchEmail?.Trim(),
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            //prepare grid model
            var model = await new UnsubscriberListModel().PrepareToGridAsync(searchModel, unsubscribers, () =>
            {
                //fill in model values from the entity
                return unsubscribers.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var unsubModel = x.ToModel<UnsubscriberModel>();

                    // A store id of 0 shows this section's own "all stores" text, and an unknown
                    // store id shows "Deleted".
                    unsubModel.Store = x.StoreId == 0 ?
                        await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.Admin.Unsubscriber.Fields.Store.AllStores") : (await _storeService.GetStoreByIdAsync(x.StoreId))?.Name ?? "Deleted";

                    return unsubModel;
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare paged email redirect search model
        /// </summary>
        /// <param name="searchModel">Email redirect search model</param>
        /// <returns>Email redirect search model</returns>
        public virtual async Task<EmailRedirectSearchModel> PrepareEmailRedirectSearchModelAsync(EmailRedirectSearchModel searchModel)
        {
            // Prepares the email redirect grid filters and the store dropdown of the embedded
            // add-redirect form.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            // The store list is hidden when store limitations are ignored or the list offers no
            // real choice.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();

            //prepare page parameters
            searchModel.SetGridPageSize();

            //prepare available stores for new email redirect
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AddEmailRedirect.AvailableStores);

            return searchModel;
        }

        /// <summary>
        /// Prepare paged email redirect list model
        /// </summary>
        /// <param name="searchModel">Email redirect search model</param>
        /// <returns>Email redirect list model</returns>
        public virtual async Task<EmailRedirectListModel> PrepareEmailRedirectListModelAsync(EmailRedirectSearchModel searchModel)
        {
            // Returns one page of email redirects filtered only by store.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get records
            var redirects = await _smartCampaignEmailRedirectService.GetEmailRedirectsAsync(
                storeId: searchModel.SearchStoreId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            //prepare grid model
            var model = await new EmailRedirectListModel().PrepareToGridAsync(searchModel, redirects, () =>
            {
                //fill in model values from the entity
                return redirects.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var redModel = x.ToModel<EmailRedirectModel>();

                    // Store id 0 shows the redirect section's "all stores" text; a store id that
                    // no longer resolves shows "Deleted".
                    redModel.Store = x.StoreId == 0 ?
                        await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SmartCampaigns.Admin.EmailRedirect.Fields.Store.AllStores") : (await _storeService.GetStoreByIdAsync(x.StoreId))?.Name ?? "Deleted";

                    return redModel;
                });
            });

            return model;
        }
        #endregion
    }
}
