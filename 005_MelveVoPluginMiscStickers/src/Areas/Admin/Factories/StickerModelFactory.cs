/*
 * Builds the admin view models for the sticker plugin: the sticker grid (all stickers, or those
 * tied to one product, category or manufacturer), a single sticker's edit model with its select
 * lists and localized fields, the grids of products, categories and manufacturers a sticker is
 * assigned to, the condition grid and condition pop-up, and a listing of image files in the
 * plugin's picture folder. Each list method fetches records from the sticker service, hands them
 * to PrepareToGrid, and maps rows inside the callback, looking up names and published flags
 * through the catalog services. Both sticker list methods pass every row through
 * PrepareStickerRecordModel. The gallery listing builds its paths from GetPictureGalery, and debug
 * logging depends on a settings flag read once in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using MelveVo.Plugin.Misc.Stickers;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Services;
using MelveVo.Plugin.Misc.Stickers.Models.Admin;
using MelveVo.Plugin.Misc.Stickers.Logger;
using Nop.Core.Domain.Seo;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Stickers.Areas.Admin.Factories
{
    /// <summary>
    /// Represents the sticker model factory implementation
    /// </summary>
    public partial class StickerModelFactory : IStickerModelFactory
    {
        #region Fields
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly ILocalizedModelFactory _localizedModelFactory;
        private readonly IStickerService _stickerService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IDiscountService _discountService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        /// <summary>
        /// The action context accessor and URL helper factory are used only by the picture gallery
        /// listing, to turn gallery file paths into URLs.
        /// </summary>
        private readonly Microsoft.AspNetCore.Mvc.Infrastructure.IActionContextAccessor _actionContextAccessor;
        private readonly Microsoft.AspNetCore.Mvc.Routing.IUrlHelperFactory _urlHelperFactory;
        /// <summary>
        /// Supplies the resource strings, localized enum names and per-language entity values used
        /// across the select lists and grids.
        /// </summary>
        private readonly Nop.Services.Localization.ILocalizationService _localizationService;

        /// <summary>
        /// Plugin settings. Only showDebugInfo is read, and only in the constructor.
        /// </summary>
        private readonly StickersSettings _stickersSettings;
        private readonly AllaVex _logger;
        /// <summary>
        /// Copied from the settings in the constructor, so changing the setting later does not
        /// affect an instance that already exists.
        /// </summary>
        private bool _showDebugInfo = false;

        #endregion

        #region Ctor

        /// <summary>
        /// All dependencies are injected. The debug flag is captured here and also passed to the
        /// logger, so both keep the value from construction time.
        /// </summary>
        public StickerModelFactory(IBaseAdminModelFactory baseAdminModelFactory,
            IAclSupportedModelFactory aclSupportedModelFactory,
            ILocalizedModelFactory localizedModelFactory,
            IStickerService stickerService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IDiscountService discountService,
            IStoreMappingService storeMappingService,
            ISpecificationAttributeService specificationAttributeService,
            Microsoft.AspNetCore.Mvc.Infrastructure.IActionContextAccessor actionContextAccessor,
            Microsoft.AspNetCore.Mvc.Routing.IUrlHelperFactory urlHelperFactory,
            Nop.Services.Localization.ILocalizationService localizationService,
            StickersSettings stickersSettings)
        {
            this._baseAdminModelFactory = baseAdminModelFactory;
            this._aclSupportedModelFactory = aclSupportedModelFactory;
            this._localizedModelFactory = localizedModelFactory;
            this._stickerService = stickerService;
            this._productService = productService;
            this._categoryService = categoryService;
            this._manufacturerService = manufacturerService;
            this._discountService = discountService;
            this._storeMappingService = storeMappingService;
            this._specificationAttributeService = specificationAttributeService;
            this._actionContextAccessor = actionContextAccessor;
            this._urlHelperFactory = urlHelperFactory;
            this._localizationService = localizationService;

            this._stickersSettings = stickersSettings;

            this._showDebugInfo = _stickersSettings.showDebugInfo;
            _logger = new AllaVex(_showDebugInfo);
        }
                
        /// <summary>
        /// Forwards a message to the logger only when the debug flag was on at construction.
        /// </summary>
        private void LogMessage(string message)
        {
            if (_showDebugInfo)
            {
                _logger.LogMessage(message );
            }
        }

        #endregion

        #region Methods

        //Stickers
        /// <summary>
        /// Prepare sticker search model
        /// </summary>
        /// <param name="searchModel">sticker search model</param>
        /// <returns>sticker search model</returns>
        public virtual StickerSearchModel PrepareStickerSearchModel(StickerSearchModel searchModel)
        {
            // A null search model is rejected before the grid page size is applied.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // Fills in the page size the grid uses, so the first request from the view carries
            // valid paging values.
            searchModel.SetGridPageSize();

            return searchModel;
        }

        /// <summary>
        /// Prepare paged sticker list model
        /// </summary>
        /// <param name="searchModel">sticker search model</param>
        /// <returns>sticker list model</returns>
        public virtual StickerListModel PrepareStickerListModel(StickerSearchModel searchModel)
        {
            if (searchModel == null)
            {
                throw new ArgumentNullException(nameof(searchModel));
            }

            // All four id filters are zero, unlike the TabContentModel overload, which sets one of
            // them. The grid's page is one-based, so Page 1 becomes index 0 for the service.
            var stickers = _stickerService.GetAllStickerRecords(0,0,0,0,searchModel.Page - 1, searchModel.PageSize, true);

            // PrepareToGrid receives the paged stickers plus a callback, and the callback maps
            // each row of the current page to a view model.
            return new StickerListModel().PrepareToGrid(searchModel, stickers, () =>
            {
                return stickers.Select(x => {

                    StickerRecordModel model = x.ToModel<StickerRecordModel>();

                    // The record is mapped first, so PrepareStickerRecordModel receives a non-null
                    // model and only adds store names, select lists, role data and locales. Every
                    // row therefore makes the same service calls as the edit page.
                    model = PrepareStickerRecordModel(model, x, false);

                    return model;

                });
            });

        }

        /// <summary>
        /// Prepare paged sticker list model
        /// </summary>
        /// <param name="searchModel">sticker search model</param>
        /// <returns>sticker list model</returns>
        public virtual StickerListModel PrepareStickerListModel(TabContentModel searchModel)
        {
            // Serves a sticker grid shown on a product, category or manufacturer page. EntityGroup
            // names which kind of entity EntityId refers to, and it must not be null, because
            // Equals is called on it.
            if (searchModel == null)
            {
                throw new ArgumentNullException(nameof(searchModel));
            }

            int categoryId = 0;
            int manufacturerId = 0;
            int productId = 0;

            // The group is matched case-insensitively. For example, "categories" with EntityId 7
            // sets only categoryId to 7 and leaves the other two at zero.
            if (searchModel.EntityGroup.Equals("Products", StringComparison.InvariantCultureIgnoreCase))
                productId = searchModel.EntityId;

            if (searchModel.EntityGroup.Equals("Categories", StringComparison.InvariantCultureIgnoreCase))
                categoryId = searchModel.EntityId;

            if (searchModel.EntityGroup.Equals("Manufacturers", StringComparison.InvariantCultureIgnoreCase))
                manufacturerId = searchModel.EntityId;

            // An unknown group name, or an EntityId of 0, leaves all three ids at zero. In that
            // case an empty list model is returned and the service is not queried.
            if (categoryId == 0 && manufacturerId == 0  && productId == 0)
            {
                return new StickerListModel();
            }

            // Exactly one of the three entity ids can be non-zero here. The fourth filter stays
            // zero, and the page index is again zero-based.
            var stickers = _stickerService.GetAllStickerRecords(productId, categoryId, manufacturerId, 0, searchModel.Page - 1, searchModel.PageSize, true);

            return new StickerListModel().PrepareToGrid(searchModel, stickers, () =>
            {
                return stickers.Select(x => {

                    StickerRecordModel model = x.ToModel<StickerRecordModel>();

                    model = PrepareStickerRecordModel(model, x, false);

                    return model;

                });
            });
        }

        /// <summary>
        /// Prepare sticker model
        /// </summary>
        /// <param name="model">sticker model</param>
        /// <param name="stickerRecord">Sticker</param>
        /// <param name="excludeProperties">Whether to exclude populating some properties of model</param>
        /// <returns>sticker model</returns>
        public virtual StickerRecordModel PrepareStickerRecordModel(StickerRecordModel model, StickerRecord stickerRecord, bool excludeProperties)
        {
            // A missing model is built from the record when there is one, and is a blank model
            // otherwise, so callers may pass null for a new sticker.
            if (model == null)
            {
                model = stickerRecord == null ? new StickerRecordModel() : stickerRecord.ToModel<StickerRecordModel>();
            }

            // storesList stays empty unless the sticker is limited to stores and has at least one
            // store mapping.
            var storesList = "";
            if (stickerRecord != null )
            {

                // Limited stores.
                if (stickerRecord.LimitedToStores)
                {
                    IList<StoreMapping> stirceMapings = _storeMappingService.GetStoreMappings(stickerRecord);
                    if (stirceMapings.Count > 0)
                    {
                        // Joins the store names with ", " and adds no separator after the last
                        // one. For example, mappings to stores A and B give "A, B".
                        for (int j = 0; j < stirceMapings.Count; j++)
                        {
                            storesList += stirceMapings[j].Store.Name;
                            if (j != stirceMapings.Count - 1)
                            {
                                storesList += ", ";
                            }
                        }
                    }
                }
            }

            // Stickers that are not limited, or that are limited but have no mappings, show the
            // localized "all stores" text instead of a blank cell.
            if (string.IsNullOrWhiteSpace(storesList))
            {
                storesList = _localizationService.GetResource("Admin.Plugin.Stickers.Sticker.Fields.LimitedToStores.AllStores");
            }

            model.Stores = storesList;

            // Adds one item for every alignment enum value. The enum name is converted into
            // display text, and the item whose number equals AlignmentTypeId is marked selected.
            foreach (AlignmentTypeAdjustment alignmentType in Enum.GetValues(typeof(AlignmentTypeAdjustment)))
            {
                model.AvailableAlignmentTypes.Add(new SelectListItem
                {
                    Text = Nop.Core.CommonHelper.ConvertEnum(alignmentType.ToString()),
                    Value = ((int)alignmentType).ToString(),
                    Selected = (int)alignmentType == model.AlignmentTypeId
                });
            }

            // add fake discount so that at least one element is selected.
            model.AvailableDiscounts.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Plugin.Stickers.Sticker.Fields.LimitedToStores.AllStores"),
                Value = "0"
            });

            // Hidden discounts are included too. The placeholder item with Value "0" comes first
            // and is not flagged Selected, so when DiscountId is 0 no item carries the Selected
            // flag.
            foreach (var discount in _discountService.GetAllDiscounts(showHidden: true))
            {
                model.AvailableDiscounts.Add(new SelectListItem
                {
                    Text = discount.Name,
                    Value = discount.Id.ToString(),
                    Selected = discount.Id == model.DiscountId
                });
            }

            // Fills the store list for the store-limitation editor. Passing false leaves out the
            // special default item.
            _baseAdminModelFactory.PrepareStores(model.AvailableStores, false);

            //prepare model customer roles
            _aclSupportedModelFactory.PrepareModelCustomerRoles<StickerRecordModel, StickerRecord>(model, stickerRecord, excludeProperties);

            //prepare available categories, manufacturers and products
            model.NumberOfAvailableCategories = _categoryService.GetAllCategories(0, true, true).Count;
            // A page size of Int32.MaxValue keeps the count from being capped by paging, and
            // showHidden true counts unpublished manufacturers as well.
            model.NumberOfAvailableManufacturers = _manufacturerService.GetAllManufacturers("", 0, 0, Int32.MaxValue, true).Count;

            // The delegate stays null for a new sticker, so the localized models are created per
            // language with empty fields.
            Action<StickerRecordLocalizedModel, int> localizedModelConfiguration = null;

            if (stickerRecord != null)
            {
                localizedModelConfiguration = (locale, languageId) =>
                {
                    // returnDefaultValue and ensureTwoPublishedLanguages are both false, so each
                    // language tab shows only the value stored for that language, or blank, never
                    // the default-language text.
                    locale.Name = _localizationService.GetLocalized(stickerRecord, x => x.Name, languageId, false, false);
                    locale.Description = _localizationService.GetLocalized(stickerRecord, x => x.Description, languageId, false, false);
                    locale.MetaKeywords = _localizationService.GetLocalized(stickerRecord, x => x.MetaKeywords, languageId, false, false);
                    locale.MetaDescription = _localizationService.GetLocalized(stickerRecord, x => x.MetaDescription, languageId, false, false);
                    locale.MetaTitle = _localizationService.GetLocalized(stickerRecord, x => x.MetaTitle, languageId, false, false);
                    locale.TextMessage = _localizationService.GetLocalized(stickerRecord, x => x.TextMessage, languageId, false, false);
                };
            }

            // Locales are built only when properties are not excluded. The list methods pass
            // false, so grid rows get locales built as well.
            if (!excludeProperties)
            {
                model.Locales = _localizedModelFactory.PrepareLocalizedModels(localizedModelConfiguration);
            }

            return model;
        }


        // Assign Stickers
        /// <summary>
        /// Prepare paged Sticker product list model
        /// </summary>
        /// <param name="searchModel">Sticker product search model</param>
        /// <returns>Sticker product list model</returns>
        public virtual StickerProductListModel PrepareStickerProductListModel(StickerProductSearchModel searchModel)
        {

            // The service does the paging itself, taking the zero-based page index and the page
            // size, and returns only the current page of assignments.
            var productStickers = _stickerService.GetStickerProductsByStickerId(searchModel.StickerId, searchModel.Page - 1, searchModel.PageSize);

            return new StickerProductListModel().PrepareToGrid(searchModel, productStickers, () =>
            {
                return productStickers.Select(x =>
                {
                    // Looks up the product for each row. An assignment whose product no longer
                    // exists shows "(none)" and is reported as unpublished.
                    var respProduct = _productService.GetProductById(x.ProductId);
                    string productName = respProduct != null ? respProduct.Name : "(none)";
                    bool productPublished = respProduct != null ? respProduct.Published : false;

                    return new StickerProductModel()
                    {
                        Id = x.Id,
                        StickerId = x.StickerId,
                        ProductId = x.ProductId,
                        ProductName = productName,
                        Published = productPublished
                    };
                });
            });
        }

        /// <summary>
        /// Prepare paged Sticker category list model
        /// </summary>
        /// <param name="searchModel">Sticker category search model</param>
        /// <returns>Sticker category list model</returns>
        public virtual StickerCategoryListModel PrepareStickerCategoryListModel(StickerCategorySearchModel searchModel)
        {

            // Unlike the product grid, the service returns every assignment for the sticker, and
            // ToPagedList slices out the current page in memory using the search model's paging.
            var stickerCategories = _stickerService.GetStickerCategoriesByStickerId(searchModel.StickerId, true).ToPagedList(searchModel);

            //gridModel
            return new StickerCategoryListModel().PrepareToGrid(searchModel, stickerCategories, () =>
            {
                //fill in model values from the entity
                return stickerCategories.Select(x =>
                {
                    var respCategory = _categoryService.GetCategoryById(x.CategoryId);
                    // An existing category is shown with its full breadcrumb path rather than just
                    // its own name.
                    string categoryName = respCategory != null ? _categoryService.GetFormattedBreadCrumb(_categoryService.GetCategoryById(x.CategoryId)) : "(none)";
                    bool categoryPublished = respCategory != null ? respCategory.Published : false;

                    return new StickerCategoryModel()
                    {
                        Id = x.Id,
                        StickerId = x.StickerId,
                        CategoryId = x.CategoryId,
                        Category = categoryName,
                        Published = categoryPublished
                    };
                });
            });
        }

        /// <summary>
        /// Prepare paged Sticker manufacturer list model
        /// </summary>
        /// <param name="searchModel">Sticker manufacturer search model</param>
        /// <returns>Sticker manufacturer list model</returns>
        public virtual StickerManufacturerListModel PrepareStickerManufacturerListModel(StickerManufacturerSearchModel searchModel)
        {

            // Loads all manufacturer assignments and pages them in memory, the same way as the
            // category grid. Missing manufacturers show "(none)" and are reported as unpublished.
            var stickerManufacturers = _stickerService.GetStickerManufacturersByStickerId(searchModel.StickerId, true).ToPagedList(searchModel);

            return new StickerManufacturerListModel().PrepareToGrid(searchModel, stickerManufacturers, () =>
            {
                return stickerManufacturers.Select(x =>
                {
                    var respManufacturer = _manufacturerService.GetManufacturerById(x.ManufacturerId);
                    string manufacturerName = respManufacturer != null ? respManufacturer.Name : "(none)";
                    bool manufacturerPublished = respManufacturer != null ? respManufacturer.Published : false;

                    return new StickerManufacturerModel()
                    {
                        Id = x.Id,
                        StickerId = x.StickerId,
                        ManufacturerId = x.ManufacturerId,
                        Manufacturer = manufacturerName,
                        Published = manufacturerPublished
                    };
                });
            });
        }


        // Sticker Conditions
        /// <summary>
        /// Prepare paged StickerCondition list model
        /// </summary>
        /// <param name="searchModel">StickerCondition search model</param>
        /// <returns>StickerCondition list model</returns>
        public virtual StickerConditionListModel PrepareStickerConditionListModel(StickerConditionSearchModel searchModel)
        {
            //get StickerConditions
            var stickerConditions = _stickerService.GetStickerConditionsByStickerId(searchModel.StickerId, false).ToPagedList(searchModel);

            //prepare
            var specificationAttributes = _specificationAttributeService.GetSpecificationAttributes();

            // The specification attributes are fetched once above, so rows of type 2 search that
            // list in memory instead of querying for each row.
            return new StickerConditionListModel().PrepareToGrid(searchModel, stickerConditions, () =>
            {
                //fill in model values from the entity
                return stickerConditions.Select(x =>
                {
                    // Starts with generic text for each row. ConditionProperty is the None name,
                    // and ConditionValue is the stored text, or the value id when the text is
                    // blank: empty text with ConditionValueId 5 shows "5". Rows of a type other
                    // than 1 or 2 keep this generic text.
                    var stickerConditionModel = new StickerConditionModel
                    {
                        Id = x.Id,
                        StickerId = searchModel.StickerId,
                        ConditionGroupId = x.ConditionGroupId,
                        ConditionTypeId = x.ConditionTypeId,
                        ConditionType = _localizationService.GetLocalizedEnum(x.ConditionType),
                        ConditionPropertyId = x.ConditionPropertyId,
                        ConditionProperty = Nop.Core.CommonHelper.ConvertEnum(ConditionProductAdjustment.None.ToString()),
                        ConditionOperatorId = x.ConditionOperatorId,
                        ConditionOperator = _localizationService.GetLocalizedEnum(x.ConditionOperator),
                        ConditionValueId = x.ConditionValueId,
                        // Value can be text or number
                        ConditionValue = (string.IsNullOrWhiteSpace(x.ConditionValue)) ? $"{x.ConditionValueId}" : x.ConditionValue,
                    };

                    // Type 1 rows name their property from the product enum. Properties 1 and 2
                    // then replace the id text with the category or manufacturer name, and the id
                    // text stays if that entity no longer exists.
                    if (stickerConditionModel.ConditionTypeId == 1)
                    {
                        stickerConditionModel.ConditionProperty = _localizationService.GetLocalizedEnum((ConditionProductAdjustment)x.ConditionPropertyId);

                        if(stickerConditionModel.ConditionPropertyId == 1)
                        {
                            var categoryToView = _categoryService.GetCategoryById(stickerConditionModel.ConditionValueId);
                            if (categoryToView != null)
                            {
                                stickerConditionModel.ConditionValue = categoryToView.Name;
                            }
                        }

                        if (stickerConditionModel.ConditionPropertyId == 2)
                        {
                            var manufacturerToView = _manufacturerService.GetManufacturerById(stickerConditionModel.ConditionValueId);
                            if (manufacturerToView != null)
                            {
                                stickerConditionModel.ConditionValue = manufacturerToView.Name;
                            }
                        }
                    }

                    // For type 2 rows, the property is the specification attribute's name, which
                    // is null if the attribute is gone. The value becomes the option's name
                    // whenever that option still exists.
                    if (stickerConditionModel.ConditionTypeId == 2)
                    {
                        stickerConditionModel.ConditionProperty = specificationAttributes
                            .Where(p => p.Id == stickerConditionModel.ConditionPropertyId)
                            .Select(p => p.Name).FirstOrDefault();

                        var valueToView = _specificationAttributeService.GetSpecificationAttributeOptionById(stickerConditionModel.ConditionValueId);
                        if (valueToView != null)
                        {
                            stickerConditionModel.ConditionValue = valueToView.Name;
                        }
                    }

                    return stickerConditionModel;
                });
            });
        }

        /// <summary>
        /// Prepare StickerCondition model
        /// </summary>
        /// <param name="model">StickerCondition model</param>
        /// <param name="stickerCondition">StickerCondition</param>
        /// <returns>StickerCondition model</returns>
        public virtual StickerConditionPopUpModel PrepareStickerConditionPopUpModel(StickerConditionPopUpModel model, StickerCondition stickerCondition)
        {
            // The model is required, but the condition is optional. When the condition is null,
            // the type, property, operator and value ids already on the model drive every select
            // list below.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            if (stickerCondition != null)
            {
                model.Id = stickerCondition.Id;
                model.StickerId = stickerCondition.StickerId;
                model.ConditionGroupId = stickerCondition.ConditionGroupId;
                model.ConditionTypeId = stickerCondition.ConditionTypeId;
                model.ConditionPropertyId = stickerCondition.ConditionPropertyId;
                model.ConditionOperatorId = stickerCondition.ConditionOperatorId;
                model.ConditionValue = stickerCondition.ConditionValue;
                model.ConditionValueId = stickerCondition.ConditionValueId;
            }

            //prepare available ConditionTypes, ConditionProperties
            model.AvailableConditionTypes = ((ConditionTypeAdjustment)model.ConditionTypeId)
                .ToSelectList(true).ToList();

            // Only types 1 and 2 get property choices. For type 1 they come from the product enum
            // with the current property preselected, and for type 2 from all specification
            // attributes.
            if (model.ConditionTypeId == 1)
            {
                model.AvailableConditionProperties = ((ConditionProductAdjustment)model.ConditionPropertyId)
                    .ToSelectList(true).ToList();
            }

            if (model.ConditionTypeId == 2)
            {
                foreach (var item in _specificationAttributeService.GetSpecificationAttributes())
                {
                    model.AvailableConditionProperties.Add(new SelectListItem
                    {
                        Text = item.Name,
                        Value = item.Id.ToString(),
                        Selected = item.Id == model.ConditionPropertyId
                    });
                }
            }


            // Builds the operators allowed for the chosen property. For example, Price gets all
            // six comparison operators, while Category gets only equal and not equal. A type 1
            // property outside the listed cases, or a type other than 1 or 2, gets no operators.
            var relationshipSupportedOperators = new List<ConditionOperatorAdjustment>();
            if (model.ConditionTypeId == 1) // adjustments
            {
                switch(model.ConditionPropertyId)
                    {
                    case 1: // Category
                    case 2: // Manufacturer
                    case (int)ConditionProductAdjustment.Vendor:
                    case (int)ConditionProductAdjustment.Creator:
                    case (int)ConditionProductAdjustment.IsAssociatedProduct:
                    case (int)ConditionProductAdjustment.IsMerchantApproved:
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.EqualTo);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
                        break;
                    case (int)ConditionProductAdjustment.Attribute:
                    case (int)ConditionProductAdjustment.Price:
                    case (int)ConditionProductAdjustment.ApprovedRatingSum:
                    case (int)ConditionProductAdjustment.ApprovedRatingCount:
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.EqualTo);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.LessThan);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.GreaterThan);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.LessThanOrEqualTo);
                        relationshipSupportedOperators.Add(ConditionOperatorAdjustment.GreaterThanOrEqualTo);
                        break;

                }                
            }
            // Specification conditions compare option identity, so only equal and not equal are
            // offered.
            if(model.ConditionTypeId == 2) // Specification
            {
                relationshipSupportedOperators.Add(ConditionOperatorAdjustment.EqualTo);
                relationshipSupportedOperators.Add(ConditionOperatorAdjustment.NotEqualTo);
            }

            // Each allowed operator becomes an item with display text converted from its enum
            // name. The item whose number equals ConditionOperatorId is marked selected.
            foreach (ConditionOperatorAdjustment conditionOperatorAdjustment in relationshipSupportedOperators)
            {
                model.AvailableConditionOperators.Add(new SelectListItem
                {
                    Text = Nop.Core.CommonHelper.ConvertEnum(conditionOperatorAdjustment.ToString()),
                    Value = ((int)conditionOperatorAdjustment).ToString(),
                    Selected = (int)conditionOperatorAdjustment == model.ConditionOperatorId
                }); ;
            }

            // - Default is text or number - user has to enter it manuly inthe field
            // - It's a custom data depending on selected property
            if (model.ConditionTypeId == 1)
            {
                // Chooses the value editor for a type 1 condition. Categories, manufacturers and
                // boolean properties get a fixed list with ConditionValueComboBox set to true. A
                // property not named in any case leaves that flag and the value list untouched.
                switch(model.ConditionPropertyId)
                {
                    case 1: // Category
                        // Loads every category with the default arguments, and each item shows the
                        // category name in the current language.
                        var categories = _categoryService.GetAllCategories();
                        foreach (var category in categories)
                        {
                            model.AvailableConditionValues.Add(new SelectListItem
                            {
                                Text = _localizationService.GetLocalized(category, x => x.Name),
                                Value = category.Id.ToString(),
                                Selected =  category.Id == model.ConditionValueId
                            });
                        };
                        model.ConditionValueComboBox = true;
                        break;
                    case 2: // Manufacturer
                        // Uses the same unpaged, hidden-inclusive manufacturer query as the
                        // sticker edit model, so every manufacturer can be chosen.
                        var manufacturers = _manufacturerService.GetAllManufacturers("", 0, 0, Int32.MaxValue, true);
                        foreach (var manufacturer in manufacturers)
                        {
                            model.AvailableConditionValues.Add(new SelectListItem
                            {
                                Text = _localizationService.GetLocalized(manufacturer, x => x.Name),
                                Value = manufacturer.Id.ToString(),
                                Selected = manufacturer.Id == model.ConditionValueId
                            });
                        };
                        model.ConditionValueComboBox = true;
                        break;
                    case (int)ConditionProductAdjustment.Vendor:
                    case (int)ConditionProductAdjustment.Creator:
                    case (int)ConditionProductAdjustment.IsAssociatedProduct:
                    case (int)ConditionProductAdjustment.IsMerchantApproved:
                        // Comparing to true or false are the only possible options.
                        model.AvailableConditionValues.Add(new SelectListItem
                        {
                            Text = _localizationService.GetResource("Admin.Catalog.Products.Fields.AdminComment.False"),
                            Value = "false",
                            Selected = model.ConditionValue == "false"
                        });
                        // The stored value is compared case-sensitively with the lowercase strings
                        // "false" and "true". A value stored in any other form selects neither
                        // item.
                        model.AvailableConditionValues.Add(new SelectListItem
                        {
                            Text = _localizationService.GetResource("Admin.Catalog.Products.Fields.AdminComment.True"),
                            Value = "true",
                            Selected = "true" == model.ConditionValue
                        });
                        model.ConditionValueComboBox = true;
                        break;
                    case (int)ConditionProductAdjustment.ApprovedRatingSum:
                    case (int)ConditionProductAdjustment.ApprovedRatingCount:
                    case (int)ConditionProductAdjustment.Attribute:
                    case (int)ConditionProductAdjustment.Price:
                        // Numeric or free-text properties get no value list, and the flag is set
                        // to false so the value is typed in.
                        model.ConditionValueComboBox = false;
                        break;
                }
            }

            if (model.ConditionTypeId == 2)
            {
                // Lists only the options of the selected specification attribute, with the stored
                // option id preselected. The value is always picked from this list.
                foreach (var item in _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttribute(model.ConditionPropertyId))
                {
                    model.AvailableConditionValues.Add(new SelectListItem
                    {
                        Text = item.Name,
                        Value = item.Id.ToString(),
                        Selected = item.Id == model.ConditionValueId
                    });
                }
                model.ConditionValueComboBox = true;
            }

            return model;
        }
    
        // Picture Galery
        /// <summary>
        /// Prepare paged picture galery file list model
        /// </summary>
        /// <param name="searchModel">Picture galery file search model</param>
        /// <returns>Picture galery file list model</returns>
        public virtual PictureGaleryFileListModel PreparePictureGaleryFileListModel(PictureGaleryFileSearchModel searchModel)
        {
            //get list of files in wwwroot\plugins\Stickers\Content\pictures\
            var pictures = new PagedList<PictureGaleryFileModel>(new List<PictureGaleryFileModel>(), searchModel.Page, searchModel.PageSize);

            // Maps the virtual gallery path to a physical folder through the file provider, which
            // is resolved from the engine container rather than injected. The folder must exist,
            // otherwise GetFiles throws.
            var dirInfo = new DirectoryInfo(EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>().MapPath(GetPictureGalery()));
            // The URL helper is built from the current action context, so this method needs an
            // active MVC request.
            var urlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
            // Every file directly in the folder is listed. Subfolders are not searched.
            foreach (var file in dirInfo.GetFiles())
            {
                pictures.Add(new PictureGaleryFileModel()
                {
                    PictureUrl = urlHelper.Content($"{GetPictureGalery()}" + file.Name),
                    Name = file.Name,
                    Size = (file.Length / 1024).ToString("F") + " KB"
                });
            }

            // The file models are already complete, so the grid callback passes them through
            // unchanged.
            return new PictureGaleryFileListModel().PrepareToGrid(searchModel, pictures, () => pictures.Select(x => x));


        }


        // Common functions
        /// <summary>
        ///  get picture galery path
        /// </summary>
        /// <returns>picture galery path</returns>
        public virtual string GetPictureGalery()
        {
            // A virtual path with leading and trailing slashes, so a file name can be appended
            // directly, as in "/Plugins/Misc.Stickers/Content/pictures/a.png". The gallery method
            // uses it both for mapping the folder and for building each file's URL.
            return "/Plugins/Misc.Stickers/Content/pictures/";
        }

        #endregion
    }
}
