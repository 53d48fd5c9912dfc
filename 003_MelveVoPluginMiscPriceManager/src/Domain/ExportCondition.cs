/*
 * Options for a price export. They choose the product key that identifies each line, the price
 * columns to write, the product search filters, and extra output switches. The class only holds
 * settings and has no behavior. Until they are set, the ints are 0, the flags are false and the
 * dates are null.
 */
using System;
using MelveVo.Plugin.Misc.PriceManager.Core;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class ExportCondition
    {
        public ProductKey ExportProductKey { get; set; }
        public bool ExportPrice { get; set; }
        public bool ExportOldPrice { get; set; }
        public bool ExportPriceCost { get; set; }
        public bool ExportTierPrices { get; set; }
        /// <summary>
        /// Used together with ExportTierPrices to pick how tier prices are laid out.
        /// </summary>
        public int ExportTierPricesFormatId { get; set; }

        public string SearchProductName { get; set; }
        public int SearchCategoryId { get; set; }
        public bool SearchIncludeSubCategories { get; set; }
        public int SearchManufacturerId { get; set; }
        public int SearchStoreId { get; set; }
        public int SearchVendorId { get; set; }
        public int SearchProductTypeId { get; set; }
        public int SearchPublishedId { get; set; }
        public int SearchProductSpecificationId { get; set; }
        public int SearchProductSpecificationOptionId { get; set; }
        public bool AvailableForSale { get; set; }
        /// <summary>
        /// Both creation date bounds are nullable, so either side of the range can be left unset.
        /// </summary>
        public DateTime? CreatedOnFromUtc { get; set; }
        public DateTime? CreatedOnToUtc { get; set; }

        public bool CreateHeaderLine { get; set; }
        public bool ExportExtraParameters { get; set; }
        public bool ExportProductCombinationPrice { get; set; }
    }
}
