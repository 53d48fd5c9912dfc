/*
 * Stores and queries request types, the product, category, manufacturer, condition and attribute
 * mappings that hang off a request type, and the customer requests submitted against them, all
 * through nopCommerce repositories. Read methods build an IQueryable from a repository table, add
 * filters only for arguments that are set, and then either page the result with ToPagedListAsync
 * or materialize it with ToListAsync. Write methods reject null and hand the entity straight to
 * the matching repository. The only shared state is the injected dependencies, so calls need no
 * particular order. Customer requests are soft-deleted by setting a flag and updating, while every
 * other entity is passed to the repository's DeleteAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services
{
    /// <summary>
    /// Implements ICustomerRequestService. Every method awaits exactly one repository operation,
    /// except GetAllRequestTypesAsync, which may also look up the current customer and store.
    /// </summary>
    public class CustomerRequestService : ICustomerRequestService
    {
        #region Fields

        /// <summary>
        /// The request type table is the root that every mapping repository below is filtered
        /// against through a RequestTypeId column.
        /// </summary>
        private readonly IRepository<RequestType> _requestTypeMapRepository;
        private readonly IRepository<RequestTypeProduct> _requestTypeProductMapRepository;
        private readonly IRepository<RequestTypeCategory> _requestTypeCategoryMapRepository;
        private readonly IRepository<RequestTypeManufacturer> _requestTypeManufacturerMapRepository;
        private readonly IRepository<RequestTypeCondition> _requestTypeConditionMapRepository;
        private readonly IRepository<RequestTypeAttribute> _requestTypeAttributeMapRepository;
        private readonly IRepository<RequestTypeAttributeValue> _requestTypeAttributeValueMapRepository;
        /// <summary>
        /// Holds the submitted customer requests that SearchCustomerRequestsAsync and the
        /// CustomerRequest CRUD methods read and write.
        /// </summary>
        private readonly IRepository<CustomerRequest> _rfqRequestMapRepository;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        /// <summary>
        /// Read only in GetAllRequestTypesAsync, where IgnoreAcl and IgnoreStoreLimitations decide
        /// whether ACL and store-mapping filters are applied.
        /// </summary>
        private readonly CatalogSettings _catalogSettings;

        #endregion

        #region Ctor

        /// <summary>
        /// All dependencies come from constructor injection and are stored unchanged. Nothing here
        /// checks them for null.
        /// </summary>
        public CustomerRequestService(
            IRepository<RequestType> requestTypeMaprepository,
            IRepository<RequestTypeProduct> requestTypeProductMaprepository,
            IRepository<RequestTypeCategory> requestTypeCategoryMaprepository,
            IRepository<RequestTypeManufacturer> requestTypeManufacturerMaprepository,
            IRepository<RequestTypeCondition> requestTypeConditionMaprepository,
            IRepository<RequestTypeAttribute> requestTypeAttributeMapRepository,
            IRepository<RequestTypeAttributeValue> requestTypeAttributeValueMaprepository,
            IRepository<CustomerRequest> rfqRequestmaprepository,
            IStoreContext storeContext,
            IWorkContext workContext,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            CatalogSettings catalogSettings)
        {
            _requestTypeMapRepository = requestTypeMaprepository;
            _requestTypeProductMapRepository = requestTypeProductMaprepository;
            _requestTypeCategoryMapRepository = requestTypeCategoryMaprepository;
            _requestTypeManufacturerMapRepository = requestTypeManufacturerMaprepository;
            _requestTypeConditionMapRepository = requestTypeConditionMaprepository;
            _requestTypeAttributeMapRepository = requestTypeAttributeMapRepository;
            _requestTypeAttributeValueMapRepository = requestTypeAttributeValueMaprepository;
            _rfqRequestMapRepository = rfqRequestmaprepository;
            _storeContext = storeContext;
            this._workContext = workContext;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _catalogSettings = catalogSettings;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns request types that are not deleted, and also published unless showHidden is
        /// true. Any positive productId, categoryId or manufacturerId narrows the result to types
        /// that have a mapping row for that id. Zero or a negative value means no filter. The
        /// filters are combined with AND. For example, productId 5 with categoryId 3 returns only
        /// types mapped to both product 5 and category 3.
        /// </summary>
        public virtual async Task<IPagedList<RequestType>> GetAllRequestTypesAsync(int productId = 0, int categoryId = 0,
            int manufacturerId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            // The default page size is already int.MaxValue - 1. An explicit int.MaxValue is
            // clamped to that same value, so both ways of asking for everything page the same.
            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

            var query = _requestTypeMapRepository.Table;

            // Hidden types are included only when the caller asks for them. The Deleted check
            // below applies in every case.
            if (!showHidden)
            {
                query = query.Where(p => p.Published);
            }

            query = query.Where(p => !p.Deleted);

            // Each mapping filter is a correlated subquery (Any over the mapping table), not a
            // join. A type mapped to the same product twice therefore still appears only once.
            if(productId > 0)
            {
                var requestTypeProductQuery = _requestTypeProductMapRepository.Table.Where(rp => rp.ProductId == productId);
                query = query.Where(p => requestTypeProductQuery.Any(rp => rp.RequestTypeId == p.Id));
            }

            if (categoryId > 0)
            {
                var requestTypeCategoryQuery = _requestTypeCategoryMapRepository.Table.Where(rc => rc.CategoryId == categoryId);
                query = query.Where(p => requestTypeCategoryQuery.Any(rc => rc.RequestTypeId == p.Id));
            }

            if (manufacturerId > 0)
            {
                var requestTypeManufacturerQuery = _requestTypeManufacturerMapRepository.Table.Where(rm => rm.ManufacturerId == manufacturerId);
                query = query.Where(p => requestTypeManufacturerQuery.Any(rm => rm.RequestTypeId == p.Id));
            }

            // When showHidden is true, or both IgnoreAcl and IgnoreStoreLimitations are set, this
            // whole block is skipped. In that case the current customer and store are never
            // fetched.
            if (!showHidden && (!_catalogSettings.IgnoreAcl || !_catalogSettings.IgnoreStoreLimitations))
            {
                //ACL (access control list)
                if (!showHidden && !_catalogSettings.IgnoreAcl)
                {
                    // ACL filtering works against the customer of the current work context, so the
                    // same call can return different types for different signed-in customers.
                    var customer = await _workContext.GetCurrentCustomerAsync();
                    query = await _aclService.ApplyAcl(query, customer);
                }

                //Store mapping
                var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
                // A store id of 0 skips store mapping even when store limitations are enforced.
                if (storeId > 0 && !_catalogSettings.IgnoreStoreLimitations)
                    query = await _storeMappingService.ApplyStoreMapping(query, storeId);
            }

            // Higher DisplayOrder comes first and ties are broken by ascending Id. For example,
            // DisplayOrder 5, 1, 5 on Ids 7, 2, 3 come back in the order 3, 7, 2.
            query = query.OrderByDescending(p => p.DisplayOrder).ThenBy(p => p.Id);
            // Paging runs after ordering, so pageIndex 1 with pageSize 10 yields the 11th to 20th
            // items of the ordering above.
            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        /// <summary>
        /// Like every other Insert, Update and Delete method here, this throws
        /// ArgumentNullException for null before touching the repository.
        /// </summary>
        public virtual async Task InsertRequestTypeAsync(RequestType requestType)
        {
            if (requestType == null)
                throw new ArgumentNullException(nameof(requestType));

            await _requestTypeMapRepository.InsertAsync(requestType);
        }

        public virtual async Task<RequestType> GetRequestTypeByIdAsync(int requestTypeId)
        {
            // An id of 0 returns null without a database call. Any other id, including a negative
            // one, goes to the repository lookup.
            return requestTypeId == 0 ? null : await _requestTypeMapRepository.GetByIdAsync(requestTypeId, cache => null);

        }

        public virtual async Task UpdateRequestTypeAsync(RequestType requestType)
        {
            if (requestType == null)
                throw new ArgumentNullException(nameof(requestType));

            await _requestTypeMapRepository.UpdateAsync(requestType);
        }

        /// <summary>
        /// Only the request type itself is passed to DeleteAsync. Product, category, manufacturer,
        /// condition and attribute rows that reference it are not touched by this method.
        /// </summary>
        public virtual async Task DeleteRequestTypeAsync(RequestType requestType)
        {
            if (requestType == null)
                throw new ArgumentNullException(nameof(requestType));

            await _requestTypeMapRepository.DeleteAsync(requestType);

        }

        /// <summary>
        /// Unlike the other lookups by request type, this one has no zero check. An id of 0 queries
        /// for mapping rows whose RequestTypeId is 0. The results are paged, with no explicit
        /// ordering.
        /// </summary>
        public virtual async Task<IPagedList<RequestTypeProduct>> GetRequestTypeProductByRequestTypeIdAsync(int requestTypeId,
            int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            return await _requestTypeProductMapRepository.GetAllPagedAsync(query =>
            {
                query = query.Where(rp => rp.RequestTypeId == requestTypeId);

                return query;
            }, pageIndex, pageSize);
        }

        public virtual async Task<RequestTypeProduct> GetRequestTypeProductByIdAsync(int requestTypeProductId)
        {
            // Zero returns null without a query, matching every other GetXxxByIdAsync method in
            // this class.
            return requestTypeProductId == 0 ? null : await _requestTypeProductMapRepository.GetByIdAsync(requestTypeProductId);
        }

        public virtual async Task DeleteRequestTypeProductAsync(RequestTypeProduct requestTypeProduct)
        {
            if (requestTypeProduct == null)
                throw new ArgumentNullException(nameof(requestTypeProduct));

            await _requestTypeProductMapRepository.DeleteAsync(requestTypeProduct);

        }

        public virtual async Task InsertRequestTypeProductAsync(RequestTypeProduct requestTypeProduct)
        {
            if (requestTypeProduct == null)
                throw new ArgumentNullException(nameof(requestTypeProduct));

            await _requestTypeProductMapRepository.InsertAsync(requestTypeProduct);
        }

        public virtual async Task UpdateRequestTypeProductAsync(RequestTypeProduct requestTypeProduct)
        {
            if (requestTypeProduct == null)
                throw new ArgumentNullException(nameof(requestTypeProduct));

            await _requestTypeProductMapRepository.UpdateAsync(requestTypeProduct);
        }

        /// <summary>
        /// A request type id of 0 returns a new empty list instead of querying. Callers therefore
        /// always get a list, never null.
        /// </summary>
        public virtual async Task<IList<RequestTypeCategory>> GetRequestTypeCategoriesByRequestTypeIdAsync(int requestTypeId)
        {
            if (requestTypeId == 0)
                return new List<RequestTypeCategory>();

            // No ordering is applied, so the order of the categories is whatever the database
            // returns.
            return await _requestTypeCategoryMapRepository.Table.Where(rp => rp.RequestTypeId == requestTypeId).ToListAsync();
        }

        public virtual async Task<RequestTypeCategory> GetRequestTypeCategoryByIdAsync(int requestTypeCategoryId)
        {
            return requestTypeCategoryId == 0 ? null : await _requestTypeCategoryMapRepository.GetByIdAsync(requestTypeCategoryId);

        }

        public virtual async Task DeleteRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory)
        {
            if (requestTypeCategory == null)
                throw new ArgumentNullException(nameof(requestTypeCategory));

            await _requestTypeCategoryMapRepository.DeleteAsync(requestTypeCategory);
        }

        public virtual async Task InsertRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory)
        {
            if (requestTypeCategory == null)
                throw new ArgumentNullException(nameof(requestTypeCategory));

            await _requestTypeCategoryMapRepository.InsertAsync(requestTypeCategory);
        }

        public virtual async Task UpdateRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory)
        {
            if (requestTypeCategory == null)
                throw new ArgumentNullException(nameof(requestTypeCategory));

            await _requestTypeCategoryMapRepository.UpdateAsync(requestTypeCategory);
        }

        /// <summary>
        /// Same contract as the category lookup: 0 gives an empty list, and any other id returns
        /// every manufacturer mapping of that type, unordered and unpaged.
        /// </summary>
        public virtual async Task<IList<RequestTypeManufacturer>> GetRequestTypeManufacturersByRequestTypeIdAsync(int requestTypeId)
        {
            if (requestTypeId == 0)
                return new List<RequestTypeManufacturer>();

            return await _requestTypeManufacturerMapRepository.Table.Where(rp => rp.RequestTypeId == requestTypeId).ToListAsync();
        }

        public virtual async Task<RequestTypeManufacturer> GetRequestTypeManufacturerByIdAsync(int requestTypeManufacturerId)
        {
            return requestTypeManufacturerId == 0 ? null : await _requestTypeManufacturerMapRepository.GetByIdAsync(requestTypeManufacturerId);
        }

        public virtual async Task DeleteRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer)
        {
            if (requestTypeManufacturer == null)
                throw new ArgumentNullException(nameof(requestTypeManufacturer));

            await _requestTypeManufacturerMapRepository.DeleteAsync(requestTypeManufacturer);

        }

        public virtual async Task InsertRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer)
        {
            if (requestTypeManufacturer == null)
                throw new ArgumentNullException(nameof(requestTypeManufacturer));

            await _requestTypeManufacturerMapRepository.InsertAsync(requestTypeManufacturer);
        }

        public virtual async Task UpdateRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer)
        {
            if (requestTypeManufacturer == null)
                throw new ArgumentNullException(nameof(requestTypeManufacturer));

            await _requestTypeManufacturerMapRepository.UpdateAsync(requestTypeManufacturer);
        }

        /// <summary>
        /// Returns all conditions attached to the request type, unordered. An id of 0 yields an
        /// empty list.
        /// </summary>
        public virtual async Task<IList<RequestTypeCondition>> GetConditionsByRequestTypeIdAsync(int requestTypeId)
        {
            if (requestTypeId == 0)
                return new List<RequestTypeCondition>();

            return await _requestTypeConditionMapRepository.Table.Where(c => c.RequestTypeId == requestTypeId).ToListAsync();
        }

        public virtual async Task<RequestTypeCondition> GetConditionByIdAsync(int requestTypeConditionId)
        {
            return requestTypeConditionId == 0 ? null : await _requestTypeConditionMapRepository.GetByIdAsync(requestTypeConditionId);
        }

        public virtual async Task DeleteConditionAsync(RequestTypeCondition requestTypeCondition)
        {
            if (requestTypeCondition == null)
                throw new ArgumentNullException(nameof(requestTypeCondition));

            await _requestTypeConditionMapRepository.DeleteAsync(requestTypeCondition);
        }

        public virtual async Task InsertConditionAsync(RequestTypeCondition requestTypeCondition)
        {
            if (requestTypeCondition == null)
                throw new ArgumentNullException(nameof(requestTypeCondition));

            await _requestTypeConditionMapRepository.InsertAsync(requestTypeCondition);
        }

        public virtual async Task UpdateConditionAsync(RequestTypeCondition requestTypeCondition)
        {
            if (requestTypeCondition == null)
                throw new ArgumentNullException(nameof(requestTypeCondition));

            await _requestTypeConditionMapRepository.UpdateAsync(requestTypeCondition);
        }

        /// <summary>
        /// Attributes are sorted by DisplayOrder ascending, which is the reverse of the descending
        /// order used for request types. Rows with equal DisplayOrder have no defined tie order.
        /// </summary>
        public virtual async Task<IList<RequestTypeAttribute>> GetRequestTypeAttributesByRequestTypeIdAsync(int requestTypeId)
        {
            if (requestTypeId == 0)
                return new List<RequestTypeAttribute>();

            return await _requestTypeAttributeMapRepository.Table.Where(rp => rp.RequestTypeId == requestTypeId)
                .OrderBy(rp => rp.DisplayOrder).ToListAsync();
        }

        public virtual async Task<RequestTypeAttribute> GetRequestTypeAttributeByIdAsync(int requestTypeAttributeId)
        {
            return requestTypeAttributeId == 0 ? null : await _requestTypeAttributeMapRepository.GetByIdAsync(requestTypeAttributeId);
        }

        /// <summary>
        /// Only the attribute row is passed to DeleteAsync. Its values in the attribute value table
        /// are not removed by this method.
        /// </summary>
        public virtual async Task DeleteRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute)
        {
            if (requestTypeAttribute == null)
                throw new ArgumentNullException(nameof(requestTypeAttribute));

            await _requestTypeAttributeMapRepository.DeleteAsync(requestTypeAttribute);

        }

        public virtual async Task InsertRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute)
        {
            if (requestTypeAttribute == null)
                throw new ArgumentNullException(nameof(requestTypeAttribute));

            await _requestTypeAttributeMapRepository.InsertAsync(requestTypeAttribute);
        }

        public virtual async Task UpdateRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute)
        {
            if (requestTypeAttribute == null)
                throw new ArgumentNullException(nameof(requestTypeAttribute));

            await _requestTypeAttributeMapRepository.UpdateAsync(requestTypeAttribute);
        }

        public virtual async Task DeleteRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue)
        {
            if (requestTypeAttributeValue == null)
                throw new ArgumentNullException(nameof(requestTypeAttributeValue));

            await _requestTypeAttributeValueMapRepository.DeleteAsync(requestTypeAttributeValue);
        }

        /// <summary>
        /// The filter is written after OrderBy, but it still translates into a single query. Values
        /// for the attribute come back sorted by DisplayOrder and then by Id. There is no zero
        /// check here, so 0 queries for values whose RequestTypeAttributeId is 0.
        /// </summary>
        public virtual async Task<IList<RequestTypeAttributeValue>> GetRequestTypeAttributeValuesAsync(int requestTypeAttributeId)
        {
            return await _requestTypeAttributeValueMapRepository.Table.OrderBy(rp => rp.DisplayOrder)
                .ThenBy(rp => rp.Id).Where(rp=>rp.RequestTypeAttributeId == requestTypeAttributeId).ToListAsync();
        }

        public virtual async Task<RequestTypeAttributeValue> GetRequestTypeAttributeValueByIdAsync(int requestTypeAttributeValueId)
        {
            return requestTypeAttributeValueId == 0 ? null : await _requestTypeAttributeValueMapRepository.GetByIdAsync(requestTypeAttributeValueId);
        }

        public virtual async Task InsertRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue)
        {
            if (requestTypeAttributeValue == null)
                throw new ArgumentNullException(nameof(requestTypeAttributeValue));

            await _requestTypeAttributeValueMapRepository.InsertAsync(requestTypeAttributeValue);
        }

        public virtual async Task UpdateRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue)
        {
            if (requestTypeAttributeValue == null)
                throw new ArgumentNullException(nameof(requestTypeAttributeValue));

            await _requestTypeAttributeValueMapRepository.UpdateAsync(requestTypeAttributeValue);
        }

        /// <summary>
        /// Every argument is optional. Positive ids, set dates, a non-empty status list and a
        /// non-empty email each add one AND-ed filter, and soft-deleted requests are always
        /// excluded. The default pageSize is int.MaxValue here. GetAllRequestTypesAsync clamps that
        /// same value to int.MaxValue - 1, but this method does not.
        /// </summary>
        public virtual async Task<IPagedList<CustomerRequest>> SearchCustomerRequestsAsync(
            int storeId = 0, int vendorId = 0,
            int customerId = 0, DateTime? createdFromUtc = null,
            DateTime? createdToUtc = null, List<int> rsIds = null,
            string customerEmail = null,
            int pageIndex = 0, int pageSize = int.MaxValue)
        {

            var query = _rfqRequestMapRepository.Table;
            if (storeId > 0)
                query = query.Where(q => q.StoreId == storeId);

            if (vendorId > 0)
                query = query.Where(q => q.VendorId == vendorId);

            if (customerId > 0)
                query = query.Where(q => q.CustomerId == customerId);

            // Both date bounds are inclusive. A request created exactly at createdFromUtc or
            // exactly at createdToUtc is returned.
            if (createdFromUtc.HasValue)
                query = query.Where(q => createdFromUtc.Value <= q.CreatedOnUtc);
            if (createdToUtc.HasValue)
                query = query.Where(q => createdToUtc.Value >= q.CreatedOnUtc);

            // A null or empty status list means no status filter at all, not "match nothing". A
            // list such as {10, 20} keeps only requests whose RequestStatusId is 10 or 20.
            if (rsIds is not null && rsIds.Any())
                query = query.Where(q => rsIds.Contains(q.RequestStatusId));

            // This is a substring match: "example" matches any stored email containing that text.
            // The null check keeps requests without an email out of the result instead of failing
            // the comparison.
            if (!string.IsNullOrEmpty(customerEmail))
                query = query.Where(o=>o.CustomerEmail != null && o.CustomerEmail.Contains(customerEmail));

            // This is where soft-deleted requests are filtered out. DeleteCustomerRequestAsync
            // relies on it to hide deleted requests from searches.
            query = query.Where(q => !q.Deleted);
            // Newest requests come first. Requests with the same CreatedOnUtc are ordered by
            // ascending Id, which gives stable paging.
            query = query.OrderByDescending(q => q.CreatedOnUtc).ThenBy(q => q.Id);

            return await query.ToPagedListAsync(pageIndex, pageSize);
        }

        public virtual async Task<CustomerRequest> GetCustomerRequestByIdAsync(int customerRequestId)
        {
            // This method has no Deleted filter of its own, unlike SearchCustomerRequestsAsync.
            return customerRequestId == 0 ? null : await _rfqRequestMapRepository.GetByIdAsync(customerRequestId);
        }

        public virtual async Task DeleteCustomerRequestAsync(CustomerRequest customerRequest)
        {
            if (customerRequest == null)
                throw new ArgumentNullException(nameof(customerRequest));

            // Deletion is a soft delete. The flag is set on the passed instance, and the row is
            // saved through UpdateCustomerRequestAsync. The row stays in the table but is excluded
            // by the search above.
            customerRequest.Deleted = true;
            await UpdateCustomerRequestAsync(customerRequest);
        }

        public virtual async Task InsertCustomerRequestAsync(CustomerRequest customerRequest)
        {
            if (customerRequest == null)
                throw new ArgumentNullException(nameof(customerRequest));

            // Email, phone and name longer than 100 characters are cut to their first 100
            // characters before the insert. For example, a 130-character email is stored as
            // characters 0 to 99. Null or whitespace-only values are left as they are. This
            // truncation happens only on insert, not in UpdateCustomerRequestAsync.
            if (!string.IsNullOrWhiteSpace(customerRequest.CustomerEmail)
                && customerRequest.CustomerEmail.Length > 100)
                customerRequest.CustomerEmail = customerRequest.CustomerEmail.Substring(0, 100);

            if (!string.IsNullOrWhiteSpace(customerRequest.CustomerPhone)
                && customerRequest.CustomerPhone.Length > 100)
                customerRequest.CustomerPhone = customerRequest.CustomerPhone.Substring(0, 100);

            if (!string.IsNullOrWhiteSpace(customerRequest.CustomerName)
                && customerRequest.CustomerName.Length > 100)
                customerRequest.CustomerName = customerRequest.CustomerName.Substring(0, 100);

            // The trimmed values were written back onto the caller's object, so the caller sees
            // the truncated strings after this call returns.
            await _rfqRequestMapRepository.InsertAsync(customerRequest);
        }

        /// <summary>
        /// Also used by DeleteCustomerRequestAsync to save the Deleted flag. The entity is saved
        /// exactly as given, with no field checks.
        /// </summary>
        public virtual async Task UpdateCustomerRequestAsync(CustomerRequest customerRequest)
        {
            if (customerRequest == null)
                throw new ArgumentNullException(nameof(customerRequest));

            await _rfqRequestMapRepository.UpdateAsync(customerRequest);
        }

        #endregion

    }
}
