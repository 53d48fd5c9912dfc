using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Extensions
{
    /// <summary>
    /// Contains extensions for the product entity.
    /// </summary>
    public static class ProductExtensions
    {
        /// <summary>
        /// Gets the special price which is valid.
        /// It returns the lowest tier price with Qty 1 available for the current customer and store.
        /// If no prices available it returns null.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static async Task<decimal?> GetSpecialPriceAsync(this Nop.Core.Domain.Catalog.Product product)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            //no tier prices
            if (!product.HasTierPrices)
                return default;

            var productService = EngineContext.Current.Resolve<IProductService>();
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var wc = EngineContext.Current.Resolve<IWorkContext>();

            var priceWithQtyOne = (await productService.GetTierPricesAsync(product, (await wc.GetCurrentCustomerAsync()), (await storeContext.GetCurrentStoreAsync())))
                .Where(tp => tp.Quantity == 1).OrderBy(tp => tp.Price).FirstOrDefault();

            if (priceWithQtyOne == null)
                return default;
            else
                return priceWithQtyOne.Price;
        }
    }


}
