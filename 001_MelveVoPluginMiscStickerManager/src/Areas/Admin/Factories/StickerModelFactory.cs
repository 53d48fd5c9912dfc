/*
 * Builds the admin view models for stickers, including their grids, their edit form and condition
 * dialog, and a picture gallery read from disk. Grid methods fetch a page of records from the
 * sticker service, or load a full list and page it in memory, then map each row through
 * ModelExtensions.PrepareToGridAsync. Row mappers call product, category, manufacturer or
 * specification services to turn stored ids into display names. The edit-form and pop-up methods
 * fill select lists whose selected entries come from ids already on the model, so those ids must
 * be set before the lists are built. The debug flag is read from settings once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.StickerManager.Areas.Admin.Factories
{
  /// <summary>
  /// Every collaborator arrives through the constructor. No method changes any field except the
  /// ones the constructor sets, so an instance can be reused across calls within its lifetime.
  /// </summary>
  public class StickerModelFactory : IStickerModelFactory
  {
    private readonly IStoreMappingSupportedModelFactory _storeMappingSupportedModelFactory;
    private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
    private readonly ILocalizedModelFactory _localizedModelFactory;
    private readonly IStickerManagerService _stickerService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly IDiscountService _discountService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly IActionContextAccessor _actionContextAccessor;
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly ILocalizationService _localizationService;
    private readonly IStoreService _storeService;
    private readonly INopFileProvider _fileProvider;
    private readonly StickerManagerSettings _stickersSettings;
    /// <summary>
    /// Created in the constructor rather than injected, and given the same debug flag that _isLog
    /// holds.
    /// </summary>
    private readonly AllaVex _logger;
    /// <summary>
    /// Copied from StickerManagerSettings.showDebugInfo at construction, so a settings change after
    /// this instance exists is not seen until a new instance is built.
    /// </summary>
    private bool _isLog;
    public StickerModelFactory(
      IStoreMappingSupportedModelFactory storeMappingSupportedModelFactory,
      IAclSupportedModelFactory aclSupportedModelFactory,
      ILocalizedModelFactory localizedModelFactory,
      IStickerManagerService stickerService,
      IProductService productService,
      ICategoryService categoryService,
      IManufacturerService manufacturerService,
      IDiscountService discountService,
      IStoreMappingService storeMappingService,
      ISpecificationAttributeService specificationAttributeService,
      IActionContextAccessor actionContextAccessor,
      IUrlHelperFactory urlHelperFactory,
      ILocalizationService localizationService,
      IStoreService storeService,
      INopFileProvider nopFileProvider,
      StickerManagerSettings stickersSettings)
    {
      this._storeMappingSupportedModelFactory = storeMappingSupportedModelFactory;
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
      this._storeService = storeService;
      this._fileProvider = nopFileProvider;
      this._stickersSettings = stickersSettings;
      // The flag must be read before the logger is created, because the logger takes it as its
      // constructor argument.
      this._isLog = this._stickersSettings.showDebugInfo;
      this._logger = new AllaVex(this._isLog);
    }

    /// <summary>
    /// Writes a message only when debug output was on at construction. Otherwise it returns a
    /// completed task without touching the logger.
    /// </summary>
    private async Task LogAsync(string message)
    {
      if (this._isLog)
      {
        await this._logger.LogMessageAsync(message);
      }
    }

    /// <summary>
    /// Links the sticker's nested search model to its record by id and applies the default grid
    /// page size. It is called from PrepareStickerRecordModelAsync only when a record exists.
    /// </summary>
    protected virtual void PrepareStickerSearchModel(
      StickerSearchModel searchModel,
      StickerRecord stickerRecord)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      if (stickerRecord == null)
        throw new ArgumentNullException(nameof (stickerRecord));
      searchModel.StickerId = stickerRecord.Id;
      searchModel.SetGridPageSize();
    }

    /// <summary>
    /// Same pattern as PrepareStickerSearchModel, but for the picture gallery grid that sits inside
    /// the sticker edit form. Either argument being null throws.
    /// </summary>
    protected virtual void PreparePictureGaleryFileSearchModel(
      PictureGaleryFileSearchModel searchModel,
      StickerRecord stickerRecord)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      if (stickerRecord == null)
        throw new ArgumentNullException(nameof (stickerRecord));
      searchModel.StickerId = stickerRecord.Id;
      searchModel.SetGridPageSize();
    }

    /// <summary>
    /// Nothing is loaded here. Only the page size is set, and the grid rows come later from
    /// PrepareStickerListModelAsync.
    /// </summary>
    public virtual Task<StickerSearchModel> PrepareStickerSearchModelAsync(
      StickerSearchModel searchModel)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      searchModel.SetGridPageSize();
      return Task.FromResult<StickerSearchModel>(searchModel);
    }

    /// <summary>
    /// Lists every sticker for the main admin grid. Each row goes through
    /// PrepareStickerRecordModelAsync with excludeProperties true, so only the Stores text is added
    /// to the mapped fields.
    /// </summary>
    public virtual async Task<StickerListModel> PrepareStickerListModelAsync(
      StickerSearchModel searchModel)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      // Page - 1 turns the one-based grid page into the zero-based page index the service takes.
      // The first four arguments are all zero here. In the tab overload, the first three positions
      // carry the product, category and manufacturer ids.
      IPagedList<StickerRecord> stickers = await this._stickerService.GetAllStickerRecordsAsync(0, 0, 0, 0, searchModel.Page - 1, searchModel.PageSize, true);
      // The row projection is a lambda, so each row is mapped only when PrepareToGridAsync
      // enumerates it. Each row then awaits its own store lookups in turn.
      return await ModelExtensions.PrepareToGridAsync<StickerListModel, StickerRecordModel, StickerRecord>(new StickerListModel(), (BaseSearchModel) searchModel, stickers, (Func<IAsyncEnumerable<StickerRecordModel>>) (() => stickers.SelectAwait<StickerRecord, StickerRecordModel>((Func<StickerRecord, ValueTask<StickerRecordModel>>) (async x =>
      {
        StickerRecordModel stickerModel = x.ToModel<StickerRecordModel>();
        return await this.PrepareStickerRecordModelAsync(stickerModel, x, true);
      }))));
    }

    public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(
      TabContentSearchModel searchModel)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      searchModel.SetGridPageSize();
      return Task.FromResult<TabContentSearchModel>(searchModel);
    }

    /// <summary>
    /// Overload for the sticker tab on a category, manufacturer or product page. EntityGroup picks
    /// which filter argument receives EntityId.
    /// </summary>
    public virtual async Task<StickerListModel> PrepareStickerListModelAsync(
      TabContentSearchModel searchModel)
    {
      if (searchModel == null)
        throw new ArgumentNullException(nameof (searchModel));
      int categoryId = 0;
      int manufacturerId = 0;
      int productPageId = 0;
      // The comparisons ignore case, so "category" and "CATEGORY" both match. EntityGroup must not
      // be null, because Equals is called on it directly.
      if (searchModel.EntityGroup.Equals("Category", StringComparison.InvariantCultureIgnoreCase))
        categoryId = searchModel.EntityId;
      if (searchModel.EntityGroup.Equals("Manufacturer", StringComparison.InvariantCultureIgnoreCase))
        manufacturerId = searchModel.EntityId;
      if (searchModel.EntityGroup.Equals("Product", StringComparison.InvariantCultureIgnoreCase))
        productPageId = searchModel.EntityId;
      // If the group matched none of the three names, or EntityId was 0, no query runs and an
      // empty list model is returned. For example, EntityGroup "Vendor" with EntityId 5 leaves all
      // three ids at 0.
      if (categoryId == 0 && manufacturerId == 0 && productPageId == 0)
        return new StickerListModel();
      // Only one of the three ids can be non-zero, because the group names are mutually exclusive.
      // The fourth argument stays 0, as in the unfiltered overload.
      IPagedList<StickerRecord> stickers = await this._stickerService.GetAllStickerRecordsAsync(productPageId, categoryId, manufacturerId, 0, searchModel.Page - 1, searchModel.PageSize, true);
      return await ModelExtensions.PrepareToGridAsync<StickerListModel, StickerRecordModel, StickerRecord>(new StickerListModel(), (BaseSearchModel) searchModel, stickers, (Func<IAsyncEnumerable<StickerRecordModel>>) (() => stickers.SelectAwait<StickerRecord, StickerRecordModel>((Func<StickerRecord, ValueTask<StickerRecordModel>>) (async x =>
      {
        StickerRecordModel stickerModel = x.ToModel<StickerRecordModel>();
        return await this.PrepareStickerRecordModelAsync(stickerModel, x, true);
      }))));
    }

    /// <summary>
    /// Serves two callers. With excludeProperties true it only computes the Stores summary text for
    /// grid rows. With false it fills every select list and the locale entries of the edit form. A
    /// null model is created from the record, or left empty when there is no record either.
    /// </summary>
    public virtual async Task<StickerRecordModel> PrepareStickerRecordModelAsync(
      StickerRecordModel model,
      StickerRecord stickerRecord,
      bool excludeProperties)
    {
      // Stays null for a new sticker, so the localized models are built with no configuration
      // callback and their fields are not pre-filled.
      Func<StickerRecordLocalizedModel, int, Task> localizedModelConfiguration = (Func<StickerRecordLocalizedModel, int, Task>) null;
      if (model == null)
      {
        if (stickerRecord == null)
          model = new StickerRecordModel();
        else
          model = stickerRecord.ToModel<StickerRecordModel>();
      }
      if (excludeProperties)
      {
        string commaSeparatedStores = "";
        // Store names are looked up only for a record limited to stores. A new record, or one not
        // limited, falls straight through to the "None" resource.
        if (stickerRecord != null && stickerRecord.LimitedToStores)
        {
          IList<StoreMapping> existingStoreMappings = await this._storeMappingService.GetStoreMappingsAsync<StickerRecord>(stickerRecord);
          if (existingStoreMappings.Any<StoreMapping>())
          {
            // Joins the store names with ", " and leaves the separator off after the last one. For
            // two mappings to stores named Main and Outlet, the text becomes "Main, Outlet". Each
            // name costs a separate GetStoreByIdAsync call.
            for (int index = 0; index < existingStoreMappings.Count; ++index)
            {
              Store storeByIdAsync = await this._storeService.GetStoreByIdAsync(existingStoreMappings[index].StoreId);
              commaSeparatedStores += storeByIdAsync.Name;
              if (index != existingStoreMappings.Count - 1)
                commaSeparatedStores += ", ";
            }
          }
        }
        // Also covers a record that is limited to stores but has no mappings, or whose store names
        // are all blank.
        if (string.IsNullOrWhiteSpace(commaSeparatedStores))
          commaSeparatedStores = await this._localizationService.GetResourceAsync("Admin.Catalog.Categories.Fields.LimitedToStores.None");
        model.Stores = commaSeparatedStores;
      }
      else
      {
        // Adds one select entry for every AlignmentTypeAdjustment value. The text is
        // CommonHelper.ConvertEnum of the enum name, the value is the enum's integer, and the
        // entry matching model.AlignmentTypeId is marked selected.
        foreach (System.Enum @enum in Enum.GetValues(typeof (AlignmentTypeAdjustment)))
        {
          IList<SelectListItem> availableAlignmentTypes = model.AvailableAlignmentTypes;
          SelectListItem selectListItem1 = new SelectListItem();
          selectListItem1.Text = CommonHelper.ConvertEnum(@enum.ToString());
          int num1 = Convert.ToInt32((object) @enum);
          selectListItem1.Value = num1.ToString();
          selectListItem1.Selected = Convert.ToInt32((object) @enum) == model.AlignmentTypeId;
          SelectListItem selectListItem2 = selectListItem1;
          availableAlignmentTypes.Add(selectListItem2);
        }
        // The first discount entry has value "0" and reuses the stores "None" resource as its
        // text. It stands for having no discount, and it is never marked selected by this code.
        model.AvailableDiscounts.Add(new SelectListItem()
        {
          Text = await this._localizationService.GetResourceAsync("Admin.Catalog.Categories.Fields.LimitedToStores.None"),
          Value = "0"
        });
        // The discounts are listed after the "0" entry. The one whose Id equals model.DiscountId
        // is marked selected, so an id of 0 or an unknown id leaves none of them selected.
        IList<Discount> discountList = await this._discountService.GetAllDiscountsAsync(null, null, null, true, null, null, true);
        foreach (Discount discount in (IEnumerable<Discount>) discountList)
        {
          model.AvailableDiscounts.Add(new SelectListItem()
          {
            Text = discount.Name,
            Value = discount.Id.ToString(),
            Selected = discount.Id == model.DiscountId
          });
        }
        // excludeProperties is always false on this branch, so both shared factories receive false
        // here.
        await this._aclSupportedModelFactory.PrepareModelCustomerRolesAsync<StickerRecordModel, StickerRecord>(model, stickerRecord, excludeProperties);
        await this._storeMappingSupportedModelFactory.PrepareModelStoresAsync<StickerRecordModel, StickerRecord>(model, stickerRecord, excludeProperties);
        // The whole category list is kept in a local variable. GetFormattedBreadCrumbAsync reuses
        // it for every entry's breadcrumb instead of loading categories again.
        IList<Category> allCategories = await this._categoryService.GetAllCategoriesAsync(0, true);
        model.NumberOfAvailableCategories = allCategories.Count;
        foreach (Category category in (IEnumerable<Category>) allCategories)
        {
          IList<SelectListItem> availableCategories = model.AvailableCategories;
          SelectListItem selectListItem2 = new SelectListItem();
          selectListItem2.Value = category.Id.ToString();
          selectListItem2.Text = await this._categoryService.GetFormattedBreadCrumbAsync(category, allCategories);
          availableCategories.Add(selectListItem2);
        }
        // Page index 0 with page size int.MaxValue loads every manufacturer in a single page. Its
        // Count is then the total number of manufacturers.
        IPagedList<Manufacturer> source = await this._manufacturerService.GetAllManufacturersAsync("", 0, 0, int.MaxValue, true);
        model.NumberOfAvailableManufacturers = source.Count;
        foreach (Manufacturer manufacturer in (IEnumerable<Manufacturer>) source)
        {
          IList<SelectListItem> availableManufacturers = model.AvailableManufacturers;
          SelectListItem selectListItem2 = new SelectListItem();
          selectListItem2.Value = manufacturer.Id.ToString();
          selectListItem2.Text = manufacturer.Name;
          availableManufacturers.Add(selectListItem2);
        }
        // Locale callbacks and the nested search models need an existing record, because both read
        // values from stickerRecord.
        if (stickerRecord != null)
        {
          // PrepareLocalizedModelsAsync runs this callback once per language. It fills the seven
          // translatable fields with that language's stored values. The two false arguments turn
          // off the fallback to default values, so a field with no translation stays empty.
          localizedModelConfiguration = async (locale, languageId) =>
          {
            locale.Name = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.Name, languageId, false, false);
            locale.Description = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.Description, languageId, false, false);
            locale.MetaKeywords = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.MetaKeywords, languageId, false, false);
            locale.MetaDescription = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.MetaDescription, languageId, false, false);
            locale.MetaTitle = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.MetaTitle, languageId, false, false);
            locale.TopMenuName = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.TopMenuName, languageId, false, false);
            locale.TextMessage = await this._localizationService.GetLocalizedAsync<StickerRecord, string>(stickerRecord, entity => entity.TextMessage, languageId, false, false);
          };
          this.PrepareStickerSearchModel(model.StickerSearchModel, stickerRecord);
          this.PreparePictureGaleryFileSearchModel(model.PictureGaleryFileSearchModel, stickerRecord);
        }
        StickerRecordModel stickerRecordModel = model;
        // The locales are prepared last. At this point localizedModelConfiguration is either the
        // callback above or still null for a new record.
        IList<StickerRecordLocalizedModel> list = await this._localizedModelFactory.PrepareLocalizedModelsAsync<StickerRecordLocalizedModel>(localizedModelConfiguration);
        stickerRecordModel.Locales = list;
      }
      return model;
    }

    /// <summary>
    /// Pages the product links through the service, which takes a zero-based page index. A link
    /// whose product no longer exists still shows, as "Unknown product" and unpublished.
    /// </summary>
    public virtual async Task<StickerProductListModel> PrepareStickerProductListModelAsync(
      StickerProductSearchModel searchModel)
    {
      IPagedList<StickerProduct> productStickers = await this._stickerService.GetStickerProductsByStickerIdAsync(searchModel.StickerId, searchModel.Page - 1, searchModel.PageSize);
      return await ModelExtensions.PrepareToGridAsync<StickerProductListModel, StickerProductModel, StickerProduct>(new StickerProductListModel(), (BaseSearchModel) searchModel, productStickers, (Func<IAsyncEnumerable<StickerProductModel>>) (() => productStickers.SelectAwait<StickerProduct, StickerProductModel>((Func<StickerProduct, ValueTask<StickerProductModel>>) (async x =>
      {
        // One product lookup per row on the current page only, because the service already paged
        // the links.
        Product product = await this._productService.GetProductByIdAsync(x.ProductId);
        string str;
        bool flag;
        if (product != null)
        {
          str = product.Name;
          flag = product.Published;
        }
        else
        {
          str = "Unknown product";
          flag = false;
        }
        return new StickerProductModel()
        {
          Id = x.Id,
          StickerId = x.StickerId,
          ProductId = x.ProductId,
          ProductName = str,
          Published = flag
        };
      }))));
    }

    /// <summary>
    /// Loads every category link for the sticker and pages them in memory through ToPagedList with
    /// the grid's paging values. Each row on the shown page then resolves its category.
    /// </summary>
    public virtual async Task<StickerCategoryListModel> PrepareStickerCategoryListModelAsync(
      StickerCategorySearchModel searchModel)
    {
      IList<StickerCategory> async = await this._stickerService.GetStickerCategoriesByStickerIdAsync(searchModel.StickerId, true);
      IPagedList<StickerCategory> stickerCategories = async.ToPagedList<StickerCategory>((IPagingRequestModel) searchModel);
      return await ModelExtensions.PrepareToGridAsync<StickerCategoryListModel, StickerCategoryModel, StickerCategory>(new StickerCategoryListModel(), (BaseSearchModel) searchModel, stickerCategories, (Func<IAsyncEnumerable<StickerCategoryModel>>) (() => stickerCategories.SelectAwait<StickerCategory, StickerCategoryModel>((Func<StickerCategory, ValueTask<StickerCategoryModel>>) (async x =>
      {
        Category begin = await this._categoryService.GetCategoryByIdAsync(x.CategoryId);
        string str;
        bool flag;
        // A row whose category id no longer resolves still shows, with the placeholder text and
        // Published false, so an orphaned link stays visible.
        if (begin != null)
        {
          str = await this._categoryService.GetFormattedBreadCrumbAsync(await this._categoryService.GetCategoryByIdAsync(x.CategoryId));
          flag = begin.Published;
        }
        else
        {
          str = "No category found with the specified id";
          flag = false;
        }
        return new StickerCategoryModel()
        {
          Id = x.Id,
          StickerId = x.StickerId,
          CategoryId = x.CategoryId,
          Category = str,
          Published = flag
        };
      }))));
    }

    /// <summary>
    /// Works like the category grid: all manufacturer links are loaded, paged in memory, and given
    /// a display name. A missing manufacturer becomes "Unknown manufacturer" and unpublished.
    /// </summary>
    public virtual async Task<StickerManufacturerListModel> PrepareStickerManufacturerListModelAsync(
      StickerManufacturerSearchModel searchModel)
    {
      IList<StickerManufacturer> async = await this._stickerService.GetStickerManufacturersByStickerIdAsync(searchModel.StickerId, true);
      IPagedList<StickerManufacturer> stickerManufacturers = async.ToPagedList<StickerManufacturer>((IPagingRequestModel) searchModel);
      return await ModelExtensions.PrepareToGridAsync<StickerManufacturerListModel, StickerManufacturerModel, StickerManufacturer>(new StickerManufacturerListModel(), (BaseSearchModel) searchModel, stickerManufacturers, (Func<IAsyncEnumerable<StickerManufacturerModel>>) (() => stickerManufacturers.SelectAwait<StickerManufacturer, StickerManufacturerModel>((Func<StickerManufacturer, ValueTask<StickerManufacturerModel>>) (async x =>
      {
        Manufacturer manufacturerByIdAsync = await this._manufacturerService.GetManufacturerByIdAsync(x.ManufacturerId);
        string str;
        bool flag;
        if (manufacturerByIdAsync != null)
        {
          str = manufacturerByIdAsync.Name;
          flag = manufacturerByIdAsync.Published;
        }
        else
        {
          str = "Unknown manufacturer";
          flag = false;
        }
        return new StickerManufacturerModel()
        {
          Id = x.Id,
          StickerId = x.StickerId,
          ManufacturerId = x.ManufacturerId,
          Manufacturer = str,
          Published = flag
        };
      }))));
    }

    /// <summary>
    /// Builds the condition rows shown on the grid. Each stored id is turned into display text
    /// according to ConditionTypeId: 1 reads ConditionProductAdjustment values, with categories or
    /// manufacturers for property ids 1 and 2, and 2 reads specification attributes and their
    /// options.
    /// </summary>
    public virtual async Task<StickerConditionListModel> PrepareStickerConditionListModelAsync(
      StickerConditionSearchModel searchModel)
    {
      IList<StickerCondition> async = await this._stickerService.GetStickerConditionsByStickerIdAsync(searchModel.StickerId, false);
      IPagedList<StickerCondition> stickerConditions = async.ToPagedList<StickerCondition>((IPagingRequestModel) searchModel);
      // Loaded once, before mapping, so each type-2 row finds its attribute name in memory rather
      // than with a query of its own.
      IPagedList<SpecificationAttribute> attributes = await this._specificationAttributeService.GetSpecificationAttributesAsync(0, int.MaxValue);
      return await ModelExtensions.PrepareToGridAsync<StickerConditionListModel, StickerConditionModel, StickerCondition>(new StickerConditionListModel(), (BaseSearchModel) searchModel, stickerConditions, (Func<IAsyncEnumerable<StickerConditionModel>>) (() => stickerConditions.SelectAwait<StickerCondition, StickerConditionModel>((Func<StickerCondition, ValueTask<StickerConditionModel>>) (async x =>
      {
        StickerConditionModel stickerConditionModel = new StickerConditionModel();
        stickerConditionModel.Id = x.Id;
        // StickerId comes from the search model, not from the condition record.
        stickerConditionModel.StickerId = searchModel.StickerId;
        stickerConditionModel.ConditionGroupId = x.ConditionGroupId;
        stickerConditionModel.ConditionTypeId = x.ConditionTypeId;
        stickerConditionModel.ConditionType = await this._localizationService.GetLocalizedEnumAsync<ConditionTypeAdjustment>(x.ConditionType);
        stickerConditionModel.ConditionPropertyId = x.ConditionPropertyId;
        // Default text, replaced below only for type 1 or type 2. Any other type keeps the
        // converted None name.
        stickerConditionModel.ConditionProperty = CommonHelper.ConvertEnum(ConditionProductAdjustment.None.ToString());
        stickerConditionModel.ConditionOperatorId = x.ConditionOperatorId;
        stickerConditionModel.ConditionOperator = await this._localizationService.GetLocalizedEnumAsync<ConditionOperatorAdjustment>(x.ConditionOperator);
        stickerConditionModel.ConditionValueId = x.ConditionValueId;
        // Free text wins over the id. For example, a null ConditionValue with ConditionValueId 7
        // shows "7". That text is replaced below when a category, manufacturer or option with that
        // id is found.
        stickerConditionModel.ConditionValue = string.IsNullOrWhiteSpace(x.ConditionValue) ? x.ConditionValueId.ToString() : x.ConditionValue;
        if (stickerConditionModel.ConditionTypeId == 1)
        {
          // For type 1 the property id is cast to ConditionProductAdjustment and shown by its
          // localized name.
          stickerConditionModel.ConditionProperty = await this._localizationService.GetLocalizedEnumAsync<ConditionProductAdjustment>((ConditionProductAdjustment) x.ConditionPropertyId);
          if (stickerConditionModel.ConditionPropertyId == 1)
          {
            Category categoryByIdAsync = await this._categoryService.GetCategoryByIdAsync(stickerConditionModel.ConditionValueId);
            if (categoryByIdAsync != null)
              stickerConditionModel.ConditionValue = categoryByIdAsync.Name;
          }
          if (stickerConditionModel.ConditionPropertyId == 2)
          {
            Manufacturer manufacturerByIdAsync = await this._manufacturerService.GetManufacturerByIdAsync(stickerConditionModel.ConditionValueId);
            if (manufacturerByIdAsync != null)
              stickerConditionModel.ConditionValue = manufacturerByIdAsync.Name;
          }
        }
        if (stickerConditionModel.ConditionTypeId == 2)
        {
          // FirstOrDefault returns null when no loaded attribute has the stored property id, so
          // the Property column is empty for a deleted attribute.
          stickerConditionModel.ConditionProperty = ((IEnumerable<SpecificationAttribute>) attributes).Where<SpecificationAttribute>(p => p.Id == stickerConditionModel.ConditionPropertyId).Select<SpecificationAttribute, string>(p => p.Name).FirstOrDefault<string>();
          // The value id of a type-2 condition is a specification attribute option id. If the
          // option is missing, the fallback text from above stays.
          SpecificationAttributeOption attributeOptionByIdAsync = await this._specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(stickerConditionModel.ConditionValueId);
          if (attributeOptionByIdAsync != null)
            stickerConditionModel.ConditionValue = attributeOptionByIdAsync.Name;
        }
        return stickerConditionModel;
      }))));
    }

    /// <summary>
    /// Prepares the add or edit dialog for one condition. Values from an existing condition are
    /// copied onto the model first, because every list below takes its selected entry or its
    /// contents from the model's ids. When stickerCondition is null, whatever ids the caller
    /// already put on the model are used.
    /// </summary>
    public virtual async Task<StickerConditionPopUpModel> PrepareStickerConditionPopUpModelAsync(
      StickerConditionPopUpModel model,
      StickerCondition stickerCondition)
    {
      if (model == null)
        throw new ArgumentNullException(nameof (model));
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
      // The condition type list is built from the enum, with the model's current type id, cast to
      // ConditionTypeAdjustment, as its current value.
      model.AvailableConditionTypes = (await ((ConditionTypeAdjustment) model.ConditionTypeId).ToSelectListAsync<ConditionTypeAdjustment>()).ToList<SelectListItem>();
      if (model.ConditionTypeId == 1)
      {
        model.AvailableConditionProperties = (await ((ConditionProductAdjustment) model.ConditionPropertyId).ToSelectListAsync<ConditionProductAdjustment>()).ToList<SelectListItem>();
      }
      // Type 2 lists every specification attribute as a property and marks the one matching
      // ConditionPropertyId as selected.
      if (model.ConditionTypeId == 2)
      {
        IPagedList<SpecificationAttribute> async = await this._specificationAttributeService.GetSpecificationAttributesAsync(0, int.MaxValue);
        foreach (SpecificationAttribute specificationAttribute in (IEnumerable<SpecificationAttribute>) async)
        {
          IList<SelectListItem> conditionProperties = model.AvailableConditionProperties;
          SelectListItem selectListItem = new SelectListItem();
          selectListItem.Text = specificationAttribute.Name;
          int id = specificationAttribute.Id;
          selectListItem.Value = id.ToString();
          selectListItem.Selected = specificationAttribute.Id == model.ConditionPropertyId;
          conditionProperties.Add(selectListItem);
        }
      }
      List<ConditionOperatorAdjustment> operatorAdjustmentList = new List<ConditionOperatorAdjustment>();
      // For type 1, the property id sets which comparisons are offered. Property ids 1, 2, 5, 6,
      // 7, 9, 12 and 13 allow only equal and not equal. Ids 3, 4, 8, 10 and 11 also allow the four
      // ordering operators. Any other id offers no operators.
      if (model.ConditionTypeId == 1)
      {
        int conditionPropertyId = model.ConditionPropertyId;
        switch (conditionPropertyId)
        {
          case 1:
          case 2:
          case 5:
          case 6:
          case 7:
          case 9:
          case 12:
          case 13:
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.EqualTo);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.NotEqualTo);
            break;
          case 3:
          case 4:
          case 8:
          case 10:
          case 11:
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.EqualTo);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.NotEqualTo);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.LessThan);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.GreaterThan);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.LessThanOrEqualTo);
            operatorAdjustmentList.Add(ConditionOperatorAdjustment.GreaterThanOrEqualTo);
            break;
        }
      }
      // Type 2 conditions compare a single option id, so only equality operators are offered.
      if (model.ConditionTypeId == 2)
      {
        operatorAdjustmentList.Add(ConditionOperatorAdjustment.EqualTo);
        operatorAdjustmentList.Add(ConditionOperatorAdjustment.NotEqualTo);
      }
      // Operator entries use the converted enum name as text and the enum's integer as value. The
      // one equal to ConditionOperatorId is marked selected.
      foreach (ConditionOperatorAdjustment enumValue in operatorAdjustmentList)
      {
        IList<SelectListItem> availableConditionOperators = model.AvailableConditionOperators;
        SelectListItem selectListItem = new SelectListItem();
        selectListItem.Text = CommonHelper.ConvertEnum(enumValue.ToString());
        int num = (int) enumValue;
        selectListItem.Value = num.ToString();
        selectListItem.Selected = (int) enumValue == model.ConditionOperatorId;
        availableConditionOperators.Add(selectListItem);
      }
      // For type 1, the property id also sets how the value is entered. Ids 1 and 2 get category
      // or manufacturer drop-downs, the boolean-style ids get a true/false drop-down, and ids 3,
      // 4, 8, 10 and 11 get a text box. Any other id leaves ConditionValueComboBox unchanged.
      if (model.ConditionTypeId == 1)
      {
        switch (model.ConditionPropertyId)
        {
          case 1:
          {
            IList<Category> allCategories = await this._categoryService.GetAllCategoriesAsync(0, true);
            foreach (Category category in (IEnumerable<Category>) allCategories)
            {
              SelectListItem selectListItem = new SelectListItem();
              selectListItem.Text = await this._localizationService.GetLocalizedAsync<Category, string>(category, x => x.Name);
              selectListItem.Value = category.Id.ToString();
              selectListItem.Selected = category.Id == model.ConditionValueId;
              model.AvailableConditionValues.Add(selectListItem);
            }
            model.ConditionValueComboBox = true;
            break;
          }
          case 2:
          {
            IPagedList<Manufacturer> manufacturers = await this._manufacturerService.GetAllManufacturersAsync("", 0, 0, int.MaxValue, true);
            foreach (Manufacturer manufacturer in (IEnumerable<Manufacturer>) manufacturers)
            {
              SelectListItem selectListItem = new SelectListItem();
              selectListItem.Text = await this._localizationService.GetLocalizedAsync<Manufacturer, string>(manufacturer, x => x.Name);
              selectListItem.Value = manufacturer.Id.ToString();
              selectListItem.Selected = manufacturer.Id == model.ConditionValueId;
              model.AvailableConditionValues.Add(selectListItem);
            }
            model.ConditionValueComboBox = true;
            break;
          }
          case 5:
          case 6:
          case 7:
          case 9:
          case 12:
          case 13:
            // Booleans are stored as value ids 1 and 0. An id of 0, the default for a new
            // condition, therefore preselects "false".
            model.AvailableConditionValues.Add(new SelectListItem()
            {
              Text = "true",
              Value = "1",
              Selected = model.ConditionValueId == 1
            });
            model.AvailableConditionValues.Add(new SelectListItem()
            {
              Text = "false",
              Value = "0",
              Selected = model.ConditionValueId == 0
            });
            model.ConditionValueComboBox = true;
            break;
          case 3:
          case 4:
          case 8:
          case 10:
          case 11:
            // These are the same property ids that allow the ordering operators above, so they
            // take a typed value instead of a list.
            model.ConditionValueComboBox = false;
            break;
        }
      }
      if (model.ConditionTypeId == 2)
      {
        // Only the options of the chosen attribute are listed. If that attribute has no options,
        // the drop-down is still on but empty.
        IList<SpecificationAttributeOption> async = await this._specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttributeAsync(model.ConditionPropertyId);
        foreach (SpecificationAttributeOption attributeOption in (IEnumerable<SpecificationAttributeOption>) async)
        {
          IList<SelectListItem> availableConditionValues = model.AvailableConditionValues;
          SelectListItem selectListItem1 = new SelectListItem();
          selectListItem1.Text = attributeOption.Name;
          selectListItem1.Value = attributeOption.Id.ToString();
          selectListItem1.Selected = attributeOption.Id == model.ConditionValueId;
          availableConditionValues.Add(selectListItem1);
        }
        model.ConditionValueComboBox = true;
      }
      return model;
    }

    /// <summary>
    /// Lists the files directly inside the gallery folder, not its subfolders, then pages the list
    /// in memory. DirectoryInfo.GetFiles throws DirectoryNotFoundException if the mapped folder
    /// does not exist.
    /// </summary>
    public virtual Task<PictureGaleryFileListModel> PreparePictureGaleryFileListModelAsync(
      PictureGaleryFileSearchModel searchModel)
    {
      List<PictureGaleryFileModel> files = new List<PictureGaleryFileModel>();
      // The URL helper comes from the current action context, so this method needs to run during
      // an MVC request.
      IUrlHelper urlHelper = this._urlHelperFactory.GetUrlHelper(this._actionContextAccessor.ActionContext);
      foreach (FileInfo file in new DirectoryInfo(this._fileProvider.MapPath(this.GetPictureGalery())).GetFiles())
        files.Add(new PictureGaleryFileModel()
        {
          PictureUrl = urlHelper.Content(this.GetPictureGalery() + file.Name),
          Name = file.Name,
          Size = (file.Length / 1024L).ToString("0.###") + " Kb"
        });
      // Every file is read on every request, and only the requested page is kept. Page - 1 gives
      // the zero-based page index.
      PagedList<PictureGaleryFileModel> pictures = new PagedList<PictureGaleryFileModel>((IList<PictureGaleryFileModel>) files, searchModel.Page - 1, searchModel.PageSize);
      return Task.FromResult<PictureGaleryFileListModel>(ModelExtensions.PrepareToGrid<PictureGaleryFileListModel, PictureGaleryFileModel, PictureGaleryFileModel>(new PictureGaleryFileListModel(), (BaseSearchModel) searchModel, (IPagedList<PictureGaleryFileModel>) pictures, (Func<IEnumerable<PictureGaleryFileModel>>) (() => pictures.Select<PictureGaleryFileModel, PictureGaleryFileModel>((Func<PictureGaleryFileModel, PictureGaleryFileModel>) (x => x)))));
    }

    /// <summary>
    /// Returns PluginLog.Folder followed by "picture-galery/". The trailing slash lets callers
    /// append a file name directly.
    /// </summary>
    public virtual string GetPictureGalery()
    {
      return PluginLog.Folder + "picture-galery/";
    }
  }
}
