/*
 * Finds the lowest tier price of a product that applies to a single unit for the current store,
 * customer and date, and returns it as a nullable special price.
 */
namespace MelveVo.Plugin.Misc.Stickers.Extensions
{
    using Nop.Core;
    using Nop.Core.Infrastructure;
    using Nop.Services.Catalog;
    using System;
    using System.Linq;

    public static class ProductExtensions
    {
        public static decimal? GetSpecialPrice(this Nop.Core.Domain.Catalog.Product product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            // Products without tier prices return null at once, before any services are resolved.
            if (!product.HasTierPrices)
            {
                return null;
            }
            IStoreContext context = EngineContext.Current.Resolve<IStoreContext>();
            IWorkContext context2 = EngineContext.Current.Resolve<IWorkContext>();
            // Only quantity-1 tiers count; they are narrowed by current store, current customer
            // and date (no explicit date passed), then ordered ascending by price, so the first
            // one left is the cheapest.
            Nop.Core.Domain.Catalog.TierPrice price = Enumerable.FirstOrDefault<Nop.Core.Domain.Catalog.TierPrice>(Enumerable.OrderBy<Nop.Core.Domain.Catalog.TierPrice, decimal>(TierPriceExtensions.FilterByDate(TierPriceExtensions.FilterForCustomer(TierPriceExtensions.FilterByStore(Enumerable.Where<Nop.Core.Domain.Catalog.TierPrice>(product.TierPrices, delegate (Nop.Core.Domain.Catalog.TierPrice tp) {
                return tp.Quantity == 1;
            }), context.CurrentStore.Id), context2.CurrentCustomer), null), delegate (Nop.Core.Domain.Catalog.TierPrice tp) {
                return tp.Price;
            }));
            // When no tier survives the filters, the result is also null.
            if (price != null)
            {
                return new decimal?(price.Price);
            }
            return null;
        }
    }
}
