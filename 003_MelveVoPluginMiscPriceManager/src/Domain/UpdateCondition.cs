/*
 * Options for a mass price update over the products that match the search filters. The target is a
 * price key, or a tier given by quantity, store and customer role. A second group of fields names
 * a source price or tier. Until they are set, the ints are 0, the flags are false and the dates
 * are null.
 */
using System;
using MelveVo.Plugin.Misc.PriceManager.Core;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class UpdateCondition : BaseCondition
    {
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
        public DateTime? CreatedOnFromUtc { get; set; }
        public DateTime? CreatedOnToUtc { get; set; }
        
        /// <summary>
        /// These target fields name the price or tier that each matched product gets written to.
        /// </summary>
        public PriceKey MassUpdateToPriceKey { get; set; }
        public int MassUpdateToTierQuantity { get; set; }
        public int MassUpdateToTierStoreId { get; set; }
        public int MassUpdateToTierCustomerRoleId { get; set; }
        /// <summary>
        /// Controls whether a missing target tier is created instead of left absent.
        /// </summary>
        public bool MassUpdateTierCreateIfNoExists { get; set; }

        /// <summary>
        /// Flag for the source group below, which gives the price or tier to read from.
        /// </summary>
        public bool AnotherSourcePricing { get; set; }
        public PriceKey MassUpdateFromPriceKey { get; set; }
        public int MassUpdateFromTierQuantity { get; set; }
        public int MassUpdateFromTierStoreId { get; set; }
        public int MassUpdateFromTierCustomerRoleId { get; set; }
    }
}
