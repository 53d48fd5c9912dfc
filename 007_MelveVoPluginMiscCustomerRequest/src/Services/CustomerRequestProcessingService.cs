/*
 * Decides which customer-request buttons to show in a widget zone for a product, category or
 * manufacturer page. GetAllRequestTypeCachedAsync builds a cached snapshot of every request type,
 * keyed by store and customer-role set, with flags saying which kinds of mappings and conditions
 * each type has. GetCustomerRequestButtonModelAsync filters that snapshot by widget zone and date
 * window, then by category, manufacturer and product mappings, then by product conditions. It
 * builds one localized button model for each type that passes. Mapping id lists and conditions are
 * read through the static cache per request type, and the product is loaded lazily and shared
 * across types within one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Extensions;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services
{
    /// <summary>
    /// Instance state is only the injected services and the debug flag, which is read once in the
    /// constructor, so a change to showDebugInfo affects only instances created after it.
    /// </summary>
    public class CustomerRequestProcessingService : ICustomerRequestProcessingService
    {
        #region Fields

        private readonly ICustomerService _customerService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly ILocalizationService _localizationService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly CatalogSettings _catalogSettings;

        private bool _debugMode;
        private readonly AllaVex _allaVex;

        #endregion

        #region Ctor

        public CustomerRequestProcessingService(ICustomerService customerService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            ISpecificationAttributeService specificationAttributeService,
            ICustomerRequestService customerRequestService,
            ILocalizationService localizationService,
            IStaticCacheManager staticCacheManager,
            IWorkContext workContext,
            IStoreContext storeContext,
            CatalogSettings catalogSettings,
            CustomerRequestsSettings customerRequestSettings)
        {
            _customerService = customerService;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _specificationAttributeService = specificationAttributeService;
            _customerRequestService = customerRequestService;
            _localizationService = localizationService;
            _staticCacheManager = staticCacheManager;
            _workContext = workContext;
            _storeContext = storeContext;
            _catalogSettings = catalogSettings;

            // This flag gates LogMessageAsync, the timing log at the end of
            // GetCustomerRequestButtonModelAsync and the snapshot dump in
            // GetAllRequestTypeCachedAsync.
            _debugMode = customerRequestSettings.showDebugInfo;
            // Built with the same debug flag and used only by LogMessageAsync.
            _allaVex = new AllaVex(_debugMode);
        }

        #endregion

        #region Private
        /// <summary>
        /// Reloads the full request type by id, because the cached snapshot carries no caption, CSS
        /// class or popup flag. The caption is localized for the current working language. If the
        /// lookup returns null, this throws ArgumentNullException, which aborts the whole
        /// button-list call rather than skipping that one button.
        /// </summary>
        private async Task<CustomerRequestButtonModel> PrepareCustomerRequestButtonModelAsync(int Id, int productId)
        {
            var requestType = await _customerRequestService.GetRequestTypeByIdAsync(Id) ?? throw new ArgumentNullException("requestType");
            var model = new CustomerRequestButtonModel
            {
                Id = requestType.Id,
                
                ButtonCaption = await _localizationService.GetLocalizedAsync(requestType, x => x.ButtonCaption),

                DisplayOrder = requestType.DisplayOrder,

                CssClass = requestType.CssClass,

                IsPopupWindow = requestType.IsPopupWindow,

                ProductId = productId
            };

            return model;
        }
        /// <summary>
        /// Returns the distinct category ids mapped to a request type, read from a cache entry
        /// keyed by the request type id and loaded from the request service on a miss. An unmapped
        /// type yields an empty list.
        /// </summary>
        private async Task<IList<int>> GetCategoryMappingsAsync(int id)
        {
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.CustomerRequests_Categories_CacheKey, id);
            
            return await _staticCacheManager.GetAsync(cacheKey, async () =>
                (await _customerRequestService.GetRequestTypeCategoriesByRequestTypeIdAsync(id))
                .Select(m => m.CategoryId).Distinct().ToList());
        }
        /// <summary>
        /// Same caching pattern as the category mappings, returning each mapped manufacturer id
        /// once.
        /// </summary>
        private async Task<IList<int>> GetManufacturersMappingsAsync(int id)
        {
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.CustomerRequests_Manufacturers_CacheKey, id);

            return await _staticCacheManager.GetAsync(cacheKey, async () =>
                (await _customerRequestService.GetRequestTypeManufacturersByRequestTypeIdAsync(id))
                .Select(m => m.ManufacturerId).Distinct().ToList());
        }
        /// <summary>
        /// Same caching pattern again for directly mapped product ids, returning each one once.
        /// </summary>
        private async Task<IList<int>> GetProductMappingsAsync(int id)
        {
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.CustomerRequests_Products_CacheKey, id);

            return await _staticCacheManager.GetAsync(cacheKey, async () =>
                (await _customerRequestService.GetRequestTypeProductByRequestTypeIdAsync(id, 0, int.MaxValue - 1))
                .Select(m => m.ProductId).Distinct().ToList());
        }
        /// <summary>
        /// Tests the category itself and then each ancestor, recursing through ParentCategoryId
        /// until a lookup returns no category. For example, with mappings {5} and category 12 whose
        /// parent is 7 and grandparent is 5, the checks run 12 (no), 7 (no), 5 (yes), and the
        /// method returns true.
        /// </summary>
        private async Task<bool> IsCategoryInMappingsAsync(int categoryId, IList<int> mappingIds)
        {
            //check subcategories
            var category = await _categoryService.GetCategoryByIdAsync(categoryId);

            if (category != null)
            {
                if(mappingIds.Any(c => c == categoryId))
                    return true;

                if (await IsCategoryInMappingsAsync(category.ParentCategoryId, mappingIds))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// When debug mode is off, the message is dropped without being written.
        /// </summary>
        private async Task LogMessageAsync(string message)
        {
            //Write message to log
            if (_debugMode)
                await _allaVex.LogMessageAsync(message);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the buttons in display order. A productId, categoryId or manufacturerId of zero
        /// or less switches off the filter that depends on it, so a page without a product skips
        /// both the product filter and all conditions.
        /// </summary>
        public virtual async Task<IList<CustomerRequestButtonModel>> GetCustomerRequestButtonModelAsync(int productId, int categoryId, int manufacturerId, string widgetZone)
        {
            // One timestamp serves both the date-window test and the elapsed-time log, so every
            // request type is judged against the same instant.
            var startDateTime = DateTime.UtcNow;
            var rtButtonModels = new List<CustomerRequestButtonModel>();

            //Get all active RequestTypes by Widget
            var AllRts = await GetAllRequestTypeCachedAsync();
            // Both date bounds are exclusive, and a missing bound leaves that side open. For
            // example, a type starting exactly at 10:00 is excluded when checked at 10:00 and
            // included a moment later. Sorting by DisplayOrder, then Id, fixes the order the
            // buttons are appended in.
            var requestTypeCacheds = AllRts.Where(rt => rt.Widget == widgetZone && (!rt.DatenStartUtc.HasValue || rt.DatenStartUtc.Value < startDateTime) && (!rt.DatenEndUtc.HasValue || rt.DatenEndUtc.Value > startDateTime))
                                           .OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id)
                                           .ToList();

            if (!requestTypeCacheds.Any())
                return rtButtonModels;

            // Shared across loop iterations and filled with ??=, so the product is fetched at most
            // once per call once a lookup succeeds. A null result is retried by the next ??= site.
            Product product = null;
            IList<int> request_types_cache;

            foreach (var requestTypeCached in requestTypeCacheds)
            {
                // Starts true. The category and manufacturer filters reject a type by skipping to
                // the next one with continue, while the product filter and the condition block
                // reject it by leaving this false.
                var IsValid = true;
                //apply Category filter
                if (categoryId > 0 && requestTypeCached.HasCategories)
                {
                    request_types_cache = await GetCategoryMappingsAsync(requestTypeCached.Id);
                    if (!request_types_cache.Any(m => m == categoryId) && !await IsCategoryInMappingsAsync(categoryId, request_types_cache))
                        continue;
                }

                //apply Manufacture filter
                if (manufacturerId > 0 && requestTypeCached.HasManufacturers)
                {
                    request_types_cache = await GetManufacturersMappingsAsync(requestTypeCached.Id);
                    if (!request_types_cache.Any(m => m == manufacturerId))
                        continue;
                }

                //apply Product filter
                if (productId > 0)
                {
                    // If the type has no product, manufacturer or category mappings, every product
                    // passes. Otherwise the product needs one route to succeed: a direct product
                    // mapping, one of its manufacturers being mapped, or one of its categories or
                    // their ancestors being mapped. The routes are tried in that order, and each
                    // later route is skipped once IsValid is true.
                    if (requestTypeCached.HasProducts || requestTypeCached.HasManufacturers || requestTypeCached.HasCategories)
                    {
                        IsValid = false;
                        if (requestTypeCached.HasProducts)
                        {
                            request_types_cache = await GetProductMappingsAsync(requestTypeCached.Id);
                            if (request_types_cache.Any(m => m == productId))
                                IsValid = true;
                        }

                        if (!IsValid && requestTypeCached.HasManufacturers)
                        {
                            //Check if product has manufacturer
                            request_types_cache = await GetManufacturersMappingsAsync(requestTypeCached.Id);
                            if (request_types_cache.Any())
                            {
                                // If the product cannot be loaded, this route leaves IsValid
                                // false.
                                product ??= await _productService.GetProductByIdAsync(productId);
                                if (product != null)
                                {
                                    var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true);
                                    foreach (var pm in productManufacturers)
                                    {
                                        if (request_types_cache.Any(m => m == pm.ManufacturerId))
                                        {
                                            IsValid = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (!IsValid && requestTypeCached.HasCategories)
                        {
                            //Check if product has category
                            request_types_cache = await GetCategoryMappingsAsync(requestTypeCached.Id);
                            if (request_types_cache.Any())
                            {
                                product ??= await _productService.GetProductByIdAsync(productId);
                                if (product != null)
                                {
                                    // Each category of the product is tested first directly and
                                    // then through its ancestor chain. The loop stops at the first
                                    // match.
                                    var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id, true);
                                    foreach (var pc in productCategories)
                                    {
                                        if (request_types_cache.Any(m => m == pc.CategoryId))
                                        {
                                            IsValid = true;
                                            break;
                                        }

                                        //check subcategories
                                        if (await IsCategoryInMappingsAsync(pc.CategoryId, request_types_cache))
                                        {
                                            IsValid = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (IsValid)
                {
                    #region Apply Condintion filter
                    // Conditions are evaluated only for types that passed the mapping filters and
                    // only when a product id is given. On category or manufacturer pages without a
                    // product, HasConditions is ignored.
                    if (requestTypeCached.HasConditions && productId > 0)
                    {
                        IsValid = false;

                        var cacheDependKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.CustomerRequests_Conditions_CacheKey, requestTypeCached.Id);

                        // Conditions are cached per request type id. An empty list makes the type
                        // valid through the else branch below.
                        var conditionsCache = await _staticCacheManager.GetAsync(cacheDependKey, async () => await _customerRequestService.GetConditionsByRequestTypeIdAsync(requestTypeCached.Id));

                        if (conditionsCache.Any())
                        {
                            product ??= await _productService.GetProductByIdAsync(productId);

                            // Conditions are combined with AND. The first failing condition sets
                            // this flag, and the outer loop then stops at the check after the
                            // switch.
                            var hasWrongCondition = false;

                            foreach (var condition in conditionsCache)
                            {
                                // Type 1 compares a product property chosen by
                                // ConditionPropertyId. Conditions whose type id is neither 1 nor 2
                                // are ignored, and so are unlisted property ids through the
                                // default case.
                                if (condition.ConditionTypeId == 1)
                                {
                                    
                                    switch (condition.ConditionPropertyId)
                                    {
                                        //Categori
                                        case 1:
                                            // The category service is resolved from the engine
                                            // container here. Operator 0 requires the product to
                                            // be in the category ConditionValueId, and operator 1
                                            // requires it not to be. A ConditionValueId of zero or
                                            // less, or any other operator, lets the condition
                                            // pass.
                                            var cateogryService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<ICategoryService>();
                                            if (condition.ConditionValueId > 0)
                                            {
                                                if (condition.ConditionOperatorId == 0 && (await cateogryService.GetProductCategoriesByProductIdAsync(productId, true)).FirstOrDefault(c => c.CategoryId == condition.ConditionValueId) == null)
                                                {
                                                    hasWrongCondition = true;
                                                    break;
                                                }
                                                if (condition.ConditionOperatorId == 1 && (await cateogryService.GetProductCategoriesByProductIdAsync(productId, true)).FirstOrDefault(c => c.CategoryId == condition.ConditionValueId) != null)
                                                {
                                                    hasWrongCondition = true;
                                                    break;
                                                }
                                            }
                                            break;

                                        //Manufacturer
                                        case 2:
                                            // Same include and exclude rule as the category case,
                                            // applied to the product's manufacturers.
                                            var manufacturerService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IManufacturerService>();
                                            if (condition.ConditionValueId > 0)
                                            {
                                                if (condition.ConditionOperatorId == 0 && (await manufacturerService.GetProductManufacturersByProductIdAsync(productId, true)).FirstOrDefault(c => c.ManufacturerId == condition.ConditionValueId) == null)
                                                {
                                                    hasWrongCondition = true;
                                                    break;
                                                }
                                                if (condition.ConditionOperatorId == 1 && (await manufacturerService.GetProductManufacturersByProductIdAsync(productId, true)).FirstOrDefault(c => c.ManufacturerId == condition.ConditionValueId) != null)
                                                {
                                                    hasWrongCondition = true;
                                                    break;
                                                }
                                            }
                                            break;

                                        //IsFreeShipping 
                                        case 6:
                                            // For boolean properties, a ConditionValueId above
                                            // zero means true is expected. Operator 0 requires the
                                            // product flag to equal that value, and operator 1
                                            // requires it to differ. For example, value 1 with
                                            // operator 0 rejects a product without free shipping.
                                            // Other operators pass.
                                            var conditionValue6 = false;
                                            if (condition.ConditionValueId > 0)
                                                conditionValue6 = true;

                                            if (condition.ConditionOperatorId == 0 && product.IsFreeShipping != conditionValue6)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            if (condition.ConditionOperatorId == 1 && product.IsFreeShipping == conditionValue6)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            break;

                                        //CallForPrice 
                                        case 11:
                                            // Same boolean rule, applied to CallForPrice.
                                            var conditionValue11 = false;
                                            if (condition.ConditionValueId > 0)
                                                conditionValue11 = true;

                                            if (condition.ConditionOperatorId == 0 && product.CallForPrice != conditionValue11)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            if (condition.ConditionOperatorId == 1 && product.CallForPrice == conditionValue11)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            break;

                                        //IsSpecial 
                                        case 7:
                                            var conditionValue7 = false;
                                            if (condition.ConditionValueId > 0)
                                                conditionValue7 = true;

                                            // A product counts as special only when a special
                                            // price exists and is below Price. For example, Price
                                            // 80 with special price 60 is special, while a special
                                            // price of 80 is not.
                                            var isSpecial = false;
                                            var PSpecialPrice = await product.GetSpecialPriceAsync();
                                            if (PSpecialPrice.HasValue && product.Price > PSpecialPrice)
                                            {
                                                isSpecial = true;
                                            }

                                            if (condition.ConditionOperatorId == 0 && isSpecial != conditionValue7)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            if (condition.ConditionOperatorId == 1 && isSpecial == conditionValue7)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            break;

                                        //HasDiscount 
                                        case 9:
                                            var conditionValue9 = false;
                                            if (condition.ConditionValueId > 0)
                                                conditionValue9 = true;

                                            // A product counts as discounted when OldPrice is
                                            // positive and above Price. For example, OldPrice 100
                                            // with Price 80 counts, and OldPrice 0 never does.
                                            var hasDiscount = false;
                                            if (product.OldPrice > decimal.Zero && product.OldPrice > product.Price)
                                            {
                                                hasDiscount = true;
                                            }

                                            if (condition.ConditionOperatorId == 0 && hasDiscount != conditionValue9)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            if (condition.ConditionOperatorId == 1 && hasDiscount == conditionValue9)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            break;

                                        //available_for_preorder 
                                        case 5:
                                            // Same boolean rule, applied to AvailableForPreOrder.
                                            var conditionValue5 = false;
                                            if (condition.ConditionValueId > 0)
                                                conditionValue5 = true;

                                            if (condition.ConditionOperatorId == 0 && product.AvailableForPreOrder != conditionValue5)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            if (condition.ConditionOperatorId == 1 && product.AvailableForPreOrder == conditionValue5)
                                            {
                                                hasWrongCondition = true;
                                                break;
                                            }
                                            break;

                                        //Price
                                        case 3:
                                        //Qty
                                        case 4:
                                        //New products
                                        case 8:
                                        //discount
                                        case 10:
                                            // Numeric properties are compared only for simple
                                            // products. Any other product type fails the condition
                                            // whatever the operator.
                                            if (product.ProductType != ProductType.SimpleProduct)
                                                hasWrongCondition = true;
                                            else
                                            {
                                                //Price
                                                var productProperty = decimal.Zero;

                                                if (condition.ConditionPropertyId == 3)
                                                {
                                                    productProperty = product.Price;
                                                }

                                                //New products
                                                if (condition.ConditionPropertyId == 8)
                                                {
                                                    // Age in whole days since creation, truncated, so a
                                                    // product created 3.7 days ago gives 3. It is then
                                                    // compared with ConditionValueId as a number of
                                                    // days.
                                                    productProperty = (int)(DateTime.UtcNow - product.CreatedOnUtc).TotalDays;
                                                }

                                                //Qty
                                                if (condition.ConditionPropertyId == 4)
                                                {
                                                    // Stock quantity is used only when inventory is
                                                    // managed by stock. Otherwise the condition fails,
                                                    // and this break leaves the switch with the flag
                                                    // already set.
                                                    if (product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
                                                    {
                                                        hasWrongCondition = true;
                                                        break;
                                                    }
                                                    else
                                                        productProperty = await _productService.GetTotalStockQuantityAsync(product);
                                                }

                                                //discount
                                                if (condition.ConditionPropertyId == 10)
                                                {
                                                    // The discount percentage is the larger of the
                                                    // old-price discount and the special-price discount,
                                                    // each rounded to a whole percent. For example,
                                                    // OldPrice 100 and Price 80 give 20, and a special
                                                    // price of 60 gives (80-60)/80*100 = 25, so 25 is
                                                    // used. Math.Round on decimal defaults to rounding
                                                    // half to even, so 12.5 becomes 12.
                                                    var discount = decimal.Zero;

                                                    var oldprice = product.OldPrice;
                                                    var currentprice = product.Price;
                                                    if (oldprice > decimal.Zero && oldprice > currentprice)
                                                    {
                                                        discount = Math.Round(((oldprice - currentprice) / oldprice) * 100, 0);
                                                    }

                                                    // price with a special offer
                                                    var newprice = await product.GetSpecialPriceAsync();
                                                    if (currentprice > decimal.Zero && newprice.HasValue && newprice > decimal.Zero && currentprice > newprice)
                                                    {
                                                        // discount
                                                        var tmpDiscount = Math.Round(((currentprice - newprice.Value) / currentprice) * 100, 0);
                                                        if (tmpDiscount > discount)
                                                            discount = tmpDiscount;
                                                    }

                                                    productProperty = discount;
                                                }

                                                // The operators mean 0 equal, 1 not equal, 2 less
                                                // than, 3 greater than, 4 at most and 5 at least,
                                                // each stating what must hold to pass. For example,
                                                // Price 49.99 with operator 2 and value 50 passes,
                                                // while a price of exactly 50 fails. Any other
                                                // operator id passes.
                                                if (condition.ConditionOperatorId == 0 && productProperty != condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                                else if (condition.ConditionOperatorId == 1 && productProperty == condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                                else if (condition.ConditionOperatorId == 2 && productProperty >= condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                                else if (condition.ConditionOperatorId == 3 && productProperty <= condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                                else if (condition.ConditionOperatorId == 4 && productProperty > condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                                else if (condition.ConditionOperatorId == 5 && productProperty < condition.ConditionValueId)
                                                    hasWrongCondition = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                //product specification attributes
                                if (condition.ConditionTypeId == 2)
                                {
                                    // Type 2 checks the product's specification attribute options
                                    // against ConditionValueId. Operator 0 starts false and needs
                                    // a matching option to pass, while operator 1 starts true and
                                    // fails if a matching option exists. Any other operator starts
                                    // false and never becomes true, so the condition fails.
                                    var conditionValue = condition.ConditionOperatorId == 1;

                                    // The attributes are loaded by productId, so this check does
                                    // not depend on the product entity having been loaded.
                                    var specificationAttributes = await _specificationAttributeService.GetProductSpecificationAttributesAsync(productId);
                                    foreach (var item in specificationAttributes)
                                    {
                                        var thisattributeoption = (item.SpecificationAttributeOptionId == condition.ConditionValueId);

                                        if (condition.ConditionOperatorId == 0 && thisattributeoption)
                                        {
                                            //include attr options with equal
                                            conditionValue = true;
                                            break;
                                        }
                                        else if (condition.ConditionOperatorId == 1 && thisattributeoption)
                                        {
                                            //exclude attr options with not equal
                                            conditionValue = false;
                                            break;
                                        }
                                    }

                                    if (!conditionValue)
                                        hasWrongCondition = true;
                                }

                                if (hasWrongCondition) break;
                            }

                            // Reached only when the condition list was non-empty. All conditions
                            // passed, so the type is accepted.
                            if (!hasWrongCondition)
                                IsValid = true;
                        }
                        else
                            IsValid = true;
                    }
                    #endregion

                    if (IsValid)
                    {
                        // Each accepted type costs one more request-type lookup, plus
                        // localization, to build its button.
                        rtButtonModels.Add(await PrepareCustomerRequestButtonModelAsync(requestTypeCached.Id, productId));
                    }
                }
            }
            // Logs the elapsed time, the page ids, the widget zone and the number of buttons, but
            // only in debug mode.
            if (_debugMode)
            {
                var spentTime = DateTime.UtcNow - startDateTime;
                await LogMessageAsync($"GetCustomerRequestButtonModelAsync: {spentTime} Product: {productId} Category: {categoryId} Manu: {manufacturerId} widgetZone {widgetZone} cnt: {rtButtonModels.Count()}");
            }

            return rtButtonModels;
        }

        /// <summary>
        /// Returns the snapshot of all request types for the current store and role set, building
        /// it only on a cache miss. The Has* flags let the button filter skip mapping lookups for
        /// types that have no mappings of that kind.
        /// </summary>
        public virtual async Task<IList<RequestTypeCached>> GetAllRequestTypeCachedAsync()
        {
            var allowedCustomerRolesIds = new List<int>();
            // When ACL is ignored, the role list stays empty, so every customer shares the same
            // cache key for a store.
            if (!_catalogSettings.IgnoreAcl)
            {
                allowedCustomerRolesIds.AddRange(await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync()));
            }
            var commaSeparatedAllowedCustomerRoleIds = string.Join(",", allowedCustomerRolesIds);

            // The store part of the key is 0 when store limitations are ignored; otherwise it is
            // the current store id. For example, store 1 and roles 1 and 3 produce the key parts 1
            // and "1,3".
            var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.CustomerRequests_AllRequestTypeCached_CacheKey,
                _catalogSettings.IgnoreStoreLimitations ? 0 : (await _storeContext.GetCurrentStoreAsync()).Id, commaSeparatedAllowedCustomerRoleIds);
            
            return await _staticCacheManager.GetAsync(cacheKey, async () =>
            {
                var requestTypeCacheds = new List<RequestTypeCached>();

                // Runs only inside the cache loader. Each request type costs four further mapping
                // queries to compute its flags, so a cold cache costs grow with the number of
                // types. The flags reflect the mappings at the time the entry was built.
                var requestTypes = await _customerRequestService.GetAllRequestTypesAsync(0, 0, 0, 0, int.MaxValue - 1, false);
                foreach (var requestType in requestTypes)
                {
                    requestTypeCacheds.Add(new RequestTypeCached
                    {
                        Id = requestType.Id,
                        DatenStartUtc = requestType.DatenStartUtc,
                        DatenEndUtc = requestType.DatenEndUtc,
                        Widget = requestType.Widget,
                        ForAllProduct = requestType.ForAllProduct,
                        DisplayOrder = requestType.DisplayOrder,
                        HasProducts = (await _customerRequestService.GetRequestTypeProductByRequestTypeIdAsync(requestType.Id, 0, int.MaxValue - 1)).Any(),
                        HasCategories = (await _customerRequestService.GetRequestTypeCategoriesByRequestTypeIdAsync(requestType.Id)).Any(),
                        HasManufacturers = (await _customerRequestService.GetRequestTypeManufacturersByRequestTypeIdAsync(requestType.Id)).Any(),
                        HasConditions = (await _customerRequestService.GetConditionsByRequestTypeIdAsync(requestType.Id)).Any()
                    });
                }

                if (_debugMode)
                {
                    var strBuild = new System.Text.StringBuilder();

                    // Because this sits inside the loader, the snapshot dump is logged only when
                    // the entry is rebuilt, not on every call.
                    strBuild.AppendLine($"GetAllRequestTypeCachedAsync: Store: {(await _storeContext.GetCurrentStoreAsync()).Id} Roles: {commaSeparatedAllowedCustomerRoleIds}");
                    
                    foreach (var item in requestTypeCacheds)
                    {
                        strBuild.AppendLine($"Id: {item.Id} Widget:{item.Widget}");
                    }
                    await LogMessageAsync(strBuild.ToString());
                }

                // This list becomes the cached value that later calls read, so callers filter it
                // with LINQ rather than changing it.
                return requestTypeCacheds;
            });
        }
        #endregion
    }
}
