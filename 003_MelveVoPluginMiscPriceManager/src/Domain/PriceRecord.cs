/*
 * One product's prices as read from or written to a price file. The product is identified by a key
 * string, and the record holds its tier prices.
 */
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class PriceRecord
    {
        /// <summary>
        /// TierPrices starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public PriceRecord()
        {
            this.TierPrices = new List<TierPrice>();
        }
        public string ProductKey { get; set; }
        public decimal Price { get; set; }
        public decimal ProductCost { get; set; }
        public decimal OldPrice { get; set; }
        public IList<TierPrice> TierPrices { get; set; }

        public class TierPrice
        {
            public int Quantity { get; set; }
            /// <summary>
            /// Nullable here, unlike the store id, so a tier can have no customer role.
            /// </summary>
            public int? CustomerRoleId { get; set; }
            public decimal Price { get; set; }
            public int StoreId { get; set; }
            public DateTime? StartDateTimeUtc { get; set; }
            public DateTime? EndDateTimeUtc { get; set; }
        }
    }
}
