/*
 * Selects the storefront products that a sticker applies to. It gathers candidate product ids from
 * the sticker's direct product, category and manufacturer mappings, then narrows the published,
 * non-deleted, individually visible catalog to them. If the sticker's discount is assigned to
 * SKUs, the list is further narrowed to the products mapped to that discount. Store mapping, ACL
 * for the current customer and language-aware sorting follow. Without stored conditions the query
 * is paged in the database; otherwise every candidate is loaded, must pass each condition in turn,
 * and the survivors are paged in memory. A StringBuilder collects trace lines that are written out
 * only when debug info is on.
 */
using System.Text;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Extensions;
using MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.StickerManager.Services;

public partial class StickerManagerProcessingService : IStickerManagerProcessingService
{
    /// <summary>
    /// Returns one page of products for the sticker in the given store. pageIndex and pageSize
    /// apply after all filtering, so when conditions exist a page counts only products that passed
    /// them. With the defaults of 0 and int.MaxValue the whole result is one page.
    /// </summary>
    public async Task<IPagedList<Product>> GetProductsAsync(StickerRecord stickerRecord, Store store, int pageIndex = 0,
        int pageSize = int.MaxValue, ProductSortingEnum orderBy = ProductSortingEnum.Position)
    {
        // Ids can repeat here. A product mapped directly and also through one of its categories,
        // or through two mapped categories, is added once per source until the Distinct call
        // below.
        var productIds = new List<int>();
        if (stickerRecord.HasProducts)
        {
            productIds.AddRange(await _stickerManagerRepository
                .Table
                .Where(sp => sp.StickerId == stickerRecord.Id)
                .Select(sp => sp.ProductId)
                .ToListAsync());
        }

        // Joins the sticker's categories to the product-category mappings, so every product mapped
        // directly to one of those category ids becomes a candidate.
        if (stickerRecord.HasCategories)
        {
            productIds.AddRange(await _stickerCategoryRepository
                .Table
                .Join(_productCategoryRepository.Table, c => c.CategoryId, pc => pc.CategoryId,
                    (c, pc) => new { c, pc })
                .Where(obj => obj.c.StickerId == stickerRecord.Id)
                .Select(obj => obj.pc.ProductId)
                .ToListAsync());
        }

        // Same join as for categories, but through the product-manufacturer mappings of the
        // sticker's manufacturers.
        if (stickerRecord.HasManufacturers)
        {
            productIds.AddRange(await _stickerManufacturerRepository
                .Table
                .Join(_productManufacturerRepository.Table,
                    c => c.ManufacturerId, pc => pc.ManufacturerId,
                    (c, pc) => new { c, pc })
                .Where(obj => obj.c.StickerId == stickerRecord.Id)
                .Select(obj => obj.pc.ProductId)
                .ToListAsync());
        }

        // For example, direct ids 5,7 plus category ids 7,9 give 5,7,7,9, which becomes 5,7,9.
        // Order does not matter, since the list only feeds a Contains filter.
        productIds = productIds.Distinct().ToList();

        // Trace lines are gathered from here even when debug info is off; only the
        // WriteDebugLogAsync calls are gated by _showDebugInfo.
        var sb = new StringBuilder();
        sb.AppendLine($"[STICKER] stickerId:{stickerRecord.Id}");
        sb.AppendLine($"[STICKER] productIds:{string.Join(",", productIds)}");

        // Base catalog filter: deleted products, unpublished products and products with
        // VisibleIndividually false never get the sticker, whatever their mappings.
        var query =
            from p in _productRepository.Table
            where !p.Deleted && p.Published && p.VisibleIndividually
            select p;


        // The id filter applies only when at least one mapping source is enabled. With none
        // enabled, every visible product is a candidate. With a source enabled but no mappings
        // found, productIds is empty and the query matches nothing.
        if (stickerRecord.HasProducts || stickerRecord.HasCategories || stickerRecord.HasManufacturers)
        {
            query = query.Where(p => productIds.Contains(p.Id));
        }

        // The loaded discount is kept for the ProductDiscount condition below, which reads its
        // percentage. It stays null when DiscountId is 0 or negative, or when the lookup yields
        // null.
        Discount? discount = null;
        if (stickerRecord.DiscountId > 0)
        {
            discount = await _discountService.GetDiscountByIdAsync(stickerRecord.DiscountId);

            // Only a discount of type AssignedToSkus narrows the products. For other discount
            // types the product set is unchanged, though the discount still feeds the percentage
            // check below.
            if (discount is not null && discount.DiscountType == DiscountType.AssignedToSkus)
            {
                sb.AppendLine($"Discount assigned to products {discount.Id}");

                // Inner join keeps only products that have a mapping row for this discount and
                // whose HasDiscountsApplied flag is set.
                query =
                    from p in query
                    join d in _discountProductMappingRepository.Table.Where(d => d.DiscountId == stickerRecord.DiscountId)
                        on p.Id equals d.EntityId
                    where p.HasDiscountsApplied
                    select p;
            }
        }

        // Store mapping uses the store passed in, while the ACL step below uses the current
        // customer from the work context.
        query = await _storeMappingService.ApplyStoreMapping(query, store.Id);

        var customer = await _workContext.GetCurrentCustomerAsync();
        // customer is reused later as the buyer when final prices are calculated for the
        // ProductDiscount condition.
        query = await _aclService.ApplyAcl(query, customer);

        // Sorting is part of the query, so both the database page and the in-memory filtered list
        // keep this order; the working language is passed so localized values can take part,
        // depending on orderBy.
        query = query.OrderBy(_localizedPropertyRepository, await _workContext.GetWorkingLanguageAsync(), orderBy);

        // Without conditions the page is taken straight from the database query, and nothing
        // beyond the requested page is loaded.
        if (!stickerRecord.HasConditions)
        {
            if (_showDebugInfo)
            {
                await WriteDebugLogAsync(sb.ToString());
            }

            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        // Conditions are read through the static cache under a key built from the sticker id, so
        // the stored conditions are fetched on a cache miss and served from the cache while the
        // entry lives.
        var cacheKey =
            _staticCacheManager.PrepareKeyForDefaultCache(
                ModelCacheEventConsumer.Stickers_Conditions_By_StickerId_CacheKey, stickerRecord.Id);
        var conditions = await _staticCacheManager.GetAsync(cacheKey, async () => await _stickerManagerService.GetStickerConditionsByStickerIdAsync(stickerRecord.Id));

        //has no conditions
        if (!conditions.Any())
        {
            if (_showDebugInfo)
            {
                await WriteDebugLogAsync(sb.ToString());
            }

            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        sb.AppendLine($"[STICKER] before condition filter");

        // The whole filtered query is materialized here because conditions are evaluated in C# per
        // product. Paging afterwards keeps page sizes and totals correct over the products that
        // pass.
        var list = await query.ToListAsync();
        // An empty candidate list returns an empty page without evaluating any condition.
        if (!list.Any())
        {
            if (_showDebugInfo)
            {
                await WriteDebugLogAsync(sb.ToString());
            }

            //NOTE: return paginated products 
            return new PagedList<Product>(list, pageIndex, pageSize);
        }

        // Survivors are appended in the sorted order of list, so the final page keeps the
        // requested sort.
        var newProductList = new List<Product>();
        foreach (var product in list)
        {
            if (_showDebugInfo)
            {
                sb.AppendLine($"[STICKER] product with id:{product.Id}");
            }

            // flag marks the current product as rejected. Conditions are combined with AND: the
            // first failing one sets flag, the condition loop ends, and the product is skipped. A
            // product is added only if every condition leaves flag false.
            var flag = false;
            foreach (var stickerCondition in conditions)
            {
                if (_showDebugInfo)
                {
                    sb.AppendLine($"[STICKER] condition stickerCondition.Id:{stickerCondition.Id}");
                }

                // Product conditions pick their check by ConditionPropertyId. A property id not
                // listed below, or an operator a case does not handle, leaves flag false, so that
                // condition passes.
                if (stickerCondition.ConditionTypeId == (int)StickerConditionType.Product)
                {
                    switch (stickerCondition.ConditionPropertyId)
                    {
                        // With a positive value, IsEqualTo requires a category mapping with that
                        // category id and IsNotEqualTo forbids one. A value of 0 or less makes the
                        // condition pass.
                        case (int)StickerConditionPropertyType.ProductCategory:
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                                {
                                    // The second argument includes hidden mappings, so a mapping
                                    // hidden from the storefront still counts.
                                    if ((await _productCategoryService.GetProductCategoriesByProductIdAsync(product.Id, true))
                                        .FirstOrDefault(pc => pc.CategoryId == stickerCondition.ConditionValueId) ==
                                        null)
                                    {
                                        flag = true;
                                        // This break exits only the switch; the flag check after
                                        // the switch is what ends the condition loop.
                                        break;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsNotEqualTo)
                                {
                                    if ((await _productCategoryService.GetProductCategoriesByProductIdAsync(product.Id, true))
                                        .FirstOrDefault(pc => pc.CategoryId == stickerCondition.ConditionValueId) !=
                                        null)
                                    {
                                        flag = true;
                                    }

                                    break;
                                }
                            }

                            break;
                        // Same rules as the category case, checked against the product's
                        // manufacturer mappings.
                        case (int)StickerConditionPropertyType.ProductManufacturer:
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                                {
                                    if ((await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true))
                                        .FirstOrDefault(pc => pc.ManufacturerId == stickerCondition.ConditionValueId) ==
                                        null)
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsNotEqualTo)
                                {
                                    if ((await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id, true))
                                        .FirstOrDefault(pc => pc.ManufacturerId == stickerCondition.ConditionValueId) !=
                                        null)
                                    {
                                        flag = true;
                                    }

                                    break;
                                }
                            }

                            break;
                        // Yes/no conditions read ConditionValueId as a boolean: any value above 0
                        // means true, 0 or less means false. The same pattern is used for
                        // discounted, on sale, pre-order, availability and new.
                        case (int)StickerConditionPropertyType.FreeShippingOnly:
                            var freeShipping = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                freeShipping = true;
                            }

                            // IsEqualTo requires the product's flag to match the expected value,
                            // and IsNotEqualTo requires it to differ. For example, value 1 with
                            // IsNotEqualTo rejects products that ship free.
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (product.IsFreeShipping != freeShipping)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (product.IsFreeShipping == freeShipping)
                                {
                                    flag = true;
                                }

                                break;
                            }

                            break;
                        case (int)StickerConditionPropertyType.ProductDiscounted:
                            var discounted = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                discounted = true;
                            }

                            // The special price comes from the plugin's product extension. A
                            // product counts as discounted only if that price exists and is
                            // strictly below Price: Price 100 with special price 80 qualifies, 100
                            // with 100 does not.
                            var specialPrice = await product.GetSpecialPriceAsync();
                            var hasSpecialPrice =
                                specialPrice.HasValue &&
                                product.Price > specialPrice.Value;
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (hasSpecialPrice != discounted)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (hasSpecialPrice == discounted)
                                {
                                    flag = true;
                                }
                            }

