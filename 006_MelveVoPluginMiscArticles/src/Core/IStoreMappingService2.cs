using Nop.Core;
using Nop.Core.Domain.Stores;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.Articles.Core
{
    public interface IStoreMappingService2
    {
        /// <summary>
        /// Deletes a store mapping record
        /// </summary>
        /// <param name="storeMapping">Store mapping record</param>
        void DeleteStoreMapping(StoreMapping storeMapping);

        /// <summary>
        /// Gets a store mapping record
        /// </summary>
        /// <param name="storeMappingId">Store mapping record identifier</param>
        /// <returns>Store mapping record</returns>
        StoreMapping GetStoreMappingById(int storeMappingId);

        /// <summary>
        /// Gets a store mapping records
        /// </summary>
        /// <param name="entity">entity</param>
        /// <returns>Store mapping records</returns>
        IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Inserts a store mapping record
        /// </summary>
        /// <param name="storeMapping">Store mapping record</param>
        void InsertStoreMapping(StoreMapping storeMapping);

        /// <summary>
        /// Insert the store mapping record
        /// </summary>
        /// <param name="entity">entity</param>
        /// <param name="storeId">Store id</param>
        void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Updates the store mapping record
        /// </summary>
        /// <param name="storeMapping">Store mapping record</param>
        void UpdateStoreMapping(StoreMapping storeMapping);

        /// <summary>
        /// Find store identifiers with granted access (mapped to the entity)
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="entity">Entity</param>
        /// <returns>Store identifiers</returns>
        int[] GetStoresIdsWithAccess<T>(T entity) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Authorize whether entity could be accessed in the current store (mapped to this store)
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="entity">Entity</param>
        /// <returns>true - authorized; otherwise, false</returns>
        bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Authorize whether entity could be accessed in a store (mapped to this store)
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="entity">Entity</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>true - authorized; otherwise, false</returns>
        bool Authorize<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Get all store mapping records
        /// </summary>
        /// <param name="entity">entity</param>
        /// <param name="storeId">Store id</param>
        /// <returns>Store mapping ids</returns>
        int[] GetALLStoreMappingEntityIds<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;

        /// <summary>
        /// Get all store mapping records
        /// </summary>
        /// <param name="entityName">entity</param>
        /// <param name="storeId">Store id</param>
        /// <returns>Store mapping ids</returns>
        int[] GetALLStoreMappingEntityIds(string entityName, int storeId);
    }
}
