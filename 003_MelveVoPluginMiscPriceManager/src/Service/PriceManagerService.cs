/*
 * Exports product prices to a CSV stream, reads them back in two CSV layouts, and applies bulk
 * price changes to products picked by catalog filters. ExportPrice and UpdatePrice select products
 * the same way: one SearchProducts call over a category list widened by GetChildCategoryIds, then
 * in-memory checks for published state, specification option, stock and creation date. Both
 * imports parse the whole text into records before touching the catalog, then match each key to a
 * product or, failing that, to an attribute combination. CalculateUpdatedPrice turns a source
 * value into a target value for UpdatePrice and for advanced imports, and callers write
 * PriceAmount on the condition first.
 */
using Autofac.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.PriceManager.Core;
using MelveVo.Plugin.Misc.PriceManager.Domain;
using MelveVo.Plugin.Misc.PriceManager.Logger;
using static System.String;
using PriceRecord = MelveVo.Plugin.Misc.PriceManager.Domain.PriceRecord;

namespace MelveVo.Plugin.Misc.PriceManager.Service
{

    /// <summary>
    /// Price Manager Service
    /// </summary>
    public class PriceManagerService : Disposable, IPriceManagerService
    {
        #region Fields

        /// <summary>
        /// Does most of the catalog work: the product search for export and bulk update, id and SKU
        /// lookups in the imports, stock totals for the availability filter, and every tier-price
        /// and product write.
        /// </summary>
        private readonly IProductService _productService;
        /// <summary>
        /// Used only through GetChildCategoryIds, to widen a search category to all of its
        /// descendants.
        /// </summary>
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Supplies the store whose Url prefixes exported product links, and the store count
        /// UpdatePrice uses to decide whether tier store ids are kept.
        /// </summary>
        private readonly IStoreService _storeService;
        /// <summary>
        /// Used only by SimpleImportPrice, to turn a customer role system name in a tier row into a
        /// role id.
        /// </summary>
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Reads and writes attribute combinations: the combination rows of the export, the SKU
        /// fallback of both imports, and the combination target of UpdatePrice.
        /// </summary>
        private readonly IProductAttributeService _productAttributeService;

        /// <summary>
        /// Queried directly for GTIN and manufacturer part number keys, with deleted products
        /// excluded; FirstOrDefault means that when several products share a key, only one of them
        /// is updated.
        /// </summary>
        private readonly IRepository<Product> _productRepository;
        /// <summary>
        /// Fallback lookup for GTIN and part number keys once no product matched; this query has no
        /// deleted filter.
        /// </summary>
        private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;

