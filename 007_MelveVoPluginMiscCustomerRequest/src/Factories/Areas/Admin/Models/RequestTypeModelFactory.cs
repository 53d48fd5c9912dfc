/*
 * Builds the admin view models for customer request types and the data attached to them. It covers
 * the request type edit form, the paged grids of request types and of their linked products,
 * categories, manufacturers, attributes, attribute values and display conditions, and the popup
 * that edits one condition. Most methods take an entity or a search model, load rows through
 * ICustomerRequestService and the catalog services, and map them with ToModel or by hand. Grid
 * methods pass a deferred projection to PrepareToGrid or PrepareToGridAsync, so the per-row
 * lookups run only for the rows of the requested page. Edit methods build the model from the
 * entity when none is passed in, then add stored translations and the select lists the form needs.
 * The only state is the injected services and settings, and the debug flag is read once at
 * construction.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using System.Xml;


namespace MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models
{
    /// <summary>
    /// Represents the request type model factory implementation
    /// </summary>
    public partial class RequestTypeModelFactory : IRequestTypeModelFactory
    {
        #region Fields

        private readonly ILocalizedModelFactory _localizedModelFactory;

        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;

        private readonly IStoreMappingSupportedModelFactory _storeMappingSupportedModelFactory;

        private readonly ICustomerRequestService _customerRequestService;

        private readonly IStoreService _storeService;

        private readonly ICustomerService _customerService;

        private readonly IEmailAccountService _emailAccountService;

        private readonly IProductService _productService;

        private readonly ICategoryService _categoryService;

        private readonly IManufacturerService _manufacturerService;

        /// <summary>
        /// Supplies specification attributes and their options, both for the condition grid and for
        /// the condition popup.
        /// </summary>
        private readonly ISpecificationAttributeService _specificationAttributeService;

        private readonly ILocalizationService _localizationService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;

        /// <summary>
        /// Turns a stored condition XML into the attribute and the values it refers to; it is
        /// called only from PrepareRequestTypeAttributeModelAsync.
        /// </summary>
        private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;

        /// <summary>
        /// Only its Enabled flag is read, to tell the request type form whether captcha is switched
        /// on.
        /// </summary>
        private readonly CaptchaSettings _captchaSettings;
        private readonly CustomerRequestsSettings _customerRequestsSettings;
        private readonly AllaVex _allaVex;
        /// <summary>
        /// Copied from the settings when the factory is built, so a later change to the setting
        /// does not affect an instance that already exists.
        /// </summary>
        private bool _showDebugInfo;

        #endregion

        #region Ctor
        /// <summary>
        /// The constructor only stores the services and settings it receives and derives the debug
        /// state from the plugin settings.
        /// </summary>
        public RequestTypeModelFactory(
            ILocalizedModelFactory localizedModelFactory,
            IAclSupportedModelFactory aclSupportedModelFactory,
            IStoreMappingSupportedModelFactory storeMappingSupportedModelFactory,
            ICustomerRequestService customerRequestService,
            IStoreService storeService,
            ICustomerService customerService,
            IEmailAccountService emailAccountService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            ISpecificationAttributeService specificationAttributeService,
            ILocalizationService localizationService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            IRequestTypeAttributeParser requestTypeAttributeParser,
            CaptchaSettings captchaSettings,
            CustomerRequestsSettings customerRequestsSettings)
        {
            _localizedModelFactory = localizedModelFactory;
            _aclSupportedModelFactory = aclSupportedModelFactory;
            _storeMappingSupportedModelFactory = storeMappingSupportedModelFactory;
            _customerRequestService = customerRequestService;
            _storeService = storeService;
            _customerService = customerService;
            _emailAccountService = emailAccountService;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _specificationAttributeService = specificationAttributeService;
            _localizationService = localizationService;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _requestTypeAttributeParser = requestTypeAttributeParser;
            _captchaSettings = captchaSettings;
            _customerRequestsSettings = customerRequestsSettings;

            // The flag has to be read first because the next line hands the same value to the
            // _allaVex instance.
            _showDebugInfo = _customerRequestsSettings.showDebugInfo;

            _allaVex = new(_showDebugInfo);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes a message through _allaVex only when the debug flag was on at construction;
        /// otherwise the task completes without doing anything.
        /// </summary>
        private async Task LogDebugMessageIfNeeded(string message)
        {
           if (_showDebugInfo)
           {
            await _allaVex.LogMessageAsync(message);
           }
        }

        /// <summary>
        /// Prepare request type search model
        /// </summary>
        /// <param name="searchModel">Request type search model</param>
        /// <param name="requestType">Request type</param>
        protected virtual void PrepareRequestTypeSearchModel(RequestTypeSearchModel searchModel, RequestType requestType)
        {
            // Both arguments are required, since the request type supplies the id the search model
            // is tied to.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            if (requestType == null)
                throw new ArgumentNullException(nameof(requestType));

            // Ties the search model to the request type being edited, so requests made with it
            // carry this request type's id.
            searchModel.RequestTypeId = requestType.Id;

            //prepare page parameters
            searchModel.SetGridPageSize();
        }

        /// <summary>
        /// Get themes from file
        /// </summary>
        /// <returns>All themes</returns>
        private IList<string> GetWidgetThemes()
        {
            IList<string> list = new List<string>();

            // Any exception while resolving the path, opening or reading the file is swallowed;
            // the list keeps whatever text nodes were read before the failure, possibly none.
            try
            {
                // Virtual path rooted at the application; MapPath turns the leading ~/ into a
                // physical file path.
                var configFileString = "~/Plugins/Misc.CustomerRequests/widgets.xml";

                var widgetsXmlFilePath = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>().MapPath(configFileString);

                using XmlTextReader reader = new XmlTextReader(widgetsXmlFilePath);
                // Reads the document node by node; each text node's value becomes one theme name,
                // so element names and attributes are never taken, only the text between tags.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Whitespace between elements is reported with a whitespace node type, not
                        // Text, so indentation in the file does not add empty entries.
                        case XmlNodeType.Text:
                            list.Add(reader.Value);
                            break;
                        case XmlNodeType.Element:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch { }
            return list;
        }

        #region Request type

        /// <summary>
        /// Prepare request type search model
        /// </summary>
        /// <param name="searchModel">Request type search model</param>
        /// <returns>Request type search model</returns>
        public virtual Task<RequestTypeSearchModel> PrepareRequestTypeSearchModelAsync(RequestTypeSearchModel searchModel)
        {
            // Only the page size is set; nothing is awaited, so the same search model is returned
            // in a completed task.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }


        /// <summary>
        /// Prepare paged <see cref="RequestTypeListModel"/>
        /// </summary>
        /// <param name="searchModel">Request type search model</param>
        /// <returns>
        /// The task result contains the <see cref="RequestTypeListModel"/>
        /// </returns>
        public virtual async Task<RequestTypeListModel> PrepareRequestTypeListModelAsync(RequestTypeSearchModel searchModel)
        {
            // The search model is required. Grid pages are numbered from 1 while the service takes
            // a zero-based index: Page 3 with PageSize 10 becomes pageIndex 2, rows 21 to 30.
            // showHidden: true includes hidden request types in the admin list.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get request types
            var requestTypes = await _customerRequestService.GetAllRequestTypesAsync(
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                showHidden: true);

            //prepare grid model
            var model = new RequestTypeListModel().PrepareToGrid(searchModel, requestTypes, () =>
            {
                // The projection is deferred and runs over the already paged list, so only the
                // rows of the requested page are mapped.
                return requestTypes.Select(x => x.ToModel<RequestTypeModel>());
            });

            return model;
        }

        /// <summary>
        /// Prepare request type model
        /// </summary>
        /// <param name="model">Request type model</param>
        /// <param name="requestType">Request type</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the request type model
        /// </returns>
        public virtual async Task<RequestTypeModel> PrepareRequestTypeModelAsync(RequestTypeModel model, RequestType requestType, bool excludeProperties)
        {
            // Stays null when there is no entity, so the locale entries are created without
            // copying any stored translations.
            Func<RequestTypeLocalizedModel, int, Task> localizedModelConfiguration = null;

            // A model passed in is kept as it is, so its values are not overwritten by the entity;
            // only a null model is built, from the entity when there is one and empty otherwise.
            if (model == null)
            {
                if (requestType == null)
                {
                    model = new RequestTypeModel();
                }
                else
                {
                    model = requestType.ToModel<RequestTypeModel>();
                }
            }

            // excludeProperties skips only the search model and the locales; the lookup lists
            // below are filled in both cases because they sit outside this block.
            if (!excludeProperties)
            {
                if (requestType != null)
                {
                    // Only an existing request type has an id to tie the search model to.
                    PrepareRequestTypeSearchModel(model.RequestTypeSearchModel, requestType);

                    // Runs once per language. The two false arguments make GetLocalizedAsync
                    // return only a stored translation, with no fallback to the default value, so
                    // an untranslated field stays empty on that language's tab.
                    localizedModelConfiguration = async (locale, languageId) =>
                    {
                        locale.ButtonCaption = await _localizationService.GetLocalizedAsync(requestType, x => x.ButtonCaption, languageId, false, false);
                        locale.PageTitle = await _localizationService.GetLocalizedAsync(requestType, x => x.PageTitle, languageId, false, false);
                        locale.Description = await _localizationService.GetLocalizedAsync(requestType, x => x.Description, languageId, false, false);
                        locale.ThankYouMessage = await _localizationService.GetLocalizedAsync(requestType, x => x.ThankYouMessage, languageId, false, false);
                        locale.ButtonSendCaption = await _localizationService.GetLocalizedAsync(requestType, x => x.ButtonSendCaption, languageId, false, false);
                    };
                }

                //prepare localized models
                model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);
            }

                // Taken from CaptchaSettings on every call, not from the entity.
                model.EnabledCaptcha = _captchaSettings.Enabled;

                // Each text entry of widgets.xml becomes one option whose text and value are the
                // same theme name; a file that can't be read yields fewer options or none.
                foreach (var themeName in GetWidgetThemes())
                {
                    model.AvailableWidgets.Add(new SelectListItem
                    {
                        Text = themeName,
                        Value = themeName
                    });
                }

                // Every email account is offered, and the one whose id equals model.EmailAccountId
                // is preselected; an id that matches no account leaves nothing selected.
                foreach (var emailAccount in await _emailAccountService.GetAllEmailAccountsAsync())
                {
                    model.AvailableEmailAccounts.Add(new SelectListItem
                    {
                        Text = emailAccount.Email,
                        Value = emailAccount.Id.ToString(),
                        Selected = emailAccount.Id == model.EmailAccountId
                    });
                }

                //customer roles services
                await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model, requestType, excludeProperties);

                //stores
                await _storeMappingSupportedModelFactory.PrepareModelStoresAsync(model, requestType, excludeProperties);
                //categories
                var allCategories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
                // Stores how many categories exist, hidden ones included because showHidden is
                // true.
                model.NumberOfAvailableCategories = allCategories.Count;
                // The full category list is passed to GetFormattedBreadCrumbAsync so each
                // breadcrumb can take its parent names from the list already loaded.
                foreach (var c in allCategories)
                {
                    model.AvailableCategories.Add(new SelectListItem
                    {
                        Value = c.Id.ToString(),
                        Text = await _categoryService.GetFormattedBreadCrumbAsync(c, allCategories)
                    });
                }

                //manufacturers
                var manufacturers = await  _manufacturerService.GetAllManufacturersAsync(showHidden: true);
                // Manufacturers are shown by their plain name; hidden ones are counted and listed
                // too.
                model.NumberOfAvailableManufacturers = manufacturers.Count;
                foreach (var m in manufacturers)
                {
                    model.AvailableManufacturers.Add(new SelectListItem
                    {
                        Value = m.Id.ToString(),
                        Text = m.Name
                    });
                }

            // With excludeProperties set, the returned model keeps its locales and search model
            // exactly as they were passed in.
            return model;
        }

        #endregion

        #region Request type products

        /// <summary>
        /// Prepare paged associated products list model
        /// </summary>
        /// <param name="searchModel">Associated product search model</param>
        /// <returns>
        /// The task result contains the associated product list model
        /// </returns>
        public virtual async Task<RequestTypeProductListModel> PrepareRequestTypeProductListModelAsync(RequestTypeProductSearchModel searchModel)
        {
            //get request type products
            var requestTypeProducts = await _customerRequestService.GetRequestTypeProductByRequestTypeIdAsync(requestTypeId: searchModel.RequestTypeId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            //prepare list model
            var model = await new RequestTypeProductListModel().PrepareToGridAsync(searchModel, requestTypeProducts, () =>
            {
                // Paging here is done by the service query itself, unlike the category,
                // manufacturer, attribute, value and condition grids below, which page a fully
                // loaded list in memory. Each row of the page costs one product lookup.
                return requestTypeProducts.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var product = await _productService.GetProductByIdAsync(x.ProductId);

                    // A product that no longer exists shows as Unknown product and unpublished, so
                    // one missing product does not fail the whole grid.
                    return new RequestTypeProductModel
                    {
                        Id = x.Id,
                        RequestTypeId = x.RequestTypeId,
                        ProductId = x.ProductId,
                        ProductName = product?.Name ?? "Unknown product",
                        Published = product?.Published ?? false
                    };
                });
            });

            return model;
        }
        #endregion

        #region Request type categories

        /// <summary>
        /// Prepare paged associated categories list model
        /// </summary>
        /// <param name="searchModel">Associated category search model</param>
        /// <returns>
        /// The task result contains the associated category list model
        /// </returns>
        public virtual async Task<RequestTypeCategoryListModel> PrepareRequestTypeCategoryListModelAsync(RequestTypeCategorySearchModel searchModel)
        {
            //get request type categories
            var requestTypeCategories = (await _customerRequestService.GetRequestTypeCategoriesByRequestTypeIdAsync(searchModel.RequestTypeId))
                                        .ToPagedList(searchModel);

            //prepare list model
            var model = await new RequestTypeCategoryListModel().PrepareToGridAsync(searchModel, requestTypeCategories, () =>
            {
                // All links of the request type are loaded and cut to the requested page by
                // ToPagedList; the projection then looks up the categories of that page only.
                return requestTypeCategories.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var category = await _categoryService.GetCategoryByIdAsync(x.CategoryId);

                    // An existing category is shown with its full breadcrumb path rather than just
                    // its own name; a missing one shows as Unknown category and unpublished.
                    return new RequestTypeCategoryModel
                    {
                        Id = x.Id,
                        RequestTypeId = x.RequestTypeId,
                        CategoryId = x.CategoryId,
                        Category = category != null ? await _categoryService.GetFormattedBreadCrumbAsync(category) : "Unknown category",
                        Published = category?.Published ?? false
                    };
                });
            });

            return model;
        }
        #endregion

        #region Request type manufacturers

        /// <summary>
        /// Prepare paged associated manufacturers list model
        /// </summary>
        /// <param name="searchModel">Associated manufacturer search model</param>
        /// <returns>
        /// The task result contains the associated manufacturer list model
        /// </returns>
        public virtual async Task<RequestTypeManufacturerListModel> PrepareRequestTypeManufacturerListModelAsync(RequestTypeManufacturerSearchModel searchModel)
        {
            //get request type manufacturers
            var requestTypeManufacturers = (await _customerRequestService.GetRequestTypeManufacturersByRequestTypeIdAsync(searchModel.RequestTypeId))
                                            .ToPagedList(searchModel);

            //prepare list model
            var model = await new RequestTypeManufacturerListModel().PrepareToGridAsync(searchModel, requestTypeManufacturers, () =>
            {
                // All manufacturer links are loaded and paged in memory, then one manufacturer
                // lookup runs per row of the page.
                return requestTypeManufacturers.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(x.ManufacturerId);

                    // A missing manufacturer shows as Unknown manufacturer and unpublished.
                    return new RequestTypeManufacturerModel
                    {
                        Id = x.Id,
                        RequestTypeId = x.RequestTypeId,
                        ManufacturerId = x.ManufacturerId,
                        Manufacturer = manufacturer?.Name ?? "Unknown manufacturer",
                        Published = manufacturer?.Published ?? false
                    };
                });
            });

            return model;
        }
        #endregion

        #region Request type attributes

        /// <summary>
        /// Prepare paged request type attribute list model
        /// </summary>
        /// <param name="searchModel">Request type attribute search model</param>
        /// <returns>
        /// The task result contains the request type attribute list model
        /// </returns>
        public virtual async Task<RequestTypeAttributeListModel> PrepareRequestTypeAttributeListModelAsync(RequestTypeAttributeSearchModel searchModel)
        {
            //get request type attributes
            var requestTypeAttributes = (await _customerRequestService.GetRequestTypeAttributesByRequestTypeIdAsync(searchModel.RequestTypeId))
                .ToPagedList(searchModel);

            //prepare list model
            var model = await new RequestTypeAttributeListModel().PrepareToGridAsync(searchModel, requestTypeAttributes, () =>
            {
                //fill in model values from the entity
                return requestTypeAttributes.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var attributeModel = x.ToModel<RequestTypeAttributeModel>();

                    //fill in additional values (not existing in the entity)
                    attributeModel.AttributeControlTypeName = await _localizationService.GetLocalizedEnumAsync(x.AttributeControlType);

                    // The model now holds the mapped entity fields plus the localized name of the
                    // control type, which the entity stores only as an enum value.
                    return attributeModel;
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare request type attribute model
        /// </summary>
        /// <param name="model">Request type attribute model</param>
        /// <param name="requestTypeAttribute">Request type attribute</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the request type attribute model
        /// </returns>
        public virtual async Task<RequestTypeAttributeModel> PrepareRequestTypeAttributeModelAsync(RequestTypeAttributeModel model, RequestTypeAttribute requestTypeAttribute, bool excludeProperties)
        {
            // As with the request type form, a passed-in model is kept and only a null one is
            // created, from the entity when there is one.
            if (model == null)
            {
                if (requestTypeAttribute == null)
                {
                    model = new RequestTypeAttributeModel();
                }
                else
                {
                    model = requestTypeAttribute.ToModel<RequestTypeAttributeModel>();
                }
            }

            // Set on every call, whether or not the attribute has been saved yet.
            model.ConditionAllowed = true;

            // The values grid, the locales and the condition settings are prepared only for a
            // saved attribute; a new one gets just the base model.
            if (requestTypeAttribute != null)
            {
                //prepare values list
                model.RequestTypeAttributeValueSearchModel.SetGridPageSize();
                // The values grid is keyed by model.Id, which equals the attribute's id when the
                // model was built from the entity.
                model.RequestTypeAttributeValueSearchModel.RequestTypeAttributeId = model.Id;

                //prepare localized models
                model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync<RequestTypeAttributeLocalizedModel>(
                    async (locale, languageId) =>
                    {
                        // Stored translations only, with no fallback to the default Name or
                        // DefaultValue.
                        locale.Name = await _localizationService.GetLocalizedAsync(requestTypeAttribute, x => x.Name, languageId, false, false);
                        locale.DefaultValue = await _localizationService.GetLocalizedAsync(requestTypeAttribute, x => x.DefaultValue, languageId, false, false);
                    });

                //prepare available attributes
                var conditionAttributeXml = requestTypeAttribute.ConditionAttributeXml;
                // Only the first attribute parsed from the condition XML is used as the
                // controlling one; when there is none, SelectedAttributeId falls back to 0 below.
                var selectedAttribute = (await _requestTypeAttributeParser.ParseRequestTypeAttributesAsync(conditionAttributeXml)).FirstOrDefault();
                // The values parsed from the same XML decide which options are preselected below.
                var selectedValues = await _requestTypeAttributeParser.ParseRequestTypeAttributeValuesAsync(conditionAttributeXml);
                // Candidates are the other attributes of the same request type that pass
                // CanBeUsedAsCondition; the attribute itself is left out, so it is never offered
                // as a condition on itself.
                var requestTypeAttributes = (await _customerRequestService.GetRequestTypeAttributesByRequestTypeIdAsync(model.RequestTypeId))
                    .Where(attribute => attribute.Id != requestTypeAttribute.Id && attribute.CanBeUsedAsCondition());

                // EnableCondition depends only on whether condition XML is stored; a null or empty
                // string turns it off.
                model.ConditionModel = new ConditionModel
                {
                    EnableCondition = !string.IsNullOrEmpty(conditionAttributeXml),
                    SelectedAttributeId = selectedAttribute?.Id ?? 0,
                    ConditionAttributes = await requestTypeAttributes.SelectAwait(async x =>
                    {
                        // One entry per candidate attribute, each with its own value list loaded
                        // by a separate query.
                        var attr = new AttributeConditionModel
                        {
                            Id = x.Id,
                            Name = x.Name,
                            AttributeControlType = x.AttributeControlType
                        };

                        var availableValues = await _customerRequestService.GetRequestTypeAttributeValuesAsync(x.Id);
                        // A value is preselected only when its attribute is the parsed controlling
                        // attribute and its id is among the parsed values. With attribute 5
                        // selected and values 12 and 14 parsed, value 12 under attribute 5 is
                        // selected, while a value 12 under attribute 6 would not be.
                        attr.Values = availableValues.Select(v => new SelectListItem
                        {
                            Text = v.Name,
                            Value = v.Id.ToString(),
                            Selected = selectedAttribute != null && selectedAttribute.Id == x.Id && selectedValues.Any(sv => sv.Id == v.Id)
                        }).ToList();

                        return attr;
                    }).ToListAsync()
                };
            }

            return model;
        }
        #endregion

        #region Request type attribute values

        /// <summary>
        /// Prepare paged request type attribute value list model
        /// </summary>
        /// <param name="searchModel">Request type attribute value search model</param>
        /// <returns>
        /// The task result contains the request type attribute value list model
        /// </returns>
        public virtual async Task<RequestTypeAttributeValueListModel> PrepareRequestTypeAttributeValueListModelAsync(RequestTypeAttributeValueSearchModel searchModel)
        {
            // All values of the attribute are loaded, then paged in memory with the grid's page
            // and size.
            var values = (await _customerRequestService.GetRequestTypeAttributeValuesAsync(searchModel.RequestTypeAttributeId)).ToPagedList(searchModel);

            //prepare list model
            var model = await new RequestTypeAttributeValueListModel().PrepareToGridAsync(searchModel, values, () =>
            {
                //fill in model values from the entity
                return values.SelectAwait(async x =>
                {
                    // The owning attribute is loaded for each row to decide how the name is shown:
                    // for a ColorSquares attribute the RGB code is added after the value name, and
                    // for any other control type, or when the attribute is not found, the plain
                    // name is used.
                    var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(x.RequestTypeAttributeId);
                    //fill in model values from the entity
                    return new RequestTypeAttributeValueModel
                    {
                        Id = x.Id,
                        RequestTypeAttributeId = x.RequestTypeAttributeId,
                        Name = attribute is not { AttributeControlType: AttributeControlType.ColorSquares } ? x?.Name : $"{x?.Name} [{x?.ColorSquaresRgb}",
                        ColorSquaresRgb = x.ColorSquaresRgb,
                        IsPreSelected = x.IsPreSelected,
                        DisplayOrder = x.DisplayOrder
                    };
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare request type attribute value model
        /// </summary>
        /// <param name="model">Request type attribute value model</param>
        /// <param name="requestTypeAttributeValue">Request type attribute value</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the request type attribute value model
        /// </returns>
        public virtual async Task<RequestTypeAttributeValueModel> PrepareRequestTypeAttributeValueModelAsync(RequestTypeAttributeValueModel model,
            RequestTypeAttributeValue requestTypeAttributeValue, bool excludeProperties)
        {
            // Same rule as the other edit models: only a null model is created here, from the
            // entity when one is given.
            if (model == null)
            {
                if (requestTypeAttributeValue == null)
                {
                    model = new RequestTypeAttributeValueModel();
                }
                else
                {
                    model = requestTypeAttributeValue.ToModel<RequestTypeAttributeValueModel>();
                }
            }

            // Locales and the color flag are prepared only for a saved value; the lambda again
            // reads stored translations without fallback.
            if (requestTypeAttributeValue != null)
            {
                //prepare localized models
                model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync<RequestTypeAttributeValueLocalizedModel>(
                    async (locale, languageId) =>
                        locale.Name = await _localizationService.GetLocalizedAsync(requestTypeAttributeValue, x => x.Name, languageId, false, false));

                //define hint for Value property dependent on request type attribute type
                var requestTypeAttribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(requestTypeAttributeValue.RequestTypeAttributeId);

                // True only for values of a ColorSquares attribute; a missing attribute gives
                // null, which does not equal ColorSquares, so the flag is false.
                model.DisplayColorSquaresRgb = requestTypeAttribute?.AttributeControlType == AttributeControlType.ColorSquares;
            }

            return model;
        }

        #endregion

        #region Conditions

        /// <summary>
        /// Prepare paged request type conditions list model
        /// </summary>
        /// <param name="searchModel">Request type conditions search model</param>
        /// <returns>
        /// The task result contains the request type condition list model
        /// </returns>
        public virtual async Task<RequestTypeConditionListModel> PrepareRequestTypeConditionListModelAsync(RequestTypeConditionSearchModel searchModel)
        {
            // All conditions of the request type are loaded and paged in memory.
            var conditions = (await _customerRequestService.GetConditionsByRequestTypeIdAsync(searchModel.RequestTypeId)).ToPagedList(searchModel);

            // Loaded once before the grid, so the property names of specification conditions come
            // from this list instead of a query per row.
            var specificationAttributes = await _specificationAttributeService.GetSpecificationAttributesAsync();

            //prepare list model
            var model = await new RequestTypeConditionListModel().PrepareToGridAsync(searchModel, conditions, () =>
            {
                //fill in model values from the entity
                return conditions.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var requestTyperConditionModel = new RequestTypeConditionModel
                    {
                        Id = x.Id,
                        RequestTypeId = x.RequestTypeId,
                        ConditionGroupId = x.ConditionGroupId,
                        ConditionTypeId = x.ConditionTypeId,
                        ConditionType = await _localizationService.GetLocalizedEnumAsync(x.ConditionType),
                        ConditionPropertyId = x.ConditionPropertyId,
                        ConditionProperty = CommonHelper.ConvertEnum(ConditionProductAdjustment.None.ToString()),
                        ConditionOperatorId = x.ConditionOperatorId,
                        ConditionOperator = await _localizationService.GetLocalizedEnumAsync(x.ConditionOperator),
                        ConditionValueId = x.ConditionValueId,
                        ConditionValue = string.IsNullOrWhiteSpace(x.ConditionValue) ? x.ConditionValueId.ToString() : x.ConditionValue
                    };

                    // Defaults set above: ConditionProperty holds the readable name of
                    // ConditionProductAdjustment.None, and ConditionValue holds the stored text
                    // or, when that is blank, the value id as text, so blank text with id 15 gives
                    // "15". The two branches below replace these defaults for the two known
                    // condition types.
                    if (requestTyperConditionModel.ConditionTypeId == (int)ConditionTypeAdjustment.ProductAttribute)
                    {
                        // For product conditions the property id is read as a
                        // ConditionProductAdjustment and shown by its localized enum name.
                        requestTyperConditionModel.ConditionProperty = await _localizationService.GetLocalizedEnumAsync((ConditionProductAdjustment)x.ConditionPropertyId);

                        // Category and manufacturer conditions keep the entity id in
                        // ConditionValueId; its name replaces the id text only when the entity
                        // still exists, so a deleted one keeps showing its id.
                        if (requestTyperConditionModel.ConditionPropertyId == (int)ConditionProductAdjustment.Category)
                        {
                            var category = await _categoryService.GetCategoryByIdAsync(requestTyperConditionModel.ConditionValueId);

                            if (category != null)
                            {
                                requestTyperConditionModel.ConditionValue = category.Name;
                            }
                        }

                        if (requestTyperConditionModel.ConditionPropertyId == (int)ConditionProductAdjustment.Manufacturer)
                        {
                            var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(requestTyperConditionModel.ConditionValueId);

                            if (manufacturer != null)
                            {
                                requestTyperConditionModel.ConditionValue = manufacturer.Name;
                            }
                        }
                    }

                    // For specification conditions the property id is a specification attribute id
                    // and the value id is an option id.
                    if (requestTyperConditionModel.ConditionTypeId == (int)ConditionTypeAdjustment.SpecificationAttribute)
                    {
                        // Resolved from the preloaded list; an id with no match gives null.
                        requestTyperConditionModel.ConditionProperty = specificationAttributes
                            .Where(p => p.Id == requestTyperConditionModel.ConditionPropertyId)
                            .Select(p => p.Name)
                            .FirstOrDefault();

                        // The option name replaces the value text only when the option is found.
                        var specificationAttribute = await _specificationAttributeService
                            .GetSpecificationAttributeOptionByIdAsync(requestTyperConditionModel.ConditionValueId);

                        if (specificationAttribute != null)
                        {
                            requestTyperConditionModel.ConditionValue = specificationAttribute.Name;
                        }
                    }

                    return requestTyperConditionModel;
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare request type condition popup model
        /// </summary>
        /// <param name="model">Request type condition popup model</param>
        /// <param name="requestTypeCondition">Request type condition</param>
        /// <returns>
        /// The task result contains the request type condition popup model
        /// </returns>
        public virtual async Task<RequestTypeConditionPopUpModel> PrepareRequestTypeConditionPopUpModelAsync(RequestTypeConditionPopUpModel model,
            RequestTypeCondition requestTypeCondition)
        {
            // Only a null model is created here, from the entity when one is given.
            if (model == null)
            {
                if (requestTypeCondition == null)
                {
                    model = new RequestTypeConditionPopUpModel();
                }
                else
                {
                    model = requestTypeCondition.ToModel<RequestTypeConditionPopUpModel>();
                }
            }

            // When an entity is given, its stored fields overwrite the model's, even for a
            // passed-in model, so the lists below are built for the saved condition.
            if (requestTypeCondition != null)
            {
                model.Id = requestTypeCondition.Id;
                model.RequestTypeId = requestTypeCondition.RequestTypeId;
                model.ConditionGroupId = requestTypeCondition.ConditionGroupId;
                model.ConditionTypeId = requestTypeCondition.ConditionTypeId;
                model.ConditionPropertyId = requestTypeCondition.ConditionPropertyId;
                model.ConditionOperatorId = requestTypeCondition.ConditionOperatorId;
                model.ConditionValue = requestTypeCondition.ConditionValue;
                model.ConditionValueId = requestTypeCondition.ConditionValueId;
            }

            // The current type id, cast to the enum, marks the matching entry as selected in the
            // list of all condition types.
            model.AvailableConditionTypes = (await ((ConditionTypeAdjustment)model.ConditionTypeId).ToSelectListAsync(true)).ToList();

            // The property list depends on the type: enum members for product conditions,
            // specification attributes for specification conditions, and nothing is added for any
            // other type.
            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.ProductAttribute)
            {
                model.AvailableConditionProperties = (await ((ConditionProductAdjustment)model.ConditionPropertyId).ToSelectListAsync(true)).ToList();
            }

            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.SpecificationAttribute)
            {
                var specificationAttributes = await _specificationAttributeService.GetSpecificationAttributesAsync();

                foreach (var p in specificationAttributes)
                {
                    model.AvailableConditionProperties.Add(new SelectListItem
                    {
                        Text = p.Name,
                        Value = p.Id.ToString(),
                        Selected = p.Id == model.ConditionPropertyId
                    });
                }
            }

            // Operators depend on type and property; a property or type that matches no case below
            // gets no operators at all.
            var availableOperators = new List<ConditionOperatorAdjustment>();

            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.ProductAttribute)
            {
                switch (model.ConditionPropertyId)
                {
                    // Category, Manufacturer and the five properties offered as 0 or 1 further
                    // down support only equal and not equal.
                    case (int)ConditionProductAdjustment.Category:
                    case (int)ConditionProductAdjustment.Manufacturer:
                    case (int)ConditionProductAdjustment.PreOrder:
                    case (int)ConditionProductAdjustment.FreeShipping:
                    case (int)ConditionProductAdjustment.HasSpecialPrice:
                    case (int)ConditionProductAdjustment.HasOldPrice:
                    case (int)ConditionProductAdjustment.CallForPrice:
                        availableOperators.Add(ConditionOperatorAdjustment.EqualTo);
                        availableOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
                        break;

                    // These four properties get no value list further down and support all six
                    // comparisons.
                    case (int)ConditionProductAdjustment.Price:
                    case (int)ConditionProductAdjustment.Quantity:
                    case (int)ConditionProductAdjustment.ProductAgeDays:
                    case (int)ConditionProductAdjustment.HasDiscount:
                        availableOperators.Add(ConditionOperatorAdjustment.EqualTo);
                        availableOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
                        availableOperators.Add(ConditionOperatorAdjustment.LessThan);
                        availableOperators.Add(ConditionOperatorAdjustment.GreaterThan);
                        availableOperators.Add(ConditionOperatorAdjustment.LessThanOrEqualTo);
                        availableOperators.Add(ConditionOperatorAdjustment.GreaterThanOrEqualTo);
                        break;
                }
            }

            // Specification conditions compare against an option, so only equal and not equal are
            // offered.
            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.SpecificationAttribute)
            {
                availableOperators.Add(ConditionOperatorAdjustment.EqualTo);
                availableOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
            }

            // Operator text is the enum name made readable, not a localized resource; the stored
            // ConditionOperatorId marks the selected entry.
            foreach (var o in availableOperators)
            {
                model.AvailableConditionOperators.Add(new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(o.ToString()),
                    Value = ((int)o).ToString(),
                    Selected = (int)o == model.ConditionOperatorId
                });
            }

            // ConditionValueComboBox is set true when AvailableConditionValues holds the choices
            // and false for properties that get no list.
            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.ProductAttribute)
            {
                switch (model.ConditionPropertyId)
                {
                    // All categories, hidden ones included, named in the current language, with
                    // the stored value id preselected.
                    case (int)ConditionProductAdjustment.Category:
                        var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
                        foreach (var c in categories)
                        {
                            model.AvailableConditionValues.Add(new SelectListItem
                            {
                                Text = await _localizationService.GetLocalizedAsync(c, x => x.Name),
                                Value = c.Id.ToString(),
                                Selected = c.Id == model.ConditionValueId
                            });
                        }
                        model.ConditionValueComboBox = true;
                        break;

                    // All manufacturers, hidden ones included, named in the current language, with
                    // the stored value id preselected.
                    case (int)ConditionProductAdjustment.Manufacturer:
                        var currentManufacturers = await _manufacturerService.GetAllManufacturersAsync(showHidden: true);
                        foreach (var m in currentManufacturers)
                        {
                            model.AvailableConditionValues.Add(new SelectListItem
                            {
                                Text = await _localizationService.GetLocalizedAsync(m, x => x.Name),
                                Value = m.Id.ToString(),
                                Selected = m.Id == model.ConditionValueId
                            });
                        }
                        model.ConditionValueComboBox = true;
                        break;

                    // These properties get no list of choices.
                    case (int)ConditionProductAdjustment.Price:
                    case (int)ConditionProductAdjustment.Quantity:
                    case (int)ConditionProductAdjustment.ProductAgeDays:
                    case (int)ConditionProductAdjustment.HasDiscount:
                        model.ConditionValueComboBox = false;
                        break;

                    // These properties offer exactly 0 and 1; a stored ConditionValueId of 0 or 1
                    // preselects the matching entry, and any other value selects neither.
                    case (int)ConditionProductAdjustment.PreOrder:
                    case (int)ConditionProductAdjustment.FreeShipping:
                    case (int)ConditionProductAdjustment.HasSpecialPrice:
                    case (int)ConditionProductAdjustment.HasOldPrice:
                    case (int)ConditionProductAdjustment.CallForPrice:

                        model.AvailableConditionValues.Add(new SelectListItem
                        {
                            Text = "0",
                            Value = "0",
                            Selected = (model.ConditionValueId == 0)
                        });
                        model.AvailableConditionValues.Add(new SelectListItem
                        {
                            Text = "1",
                            Value = "1",
                            Selected = (1 == model.ConditionValueId)
                        });
                        model.ConditionValueComboBox = true;
                        break;

                    // Any other property adds no choices and leaves ConditionValueComboBox as it
                    // was.
                    default:
                        break;
                }
            }

            // The options of the specification attribute chosen as property are listed, with the
            // stored option id preselected.
            if (model.ConditionTypeId == (int)ConditionTypeAdjustment.SpecificationAttribute)
            {
                var options = await _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(model.ConditionPropertyId);

                foreach (var o in options)
                {
                    model.AvailableConditionValues.Add(new SelectListItem
                    {
                        Text = o.Name,
                        Value = o.Id.ToString(),
                        Selected = o.Id == model.ConditionValueId
                    });
                }
                model.ConditionValueComboBox = true;
            }

            return model;
        }
        #endregion

        #region Tab

        /// <summary>
        /// Prepare tab search model
        /// </summary>
        /// <param name="searchModel">Tab search model</param>
        /// <returns>
        /// The task result contains The tab search model
        /// </returns>
        public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
        {
            // Only the page size is set, and the search model is returned in a completed task.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Prepare paged request type list model
        /// </summary>
        /// <param name="searchModel">Request type search model</param>
        /// <returns>
        /// The task result contains the request type list model
        /// </returns>
        public virtual async Task<RequestTypeListModel> PrepareRequestTypeListModelAsync(TabContentSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // The tab's entity group picks one filter: it is compared with the three
            // CustomerRequestDefaults group constants, ignoring case, and EntityId goes to the
            // matching one. The category group with EntityId 12 gives categoryId 12 and leaves the
            // other two at 0.
            var categoryId = 0;
            var manufacturerId = 0;
            var entityId = 0;
            if (searchModel.EntityGroup.Equals(CustomerRequestDefaults.CategoryEntityGroup, StringComparison.InvariantCultureIgnoreCase))
            {
                categoryId = searchModel.EntityId;
            }
            if (searchModel.EntityGroup.Equals(CustomerRequestDefaults.ManufacturerEntityGroup, StringComparison.InvariantCultureIgnoreCase))
            {
                manufacturerId = searchModel.EntityId;
            }
            if (searchModel.EntityGroup.Equals(CustomerRequestDefaults.ProductEntityGroup, StringComparison.InvariantCultureIgnoreCase))
            {
                entityId = searchModel.EntityId;
            }

            // An unmatched group or an EntityId of 0 leaves all three filters at 0; an empty list
            // model is then returned without querying the service and without grid preparation.
            if(categoryId == 0 && manufacturerId == 0 && entityId == 0)
            {
                return new RequestTypeListModel();
            }
            //get request types
            var requestTypes = await _customerRequestService.GetAllRequestTypesAsync(
                categoryId: categoryId,
                manufacturerId: manufacturerId,
                productId: entityId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                showHidden: true);

            //prepare grid model
            var model = new RequestTypeListModel().PrepareToGrid(searchModel, requestTypes, () =>
            {
                // Same mapping and 1-based to 0-based paging as the main request type grid,
                // limited here to the given category, manufacturer or product.
                return requestTypes.Select(x => x.ToModel<RequestTypeModel>());
            });

            return model;
        }
        #endregion

        #endregion
    }
}
