/*
 * Reads and writes the host's store mappings through one repository. Each mapping is keyed by the
 * entity's type name, from typeof(T).Name, and its id. Authorize checks an entity against a store,
 * taking the current store from the store context when none is passed. The rule matches the
 * sticker queries: storeId 0 or an entity not limited to stores passes, and otherwise the store
 * must be among its mappings.
 */
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.Articles.Core
{
    /// <summary>
    /// The host's store mappings, with the store of a request given and the entity ids of a store
    /// </summary>
    public class StoreMappingService2 : IStoreMappingService2
    {
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IStoreContext _storeContext;

        public StoreMappingService2(IRepository<StoreMapping> storeMappingRepository, IStoreContext storeContext)
        {
            _storeMappingRepository = storeMappingRepository;
            _storeContext = storeContext;
        }

        public virtual void DeleteStoreMapping(StoreMapping storeMapping) => _storeMappingRepository.Delete(storeMapping);

        public virtual StoreMapping GetStoreMappingById(int storeMappingId) => _storeMappingRepository.GetById(storeMappingId);

        public virtual IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported
        {
            var entityName = typeof(T).Name;
            // Entity names come from the generic argument, as in InsertStoreMapping<T>, so both
            // methods key rows alike.
            return _storeMappingRepository.Table.Where(sm => sm.EntityId == entity.Id && sm.EntityName == entityName).ToList();
        }

        public virtual void InsertStoreMapping(StoreMapping storeMapping) => _storeMappingRepository.Insert(storeMapping);

        public virtual void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported =>
            InsertStoreMapping(new StoreMapping { EntityId = entity.Id, EntityName = typeof(T).Name, StoreId = storeId });

        public virtual void UpdateStoreMapping(StoreMapping storeMapping) => _storeMappingRepository.Update(storeMapping);

        public virtual int[] GetStoresIdsWithAccess<T>(T entity) where T : BaseEntity, IStoreMappingSupported =>
            GetStoreMappings(entity).Select(sm => sm.StoreId).ToArray();

        public virtual bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported =>
            Authorize(entity, _storeContext.CurrentStore.Id);

        /// <summary>
        /// A null entity is refused before LimitedToStores is read. Example: an entity limited to
        /// stores and mapped to stores 1 and 4 passes for store 4 and store 0, but fails for store
        /// 2.
        /// </summary>
        public virtual bool Authorize<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported =>
            entity != null && (storeId == 0 || !entity.LimitedToStores || GetStoresIdsWithAccess(entity).Contains(storeId));

        /// <summary>
        /// The entity argument only supplies its type. Its id does not narrow the result.
        /// </summary>
        public virtual int[] GetALLStoreMappingEntityIds<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported =>
            GetALLStoreMappingEntityIds(typeof(T).Name, storeId);

        /// <summary>
        /// Unlike the ACL lookup, no Distinct is applied, so duplicate mapping rows yield repeated
        /// ids.
        /// </summary>
        public virtual int[] GetALLStoreMappingEntityIds(string entityName, int storeId) =>
            _storeMappingRepository.Table.Where(sm => sm.EntityName == entityName && sm.StoreId == storeId).Select(sm => sm.EntityId).ToArray();
    }
}