        /// <summary>
        /// Copied from the settings once, when the service is built, so a later settings change
        /// only affects a newly built instance. It gates both Log and the building of the long
        /// debug strings.
        /// </summary>
        private readonly bool _isShowDebugInfo;
        /// <summary>
        /// Built with the same debug flag in the constructor; Log is its only caller in this class.
        /// </summary>
        private readonly AllaVex _logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productService">Product service</param>
        /// <param name="categoryService">Category service</param>
        /// <param name="storeService">Store service</param>
        /// <param name="customerService">Customer service</param>
        /// <param name="productAttributeService">Product attribute service</param>
        /// <param name="productRepository">Product repository</param>
        /// <param name="productAttributeCombinationRepository">Product attribute combination repository</param>
        /// <param name="priceManagerSettings">Price manager settings</param>
        public PriceManagerService(
            IProductService productService,
            ICategoryService categoryService,
            IStoreService storeService,
            ICustomerService customerService,
            IProductAttributeService productAttributeService,
            IRepository<Product> productRepository,
            IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
            PriceManagerSettings priceManagerSettings)
        {
            _productService = productService;
            _categoryService = categoryService;
            _storeService = storeService;
            _customerService = customerService;
            _productAttributeService = productAttributeService;
            _productRepository = productRepository;
            _productAttributeCombinationRepository = productAttributeCombinationRepository;
            // priceManagerSettings is read here without a check, so it must not be null when the
            // service is built.
            _isShowDebugInfo = priceManagerSettings.showDebugInfo;
            _logger = new AllaVex(_isShowDebugInfo);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Turns an optional tier date into text, giving an empty string for null so the tier
        /// columns keep their place. The format has no time part, so a tier date with a time of day
        /// is written as its day only. In a .NET custom format the '/' follows the current
        /// culture's date separator.
        /// </summary>
        private string GetFormattedDateTimeValueOrEmpty(DateTime? dt, string format)
        {
            if(dt.HasValue)
                return dt.Value.ToString(format);
            return "";
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="message">Message</param>
        private void Log(string message)
        {
            // Messages are dropped when debug output is off. Callers that build large strings
            // check the flag themselves first, so the building work is skipped too, not just the
            // output.
            if (_isShowDebugInfo)
                _logger.LogMessage(message);
        }

        /// <summary>
        /// Get child categories recursively
        /// </summary>
        /// <param name="parentCategoryId">Parent category identifier</param>
        /// <param name="categoryService">Category service</param>
        /// <returns>List of category ids which include chils from all levels</returns>
        private List<int> GetChildCategoryIds(int parentCategoryId, ICategoryService categoryService)
        {
            var categoryIds = new List<int>();

            // Walks the tree depth first: each child is followed by all of its own descendants
            // before its next sibling. For parent 1 with children 2 and 3, where 2 has a child 4,
            // the result is [2, 4, 3]. The parent id itself is never included; callers add it.
            var categories = categoryService.GetAllCategoriesByParentCategoryId(parentCategoryId, true);
            foreach (var category in categories)
            {
                categoryIds.Add(category.Id);
                categoryIds.AddRange(GetChildCategoryIds(category.Id, categoryService));
            }

            return categoryIds;
        }

        /// <summary>
        /// Calculate update price 
        /// </summary>
        /// <param name="oldprice">Old product price</param>
        /// <param name="massUpdateCondition">Mass update price conditions</param>
        /// <returns>Calculated price</returns>
        private decimal CalculateUpdatedPrice(decimal oldprice, BaseCondition massUpdateCondition)
        {
            // A null condition gives zero rather than the old price, so every caller must pass a
            // condition.
            if(massUpdateCondition == null)
                return decimal.Zero;

            // Starting from the old price means a percentage of exactly zero leaves the value as
            // it was, before the 99-cent step.
            var newprice = oldprice;
            // A positive percentage lowers the price and a negative one raises it: 20.00 with
            // PricePercentage 10 and two digits gives 20 × 0.9 = 18.00, while -10 gives 22.00.
            // Math.Round on a decimal rounds halves to even, so 2.345 at two digits is 2.34, and
            // the digit count must lie between 0 and 28. Without UsePercentage the old price is
            // ignored and PriceAmount is returned, which is why callers that want the source
            // copied write it into PriceAmount first.
            if (massUpdateCondition.UsePercentage)
            { 
                //price from old price
                if(massUpdateCondition.PricePercentage!=decimal.Zero)
                    newprice = Math.Round(oldprice * (1 - massUpdateCondition.PricePercentage / 100), massUpdateCondition.RoundingXNumberOfDigits);
                  
            }
            else
            {
                //fixed price
                newprice = massUpdateCondition.PriceAmount;
            }

            // Rounds up to the next whole unit and takes off one cent: 17.20 becomes 17.99 and
            // 18.00 also becomes 17.99. This runs after the percentage rounding, and a result of
            // exactly 0 becomes -0.01.
            if(massUpdateCondition.AddInThe99Cents)
                newprice = Math.Ceiling(newprice) - 0.01m;

            return newprice;
        }
        
        /// <summary>
        /// Convert tierprice string to TierPrices object
        /// </summary>
        /// <param name="tiersstr">Tire price string</param>
        /// <returns>List of TierPrice</returns>
        private IList<PriceRecord.TierPrice> ConvertTierPricesTextToTierPrices(string tiersstr)
        {
            // Parses the bracketed tier text that ExportPrice writes into one tier per segment.
            // Blank text, text missing either bracket, or a bare [] yields an empty list, never
            // null, so callers can enumerate the result directly.
            var tierPrices = new List<PriceRecord.TierPrice>();
            if (!IsNullOrWhiteSpace(tiersstr))
            {
                if (tiersstr.StartsWith("[") && tiersstr.EndsWith("]") && tiersstr.Length > 2)
                {
                    tiersstr = tiersstr.Substring(1, tiersstr.Length - 2);
                    // RemoveEmptyEntries drops the empty piece after the trailing semicolon that
                    // ExportPrice writes after every tier, and any doubled semicolons.
                    var tierpricesarray = tiersstr.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < tierpricesarray.Length; i++)
                    {
                        var tierstr = tierpricesarray[i];
                        // A segment with no colon, such as a bare quantity, is skipped without a
                        // tier.
                        if (tierstr.IndexOf(':') != -1)
                        {
                            var qty = 0;
                            var role = 0;
                            var store = 0;
                            decimal price=0;
                            DateTime? startdate = null, enddate = null;

                            // Fields are positional: quantity, price, role id, store id, start
                            // date, end date. Missing trailing fields keep their defaults, so
                            // 5:9.50 gives role null, store 0 and no dates.
                            var tierstrarray = tierstr.Split(new char[] {':'});

                            var countelement = tierstrarray.Count();
                            if (countelement >= 2)
                            {
                                //only if has quantity and price

                                Int32.TryParse(tierstrarray[0], out qty); //quantity
                                // Price is parsed with the invariant culture, so the decimal mark
                                // must be a dot; an unparsable price leaves 0, and the tier is
                                // still kept when the quantity parsed. Quantity, role and store
                                // are parsed with the current culture.
                                decimal.TryParse(tierstrarray[1], NumberStyles.Number, CultureInfo.InvariantCulture, out price); //price

                                if(countelement>=3)
                                    Int32.TryParse(tierstrarray[2], out role); //customer role identifier

                                if(countelement>=4)
                                    Int32.TryParse(tierstrarray[3], out store); //store identifier

                                // Dates are matched only against day-first patterns with '/', '-'
                                // or '.' separators in the invariant culture; an empty or
                                // unmatched field leaves that date null instead of rejecting the
                                // tier.
                                if (countelement >= 5)
                                {
                                    //date format can be anything
                                    string[] patterns =
                                    {
                                        "d/M/yyyy", "d-M-yyyy", "d.M.yyyy",
                                        "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy",
                                        "dd/MM/yy", "dd-MM-yy", "dd.MM.yy"
                                    };

                                    DateTime date;
                                    if (DateTime.TryParseExact(tierstrarray[4], patterns, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                        startdate = date;

                                    // The end date is read only when a sixth field exists; reusing
                                    // date is harmless because it is copied to enddate only on a
                                    // successful parse.
                                    if (countelement >= 6 && DateTime.TryParseExact(tierstrarray[5], patterns, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                        enddate = date;
                                }
                            }

                            // A quantity of 0, which also results from an unparsable quantity,
                            // drops the segment. A role id of 0 or below is stored as null, the
                            // reverse of the export writing a null role as 0. Example:
                            // [5:9.50;10:8.00:3] gives quantity 5 at 9.50 with no role and
                            // quantity 10 at 8.00 for role 3, both in store 0.
                            if(qty!=0)
                                tierPrices.Add(new PriceRecord.TierPrice()
                                {
                                    Quantity = qty,
                                    CustomerRoleId = (role <= 0 ? (int?) null : role),
                                    Price = price,
                                    StoreId = store,
                                    StartDateTimeUtc = startdate,
                                    EndDateTimeUtc = enddate
                                });
                        }
                    }
                }
            }
            return tierPrices;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Export products to stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="exportCondition">Export condition</param>
        /// <returns>Number of exported products</returns>
        public virtual int ExportPrice(Stream stream, ExportCondition exportCondition)
        {
            // A null stream returns 0 before the task report is touched, so the counters of an
            // earlier run remain as they were.
            if(stream==null)
                return 0;

            // TaskReport is static, so these values are shared by every run; the export sets
            // ItemTotal and ItemUpdated to zero and does not raise them afterwards.
            TaskReport.NameThread = "Export product selling price";
            TaskReport.ItemTotal = 0;
            TaskReport.ItemUpdated = 0;

            // exportCondition must not be null: it is read here and throughout the method without
            // a check.
            if (_isShowDebugInfo)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Export product selling price :");
                sb.AppendLine($"SearchProductName:{exportCondition.SearchProductName}");
                sb.AppendLine($"SearchCategoryId:{exportCondition.SearchCategoryId}");
                sb.AppendLine($"SearchIncludeSubCategories:{exportCondition.SearchIncludeSubCategories}");
                sb.AppendLine($"SearchManufacturerId:{exportCondition.SearchManufacturerId}");
                sb.AppendLine($"SearchStoreId:{exportCondition.SearchStoreId}");
                sb.AppendLine($"SearchVendorId:{exportCondition.SearchVendorId}");
                sb.AppendLine($"SearchProductTypeId:{exportCondition.SearchProductTypeId}");
                sb.AppendLine($"SearchPublishedId:{exportCondition.SearchPublishedId}");
                sb.AppendLine($"AvailableForSale:{exportCondition.AvailableForSale}");
                sb.AppendLine($"CreatedOnFromUtc:{exportCondition.CreatedOnFromUtc}");
                sb.AppendLine($"CreatedOnToUtc:{exportCondition.CreatedOnToUtc}");
                sb.AppendLine($"CreateHeaderLine:{exportCondition.CreateHeaderLine}");
                sb.AppendLine($"ExportExtraParameters:{exportCondition.ExportExtraParameters}");
                sb.AppendLine($"SearchProductSpecificationId:{exportCondition.SearchProductSpecificationId}");
                sb.AppendLine($"SearchProductSpecificationOptionId:{exportCondition.SearchProductSpecificationOptionId}");
                sb.AppendLine($"ExportProductKey:{exportCondition.ExportProductKey}");
                sb.AppendLine($"ExportPrice:{exportCondition.ExportPrice}");
                sb.AppendLine($"ExportPriceCost:{exportCondition.ExportPriceCost}");
                sb.AppendLine($"ExportOldPrice:{exportCondition.ExportOldPrice}");
                sb.AppendLine($"ExportTierPrices:{exportCondition.ExportTierPrices}");
                sb.AppendLine($"ExportTierPricesFormatId:{exportCondition.ExportTierPricesFormatId}");
                sb.AppendLine($"ExportProductCombinationPrice:{exportCondition.ExportProductCombinationPrice}");
                Log(sb.ToString());
            }

            // A store id that finds no store falls back to the first store returned; the store is
            // used only as the Url prefix in the extra columns.
            var store = _storeService.GetStoreById(exportCondition.SearchStoreId);
            if (store == null)
                store = _storeService.GetAllStores().FirstOrDefault();

            // The selected category id is always in the list, even when it is 0; descendants are
            // added only when sub-categories are requested and the id is positive.
            var categoryIds = new List<int> { exportCondition.SearchCategoryId };
            if (exportCondition.SearchIncludeSubCategories)
            {
                if (exportCondition.SearchCategoryId > 0)
                    categoryIds.AddRange(GetChildCategoryIds(exportCondition.SearchCategoryId, _categoryService));
            }

            // SearchPublishedId 1 keeps only published products and 2 only unpublished ones; any
            // other value leaves published state unfiltered. The check happens per product in the
            // loop below, while the search itself runs with showHidden set.
            bool? overridePublished = null;
            if (exportCondition.SearchPublishedId == 1)
                overridePublished = true;
            else if (exportCondition.SearchPublishedId == 2)
                overridePublished = false;

            int count = 0;


            // Loads every match in one page by using int.MaxValue as the page size; a product type
            // id of 0 or less applies no type filter. Published state, specification, stock and
            // creation dates are not passed to the search and are checked in the loop.
            var products = _productService.SearchProducts(
                storeId: exportCondition.SearchStoreId,
                pageSize: int.MaxValue,
                categoryIds: categoryIds,
                manufacturerId: exportCondition.SearchManufacturerId,
                vendorId: exportCondition.SearchVendorId,
                productType: (exportCondition.SearchProductTypeId <= 0 ? (ProductType?)null : (ProductType)exportCondition.SearchProductTypeId),
                keywords: exportCondition.SearchProductName,
                showHidden: true);

            Log($"Export - Find {products.Count} item(s) with the conditions.");

            // Columns go in a fixed order: key, price, cost, old price, tier columns, then the
            // extra columns; each data row below appends its cells in that same order.
            using (var csvwriter = new CsvFileWriter(stream))
            {
                // Only the key column depends on ExportProductKey. A key outside the four known
                // values adds no key header, and data rows for such a key are also not written
                // because their key value stays empty.
                if (exportCondition.CreateHeaderLine)
                {
                    var headerline = new CsvRow();
                    if ((int) exportCondition.ExportProductKey == (int) ProductKey.Id)
                        headerline.Add("ProductId");
                    else if (exportCondition.ExportProductKey == ProductKey.Sku)
                        headerline.Add("ProductSku");
                    else if (exportCondition.ExportProductKey == ProductKey.Gtin)
                        headerline.Add("ProductGtin");
                    else if (exportCondition.ExportProductKey == ProductKey.ManufacturerPartNumber)
                        headerline.Add("ProductManufacturerPartNumber");

                    if(exportCondition.ExportPrice)
                        headerline.Add("ProductPrice");
                    if(exportCondition.ExportPriceCost)
                        headerline.Add("Product.Fields.Price.Cost");
                    if (exportCondition.ExportOldPrice)
                        headerline.Add("OldPrice");

                    // Format 0 puts every tier into one bracketed column; format 1 writes a row
                    // per tier and needs six columns for quantity, price, role, store and the two
                    // dates.
                    if (exportCondition.ExportTierPrices)
                    {
                        switch (exportCondition.ExportTierPricesFormatId)
                        {
                            case 0:
                                headerline.Add("TierPrices");
                                break;
                            case 1:
                                headerline.Add("QuantityTierPrices");
                                headerline.Add("PriceTierPrices");
                                headerline.Add("RoleTierPrices");
                                headerline.Add("StoreTierPrices");
                                headerline.Add("StartDateTierPrices");
                                headerline.Add("EndDateTierPrices");
                                break;
                        }
                    }

                    // Five extra columns for reference: name, product link, SKU, GTIN and
                    // manufacturer part number.
                    if (exportCondition.ExportExtraParameters)
                    {
                        headerline.Add("ProductName");
                        headerline.Add("Url");
                        headerline.Add("ProductSku");
                        headerline.Add("ProductGtin");
                        headerline.Add("ManufacturerPartNumber");
                    }

                    csvwriter.WriteRow(headerline);
                }

                // Each failed check below ends with continue, which moves on to the next product;
                // a continue inside a switch leaves the whole iteration, not just the switch.
                foreach (var product in products)
                {
                    //Check condition

                    //Check for Published
                    if (overridePublished.HasValue 
                        && overridePublished.Value != product.Published)
                        continue;

                    //Check for Specification
                    if (exportCondition.SearchProductSpecificationId != 0)
                    {
                        // With a specification id set, a product passes if any of its
                        // specification links points at an option of that specification and, when
                        // an option id is also set, at that exact option; option id 0 accepts any
                        // option. Links without a loaded option are passed over.
                        if (!product.ProductSpecificationAttributes.Any())
                            continue;

                        var matchspecificationFound = false;

                        foreach (var productSpecificationAttribute in product.ProductSpecificationAttributes)
                        {
                            if(productSpecificationAttribute==null 
                                || productSpecificationAttribute.SpecificationAttributeOption==null)
                                continue;

                            if (productSpecificationAttribute.SpecificationAttributeOption.SpecificationAttributeId != exportCondition.SearchProductSpecificationId)
                                continue;

                            if (exportCondition.SearchProductSpecificationOptionId == 0 || exportCondition.SearchProductSpecificationOptionId == productSpecificationAttribute.SpecificationAttributeOptionId)
                            {
                                matchspecificationFound = true;
                                break;
                            }
                        }

                        if (!matchspecificationFound)
                            continue;
                    }

                    //Check for Available in stock if Stock management enable
                    if(exportCondition.AvailableForSale)
                    {
                        // Only a product that manages stock and has a total of 0 or less can be
                        // dropped, and then only when backorders are off; the two modes that allow
                        // negative stock break out of the switch and the product stays. Products
                        // that do not manage stock pass this check.
                        if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock &&
                            _productService.GetTotalStockQuantity(product) <= 0)
                        {
                            switch (product.BackorderMode)
                            {
                                case BackorderMode.NoBackorders:
                                    continue;
                                case BackorderMode.AllowQtyBelow0:
                                case BackorderMode.AllowQtyBelow0AndNotifyCustomer:
                                    break;
                            }
                        }
                    }

                    //Check for NotBefore date
                    if (exportCondition.CreatedOnFromUtc.HasValue)
                    {
                        // Both creation bounds are exclusive: a product created exactly at
                        // CreatedOnFromUtc, or exactly at CreatedOnToUtc, is skipped.
                        if (exportCondition.CreatedOnFromUtc.Value >= product.CreatedOnUtc)
                            continue;
                    }

                    //Check for NotAfter date
                    if (exportCondition.CreatedOnToUtc.HasValue)
                    {
                        if (exportCondition.CreatedOnToUtc.Value <= product.CreatedOnUtc)
                            continue;
                    }


                    // Check if any value 
                    var value = "";
                    // The row key is the product id, SKU, GTIN or part number. An empty SKU, GTIN
                    // or part number suppresses the product's own rows, but its attribute
                    // combinations are still considered further down.
                    if ((int) exportCondition.ExportProductKey == (int) ProductKey.Id)
                    {
                        var iValue = product.Id;
                        value = iValue.ToString();
                    }

                    if (exportCondition.ExportProductKey == ProductKey.Sku)
                        value = product.Sku;

                    if (exportCondition.ExportProductKey == ProductKey.Gtin)
                        value = product.Gtin;

                    if (exportCondition.ExportProductKey == ProductKey.ManufacturerPartNumber)
                        value = product.ManufacturerPartNumber;

                    if (!IsNullOrWhiteSpace(value))
                    {
                        // Format 1 writes one row per tier, repeating the key and the chosen base
                        // prices before the tier fields. The product is counted once however many
                        // tier rows it produced, and the continue also skips the combination rows
                        // for this product. A product without tiers falls through to the single
                        // row below.
                        if (exportCondition.ExportTierPrices && exportCondition.ExportTierPricesFormatId == 1 && product.HasTierPrices)
                        {
                            //With tiers prices in several column
                            foreach (var tierPrice in product.TierPrices)
                            {
                                var rowfechtierprice = new CsvRow { value };

                                if(exportCondition.ExportPrice)
                                    rowfechtierprice.Add(product.Price.ToString(CultureInfo.InvariantCulture));
                                if(exportCondition.ExportPriceCost)
                                    rowfechtierprice.Add(product.ProductCost.ToString(CultureInfo.InvariantCulture));
                                if (exportCondition.ExportOldPrice)
                                    rowfechtierprice.Add(product.OldPrice.ToString(CultureInfo.InvariantCulture));

                                // A tier without a role is written as role 0, which the tier
                                // parsers turn back into null.
                                rowfechtierprice.Add(tierPrice.Quantity.ToString());
                                rowfechtierprice.Add(tierPrice.Price.ToString(CultureInfo.InvariantCulture));
                                rowfechtierprice.Add($"{tierPrice.CustomerRoleId.GetValueOrDefault()}");
                                rowfechtierprice.Add($"{tierPrice.StoreId}");
                                rowfechtierprice.Add($"{GetFormattedDateTimeValueOrEmpty(tierPrice.StartDateTimeUtc,"d/M/yyyy")}");
                                rowfechtierprice.Add($"{GetFormattedDateTimeValueOrEmpty(tierPrice.EndDateTimeUtc, "d/M/yyyy")}");
                                if (exportCondition.ExportExtraParameters)
                                {
                                    rowfechtierprice.Add((product.Name ?? "").Replace(',',' '));
                                    // The store Url is used as it is and the page path appended
                                    // directly, so its trailing slash decides how the two join.
                                    rowfechtierprice.Add($"{store.Url}ProductDetails.aspx?ProductId={product.Id}");
                                }

                                csvwriter.WriteRow(rowfechtierprice);
                            }

                            count++;
                            continue;
                        }

                        // Single-row output, reached when tiers are off, in format 0, or in format
                        // 1 for a product without tiers. Prices use the invariant culture, so the
                        // decimal mark is always a dot whatever the server culture.
                        var row = new CsvRow { value };

                        if(exportCondition.ExportPrice)
                            row.Add(product.Price.ToString(CultureInfo.InvariantCulture));
                        if(exportCondition.ExportPriceCost)
                            row.Add(product.ProductCost.ToString(CultureInfo.InvariantCulture));
                        if (exportCondition.ExportOldPrice)
                            row.Add(product.OldPrice.ToString(CultureInfo.InvariantCulture));

                        if (exportCondition.ExportTierPrices)
                        {
                            // Six blank cells keep the format-1 tier columns in place for a
                            // product with no tiers.
                            if (exportCondition.ExportTierPricesFormatId == 1)
                            {
                                row.Add("");
                                row.Add("");
                                row.Add("");
                                row.Add("");
                                row.Add("");
                                row.Add("");
                            }
                            else
                            {
                                //With tiers prices in one column
                                var sb = new StringBuilder();
                                // Each tier is written as quantity:price:role:store:start:end
                                // followed by a semicolon, all inside brackets, for example
                                // [5:9.50:0:0::;] for a tier without dates; a product without
                                // tiers gets an empty cell. ConvertTierPricesTextToTierPrices
                                // reads this text back.
                                if (product.HasTierPrices && product.TierPrices.Any())
                                {
                                    sb.Append("[");
                                    foreach (var tierPrice in product.TierPrices)
                                    {
                                        var tierprice = tierPrice.Price.ToString(CultureInfo.InvariantCulture);
                                        sb.Append($"{tierPrice.Quantity}:{tierprice}:{tierPrice.CustomerRoleId.GetValueOrDefault()}:{tierPrice.StoreId}:{GetFormattedDateTimeValueOrEmpty(tierPrice.StartDateTimeUtc,"d/M/yyyy")}:{GetFormattedDateTimeValueOrEmpty(tierPrice.EndDateTimeUtc, "d/M/yyyy")};");
                                    }
                                    sb.Append("]");
                                }
                                row.Add(sb.ToString());
                            }
                        }

                        // Name, SKU, GTIN and part number have commas replaced with spaces and are
                        // trimmed; a null value becomes an empty cell.
                        if (exportCondition.ExportExtraParameters)
                        {
                            row.Add((product.Name ?? "").Replace(',', ' ').Trim());
                            row.Add($"{store.Url}ProductDetails.aspx?ProductId={product.Id}");
                            row.Add((product.Sku ?? "").Replace(',', ' ').Trim());
                            row.Add((product.Gtin ?? "").Replace(',', ' ').Trim());
                            row.Add((product.ManufacturerPartNumber ?? "").Replace(',',' ').Trim());
                        }
                        
                        csvwriter.WriteRow(row);
                        // Counts product rows written; the header row is not counted.
                        count++;
                    }

                    //Product Attribute
                    if (exportCondition.ExportProductCombinationPrice
                        && (int)exportCondition.ExportProductKey != (int)ProductKey.Id)
                    {
                        // Combination rows are produced only for SKU, GTIN or part number keys,
                        // and this block runs even when the product itself produced no row.
                        var productAttributeCombinations = _productAttributeService.GetAllProductAttributeCombinations(product.Id);
                        if (productAttributeCombinations.Any())
                        {
                            foreach (var productAttributeCombination in productAttributeCombinations)
                            {
                                // value is reused for the combination's own key; an empty key
                                // skips that combination only.
                                value = "";
                                if (exportCondition.ExportProductKey == ProductKey.Sku)
                                    value = productAttributeCombination.Sku;

                                if (exportCondition.ExportProductKey == ProductKey.Gtin)
                                    value = productAttributeCombination.Gtin;

                                if (exportCondition.ExportProductKey == ProductKey.ManufacturerPartNumber)
                                    value = productAttributeCombination.ManufacturerPartNumber;

                                if (!IsNullOrWhiteSpace(value))
                                {
                                    var rowcombination = new CsvRow { value };

                                    // When prices are exported, a combination without an
                                    // overridden price is skipped, and the continue moves on to
                                    // the next combination; when prices are not exported, the row
                                    // carries no price at all.
                                    if (exportCondition.ExportPrice)
                                    {
                                        if (!productAttributeCombination.OverriddenPrice.HasValue)
                                            continue;

                                        rowcombination.Add(productAttributeCombination.OverriddenPrice.Value.ToString(CultureInfo.InvariantCulture));
                                    }

                                    // Cost and old price cells stay blank for combinations.
                                    if (exportCondition.ExportPriceCost)
                                        rowcombination.Add("");

                                    if (exportCondition.ExportOldPrice)
                                        rowcombination.Add("");

                                    // Blank tier cells: six in format 1, one otherwise.
                                    if (exportCondition.ExportTierPrices)
                                        rowcombination.AddRange(Enumerable.Repeat("", exportCondition.ExportTierPricesFormatId == 1 ? 6 : 1));

                                    // Name and link come from the parent product, not the
                                    // combination.
                                    if (exportCondition.ExportExtraParameters)
                                    {
                                        rowcombination.Add((product.Name ?? "").Replace(',', ' '));
                                        rowcombination.Add($"{store.Url}ProductDetails.aspx?ProductId={product.Id}");
                                    }

                                    csvwriter.WriteRow(rowcombination);
                                    count++;
                                }
                            }
                        }
                    }
                }
            }

            Log($"Export - {count} row(s) exported.");

            // The count covers single product rows, combination rows, and one per product that
            // used format-1 tier rows.
            return count;
        }

        /// <summary>
        /// Import product
        /// </summary>
        /// <param name="importFileData">Data read the file stream, file content data</param>
        /// <param name="importCondition">Import condition</param>
        /// <returns>Number of changed product</returns>
        public virtual int ImportPrice(string importFileData, ImportCondition importCondition)
        {
            // Blank input or a null condition returns 0 before the task report is reset.
            if (IsNullOrWhiteSpace(importFileData))
                return 0;

            if (importCondition==null)
                return 0;

            TaskReport.NameThread = "Import product selling price";
            TaskReport.ItemTotal = 0;
            TaskReport.ItemUpdated = 0;
            if (_isShowDebugInfo)
                Log($"Import - conditions :[Key={importCondition.ImportProductKey},UpdatePrice={importCondition.UpdatePrice},UpdateOldPrice={importCondition.UpdateOldPrice},UpdateProductCost={importCondition.UpdateProductCost},UpdateAvailablilityDate={false},UpdateTiersPrice={importCondition.UpdateTiersPrice},AdvancedUpdating={importCondition.AdvancedUpdating},ImportToPriceKey={importCondition.ImportToPriceKey},ImportToTierQuantity={importCondition.ImportToTierQuantity},ImportToTierStoreId={importCondition.ImportToTierStoreId},ImportToTierCustomerRoleId={importCondition.ImportToTierCustomerRoleId},ImportFromPriceKey={importCondition.ImportFromPriceKey},ImportFromTierQuantity={importCondition.ImportFromTierQuantity},UsePercentage={importCondition.UsePercentage},PricePercentage={importCondition.PricePercentage},RoundingXNumberOfDigits={importCondition.RoundingXNumberOfDigits},AddInThe99Cents={importCondition.AddInThe99Cents},SkipHeaderLine={importCondition.SkipHeaderLine},RemoveOldTierPrices={importCondition.RemoveOldTierPrices}]");
            
            var priceRecords = new List<PriceRecord>();

            // The text is encoded as UTF-8 into a memory stream for the CSV reader, and every row
            // becomes a PriceRecord before any product is looked up or changed.
            using (var reader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes(importFileData))))
            {
                // The same CsvRow instance is handed to every ReadRow call.
                var row = new CsvRow();
                var rowNumber = 0;
                decimal price = 0;
                while (reader.ReadRow(row))
                {
                    rowNumber++;
                    // Row 1 is dropped only when SkipHeaderLine is set; otherwise it goes through
                    // the same parsing as data.
                    if (rowNumber == 1 && importCondition.SkipHeaderLine)
                    {
                        //skip header line
                        continue;
                    }

                    // A blank key becomes an empty string and other keys are trimmed; the record
                    // is still built from the other columns.
                    var record = new PriceRecord
                    {
                        ProductKey = IsNullOrWhiteSpace(row[0]) ? "" : row[0].Trim()
                    };
                    
                    // More than five columns is taken as the advanced layout, which shifts every
                    // value column right by three. With five columns the price is read from column
                    // 1, cost from 2, old price from 3 and tiers from 4; with eight columns they
                    // come from 4, 5, 6 and 7.
                    var charadd = 0;
                    if (row.Count>5)
                    {
                        //it's advanced
                        charadd = 3;
                    }


                    // Each field selected for update must parse as an invariant-culture decimal,
                    // or the whole row is dropped and never becomes a record.
                    if (importCondition.UpdatePrice)
                    {
                        if (!decimal.TryParse(row[1 + charadd], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                            continue;
                    }

                    record.Price = price;

                    if(importCondition.UpdateProductCost)
                    {
                        if (!decimal.TryParse(row[2 + charadd], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                            continue;
                    }

                    record.ProductCost = price;

                    if (importCondition.UpdateOldPrice)
                    {
                        if (!decimal.TryParse(row[3 + charadd], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                            continue;
                    }

                    record.OldPrice = price;

                    // Tiers are read only when exactly five columns remain after the shift: a
                    // five-column row or an eight-column row. Six- and seven-column rows carry no
                    // tiers, and rows with other counts carry none either.
                    if (importCondition.UpdateTiersPrice && (row.Count-charadd)==5)
                    {
                        record.TierPrices = ConvertTierPricesTextToTierPrices(row[4+charadd]);
                    }

                    priceRecords.Add(record);
                }
            }

            if (_isShowDebugInfo)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Import - {priceRecords.Count()} record(s) read on file");
                foreach (var rec in priceRecords)
                {
                    sb.AppendLine($"Import - Key:{rec.ProductKey},Price:{rec.Price},ProductCost:{rec.ProductCost},OldPrice:{rec.OldPrice}");
                    foreach (PriceRecord.TierPrice tier in rec.TierPrices)
                    {
                        sb.AppendLine($"Import - Tier Qty:{tier.Quantity},Role:{tier.CustomerRoleId},Price:{tier.Price},Store:{tier.StoreId},StartDateTime:{tier.StartDateTimeUtc},EndDateTime:{tier.EndDateTimeUtc}");
                    }
                }
                Log(sb.ToString());
            }
                

            Product product = null;
            // ItemTotal is the number of parsed records, including those whose key later matches
            // nothing.
            TaskReport.ItemTotal = priceRecords.Count;

            Log($"Import - {priceRecords.Count} record(s), start updating...");

            // Records are handled in file order, and a key that appears twice is applied twice, so
            // for plain fields the later row decides the stored value.
            foreach (var row in priceRecords)
            {
                product = null;


                // An id key must parse to a non-zero integer. SKU goes through the catalog
                // service, while GTIN and part number take the first non-deleted product from the
                // repository; a blank key skips those three lookups.
                if ((int)importCondition.ImportProductKey == (int)ProductKey.Id)
                {
                    int productId = 0;
                    if (!int.TryParse(row.ProductKey,out productId))
                        continue;

                    if (productId == 0)
                        continue;

                    product = _productService.GetProductById(productId);
                }

                if (importCondition.ImportProductKey == ProductKey.Sku && !IsNullOrWhiteSpace(row.ProductKey))
                    product = _productService.GetProductBySku(row.ProductKey);

                if (importCondition.ImportProductKey == ProductKey.Gtin && !IsNullOrWhiteSpace(row.ProductKey))
                {                       
                    product = _productRepository.Table.FirstOrDefault(p => p.Gtin == row.ProductKey && !p.Deleted);
                }

                if (importCondition.ImportProductKey == ProductKey.ManufacturerPartNumber && !IsNullOrWhiteSpace(row.ProductKey))
                {
                    product = _productRepository.Table.FirstOrDefault(p =>
                        p.ManufacturerPartNumber == row.ProductKey && !p.Deleted);
                }

                // With no product found, the key is tried against attribute combinations, but
                // never for id keys. A matched combination gets only its overridden price, and
                // only when UpdatePrice is set; cost, old price and tiers are not applied to
                // combinations. A failed update is logged and not counted.
                if (product == null)
                {
                    ProductAttributeCombination productAttributeCombination = null;
                    if ((int)importCondition.ImportProductKey != (int)ProductKey.Id)
                    {
                        if (importCondition.ImportProductKey == ProductKey.Sku)
                            productAttributeCombination = _productAttributeService.GetProductAttributeCombinationBySku(row.ProductKey);

                        if (importCondition.ImportProductKey == ProductKey.Gtin)
                            productAttributeCombination=_productAttributeCombinationRepository.Table.FirstOrDefault(a=>a.Gtin==row.ProductKey);

                        if (importCondition.ImportProductKey == ProductKey.ManufacturerPartNumber)
                            productAttributeCombination = _productAttributeCombinationRepository.Table.FirstOrDefault(a => a.ManufacturerPartNumber == row.ProductKey);
                    }

                    if (productAttributeCombination != null)
                    {
                        Log($"Import - AttributeCombination identifier {productAttributeCombination.Id} match import product key.");
                        if (importCondition.UpdatePrice)
                        {
                            productAttributeCombination.OverriddenPrice = row.Price;
                            try
                            {
                                _productAttributeService.UpdateProductAttributeCombination(productAttributeCombination);
                                TaskReport.ItemUpdated++;
                            }
                            catch (Exception e)
                            {
                                Log($"Import - {e.Message} Inner : {e.InnerException}");
                            }
                        }
                    }

                    // A record that matched a combination or nothing at all ends here and never
                    // reaches the product steps.
                    continue;
                }

                Log($"Import - Product identifier {product.Id},Name:{product.Name}");

                // save gates the final product write; tier inserts and updates go through the
                // service on their own as they happen.
                var save = false;

                // Advanced mode reads one source value from the record, transforms it, and writes
                // it into one target field; the UpdatePrice, UpdateProductCost, UpdateOldPrice and
                // UpdateTiersPrice flags play no part in this write, only in which columns were
                // parsed.
                if (importCondition.AdvancedUpdating)
                {
                    decimal sourceprice = 0;
                    switch (importCondition.ImportFromPriceKey)
                    {
                        case PriceKey.Price:
                            sourceprice = row.Price;
                            break;

                        case PriceKey.OldPrice:
                            sourceprice = row.OldPrice;
                            break;

                        case PriceKey.ProductCost:
                            sourceprice = row.ProductCost;
                            break;

                        case PriceKey.TiersPrice:
                            // The record's tier with quantity ImportFromTierQuantity is used
                            // whatever its role and store. When there is none, the continue skips
                            // this record entirely, so it is neither saved nor counted.
                            var sourcetierprice = row.TierPrices.FirstOrDefault(p => p.Quantity == importCondition.ImportFromTierQuantity);
                            if (sourcetierprice == null)
                                continue;

                            sourceprice = sourcetierprice.Price;
                            break;
                    }

                    // Writing the source into PriceAmount makes the fixed-price branch return the
                    // source itself. Source 40.00 with UsePercentage off and AddInThe99Cents on
                    // gives 39.99; with UsePercentage on and PricePercentage 25 it gives 30.00.
                    // This changes the caller's condition object.
                    importCondition.PriceAmount = sourceprice;
                    decimal targetprice = CalculateUpdatedPrice(sourceprice, importCondition);

                    // Plain target fields are written, and the product saved, only when the value
                    // actually changes.
                    switch (importCondition.ImportToPriceKey)
                    {
                        case PriceKey.Price:
                            if (product.Price != targetprice)
                            {
                                product.Price = targetprice;
                                save = true;
                            }
                            break;

                        case PriceKey.OldPrice:
                            if (product.OldPrice != targetprice)
                            {
                                product.OldPrice = targetprice;
                                save = true;
                            }
                            break;

                        case PriceKey.ProductCost:
                            if (product.ProductCost != targetprice)
                            {
                                product.ProductCost = targetprice;
                                save = true;
                            }
                            break;

                        case PriceKey.TiersPrice:
                            // The target tier matches on quantity, store id and role id, with a
                            // missing role compared as 0; dates are ignored. A new tier gets no
                            // dates, and a role of 0 or below is stored as null, which this
                            // comparison finds again on the next run.
                            TierPrice tierPrice = null;
                            if (product.HasTierPrices)
                            {
                                tierPrice = product.TierPrices.FirstOrDefault(p =>
                                    p.Quantity == importCondition.ImportToTierQuantity 
                                    && p.StoreId == importCondition.ImportToTierStoreId 
                                    && p.CustomerRoleId.GetValueOrDefault() == importCondition.ImportToTierCustomerRoleId
                                    );
                            }

                            if (tierPrice == null)
                            {
                                tierPrice = new TierPrice
                                {
                                    Quantity = importCondition.ImportToTierQuantity,
                                    Price = targetprice,
                                    ProductId = product.Id,
                                    StoreId = importCondition.ImportToTierStoreId,
                                    CustomerRoleId = (importCondition.ImportToTierCustomerRoleId <= 0 ? (int?)null : importCondition.ImportToTierCustomerRoleId),
                                    StartDateTimeUtc = null,
                                    EndDateTimeUtc = null
                                };
                                _productService.InsertTierPrice(tierPrice);
                                product.HasTierPrices = true;
                                save = true;
                            }
                            else
                            {
                                // An existing tier is updated only when its price changes; this
                                // does not set save, so the product row itself is not written for
                                // it.
                                if (tierPrice.Price != targetprice)
                                {
                                    tierPrice.Price = targetprice;
                                    _productService.UpdateTierPrice(tierPrice);
                                }
                            }

                            break;
                    }

                    Log($"Import - Source price value {sourceprice} - after update {targetprice}");
                }
                else
                {
                    // Simple mode copies each selected field from the record when it differs from
                    // the product.
                    if (importCondition.UpdatePrice && product.Price != row.Price)
                    {
                        product.Price = row.Price;
                        save = true;
                    }

                    if (importCondition.UpdateProductCost && product.ProductCost != row.ProductCost)
                    {
                        product.ProductCost = row.ProductCost;
                        save = true;
                    }

                    if (importCondition.UpdateOldPrice && product.OldPrice != row.OldPrice)
                    {
                        product.OldPrice = row.OldPrice;
                        save = true;
                    }

                    if (importCondition.UpdateTiersPrice)
                    {
                        // With RemoveOldTierPrices, all current tiers are deleted first; ToList
                        // takes a copy so the loop does not enumerate the collection it deletes
                        // from.
                        if (importCondition.RemoveOldTierPrices)
                        {
                            //Remove first and add new one from the file
                            foreach (var tierPrice in product.TierPrices.ToList())
                            {
                                _productService.DeleteTierPrice(tierPrice);
                                save = true;
                            }
                        }

                        // When nothing else changed, the product is saved only if the record
                        // brought at least one tier.
                        if (!save)
                            save = row.TierPrices.Any();

                        // A file tier updates the price of a current tier that matches on
                        // quantity, role, store and both dates; any difference, even in one date,
                        // inserts a new tier instead. Roles compare as nullable, so a file role of
                        // 0, already null after parsing, matches a tier with no role.
                        foreach (var tp in row.TierPrices)
                        {
                            var tierPrice = product.TierPrices.FirstOrDefault(t => t.Quantity == tp.Quantity
                                                                                   && t.CustomerRoleId == tp.CustomerRoleId
                                                                                   && t.StoreId == tp.StoreId
                                                                                   && t.StartDateTimeUtc == tp.StartDateTimeUtc
                                                                                   && t.EndDateTimeUtc == tp.EndDateTimeUtc
                                );
                            if (tierPrice == null)
                            {
                                tierPrice = new TierPrice()
                                {
                                    Quantity = tp.Quantity,
                                    Price = tp.Price,
                                    ProductId = product.Id,
                                    StoreId = tp.StoreId,
                                    CustomerRoleId = tp.CustomerRoleId,
                                    StartDateTimeUtc = tp.StartDateTimeUtc,
                                    EndDateTimeUtc = tp.EndDateTimeUtc
                                };
                                _productService.InsertTierPrice(tierPrice);
                            }
                            else
                            {
                                tierPrice.Price = tp.Price;
                                _productService.UpdateTierPrice(tierPrice);
                            }
                        }

                        // HasTierPrices is recomputed from the product's tier collection after the
                        // deletes and inserts.
                        product.HasTierPrices = product.TierPrices.Any();
                    }
                }
                

                // The timestamp moves only for saved products, so a tier-only price change in
                // advanced mode leaves it unchanged.
                if (save)
                {               
                    //always set UpdateOnUtc so we can export delta after a import
                    product.UpdatedOnUtc = DateTime.UtcNow;
                    _productService.UpdateProduct(product);
                }
               
                // Every record that reached a product is counted, changed or not; records left
                // earlier through continue are not counted.
                TaskReport.ItemUpdated++;
            }

            Log($"Import - {TaskReport.ItemUpdated} record(s) updated.");
            // The static cache is cleared once for the whole run, and only when the count is
            // positive; the manager is resolved from EngineContext at this point.
            if (TaskReport.ItemUpdated > 0)
            {
                var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
                cacheManager.Clear();
            }

            return TaskReport.ItemUpdated;
        }

        /// <summary>
        /// Import simple product file
        /// </summary>
        /// <param name="importFileData">Data read the file stream, file content data</param>
        /// <param name="importCondition">Import condition</param>
        /// <returns>Number of changed product</returns>
        public virtual int SimpleImportPrice(string importFileData, SimpleImportCondition importCondition)
        {
            // Blank input or a null condition returns 0 without touching the task report.
            if (IsNullOrWhiteSpace(importFileData))
                return 0;

            if (importCondition == null)
                return 0;

            TaskReport.NameThread = "Import simple product selling price";
            TaskReport.ItemTotal = 0;
            TaskReport.ItemUpdated = 0;
            if (_isShowDebugInfo)
                Log($"Simple import - conditions :[Key={importCondition.ImportProductKey},PriceKey={importCondition.ImportPriceKey},SkipHeaderLine={importCondition.SkipHeaderLine},RemoveOldTierPrices={importCondition.RemoveOldTierPrices}]");

            // Records are grouped by the first column exactly as written, with no trimming and
            // case-sensitive comparison, so keys differing only in spaces or case stay separate.
            var priceRecords = new Dictionary<string, SimplePrice>();

            using (var reader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes(importFileData))))
            {
                var rowNumber = 0;
                var row = new CsvRow();
                var key = "";
                decimal price;
                while (reader.ReadRow(row))
                {
                    rowNumber++;
                    if (rowNumber == 1 && importCondition.SkipHeaderLine)
                    {
                        //skip header line
                        continue;
                    }

                    // Rows with fewer than two columns or a blank key are dropped.
                    if (row.Count < 2)
                        continue;

                    key = row[0];
                    if(IsNullOrWhiteSpace(key))
                        continue;

                    // For plain fields only column 1 is read; a later row with the same key
                    // replaces the earlier price.
                    if (importCondition.ImportPriceKey != PriceKey.TiersPrice)
                    {
                        if (!decimal.TryParse(row[1], NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                            continue;

                        var record = new SimplePrice() { Price = price };
                        if (priceRecords.ContainsKey(key))
                            priceRecords[key] = record;
                        else
                            priceRecords.Add(key, record);
                    }
                    else
                    {
                        // In tier mode, rows for one key add tiers to the same record; a blank
                        // column 1 skips that row.
                        if (IsNullOrWhiteSpace(row[1]))
                            continue;

                        SimplePrice record;
                        if (priceRecords.ContainsKey(key))
                        {
                            record = priceRecords[key];
                        }
                        else
                        {
                            record = new SimplePrice();
                            priceRecords.Add(key, record);
                        }


                        // A two-column row holds a whole bracketed tier list, parsed by
                        // ConvertTierPricesTextToTierPrices and copied tier by tier into the
                        // record.
                        if (row.Count == 2)
                        {
                            var tierPrices = ConvertTierPricesTextToTierPrices(row[1]);
                            foreach (var tierPrice in tierPrices)
                            {
                                record.TierPrices.Add(new SimplePrice.TierPrice
                                {
                                    Price = tierPrice.Price,
                                    Quantity = tierPrice.Quantity,
                                    CustomerRoleId = tierPrice.CustomerRoleId,
                                    StoreId = tierPrice.StoreId,
                                    StartDateTimeUtc = tierPrice.StartDateTimeUtc,
                                    EndDateTimeUtc = tierPrice.EndDateTimeUtc
                                });
                            }
                            continue;
                        }

                        //Quantity:Price:CustomerRoleIdOrSystemName:StoreId:StartDate:EndDate
                        var qty = 0;
                        // Longer rows describe one tier by column: 1 price, 2 quantity, 3 role id
                        // or role system name, 4 store id, 5 start date, 6 end date.
                        // SKU1,8.50,10,3,1 gives quantity 10 at 8.50 for role 3 in store 1.
                        int? roleId = null;
                        var store = 0;
                        DateTime? startdate = null, enddate = null;

                        // The row is dropped unless column 1 parses as a decimal and column 2 as
                        // an integer, both in the invariant culture; unlike the bracketed form, a
                        // quantity of 0 is kept.
                        if (decimal.TryParse(row[1], NumberStyles.Number, CultureInfo.InvariantCulture, out price) && Int32.TryParse(row[2], NumberStyles.Number, CultureInfo.InvariantCulture, out qty))
                        {                          

                            if (row.Count > 3)
                            {
                                int roleid;                              
                                // A numeric value is taken as a role id; other non-blank text is
                                // looked up as a role system name. An id of 0 and a name that
                                // finds no role both end as null.
                                if(Int32.TryParse(row[3], NumberStyles.Number, CultureInfo.InvariantCulture,out roleid))
                                    roleId = roleid;
                                else if (!string.IsNullOrWhiteSpace(row[3]))
                                {
                                    roleId = _customerService.GetCustomerRoleBySystemName(row[3])?.Id ?? null;
                                }

                                var testSentRoleId = roleId ?? 0;
                                if (testSentRoleId == 0)
                                    roleId = null;
                            }

                            if (row.Count > 4)
                            {
                                var storeid = 0;
                                // An unparsable store id leaves store 0.
                                if (Int32.TryParse(row[4], NumberStyles.Number, CultureInfo.InvariantCulture, out storeid))
                                    store = storeid;
                            }
                            
                            // Dates use the same day-first patterns as the bracketed parser;
                            // unmatched text leaves the date null.
                            if (row.Count > 5)
                            {
                                //date format can be anything
                                string[] patterns =
                                {
                                        "d/M/yyyy", "d-M-yyyy", "d.M.yyyy",
                                        "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy",
                                        "dd/MM/yy", "dd-MM-yy", "dd.MM.yy",
                                    };

                                DateTime date;
                                if (DateTime.TryParseExact(row[5], patterns, CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out date))
                                    startdate = date;

                                if (row.Count > 6 && DateTime.TryParseExact(row[6], patterns,
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                    enddate = date;
                            }

                            record.TierPrices.Add(new SimplePrice.TierPrice()
                            {
                                Price = price,
                                Quantity = qty,
                                CustomerRoleId = roleId,
                                StoreId = store,
                                StartDateTimeUtc = startdate,
                                EndDateTimeUtc = enddate
                            });
                        }
                    }
                }
            }

            if (_isShowDebugInfo)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"SimpleImport - {priceRecords.Count()} record(s) read on file");
                foreach (var kvp in priceRecords)
                {
                    sb.AppendLine($"SimpleImport - Key: {kvp.Key} , Price Value: {kvp.Value.Price}");
                    foreach (var tier in kvp.Value.TierPrices)
                    {
                        sb.AppendLine($"SimpleImport - Tier quantity {tier.Quantity} - Price {tier.Price} - Role {tier.CustomerRoleId} - Store {tier.StoreId} - From {tier.StartDateTimeUtc} - To {tier.EndDateTimeUtc}");
                    }
                }                       
                Log(sb.ToString());
            }
               
            Product product = null;
            bool save = false;

            // ItemTotal counts distinct keys, not file rows.
            TaskReport.ItemTotal = priceRecords.Count;
            Log("Simple import - start updating...");

            foreach (var row in priceRecords)
            {
                // This dump prints Quantity and CustomerRoleId of the record itself, which the
                // tier rows do not fill.
                if (_isShowDebugInfo)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"Simple import - Product key : {row.Key}");
                    sb.AppendLine($"Simple import - Value : {row.Value.Price}");
                    sb.AppendLine($"Simple import - Quantity : {row.Value.Quantity}");
                    sb.AppendLine($"Simple import - Role Id : {row.Value.CustomerRoleId}");
                    Log(sb.ToString());
                }

                product = null;

                // Lookup works as in ImportPrice, but keys are used untrimmed and the SKU, GTIN
                // and part number lookups have no blank check; blank keys never reach here since
                // reading dropped them.
                if ((int)importCondition.ImportProductKey == (int)ProductKey.Id)
                {
                    int productId = 0;
                    if (!int.TryParse(row.Key, out productId))
                        continue;

                    if (productId == 0)
                        continue;

                    product = _productService.GetProductById(productId);
                }

                if (importCondition.ImportProductKey == ProductKey.Sku)
                {
                    product = _productService.GetProductBySku(row.Key);
                }

                if (importCondition.ImportProductKey == ProductKey.Gtin)
                {
                    product = _productRepository.Table.FirstOrDefault(p => p.Gtin == row.Key && !p.Deleted);
                }

                if (importCondition.ImportProductKey == ProductKey.ManufacturerPartNumber)
                {
                    product = _productRepository.Table.FirstOrDefault(p => p.ManufacturerPartNumber == row.Key && !p.Deleted);
                }

                // Unmatched keys fall back to attribute combinations as in ImportPrice; only a
                // Price import changes a combination, using the record's Price, and other price
                // kinds leave it alone.
                if (product == null)
                {
                    Log($"Simple import - Product with key {row.Key} not found and value {row.Value}.");

                    ProductAttributeCombination productAttributeCombination = null;
                    if ((int)importCondition.ImportProductKey != (int)ProductKey.Id)
                    {
                        if (importCondition.ImportProductKey == ProductKey.Sku)
                            productAttributeCombination = _productAttributeService.GetProductAttributeCombinationBySku(row.Key);

                        if (importCondition.ImportProductKey == ProductKey.Gtin)
                            productAttributeCombination = _productAttributeCombinationRepository.Table.FirstOrDefault(a => a.Gtin == row.Key);

                        if (importCondition.ImportProductKey == ProductKey.ManufacturerPartNumber)
                            productAttributeCombination = _productAttributeCombinationRepository.Table.FirstOrDefault(a => a.ManufacturerPartNumber == row.Key);
                    }

                    if (productAttributeCombination != null)
                    {
                        Log($"Simple import - AttributeCombination identifier {productAttributeCombination.Id} match import product key.");
                        if (importCondition.ImportPriceKey == PriceKey.Price)
                        {
                            productAttributeCombination.OverriddenPrice = row.Value.Price;
                            try
                            {
                                _productAttributeService.UpdateProductAttributeCombination(productAttributeCombination);
                                TaskReport.ItemUpdated++;
                            }
                            catch (Exception e)
                            {
                                Log($"Simple import - {e.Message} Inner : {e.InnerException}");
                            }
                        }
                    }

                    continue;
                }

                Log($"Simple import - Product identifier {product.Id},Sku:{product.Sku},Name:{product.Name}");

                // save is reset for each record.
                save = false;

                // Only the field chosen by ImportPriceKey is written, and only when its value
                // differs.
                if (importCondition.ImportPriceKey == PriceKey.Price)
                {
                    if (product.Price != row.Value.Price)
                    {
                        save = true;
                        product.Price = row.Value.Price;
                    }                      
                }

                if (importCondition.ImportPriceKey == PriceKey.ProductCost)
                {
                    if (product.ProductCost != row.Value.Price)
                    {
                        save = true;
                        product.ProductCost = row.Value.Price;
                    }
                }

                if (importCondition.ImportPriceKey == PriceKey.OldPrice)
                {
                    if (importCondition.ImportPriceKey == PriceKey.OldPrice && product.OldPrice != row.Value.Price)
                    {
                        save = true;
                        product.OldPrice = row.Value.Price;
                    }
                }

                if (importCondition.ImportPriceKey == PriceKey.TiersPrice)
                {
                    Log($"Simple import - tier prices , product identifier {product.Id}");
                    try
                    {
                        // Old tiers are deleted only when the product already has tiers and
                        // RemoveOldTierPrices is set; file tiers then update matching tiers, on
                        // quantity, role, store and dates, or are inserted.
                        if (product.HasTierPrices && importCondition.RemoveOldTierPrices)
                        {
                            //remove
                            foreach (var deletedtierprice in product.TierPrices.ToList())
                            {
                                _productService.DeleteTierPrice(deletedtierprice);
                            }
                        }

                        foreach (Domain.SimplePrice.TierPrice tp in row.Value.TierPrices)
                        {
                            var tierPrice = product.TierPrices.FirstOrDefault(t => t.Quantity == tp.Quantity
                                                                                   && t.CustomerRoleId == tp.CustomerRoleId
                                                                                   && t.StoreId == tp.StoreId
                                                                                   && t.StartDateTimeUtc == tp.StartDateTimeUtc
                                                                                   && t.EndDateTimeUtc == tp.EndDateTimeUtc
                            );
                            if (tierPrice == null)
                            {
                                tierPrice = new TierPrice()
                                {
                                    Quantity = tp.Quantity,
                                    Price = tp.Price,
                                    ProductId = product.Id,
                                    StoreId = tp.StoreId,
                                    CustomerRoleId = tp.CustomerRoleId,
                                    StartDateTimeUtc = tp.StartDateTimeUtc,
                                    EndDateTimeUtc = tp.EndDateTimeUtc
                                };
                                _productService.InsertTierPrice(tierPrice);
                            }
                            else
                            {
                                tierPrice.Price = tp.Price;
                                _productService.UpdateTierPrice(tierPrice);
                            }
                        }

                        product.HasTierPrices = product.TierPrices.Any();
                        // Tier mode saves the product once the tier loop completes, even when no
                        // tier price changed. An exception before this line leaves save false, so
                        // the product is not saved.
                        save = true;
                    }
                    catch (Exception e)
                    {
                        Log($"Simple import - {e.Message} Inner : {e.InnerException}");
                    }
                }

                // Only a successful UpdateProduct is counted, so unchanged products do not count
                // here; UpdatedOnUtc is not set in this method.
                if (save)
                {
                    try
                    {
                        _productService.UpdateProduct(product);
                        TaskReport.ItemUpdated++;
                    }
                    catch (Exception e)
                    {
                        Log($"Simple import - {e.Message} Inner : {e.InnerException}");
                    }
                }
               
            }

            Log($"Simple import - {TaskReport.ItemUpdated} record(s) updated.");

            // As in ImportPrice, the static cache is cleared once, only when something was
            // counted.
            if(TaskReport.ItemUpdated>0)
            {
                var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
                cacheManager.Clear();
            }

            return TaskReport.ItemUpdated;
        }

        /// <summary>
        /// Mass update price
        /// </summary>
        /// <param name="massUpdateCondition">Mass updating conditions</param>
        /// <returns>Number of updated products</returns>
        public virtual int UpdatePrice(UpdateCondition massUpdateCondition)
        {
            // The run starts by resetting the static task report; massUpdateCondition must not be
            // null.
            TaskReport.NameThread = "Product selling price bulk update";
            TaskReport.ItemTotal = 0;
            TaskReport.ItemUpdated = 0;

            // Without a separate source, the target is also the source, so the new value is
            // derived from the value it replaces; for tiers the same quantity, store and role pick
            // both the tier read and the tier written.
            if (!massUpdateCondition.AnotherSourcePricing)
            {
                //if update same field so same target, different tier qty needed if same price source
                massUpdateCondition.MassUpdateFromPriceKey = massUpdateCondition.MassUpdateToPriceKey;
                massUpdateCondition.MassUpdateFromTierQuantity = massUpdateCondition.MassUpdateToTierQuantity;
                massUpdateCondition.MassUpdateFromTierStoreId = massUpdateCondition.MassUpdateToTierStoreId;
                massUpdateCondition.MassUpdateFromTierCustomerRoleId = massUpdateCondition.MassUpdateToTierCustomerRoleId;
            }

            //remove store id for search all tier price in the condition or when only one store exist
            var stores = _storeService.GetAllStores();
            // With a single store, tier store ids are set to 0 on both sides, so tiers are matched
            // and created with store 0.
            if (stores.Count() == 1)
            {
                massUpdateCondition.MassUpdateFromTierStoreId = 0;
                massUpdateCondition.MassUpdateToTierStoreId = 0;
            }

            // The builder is created outside the debug check because it is replaced after the
            // search and reused for per-product notes.
            var sb = new StringBuilder();
            if (_isShowDebugInfo)
            {               
                sb.AppendLine("Bulk update for product selling price:");
                sb.AppendLine($"SearchProductName:{massUpdateCondition.SearchProductName}");
                sb.AppendLine($"SearchCategoryId:{massUpdateCondition.SearchCategoryId}");
                sb.AppendLine($"SearchIncludeSubCategories:{massUpdateCondition.SearchIncludeSubCategories}");
                sb.AppendLine($"SearchManufacturerId:{massUpdateCondition.SearchManufacturerId}");
                sb.AppendLine($"SearchStoreId:{massUpdateCondition.SearchStoreId}");
                sb.AppendLine($"SearchVendorId:{massUpdateCondition.SearchVendorId}");
                sb.AppendLine($"SearchProductTypeId:{massUpdateCondition.SearchProductTypeId}");
                sb.AppendLine($"SearchPublishedId:{massUpdateCondition.SearchPublishedId}");
                sb.AppendLine($"AvailableForSale:{massUpdateCondition.AvailableForSale}");
                sb.AppendLine($"CreatedOnFromUtc:{massUpdateCondition.CreatedOnFromUtc}");
                sb.AppendLine($"CreatedOnToUtc:{massUpdateCondition.CreatedOnToUtc}");
                sb.AppendLine($"UsePercentage:{massUpdateCondition.UsePercentage}");
                sb.AppendLine($"PricePercentage:{massUpdateCondition.PricePercentage}");
                sb.AppendLine($"PriceAmount:{massUpdateCondition.PriceAmount}");
                sb.AppendLine($"MassUpdateToPriceKey:{massUpdateCondition.MassUpdateToPriceKey}");
                sb.AppendLine($"MassUpdateToTierQuantity:{massUpdateCondition.MassUpdateToTierQuantity}");
                sb.AppendLine($"MassUpdateToTierStoreId:{massUpdateCondition.MassUpdateToTierStoreId}");
                sb.AppendLine($"MassUpdateToTierCustomerRoleId:{massUpdateCondition.MassUpdateToTierCustomerRoleId}");
                sb.AppendLine($"AnotherSourcePricing:{massUpdateCondition.AnotherSourcePricing}");
                sb.AppendLine($"MassUpdateFromPriceKey:{massUpdateCondition.MassUpdateFromPriceKey}");
                sb.AppendLine($"MassUpdateFromTierQuantity:{massUpdateCondition.MassUpdateFromTierQuantity}");
                sb.AppendLine($"MassUpdateFromTierStoreId:{massUpdateCondition.MassUpdateFromTierStoreId}");
                sb.AppendLine($"MassUpdateFromTierCustomerRoleId:{massUpdateCondition.MassUpdateFromTierCustomerRoleId}");
                sb.AppendLine($"RoundingXNumberOfDigits:{massUpdateCondition.RoundingXNumberOfDigits}");
                sb.AppendLine($"AddInThe99Cents:{massUpdateCondition.AddInThe99Cents}");
                sb.AppendLine($"MassUpdateTierCreateIfNoExists:{massUpdateCondition.MassUpdateTierCreateIfNoExists}");
                sb.AppendLine($"SearchProductSpecificationId:{massUpdateCondition.SearchProductSpecificationId}");
                sb.AppendLine($"SearchProductSpecificationOptionId:{massUpdateCondition.SearchProductSpecificationOptionId}");
                Log(sb.ToString());
            }
                       
            // Category list, published filter and search work as in ExportPrice.
            var categoryIds = new List<int>
            {
                massUpdateCondition.SearchCategoryId
            };
            if (massUpdateCondition.SearchIncludeSubCategories)
            {
                if (massUpdateCondition.SearchCategoryId > 0)
                    categoryIds.AddRange(GetChildCategoryIds(massUpdateCondition.SearchCategoryId,_categoryService));
            }

            bool? overridePublished = null;
            if (massUpdateCondition.SearchPublishedId == 1)
                overridePublished = true;
            else if (massUpdateCondition.SearchPublishedId == 2)
                overridePublished = false;

            var products = _productService.SearchProducts(
                storeId: massUpdateCondition.SearchStoreId,
                pageSize: int.MaxValue,
                categoryIds: categoryIds,
                manufacturerId: massUpdateCondition.SearchManufacturerId,
                vendorId: massUpdateCondition.SearchVendorId,
                productType: (massUpdateCondition.SearchProductTypeId <= 0 ? (ProductType?)null : (ProductType)massUpdateCondition.SearchProductTypeId),
                keywords: massUpdateCondition.SearchProductName,
                showHidden: true);
           
            // ItemTotal is the size of the search result, before any per-product filter.
            TaskReport.ItemTotal = products.Count;
            Log($"{products.Count} products to update.");

            sb = new StringBuilder();
            // The filters match ExportPrice: published state, specification option, stock with
            // backorders, and exclusive creation bounds; each skip is noted in the builder when
            // debugging.
            foreach (var product in products)
            {
                if(_isShowDebugInfo)
                    sb.AppendLine($"Checking product identifier {product.Id}");

                //Check for Published
                if (overridePublished.HasValue
                    && overridePublished.Value != product.Published)
                {
                    if(_isShowDebugInfo)
                    {
                        sb.AppendLine($"------------- Checked for Published failed {product.Published} <> {overridePublished.Value} , product skiped");
                        Log(sb.ToString());
                    }

                    continue;
                }

                //Check for Specification
                if (massUpdateCondition.SearchProductSpecificationId != 0)
                {
                    if (_isShowDebugInfo)
                        sb.AppendLine($"-------------  Checked for specification {massUpdateCondition.SearchProductSpecificationId}");

                    if (!product.ProductSpecificationAttributes.Any())
                    {
                        if (_isShowDebugInfo)
                        {
                            sb.AppendLine("------------- Checked for specification failed, No SpecificationProduct link , product skiped");
                            Log(sb.ToString());
                        }

                        continue;
                    }

                    var matchspecificationFound = false;

                    foreach (var productSpecificationAttribute in product.ProductSpecificationAttributes)
                    {
                        if (productSpecificationAttribute == null 
                            || productSpecificationAttribute.SpecificationAttributeOption == null)
                        {
                            if (_isShowDebugInfo)
                            {
                                sb.AppendLine("------------- Checked for specification, String of specification not found, Error data.");
                                Log(sb.ToString());
                            }

                            continue;
                        }


                        //Check match SpecificationId
                        //If found we need to check to matching option
                        //if not found go for next SpecificationProduct
                        if (productSpecificationAttribute.SpecificationAttributeOption.SpecificationAttributeId !=
                            massUpdateCondition.SearchProductSpecificationId)
                            continue;

                        if (massUpdateCondition.SearchProductSpecificationOptionId == 0
                            || massUpdateCondition.SearchProductSpecificationOptionId == productSpecificationAttribute.SpecificationAttributeOptionId)
                        {
                            matchspecificationFound = true;
                            break;
                        }
                    }

                    if (!matchspecificationFound)
                    {
                        if (_isShowDebugInfo)
                        {
                            sb.AppendLine("------------- Checked failed ,SpecificationId not found for this product.");
                            Log(sb.ToString());
                        }
                        continue;
                    }
                }

                //Check for Available in stock if Stock management enable
                if (massUpdateCondition.AvailableForSale)
                {
                    if (_isShowDebugInfo)
                        sb.AppendLine($"-------------  Checked for AvailableForSale with quantity.");
                    
                    // As in the export, the backorder modes that allow negative stock only note it
                    // and break out of the switch, so the product goes on to the price step.
                    if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock &&
                        _productService.GetTotalStockQuantity(product) <= 0)
                    {
                        switch (product.BackorderMode)
                        {
                            case BackorderMode.NoBackorders:
                                if (_isShowDebugInfo)
                                {
                                    sb.AppendLine("------------- Checked for AvailableForSale with quantity failed , Quantity went lower 0, Back order condition = No Backorders, product skiped");
                                    Log(sb.ToString());
                                }
                                continue;
                            
                            case BackorderMode.AllowQtyBelow0:
                            case BackorderMode.AllowQtyBelow0AndNotifyCustomer:
                                if (_isShowDebugInfo)
                                {
                                    sb.AppendLine("------------- Checked for AvailableForSale with quantity , Quantity went lower than 0, Back order condition allowed Qty below, So price updated");
                                    Log(sb.ToString());
                                }
                                break;
                        }
                    }
                }

                //Check for NotBefore date
                if (massUpdateCondition.CreatedOnFromUtc.HasValue)
                {
                    if (massUpdateCondition.CreatedOnFromUtc.Value >= product.CreatedOnUtc)
                    {
                        if (_isShowDebugInfo)
                        {
                            sb.AppendLine($"------------- Checked by CreatedOnFromUtc {product.CreatedOnUtc} , product skiped");
                            Log(sb.ToString());
                        }
                        continue;
                    }
                }

                //Check for NotAfter date
                if (massUpdateCondition.CreatedOnToUtc.HasValue)
                {
                    if (massUpdateCondition.CreatedOnToUtc.Value <= product.CreatedOnUtc)
                    {
                        if (_isShowDebugInfo)
                        {
                            sb.AppendLine($"------------- Checked by CreatedOnToUtc {product.CreatedOnUtc}, product skiped");
                            Log(sb.ToString());
                        }

                        continue;
                    }
                }

                // The source value comes from the product itself. For a tier source, the tier must
                // match quantity, store and role, with a missing role compared as 0; a product
                // without tiers, or without that tier, is skipped and not counted.
                decimal sourceprice = 0;
                switch (massUpdateCondition.MassUpdateFromPriceKey)
                {
                    case PriceKey.Price:
                        sourceprice = product.Price;
                        break;

                    case PriceKey.OldPrice:
                        sourceprice = product.OldPrice;
                        break;

                    case PriceKey.ProductCost:
                        sourceprice = product.ProductCost;
                        break;

                    case PriceKey.TiersPrice:
                        if (product.HasTierPrices)
                        {
                            var sourcetierprice = product.TierPrices.FirstOrDefault(p =>
                                p.Quantity == massUpdateCondition.MassUpdateFromTierQuantity 
                                && p.StoreId == massUpdateCondition.MassUpdateFromTierStoreId
                                && p.CustomerRoleId.GetValueOrDefault()==massUpdateCondition.MassUpdateFromTierCustomerRoleId
                                );

                            if (sourcetierprice != null)
                            {
                                sourceprice = sourcetierprice.Price;
                            }
                            else
                            {
                                if (_isShowDebugInfo)
                                {
                                    sb.AppendLine($"------------- Source not found in TierPrice");
                                    Log(sb.ToString());
                                }

                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                        break;
                }

                // With a separate source, PriceAmount is overwritten for each product with its own
                // source, so fixed mode copies the source field into the target. Without it,
                // PriceAmount keeps the configured amount, and fixed mode sets every product to
                // that amount. Source OldPrice 50.00 into Price at 20% gives 40.00.
                if (massUpdateCondition.AnotherSourcePricing)
                {
                    massUpdateCondition.PriceAmount = sourceprice;
                }

                var targetprice = CalculateUpdatedPrice(sourceprice, massUpdateCondition);
                if (_isShowDebugInfo)
                {
                    sb.AppendLine("------------- Updating product");
                    Log(sb.ToString());
                }

                var save = false;
                // Plain targets are written and saved unconditionally, even when the value is
                // unchanged, so every product reaching this step gets a new UpdatedOnUtc.
                switch (massUpdateCondition.MassUpdateToPriceKey)
                {
                    case PriceKey.Price:
                        product.Price = targetprice;
                        save = true;
                        break;

                    case PriceKey.OldPrice:
                        product.OldPrice = targetprice;
                        save = true;
                        break;

                    case PriceKey.ProductCost:
                        product.ProductCost = targetprice;
                        save = true;
                        break;

                    // The target tier matches as the source does; a missing tier is created only
                    // when MassUpdateTierCreateIfNoExists is set. Otherwise the product is not
                    // saved but is still counted below.
                    case PriceKey.TiersPrice:
                        TierPrice tierprice = null;
                        if (product.HasTierPrices)
                        {
                            tierprice = product.TierPrices.FirstOrDefault(p =>
                                p.Quantity == massUpdateCondition.MassUpdateToTierQuantity 
                                && p.StoreId == massUpdateCondition.MassUpdateToTierStoreId
                                && p.CustomerRoleId.GetValueOrDefault() == massUpdateCondition.MassUpdateToTierCustomerRoleId
                                );
                        }

                        if (tierprice != null)
                        {
                            if (tierprice.Price != targetprice)
                            {
                                tierprice.Price = targetprice;
                                _productService.UpdateTierPrice(tierprice);
                                save = true;
                            }
                        }
                        else if (massUpdateCondition.MassUpdateTierCreateIfNoExists)
                        {
                            //For this product , we don't have a tier for theses conditions
                            //Create only if configure so in the UI, like that the source product always have tiers and target product not
                            //can exist also

                            _productService.InsertTierPrice(new TierPrice
                            {
                                Quantity = massUpdateCondition.MassUpdateToTierQuantity,
                                Price = targetprice,
                                ProductId = product.Id,
                                StoreId = massUpdateCondition.MassUpdateToTierStoreId,
                                CustomerRoleId = (massUpdateCondition.MassUpdateToTierCustomerRoleId <= 0 ? (int?)null : massUpdateCondition.MassUpdateToTierCustomerRoleId),
                                StartDateTimeUtc = null,
                                EndDateTimeUtc = null
                            });
                            product.HasTierPrices = true;
                            save = true;
                        }
                        break;

                    // Each combination's overridden price is transformed from its own current
                    // value, not from sourceprice, and combinations without an overridden price
                    // are left alone. The product is saved afterwards even when it has no
                    // combinations.
                    case PriceKey.AttributeCombination:
                        Log("------------- PriceKey.AttributeCombination");
                        var combinations = _productAttributeService.GetAllProductAttributeCombinations(product.Id);
                        foreach (var combination in combinations)
                        {
                            //we can have combination without specific tier price
                            if (combination.OverriddenPrice.HasValue)
                            {
                                targetprice = CalculateUpdatedPrice(combination.OverriddenPrice.Value, massUpdateCondition);
                                combination.OverriddenPrice = targetprice;
                                _productAttributeService.UpdateProductAttributeCombination(combination);
                                Log(
                                    $"Updated product identifier {product.Id}, Combination identifier {combination.Id} - Update value from {sourceprice} to {targetprice}");
                            }
                        }
                        save = true;
                        break;

                    case PriceKey.ProductAttribute :
                    {
                        Log("------------- PriceKey.ProductAttribute");
                        // Each attribute value with a positive price adjustment is transformed
                        // from its own adjustment, so 5.00 at 10% becomes 4.50; zero and negative
                        // adjustments stay as they are. The service here is resolved from
                        // EngineContext.
                        var productAttributeService = EngineContext.Current.Resolve<IProductAttributeService>();
                        var attributes = productAttributeService.GetProductAttributeMappingsByProductId(product.Id);
                        foreach (var attribute in attributes)
                        {
                            foreach (var attributeValue in attribute.ProductAttributeValues.ToList())
                            {
                                if (attributeValue.PriceAdjustment > (decimal) 0)
                                {
                                    targetprice = CalculateUpdatedPrice(attributeValue.PriceAdjustment,
                                        massUpdateCondition);
                                    attributeValue.PriceAdjustment = targetprice;
                                    productAttributeService.UpdateProductAttributeValue(attributeValue);
                                    Log(
                                        $"Updated product identifier {product.Id}, AttributeValue identifier {attributeValue.Id} - Update value from {sourceprice} to {targetprice}");
                                }
                            }
                        }

                        save = true;
                        break;
                    }
                }

                if (save)
                {
                    //always set UpdateOnUtc so we can export delta after a mass update
                    product.UpdatedOnUtc = DateTime.UtcNow;
                    _productService.UpdateProduct(product);
                }

                // Counts every product that passed the filters and had a source value, whether or
                // not anything was written.
                TaskReport.ItemUpdated++;
            }

            Log($"Updated {TaskReport.ItemUpdated} items");

            // The static cache is cleared once at the end, only when at least one product was
            // counted.
            if (TaskReport.ItemUpdated > 0)
            {
                var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
                cacheManager.Clear();
            }
                
            Log($"Total updated products : {TaskReport.ItemUpdated}");

            // Returns the same count that was written to the task report.
            return TaskReport.ItemUpdated;
        }

        #endregion
    }
}
