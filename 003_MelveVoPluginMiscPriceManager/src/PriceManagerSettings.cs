/*
 * Holds the plugin's stored configuration, which nopCommerce's setting service saves and loads
 * property by property. The import values choose how products are matched, which prices are
 * updated, and which price or tier is read and written. They also cover percentage changes,
 * rounding, 99-cent endings and header lines. The mass-update values carry their own source and
 * target price keys, tier filters, rounding and adjustment options. Any property that Install does
 * not set starts at false or zero.
 */
using MelveVo.Plugin.Misc.PriceManager.Core;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.PriceManager
{
    public class PriceManagerSettings : ISettings
    {
        public bool showDebugInfo { get; set; }

        public string SerialNumber { get; set; }

        public ProductKey ImportProductKey { get; set; }

        public bool UpdatePrice { get; set; }

        public bool UpdateProductCost { get; set; }

        public bool UpdateOldPrice { get; set; }

        public bool UpdateTiersPrice { get; set; }

        public bool AdvancedUpdating { get; set; }

        public PriceKey ImportToPriceKey { get; set; }

        /// <summary>
        /// A tier is selected by quantity together with store id and customer role id. Install sets
        /// only the quantity, so both ids start at zero.
        /// </summary>
        public int ImportToTierQuantity { get; set; }

        public int ImportToTierStoreId { get; set; }

        public int ImportToTierCustomerRoleId { get; set; }

        public PriceKey ImportFromPriceKey { get; set; }

        public int ImportFromTierQuantity { get; set; }

        public bool ImportUsePercentage { get; set; }

        public decimal ImportPricePercentage { get; set; }

        /// <summary>
        /// Import and mass update keep separate rounding, percentage and 99-cent options. Install
        /// sets both digit counts to 2.
        /// </summary>
        public int ImportRoundingXNumberOfDigits { get; set; }

        public bool ImportAddInThe99Cents { get; set; }

        public bool SkipHeaderLine { get; set; }

        public bool SimpleImportSkipHeaderLine { get; set; }

        public bool CreateHeaderLine { get; set; }

        public PriceKey MassUpdateToPriceKey { get; set; }
        public int MassUpdateToTierQuantity { get; set; }

        public int MassUpdateToTierStoreId { get; set; }
        public int MassUpdateToTierCustomerRoleId { get; set; }

        /// <summary>
        /// Install sets this to false. It also gives the MassUpdateFrom price key and tier quantity
        /// the same defaults as their MassUpdateTo counterparts.
        /// </summary>
        public bool AnotherSourcePricing { get; set; }

        public PriceKey MassUpdateFromPriceKey { get; set; }

        public int MassUpdateFromTierStoreId { get; set; }
        public int MassUpdateFromTierCustomerRoleId { get; set; }

        public int MassUpdateFromTierQuantity { get; set; }

        public bool MassUpdateTierCreateIfNoExists { get; set; }

        public int RoundingXNumberOfDigits { get; set; }

        public bool AddInThe99Cents { get; set; }

        public bool UsePercentage { get; set; }

        public decimal PricePercentage { get; set; }

        public decimal PriceAmount { get; set; }
    }
}
