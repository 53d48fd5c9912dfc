/*
 * Options for a price import. They choose the product key that matches lines to products and which
 * prices to update. They also cover the header line and whether old tier prices are removed.
 */
using MelveVo.Plugin.Misc.PriceManager.Core;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class ImportCondition : BaseCondition
    {
        public ProductKey ImportProductKey { get; set; }
        public bool UpdatePrice { get; set; }
        public bool UpdateProductCost { get; set; }
        public bool UpdateOldPrice { get; set; }
        public bool UpdateTiersPrice { get; set; }

        /// <summary>
        /// Advanced updating names a target price, or a specific tier by quantity, store and
        /// customer role.
        /// </summary>
        public bool AdvancedUpdating { get; set; }
        public PriceKey ImportToPriceKey { get; set; }
        public int ImportToTierQuantity { get; set; }
        public int ImportToTierStoreId { get; set; }
        public int ImportToTierCustomerRoleId { get; set; }

        /// <summary>
        /// This is the source price or tier that the target value is taken from.
        /// </summary>
        public PriceKey ImportFromPriceKey { get; set; }
        public int ImportFromTierQuantity { get; set; }

        public bool SkipHeaderLine { get; set; }
        public bool RemoveOldTierPrices { get; set; }
    }
}
