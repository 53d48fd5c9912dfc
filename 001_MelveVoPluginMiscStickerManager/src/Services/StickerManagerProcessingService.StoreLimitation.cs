/*
 * Narrows a query of store-mappable entities to the rows visible in one store, keeping rows not
 * limited to stores or rows with a matching store mapping record.
 */
using Nop.Core;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.StickerManager.Services;

public partial class StickerManagerProcessingService : IStickerManagerProcessingService
{
    #region Private read-only methods

    private async Task<IQueryable<TEntity>> ApplyHiddenByStoreLimitationAsync<TEntity>(IQueryable<TEntity> query,
        int storeId) where TEntity : BaseEntity, IStoreMappingSupported
    {
        if (query == null)
            throw new ArgumentNullException(nameof(query));

        // A store id of zero returns the query unfiltered.
        if (storeId == 0)
            return query;

        if (await IsEntityMappingExistsAsync<TEntity>())
            return query.Where(e => !e.LimitedToStores || _storeMappingRepository.Table.Any(sm =>
                sm.EntityName == typeof(TEntity).Name && sm.EntityId == e.Id && sm.StoreId == storeId));

        // When IsEntityMappingExistsAsync returns false, the query comes back without any store
        // filter.
        return query;
    }

    #endregion
}
