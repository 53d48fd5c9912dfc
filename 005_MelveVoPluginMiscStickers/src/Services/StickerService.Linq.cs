/*
 * Two sticker queries run as LINQ over the class's repositories. One finds the stickers shown for
 * a product. The other finds a sorted page of products for a sticker system name. Both queries
 * first copy the sticker store-mapping ids and ACL ids into in-memory lists, then test each
 * sticker against the same rule. The sticker must be published and not deleted. It must not be
 * limited to stores, or storeId must be 0, or it must be mapped to the store. It must also not be
 * subject to ACL, or it must be allowed to one of the given roles.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Stickers.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.Stickers.Services
{
    /// <summary>
    /// The stored procedures' results computed over the repositories, for the providers that don't run them
    /// </summary>
    public partial class StickerService
    {
        /// <summary>
        /// Published stickers of the product, of its categories or of its manufacturers, allowed in the store and to the roles
        /// (what ProductFilterByStickers returns)
        /// </summary>
        protected virtual IList<StickerRecord> FilterStickersByProduct(int productId, int storeId, IList<int> customerRoleIds)
        {
            // The product's category and manufacturer ids are read into lists, so that the sticker
            // query below can test membership in them.
            var categoryIds = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<ProductCategory>>().Table
                .Where(pc => pc.ProductId == productId).Select(pc => pc.CategoryId).ToList();
            var manufacturerIds = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<ProductManufacturer>>().Table
                .Where(pm => pm.ProductId == productId).Select(pm => pm.ManufacturerId).ToList();
            // Store-mapping and ACL rows for stickers are matched by the entity name
            // "StickerRecord".
            var entityName = nameof(StickerRecord);
            var inStore = _storeMappingRepository.Table.Where(sm => sm.EntityName == entityName && sm.StoreId == storeId)
                .Select(sm => sm.EntityId).ToList();
            // If customerRoleIds is empty, this list is empty, so every sticker with SubjectToAcl
            // set is filtered out.
            var allowed = _aclRepository.Table.Where(acl => acl.EntityName == entityName && customerRoleIds.Contains(acl.CustomerRoleId))
                .Select(acl => acl.EntityId).ToList();

            // A sticker qualifies through any one of three links: a direct product mapping, one of
            // the product's categories, or one of its manufacturers. Example: a sticker limited to
            // stores and mapped only to store 2 is dropped for storeId 1 but kept for storeId 0.
            return _stickerRepository.Table
                .Where(s => s.Published && !s.Deleted &&
                            (s.StickerProductRecords.Any(sp => sp.ProductId == productId) ||
                             s.StickerCategoryRecords.Any(sc => categoryIds.Contains(sc.CategoryId)) ||
                             s.StickerManufacturerRecords.Any(sm => manufacturerIds.Contains(sm.ManufacturerId))) &&
                            (!s.LimitedToStores || storeId == 0 || inStore.Contains(s.Id)) &&
                            (!s.SubjectToAcl || allowed.Contains(s.Id)))
                .ToList();
        }

        /// <summary>
        /// A page of the published products the sticker of that system name is mapped to, directly, by category or by manufacturer
        /// (what ProductLoadAllBySticker returns)
        /// </summary>
        protected virtual IPagedList<Product> LoadAllProductsBySticker(string systemName, int storeId, ProductSortingEnum orderBy,
            IList<int> customerRoleIds, int pageIndex, int pageSize)
        {
            var entityName = nameof(StickerRecord);
            var inStore = _storeMappingRepository.Table.Where(sm => sm.EntityName == entityName && sm.StoreId == storeId)
                .Select(sm => sm.EntityId).ToList();
            var allowed = _aclRepository.Table.Where(acl => acl.EntityName == entityName && customerRoleIds.Contains(acl.CustomerRoleId))
                .Select(acl => acl.EntityId).ToList();
            // Every sticker sharing this system name and passing the checks contributes its
            // mappings, not just the first one found.
            var stickers = _stickerRepository.Table
                .Where(s => s.SystemName == systemName && s.Published && !s.Deleted &&
                            (!s.LimitedToStores || storeId == 0 || inStore.Contains(s.Id)) &&
                            (!s.SubjectToAcl || allowed.Contains(s.Id)))
                .Select(s => s.Id).ToList();
            var productIds = _stickerProductRepository.Table.Where(sp => stickers.Contains(sp.StickerId)).Select(sp => sp.ProductId).ToList();
            var categoryIds = _stickerCategoryRepository.Table.Where(sc => stickers.Contains(sc.StickerId)).Select(sc => sc.CategoryId).ToList();
            var manufacturerIds = _stickerManufacturerRepository.Table.Where(sm => stickers.Contains(sm.StickerId)).Select(sm => sm.ManufacturerId).ToList();
            // Category and manufacturer mappings are expanded to their products. A product reached
            // by more than one route appears more than once until the Distinct step.
            productIds.AddRange(EngineContext.Current.Resolve<Nop.Core.Data.IRepository<ProductCategory>>().Table
                .Where(pc => categoryIds.Contains(pc.CategoryId)).Select(pc => pc.ProductId).ToList());
            productIds.AddRange(EngineContext.Current.Resolve<Nop.Core.Data.IRepository<ProductManufacturer>>().Table
                .Where(pm => manufacturerIds.Contains(pm.ManufacturerId)).Select(pm => pm.ProductId).ToList());
            productIds = productIds.Distinct().ToList();

            // Only published, non-deleted products are kept, even if a sticker maps to others.
            var products = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<Product>>().Table
                .Where(p => productIds.Contains(p.Id) && p.Published && !p.Deleted);
            // CreatedOn sorts newest first. Position and any other value fall back to
            // DisplayOrder, then Id, so products with equal DisplayOrder keep a fixed order across
            // pages.
            products = orderBy switch
            {
                ProductSortingEnum.NameAsc => products.OrderBy(p => p.Name),
                ProductSortingEnum.NameDesc => products.OrderByDescending(p => p.Name),
                ProductSortingEnum.PriceAsc => products.OrderBy(p => p.Price),
                ProductSortingEnum.PriceDesc => products.OrderByDescending(p => p.Price),
                ProductSortingEnum.CreatedOn => products.OrderByDescending(p => p.CreatedOnUtc),
                _ => products.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id)
            };
            // PagedList counts the sorted query and takes one page, for example rows 21 to 30 for
            // pageIndex 2 and pageSize 10.
            return new PagedList<Product>(products, pageIndex, pageSize);
        }
    }
}
