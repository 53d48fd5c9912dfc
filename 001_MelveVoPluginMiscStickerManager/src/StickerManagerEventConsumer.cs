using MelveVo.Plugin.Misc.StickerManager.Services;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.StickerManager;

/// <summary>
/// Represents an event consumer
/// </summary>
public class StickerManagerEventConsumer : IConsumer<EntityUpdatedEvent<Product>>,
    IConsumer<EntityUpdatedEvent<Discount>>,
    IConsumer<EntityDeletedEvent<Discount>>,
    IConsumer<EntityInsertedEvent<StockQuantityHistory>>
{
    #region Fields

    private readonly IStaticCacheManager _cacheManager;

    #endregion

    #region Ctor

    public StickerManagerEventConsumer(IStaticCacheManager cacheManager)
    {
        _cacheManager = cacheManager;
    }

    #endregion

    /// <summary>
    /// Handle product updated event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;

        if (product == null)
            return;

        //cache
        await _cacheManager.RemoveByPrefixAsync($"Nop.Stickermanager.stickers.getproductstickers:{product.Id}");
    }

    /// <summary>
    /// Handle discount updated event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(EntityUpdatedEvent<Discount> eventMessage)
    {
        var discount = eventMessage.Entity;

        if (discount == null)
            return;

        //resolve sticker service
        var _stickerService = EngineContext.Current.Resolve<IStickerManagerService>();

        //get stickers by discount id
        var stickers = await _stickerService.GetAllStickerRecordsAsync(0, 0, 0, discount.Id, 0, int.MaxValue - 1, true);
        if (stickers.TotalCount == 0)
            return; 

        //update discount dates in stickers
        foreach (var sticker in stickers)
        {
            sticker.DatenStartUtc = discount.StartDateUtc;
            sticker.DatenEndUtc = discount.EndDateUtc;
            await _stickerService.UpdateStickerRecordAsync(sticker);
        }
    }

    /// <summary>
    /// Handle discount deleted event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(EntityDeletedEvent<Discount> eventMessage)
    {
        var discount = eventMessage.Entity;

        if (discount == null)
            return;

        //resolve sticker service
        var _stickerService = EngineContext.Current.Resolve<IStickerManagerService>();

        //get stickers by discount id
        var stickers = await _stickerService.GetAllStickerRecordsAsync(0, 0, 0, discount.Id, 0, int.MaxValue - 1, true);
        if (stickers.TotalCount == 0)
            return;

        //update discount ID in stikers
        foreach (var sticker in stickers)
        {
            sticker.Published = false;
            sticker.DiscountId = 0;

            await _stickerService.UpdateStickerRecordAsync(sticker);
        }
    }

    /// <summary>
    /// Handle stock quantity history inserted event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(EntityInsertedEvent<StockQuantityHistory> eventMessage)
    {
        var stock = eventMessage.Entity;
        if (stock == null)
            return;
        //cache
        await _cacheManager.RemoveByPrefixAsync($"Nop.Stickermanager.stickers.getproductstickers:{stock.ProductId}");
    }
}
