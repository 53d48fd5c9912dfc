/*
 * Keeps sticker data in step with catalog changes. Product edits and new stock-history rows clear
 * the cached sticker entries for the affected product, using a key prefix built from
 * ModelCacheEventConsumer.STICKERS_BYPRODUCTID_KEY. Discount updates copy the discount's start and
 * end dates onto each sticker record linked to it. Discount deletions unpublish those records and
 * clear their discount link. Both discount handlers resolve IStickerService from the engine at the
 * time the event arrives rather than through the constructor.
 */
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using MelveVo.Plugin.Misc.Stickers.Infrastructure.Cache;
using MelveVo.Plugin.Misc.Stickers.Services;

namespace MelveVo.Plugin.Misc.Stickers
{
    /// <summary>
    /// Handle events
    /// </summary>
    public class StickerEventConsumer : IConsumer<EntityUpdatedEvent<Product>>, IConsumer<EntityUpdatedEvent<Discount>>, IConsumer<EntityDeletedEvent<Discount>>, IConsumer<EntityInsertedEvent<StockQuantityHistory>>
    {
        private readonly IStaticCacheManager _cacheManager;
      
        public StickerEventConsumer(IStaticCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Handle “Product edited” event message 
        /// </summary>
        /// <param name="eventMessage"></param>
        public void HandleEvent(EntityUpdatedEvent<Product> eventMessage)
        {
            var product = eventMessage.Entity;
            if (product == null)
                return;

            // Formats the product id into the key pattern; RemoveByPrefix then drops every entry
            // whose key starts with that text, so all cached variants for this product are removed
            // at once.
            var prefix = string.Format(ModelCacheEventConsumer.STICKERS_BYPRODUCTID_KEY, product.Id);
            _cacheManager.RemoveByPrefix(prefix);
        }

        public void HandleEvent(EntityUpdatedEvent<Discount> eventMessage)
        {
            var discount = eventMessage.Entity;
            if (discount == null)
                return;

            var stickerService = EngineContext.Current.Resolve<IStickerService>();

            // Fetches the sticker records tied to this discount's id; the remaining arguments are
            // passed as fixed values.
            var stickerRecords = stickerService.GetAllStickerRecords(0, 0, 0, discount.Id, 0, int.MaxValue - 1, true);
            if (stickerRecords.TotalCount == 0)
                return;

            foreach (var stickerRecord in stickerRecords)
            {
                // Each record is saved on its own, and null discount dates are copied as they are.
                stickerRecord.DatenStartUtc = discount.StartDateUtc;
                stickerRecord.DatenEndUtc = discount.EndDateUtc;
                stickerService.UpdateStickerRecord(stickerRecord);
            }
        }

        public void HandleEvent(EntityDeletedEvent<Discount> eventMessage)
        {
            var discount = eventMessage.Entity;
            if (discount == null)
                return;

            var stickerService = EngineContext.Current.Resolve<IStickerService>();

            var stickerRecords = stickerService.GetAllStickerRecords(0, 0, 0, discount.Id, 0, int.MaxValue - 1, true);
            if (stickerRecords.TotalCount == 0)
                return;

            foreach (var stickerRecord in stickerRecords)
            {
                // Unpublishing and setting DiscountId to zero detaches the record from the removed
                // discount while keeping the record itself.
                stickerRecord.Published = false;
                stickerRecord.DiscountId = 0;
                stickerService.UpdateStickerRecord(stickerRecord);
            }
        }

        /// <summary>
        /// Handled after product stock change 
        /// </summary>
        /// <param name="eventMessage"></param>
        public void HandleEvent(EntityInsertedEvent<StockQuantityHistory> eventMessage)
        {
            var stockQuantityHistory = eventMessage.Entity;
            if (stockQuantityHistory == null)
                return;

            // Stock changes reach the cache through the history row's ProductId and clear the same
            // prefix a product edit would.
            var prefix = string.Format(ModelCacheEventConsumer.STICKERS_BYPRODUCTID_KEY, stockQuantityHistory.ProductId);
            _cacheManager.RemoveByPrefix(prefix);
        }
    }
}
