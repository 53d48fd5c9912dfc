/*
 * Works out which sticker records to show for one product. It gathers the sticker ids linked to
 * the product directly, through its categories and through its manufacturers. It then loads live
 * stickers that are either linked or have no links at all, and narrows them by ACL and store
 * mapping when any of them is restricted. After sorting, it drops stickers tied to SKU discounts
 * the product lacks, then checks each sticker's cached conditions in turn. The product entity is
 * loaded lazily at most once and shared by both checks. Trace text builds up in one StringBuilder
 * and is logged only when DebugEnabled is set.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Extensions;
using MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache;
using Microsoft.AspNetCore.Hosting;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public partial class StickerManagerProcessingService : IStickerManagerProcessingService
    {
        /// <summary>
        /// Returns the surviving stickers ordered by DisplayOrder, then Id; storeId only feeds the
        /// store mapping filter.
        /// </summary>
        public async Task<IList<StickerRecord>> GetStickersByProductIdAsync(int productId, int storeId, int[] allowedCustomerRolesIds)
        {
            // A product id of 0 returns a new empty list before any database query runs.
            if (productId == 0)
                return new List<StickerRecord>();

            // Collects every trace line of this call; it is written as a single log entry at the
            // end.
            var debugInfo = new StringBuilder();
            if (DebugEnabled)
            {
                debugInfo.AppendLine($"GetStickersByProductId: productId={productId}, storeId={storeId}, customerRoles=[{string.Join(",", allowedCustomerRolesIds)}]");
            }

            // start: Get Stickers by Product and Categories/Manufacturers
            var strickerIds = await _stickerProductRepository.Table.Where(s => s.ProductId == productId).Select(s => s.StickerId).ToListAsync();
            // Joins the product's category mappings with sticker-category mappings; a sticker
            // linked through two of the product's categories is added twice here.
            strickerIds.AddRange(
                await
                (
                    from pc in _productCategoryRepository.Table
                    join c in _stickerCategoryRepository.Table on pc.CategoryId equals c.CategoryId
                    where pc.ProductId == productId
                    select c.StickerId
                ).ToListAsync()
            );
            // Same join for manufacturers, appended to the same id list.
            strickerIds.AddRange(
                await
                (
                    from pm in _productManufacturerRepository.Table
                    join p in _stickerManufacturerRepository.Table on pm.ManufacturerId equals p.ManufacturerId
                    where pm.ProductId == productId
                    select p.StickerId
                ).ToListAsync()
            );
            // Merges duplicates from the three sources: a sticker 4 linked directly and through a
            // category gives [4, 4], then [4]. The list feeds the Contains test of the query
            // below.
            strickerIds = strickerIds.Distinct().ToList();
            // end

            IQueryable<StickerRecord> querry = _stickerRecordRepository.Table.Where(s => !s.Deleted && s.Published && (!s.DatenStartUtc.HasValue || s.DatenStartUtc.Value < DateTime.UtcNow) && (!s.DatenEndUtc.HasValue || s.DatenEndUtc.Value > DateTime.UtcNow) && (strickerIds.Contains(s.Id) || (!s.HasProducts && !s.HasCategories && !s.HasManufacturers)));

            // Runs the filter: not deleted, published, a start before now and an end after now,
            // where a missing bound counts as open, and either an id in the list or no product,
            // category or manufacturer links. A sticker with no links therefore matches every
            // product.
            var result = await querry.ToListAsync();

            //ACL (access control list)
            if (result.Any(s => s.SubjectToAcl) || result.Any(s => s.LimitedToStores))
            {
                //ACL (access control list)
                if (result.Any(s => s.SubjectToAcl))
                {
                    // This first result only decides whether restriction filters are needed; when
                    // no sticker is restricted, the query runs just once. The role ids come from
                    // the current customer of the work context.
                    var customer = await _workContext.GetCurrentCustomerAsync();
                    var customerRoleIds = await _customerService.GetCustomerRoleIdsAsync(customer);
                    // Composes the ACL filter onto the query rather than onto the loaded list.
                    var querry1 = await ApplyAclAsync(querry, customerRoleIds);
                    querry = querry1;
                }

                // Applied on top of the possibly ACL-filtered query, so a sticker must pass both
                // filters.
                if (result.Any(s => s.LimitedToStores))
                {
                    //Store mapping
                    var querry2 = await ApplyStoreMappingAsync(querry, storeId);
                    querry = querry2;
                }
                // Re-running replaces the earlier result with only the stickers that pass the
                // filters.
                result = await querry.ToListAsync();
            }

            // Order Stickers
            var Stickers = result.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList();

            // This count is taken after sorting but before the discount and condition checks.
            if (DebugEnabled)
            {
                debugInfo.AppendLine($"Found {Stickers.Count()} stickers");
            }

            // Stays null until a discount or Product condition check needs the entity, then is
            // reused for all later stickers.
            Product product = null;

            // Check tagged Product specific discounts
            foreach (var sticker in Stickers.Where(s => s.DiscountId > 0).ToList())
            {
                // Iterates over a copy, so removing from Stickers does not disturb the loop. A
                // missing discount, or one of any type other than AssignedToSkus, leaves the
                // sticker in place.
                var discount = await _discountService.GetDiscountByIdAsync(sticker.DiscountId);

                if (discount != null && discount.DiscountType == DiscountType.AssignedToSkus)
                {
                    if (product == null)
                        product = await _productService.GetProductByIdAsync(productId);
                    // With no discounts applied at all, the sticker goes without loading mappings,
                    // and continue skips the mapping lookup.
                    if (!product.HasDiscountsApplied)
                    {
                        if (DebugEnabled)
                        {
                            debugInfo.AppendLine($"Discount (id={sticker.DiscountId}) removed because Product (id={productId}) has not this discount applied");
                        }
                        Stickers.Remove(sticker);
                        continue;
                    }

                    // The sticker stays only if one of the product's applied discounts has the
                    // sticker's DiscountId; the lookup runs once per such sticker.
                    var discountProductMappings = await _productService.GetAllDiscountsAppliedToProductAsync(productId);
                    if (!discountProductMappings.Any(d => d.DiscountId == sticker.DiscountId))
                    {
                        if (DebugEnabled)
                        {
                            debugInfo.AppendLine($"Discount (id={sticker.DiscountId}) removed because Product (id={productId}) is not assigned to this Discount");
                        }
                        Stickers.Remove(sticker);
                    }
                }
            }

            // start: Check sticker conditions
            foreach (var sticker in Stickers.ToList())
            {
                // Loops over a copy so stickers can be removed from Stickers. A sticker without
                // HasConditions skips every check and stays.
                if (sticker.HasConditions)
                {
                    var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Stickers_Conditions_By_StickerId_CacheKey, sticker.Id);
                    // Conditions are read through the static cache under the sticker id; the
                    // factory runs only on a miss.
                    var definedConditions = await _staticCacheManager.GetAsync(cacheKey, async () => await _stickerService.GetStickerConditionsByStickerIdAsync(sticker.Id, true));

                    // A sticker flagged as having conditions but with an empty list stays.
                    if (definedConditions.Any())
                    {
                        // Set by the first failing condition, which also ends the check, so a
                        // sticker survives only if all its conditions pass.
                        var remove = false;
                        if (DebugEnabled)
                        {
                            debugInfo.AppendLine($"Sticker (id={sticker.Id}) conditions ({definedConditions.Count()}):");
                        }

                        foreach (var stickerCondition in definedConditions)
                        {
                            if (DebugEnabled)
                            {
                                debugInfo.AppendLine($" Condition (id={stickerCondition.Id}) check:");
                            }

                            // Product-type conditions; the product is loaded here if the discount
                            // check did not already load it.
                            if (stickerCondition.ConditionTypeId == (int)StickerConditionType.Product)
                            {
                                if (product == null)
                                    product = await _productService.GetProductByIdAsync(productId);

                                switch (stickerCondition.ConditionPropertyId)
                                {
                                    case (int)StickerConditionPropertyPorudct.Categories:
                                        // A value of 0 skips the test, so the condition passes.
                                        // Only Is and IsNot act here, and other operators leave
                                        // remove unchanged. Example: Is with category 12 on a
                                        // product outside category 12 removes the sticker.
                                        if (stickerCondition.ConditionValueId > 0)
                                        {
                                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is)
                                            {
                                                if ((await _categoryService.GetProductCategoriesByProductIdAsync(productId, true)).FirstOrDefault(pc => pc.CategoryId == stickerCondition.ConditionValueId) == null)
                                                    remove = true;
                                            }
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot)
                                            {
                                                if ((await _categoryService.GetProductCategoriesByProductIdAsync(productId, true)).FirstOrDefault(pc => pc.CategoryId == stickerCondition.ConditionValueId) != null)
                                                    remove = true;
                                            }
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.Manufacturers:
                                        // Same rule as categories, matched against the product's
                                        // manufacturer mappings.
                                        if (stickerCondition.ConditionValueId > 0)
                                        {
                                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is)
                                            {
                                                if ((await _manufacturerService.GetProductManufacturersByProductIdAsync(productId, true)).FirstOrDefault(pm => pm.ManufacturerId == stickerCondition.ConditionValueId) == null)
                                                    remove = true;
                                            }
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot)
                                            {
                                                if ((await _manufacturerService.GetProductManufacturersByProductIdAsync(productId, true)).FirstOrDefault(pm => pm.ManufacturerId == stickerCondition.ConditionValueId) != null)
                                                    remove = true;
                                            }
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.FreeShipping:
                                        // Any positive ConditionValueId means the flag is expected
                                        // to be true. Is removes when the product flag differs,
                                        // IsNot when it matches; e.g. value 1 with Is on a product
                                        // without free shipping removes the sticker.
                                        var freeShipping = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            freeShipping = true;
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && product.IsFreeShipping != freeShipping)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && product.IsFreeShipping == freeShipping)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.OnSale:
                                        var onSale = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            onSale = true;
                                        // On sale needs a special price below Price: Price 50 with
                                        // special price 40 is on sale, and a special price of 50
                                        // is not.
                                        var specialPrice = await ProductExtensions.GetSpecialPriceAsync(product);
                                        var isOnSale = (specialPrice.HasValue && (product.Price > specialPrice.Value));
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && isOnSale != onSale)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && isOnSale == onSale)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.HasOldPrice:
                                        var hasOldPrice = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            hasOldPrice = true;
                                        // Old price counts only when positive and above Price; an
                                        // OldPrice of 0, or one equal to Price, gives false.
                                        var isOldPriceSet = (product.OldPrice > 0 && product.OldPrice > product.Price);
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && isOldPriceSet != hasOldPrice)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && isOldPriceSet == hasOldPrice)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.DisplayBuyWithOption:
                                        var displayBuyWithOption = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            displayBuyWithOption = true;
                                        // The product flag compared here is AvailableForPreOrder.
                                        var allowCustomersToSelectPrice = product.AvailableForPreOrder;
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && allowCustomersToSelectPrice != displayBuyWithOption)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && allowCustomersToSelectPrice == displayBuyWithOption)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.AvailabilityDates:
                                        var availabilityDates = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            availabilityDates = true;
                                        // Available when now lies between the start and end dates,
                                        // and a missing date leaves that side open.
                                        var isAvailable = ((!product.AvailableStartDateTimeUtc.HasValue || product.AvailableStartDateTimeUtc.Value < DateTime.UtcNow) && (!product.AvailableEndDateTimeUtc.HasValue || product.AvailableEndDateTimeUtc.Value > DateTime.UtcNow));
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && isAvailable != availabilityDates)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && isAvailable == availabilityDates)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    case (int)StickerConditionPropertyPorudct.MarkAsNew:
                                        var markAsNew = false;
                                        if (stickerCondition.ConditionValueId > 0)
                                            markAsNew = true;
                                        // New needs the MarkAsNew flag and now within its optional
                                        // start and end window.
                                        var isNew = (product.MarkAsNew && (!product.MarkAsNewStartDateTimeUtc.HasValue || product.MarkAsNewStartDateTimeUtc.Value < DateTime.UtcNow) && (!product.MarkAsNewEndDateTimeUtc.HasValue || product.MarkAsNewEndDateTimeUtc.Value > DateTime.UtcNow));
                                        if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && isNew != markAsNew)
                                        {
                                            remove = true;
                                        }
                                        else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && isNew == markAsNew)
                                        {
                                            remove = true;
                                        }
                                        break;
                                    // start: Value checks
                                    case (int)StickerConditionPropertyPorudct.Discount:
                                    case (int)StickerConditionPropertyPorudct.Price:
                                    case (int)StickerConditionPropertyPorudct.StockQuantity:
                                    case (int)StickerConditionPropertyPorudct.AgePeriod:
                                    case (int)StickerConditionPropertyPorudct.AvailabilityDuration:
                                        // Numeric checks apply only to simple products; any other
                                        // type removes the sticker, and break leaves the property
                                        // switch at once.
                                        if (product.ProductType != ProductType.SimpleProduct)
                                        {
                                            remove = true;
                                            break;
                                        }

                                        decimal value = 0;

                                        switch (stickerCondition.ConditionPropertyId)
                                        {
                                            case (int)StickerConditionPropertyPorudct.Discount:
                                                decimal discount = 0;
                                                // The sticker's own discount counts only when it
                                                // uses a percentage above 0; otherwise discount
                                                // stays 0 and the price-based fallback below runs.
                                                if (sticker.DiscountId > 0)
                                                {
                                                    var d = await _discountService.GetDiscountByIdAsync(sticker.DiscountId);
                                                    if (d != null && d.UsePercentage && d.DiscountPercentage > 0)
                                                        discount = d.DiscountPercentage;

                                                    if (DebugEnabled)
                                                    {
                                                        debugInfo.AppendLine($"  Current Sticker Discount Percentage check (Discount Id={sticker.DiscountId}): {d?.DiscountPercentage}");
                                                    }
                                                }

                                                //If no sticker discount for assigned product, get product discount
                                                if (discount == 0)
                                                {
                                                    //start: Calc discountpercentage

                                                    var productOldPrice = product.OldPrice;
                                                    // Without an old price, Price stands in; the test
                                                    // below then fails, so discount stays 0.
                                                    if (productOldPrice == 0)
                                                        productOldPrice = product.Price;

                                                    if (DebugEnabled)
                                                    {
                                                        debugInfo.AppendLine($"  OldPrice: {productOldPrice}, Price: {product.Price}");
                                                    }

                                                    // Example: OldPrice 80 and Price 60 give (80 − 60) /
                                                    // 80 × 100 = 25. Rounding goes to a whole percent
                                                    // with decimal Math.Round's default to-even rule, so
                                                    // 12.5 becomes 12.
                                                    if (productOldPrice > 0 && productOldPrice > product.Price && product.Price > 0)
                                                        discount = Math.Round(((productOldPrice - product.Price) / productOldPrice * 100), 0);
                                                    //end
                                                }

                                                if (DebugEnabled)
                                                {
                                                    debugInfo.AppendLine($"  Discount Percentage Used: {discount}");
                                                }

                                                value = discount;
                                                break;
                                            case (int)StickerConditionPropertyPorudct.Price:
                                                value = product.Price;
                                                break;
                                            case (int)StickerConditionPropertyPorudct.StockQuantity:
                                                // Tracked stock uses the total stock quantity, and
                                                // stock by attributes sums the combination
                                                // quantities. Any other inventory method removes the
                                                // sticker, and the comparison below is then skipped.
                                                if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
                                                    value = await _productService.GetTotalStockQuantityAsync(product);
                                                else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
                                                    value = (await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id)).Sum(p => p.StockQuantity);
                                                else
                                                    remove = true;
                                                break;
                                            case (int)StickerConditionPropertyPorudct.AvailabilityDuration:
                                                // Whole days left until the end date, truncated
                                                // toward zero: 10.6 days gives 10, and a past end
                                                // gives 0 or a negative number. With no end date the
                                                // value is −1.
                                                if (product.AvailableEndDateTimeUtc.HasValue)
                                                {
                                                    var days = product.AvailableEndDateTimeUtc.Value - DateTime.UtcNow;
                                                    value = (int)days.TotalDays;
                                                }
                                                else
                                                    value = -1;
                                                break;
                                            case (int)StickerConditionPropertyPorudct.AgePeriod:
                                                // Whole days since creation, truncated: 29.9 days
                                                // gives 29.
                                                var days1 = DateTime.UtcNow - product.CreatedOnUtc;
                                                value = (int)days1.TotalDays;
                                                break;
                                        }

                                        // The value is compared with ConditionValueId as a whole
                                        // number, and the sticker is removed when the named test
                                        // holds. Example: a Price of 100 with GreaterThanIncl and
                                        // a value of 100 removes it, while a Price of 99 keeps it.
                                        // Skipped when stock handling has already set remove.
                                        if (!remove)
                                        {
                                            if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && value != stickerCondition.ConditionValueId)
                                                remove = true;
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && value == stickerCondition.ConditionValueId)
                                                remove = true;
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.GreaterThanIncl && value >= stickerCondition.ConditionValueId)
                                                remove = true;
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.SmallerThanIncl && value <= stickerCondition.ConditionValueId)
                                                remove = true;
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.GreaterThan && value > stickerCondition.ConditionValueId)
                                                remove = true;
                                            else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.SmallerThan && value < stickerCondition.ConditionValueId)
                                                remove = true;
                                        }
                                        break;
                                        // end: Value checks
                                }
                            }
                            // A separate if rather than else: Product is 1 and this type is 2, so
                            // at most one block runs for a condition, and a condition of any other
                            // type passes.
                            if (stickerCondition.ConditionTypeId == (int)StickerConditionType.SpecificationAttribute)
                            {
                                // The flag starts true for IsNot and false otherwise. Is with
                                // option 7 keeps the sticker only if some attribute has option 7,
                                // and IsNot removes it on such a match. With no attributes, Is
                                // removes the sticker and IsNot keeps it; any other operator
                                // leaves false and removes it.
                                var onSale = stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot;
                                var specificationAttributes = await _specificationAttributeService.GetProductSpecificationAttributesAsync(productId, 0, null, null, 0);
                                foreach (var specificationAttribute in specificationAttributes)
                                {
                                    var equal = (specificationAttribute.SpecificationAttributeOptionId == stickerCondition.ConditionValueId);
                                    if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.Is && equal)
                                    {
                                        onSale = true;
                                        break;
                                    }
                                    else if (stickerCondition.ConditionOperatorId == (int)StickerConditionOperator.IsNot && equal)
                                    {
                                        onSale = false;
                                        break;
                                    }
                                }
                                if (!onSale)
                                {
                                    remove = true;
                                }
                            }
                            // Removing ends the condition loop for this sticker, so its later
                            // conditions are not logged or checked.
                            if (remove)
                            {
                                Stickers.Remove(sticker);

                                if (DebugEnabled)
                                {
                                    debugInfo.AppendLine($"  Remove Sticker due to Condition (id={stickerCondition.Id}) mismatch");
                                }
                                break;
                            }
                            else
                            {
                                if (DebugEnabled)
                                {
                                    debugInfo.AppendLine($"  Sticker stays due Condition (id={stickerCondition.Id}) is OK");
                                }
                            }
                        }
                    }
                }
            }
            //end

            if (DebugEnabled)
            {
                debugInfo.AppendLine($"Found {Stickers.Count()} stickers after pre-check");
                // The whole trace of this call goes out as one debug entry.
                await LogDebugAsync(debugInfo.ToString());
            }

            // The list returned is the sorted one, minus every sticker removed by the discount and
            // condition checks.
            return Stickers;
        }
    }
}
