/*
 * A price value with its quantity, customer role and store, plus a list of tier prices.
 */
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class SimplePrice
    {
        public SimplePrice()
        {
            this.TierPrices = new List<TierPrice>();
        }

        public decimal Price { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// This id is a plain int, while the nested TierPrice uses a nullable one.
        /// </summary>
        public int CustomerRoleId { get; set; }
        public int StoreId { get; set; }

        /// <summary>
        /// TierPrices is a public field, not a property. The constructor sets it to an empty list.
        /// </summary>
        public IList<TierPrice> TierPrices;

        public class TierPrice
        {
            public decimal Price { get; set; }
            public int Quantity { get; set; }
            public int? CustomerRoleId { get; set; }
            public int StoreId { get; set; }
            public DateTime? StartDateTimeUtc { get; set; }
            public DateTime? EndDateTimeUtc { get; set; }
        }
    }
}