                            break;
                        case (int)StickerConditionPropertyType.ProductOnSale:
                            var onSale = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                onSale = true;
                            }

                            // On sale means a positive OldPrice above Price. OldPrice 120 with
                            // Price 99 qualifies, while an OldPrice of 0 never does.
                            var hasPriceReduction = product.OldPrice > decimal.Zero && product.OldPrice > product.Price;
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (hasPriceReduction != onSale)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (hasPriceReduction == onSale)
                                {
                                    flag = true;
                                }

                                break;
                            }

                            break;
                        // Compares the product's AvailableForPreOrder flag with the expected
                        // yes/no value.
                        case (int)StickerConditionPropertyType.ProductAvailableForPreOrder:
                            var preOrder = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                preOrder = true;
                            }

                            var availableForPreOrder = product.AvailableForPreOrder;
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (availableForPreOrder != preOrder)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (availableForPreOrder == preOrder)
                                {
                                    flag = true;
                                }

                                break;
                            }

                            break;
                        case (int)StickerConditionPropertyType.ProductAvailability:
                            var available = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                available = true;
                            }

                            // Available means the start time is unset or already past, and the end
                            // time is unset or still ahead, both against UTC now. A product
                            // starting in an hour counts as unavailable.
                            var productAvailability = (!product.AvailableStartDateTimeUtc.HasValue
                                                       || product.AvailableStartDateTimeUtc.Value <
                                                       DateTime.UtcNow)
                                                      && (product.AvailableEndDateTimeUtc.HasValue
                                                          ? product.AvailableEndDateTimeUtc.Value > DateTime.UtcNow
                                                          : true);
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (productAvailability != available)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (productAvailability == available)
                                {
                                    flag = true;
                                }

                                break;
                            }

                            break;
                        case (int)StickerConditionPropertyType.ProductIsNew:
                            var isNew = false;
                            if (stickerCondition.ConditionValueId > 0)
                            {
                                isNew = true;
                            }

                            // A product is new only when MarkAsNew is set and UTC now falls inside
                            // the optional start and end window; an unset bound leaves that side
                            // open.
                            var productIsNew = product.MarkAsNew
                                               && (!product.MarkAsNewStartDateTimeUtc.HasValue ||
                                                   product.MarkAsNewStartDateTimeUtc.Value < DateTime.UtcNow)
                                               && (product.MarkAsNewEndDateTimeUtc.HasValue
                                                   ? (product.MarkAsNewEndDateTimeUtc.HasValue &&
                                                      product.MarkAsNewEndDateTimeUtc.Value > DateTime.UtcNow)
                                                   : true);
                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo)
                            {
                                if (productIsNew != isNew)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (stickerCondition.ConditionOperatorId ==
                                     (int)StickerConditionOperatorType.IsNotEqualTo)
                            {
                                if (productIsNew == isNew)
                                {
                                    flag = true;
                                }

                                break;
                            }

                            break;
                        // Numeric conditions compare a computed value with ConditionValueId as a
                        // whole number. They are evaluated only for simple products; any other
                        // product type is rejected outright by these conditions.
                        case (int)StickerConditionPropertyType.ProductPrice:
                        case (int)StickerConditionPropertyType.ProductStock:
                        case (int)StickerConditionPropertyType.ProductCreatedOn:
                        case (int)StickerConditionPropertyType.ProductAvailableDays:
                        case (int)StickerConditionPropertyType.ProductDiscount:
                            if (product.ProductType != ProductType.SimpleProduct)
                            {
                                flag = true;
                                break;
                            }

                            // Starts at zero; each inner case overwrites it, and the stock case
                            // may reject the product instead.
                            var stickerConditionValue = decimal.Zero;
                            switch (stickerCondition.ConditionPropertyId)
                            {
                                case (int)StickerConditionPropertyType.ProductDiscount:
                                    decimal discountValue = default;

                                    // A percentage-based sticker discount with a positive
                                    // percentage is used directly as the value, whatever the
                                    // product's own prices are.
                                    if (stickerRecord.DiscountId > 0)
                                    {
                                        if (discount != null && discount.UsePercentage &&
                                            discount.DiscountPercentage > decimal.Zero)
                                        {
                                            discountValue = discount.DiscountPercentage;
                                        }

                                        if (_showDebugInfo)
                                        {
                                            sb.AppendLine(
                                                $"[STICKER] discount.Id: {stickerRecord.DiscountId}, discount.DiscountPercentage:{discount?.DiscountPercentage}");
                                        }
                                    }

                                    // Otherwise the percentage is derived from prices, using
                                    // OldPrice as the reference or Price when OldPrice is 0.
                                    if (discountValue == decimal.Zero)
                                    {
                                        var oldPriceBase = product.OldPrice;

                                        if (oldPriceBase == decimal.Zero)
                                        {
                                            oldPriceBase = product.Price;
                                        }

                                        // Final price with discounts included for quantity 1, for
                                        // the current customer and the given store, with no extra
                                        // charge.
                                        var (minPossiblePriceWithoutDiscount, minPossiblePriceWithDiscount, _, _) =
                                            await _priceCalculationService.GetFinalPriceAsync(product, customer, store,
                                                decimal.Zero, true, 1);

                                        // With tier prices, asking for quantity int.MaxValue
                                        // reaches the highest tier, and the lower of the two
                                        // prices is kept so the percentage reflects the lowest
                                        // reachable price.
                                        if (product.HasTierPrices)
                                        {
                                            var (tierPriceWithoutDiscount, tierPriceWithDiscount, _, _) =
                                                await _priceCalculationService.GetFinalPriceAsync(
                                                    product, customer, store, decimal.Zero, true, int.MaxValue);
                                            minPossiblePriceWithoutDiscount =
                                                Math.Min(minPossiblePriceWithoutDiscount, tierPriceWithoutDiscount);
                                            minPossiblePriceWithDiscount =
                                                Math.Min(minPossiblePriceWithDiscount, tierPriceWithDiscount);
                                        }

                                        // The discounted price goes through the tax service for
                                        // this product; only the price element of the returned
                                        // tuple is used.
                                        var price = (await _taxService.GetProductPriceAsync(product,
                                            minPossiblePriceWithDiscount)).price;

                                        if (_showDebugInfo)
                                        {
                                            sb.AppendLine(
                                                $"[STICKER] oldPriceBase: {oldPriceBase}, discountedPriceBase:{price}");
                                        }

                                        // A percentage is produced only when both prices are
                                        // positive and the price is below the reference; otherwise
                                        // the value stays 0.
                                        if (oldPriceBase > decimal.Zero &&
                                            oldPriceBase > price &&
                                            price > decimal.Zero)
                                        {
                                            // Example: a reference of 50 and a price of 40 give
                                            // (50 - 40) / 50 * 100 = 20. Math.Round with 0 digits
                                            // rounds halves to even, so 12.5 becomes 12.
                                            discountValue =
                                                Math.Round((oldPriceBase - price) / oldPriceBase *
                                                    100, 0);
                                        }
                                    }

                                    if (_showDebugInfo)
                                    {
                                        sb.AppendLine($"[STICKER] discount.Value: {discountValue}");
                                    }

                                    stickerConditionValue = discountValue;

                                    break;
                                // Uses the product's stored Price, without discounts or tax.
                                case (int)StickerConditionPropertyType.ProductPrice:
                                    stickerConditionValue = product.Price;
                                    break;
                                // Without an availability end date the value is -1, so for example
                                // IsLessThan 0 matches exactly those products.
                                case (int)StickerConditionPropertyType.ProductAvailableDays:
                                    stickerConditionValue = -1;
                                    if (product.AvailableEndDateTimeUtc.HasValue)
                                    {
                                        // Days left are truncated toward zero: 2.7 days gives 2,
                                        // and an end date 12 hours in the past gives 0.
                                        stickerConditionValue = (int)(product.AvailableEndDateTimeUtc.Value -
                                                                      DateTime.UtcNow).TotalDays;
                                    }

                                    break;
                                case (int)StickerConditionPropertyType.ProductCreatedOn:
                                    // Whole days since creation, truncated; a product created 36
                                    // hours ago scores 1.
                                    stickerConditionValue = (int)(DateTime.UtcNow - product.CreatedOnUtc).TotalDays;
                                    break;
                                // Stock depends on inventory tracking. Products that manage stock
                                // directly use their total stock, and products managed by
                                // attributes use the sum over all attribute combinations. Products
                                // that do not track stock are rejected.
                                case (int)StickerConditionPropertyType.ProductStock:
                                    if (product.ManageInventoryMethod ==
                                        ManageInventoryMethod.ManageStock)
                                    {
                                        stickerConditionValue =
                                            await _productService.GetTotalStockQuantityAsync(product);
                                    }
                                    else if (product.ManageInventoryMethod ==
                                             ManageInventoryMethod.ManageStockByAttributes)
                                    {
                                        stickerConditionValue = (await _productAttributeService
                                            .GetAllProductAttributeCombinationsAsync(product.Id))
                                            .Sum(p => p.StockQuantity);
                                    }
                                    else
                                    {
                                        flag = true;
                                    }

                                    break;
                            }

                            // Skipped when the stock case has already rejected the product, so no
                            // comparison overrides that result.
                            if (!flag)
                            {
                                if (stickerCondition.ConditionOperatorId ==
                                    (int)StickerConditionOperatorType.IsEqualTo)
                                {
                                    // Each branch sets flag when the relation fails. For example,
                                    // IsLessThan with value 10 rejects stock 10 and keeps stock 9.
                                    // An operator not listed here lets the condition pass.
                                    if (stickerConditionValue != stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsNotEqualTo)
                                {
                                    if (stickerConditionValue == stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsLessThan)
                                {
                                    if (stickerConditionValue >= stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsGreaterThan)
                                {
                                    if (stickerConditionValue <= stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsLessThanOrEqualTo)
                                {
                                    if (stickerConditionValue > stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                                else if (stickerCondition.ConditionOperatorId ==
                                         (int)StickerConditionOperatorType.IsGreaterThanOrEqualTo)
                                {
                                    if (stickerConditionValue < stickerCondition.ConditionValueId)
                                    {
                                        flag = true;
                                    }
                                }
                            }

                            break;
                    }
                }

                // Specification attribute conditions are checked separately from the product block
                // above; here ConditionValueId holds a specification attribute option id.
                if (stickerCondition.ConditionTypeId == (int)StickerConditionType.ProductSpecificationAttribute)
                {
                    // containAttribute starts true for IsNotEqualTo and false otherwise, and a
                    // matching option on the product flips it. IsEqualTo passes only if the
                    // product has the option, IsNotEqualTo only if it does not. For any other
                    // operator it stays false and the product is rejected.
                    var containAttribute = stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsNotEqualTo;
                    foreach (var sa in await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id))
                    {
                        var containAttributeOption = sa.SpecificationAttributeOptionId ==
                                                     stickerCondition.ConditionValueId;
                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsEqualTo &&
                            containAttributeOption)
                        {
                            containAttribute = true;
                            break;
                        }

                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperatorType.IsNotEqualTo &&
                            containAttributeOption)
                        {
                            containAttribute = false;
                            break;
                        }
                    }

                    if (!containAttribute)
                    {
                        flag = true;
                    }
                }

                // A failed condition ends evaluation for this product, and later conditions are
                // not checked.
                if (flag)
                {
                    if (_showDebugInfo)
                    {
                        sb.AppendLine(string.Format("remove product with conditionId: {0}", stickerCondition.Id));
                    }

                    break;
                }

                if (_showDebugInfo)
                {
                    sb.AppendLine(
                        string.Format("success product with conditionId: {0}", stickerCondition.Id));
                }
            }

            // Rejected products are skipped. flag is declared inside the product loop, so each
            // product starts unrejected.
            if (flag)
            {
                continue;
            }

            newProductList.Add(product);
            if (_showDebugInfo)
            {
                sb.AppendLine($"[STICKER] product added to new products list");
            }
        }

        // The trace, including each product's per-condition results, is written once at the end.
        if (_showDebugInfo)
        {
            sb.AppendLine($"[STICKER] new products list count {newProductList.Count}");
            await WriteDebugLogAsync(sb.ToString());
        }

        // Paging runs over the filtered list, so the total count reflects only products that
        // passed every condition.
        return new PagedList<Product>(newProductList, pageIndex, pageSize);
    }
}
