/*
 * Finds the cheapest tier price for a quantity of one that applies to the current customer and
 * store. Returns null when the product has no tier prices or when none of them matches.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerRequests.Extensions
{
    public static class ProductExtensions
    {
        /// <summary>
        /// Services are resolved from the engine container on each call, because a static extension
        /// cannot receive them by injection.
        /// </summary>
        public static async Task<decimal?> GetSpecialPriceAsync(this Product product)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            // Relies on the product flag to skip the tier-price query entirely.
            if (!product.HasTierPrices)
                return null;

            var productService = EngineContext.Current.Resolve<IProductService>();
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            // Example: tier prices of 12 and 10 for quantity 1 and 8 for quantity 5 yield 10,
            // because the quantity-5 row is filtered out before ordering.
            var tierPrice = (await productService.GetTierPricesAsync(
                product, await workContext.GetCurrentCustomerAsync(), (await storeContext.GetCurrentStoreAsync()))).Where(tp => tp.Quantity == 1).OrderBy(tp => tp.Price).FirstOrDefault();
            if (tierPrice == null)
                return null;
            return tierPrice.Price;
        }
    }
}
