/*
 * Declares the data-access contract for request types and everything attached to them: product,
 * category and manufacturer links, conditions, attributes with their values, and submitted
 * customer requests. Each entity kind gets lookup, insert, update and delete methods. Links,
 * conditions and attributes are fetched by the owning request type's id, and attribute values are
 * fetched by the attribute's id. Request type queries, product-link queries and the customer
 * request search return Nop.Core paged lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

public interface ICustomerRequestService
{
    /// <summary>
    /// Every filter defaults to 0 and showHidden defaults to false. The default paging is page
    /// index 0 with page size int.MaxValue - 1.
    /// </summary>
    Task<IPagedList<RequestType>> GetAllRequestTypesAsync(int productId = 0, int categoryId = 0, int manufacturerId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false);

    Task InsertRequestTypeAsync(RequestType requestType);
    Task<RequestType> GetRequestTypeByIdAsync(int requestTypeId);
    Task UpdateRequestTypeAsync(RequestType requestType);

    Task DeleteRequestTypeAsync(RequestType requestType);

    /// <summary>
    /// Only product links are paged; the category and manufacturer link queries below return plain
    /// IList results and take no paging arguments.
    /// </summary>
    Task<IPagedList<RequestTypeProduct>> GetRequestTypeProductByRequestTypeIdAsync(int requestTypeId, int pageIndex = 0, int pageSize = int.MaxValue - 1);
    Task<RequestTypeProduct> GetRequestTypeProductByIdAsync(int requestProductId);
    Task DeleteRequestTypeProductAsync(RequestTypeProduct requestTypeProduct);
    Task InsertRequestTypeProductAsync(RequestTypeProduct requestTypeProduct);
    Task UpdateRequestTypeProductAsync(RequestTypeProduct requestTypeProduct);

    Task<IList<RequestTypeCategory>> GetRequestTypeCategoriesByRequestTypeIdAsync(int requestTypeId);
    Task<RequestTypeCategory> GetRequestTypeCategoryByIdAsync(int requestTypeCategoryId);
    Task DeleteRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory);
    Task InsertRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory);
    Task UpdateRequestTypeCategoryAsync(RequestTypeCategory requestTypeCategory);

    Task<IList<RequestTypeManufacturer>> GetRequestTypeManufacturersByRequestTypeIdAsync(int requestTypeId);
    Task<RequestTypeManufacturer> GetRequestTypeManufacturerByIdAsync(int requestTypeManufacturerId);
    Task DeleteRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer);
    Task InsertRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer);
    Task UpdateRequestTypeManufacturerAsync(RequestTypeManufacturer requestTypeManufacturer);

    Task<IList<RequestTypeCondition>> GetConditionsByRequestTypeIdAsync(int requestTypeId);
    Task<RequestTypeCondition> GetConditionByIdAsync(int requestTypeConditionId);
    Task DeleteConditionAsync(RequestTypeCondition requestTypeCondition);
    Task InsertConditionAsync(RequestTypeCondition requestTypeCondition);
    Task UpdateConditionAsync(RequestTypeCondition requestTypeCondition);

    /// <summary>
    /// Attributes are looked up by request type id, but their values are looked up by attribute id.
    /// Through this interface, loading a type's full attribute set therefore takes one call for the
    /// attributes and then one call per attribute for its values.
    /// </summary>
    Task<IList<RequestTypeAttribute>> GetRequestTypeAttributesByRequestTypeIdAsync(int requestTypeId);
    Task<RequestTypeAttribute> GetRequestTypeAttributeByIdAsync(int requestTypeAttributeId);
    Task DeleteRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute);
    Task InsertRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute);
    Task UpdateRequestTypeAttributeAsync(RequestTypeAttribute requestTypeAttribute);

    Task DeleteRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue);
    Task<IList<RequestTypeAttributeValue>> GetRequestTypeAttributeValuesAsync(int requestTypeAttributeId);
    Task<RequestTypeAttributeValue> GetRequestTypeAttributeValueByIdAsync(int requestTypeAttributeValueId);
    Task InsertRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue);
    Task UpdateRequestTypeAttributeValueAsync(RequestTypeAttributeValue requestTypeAttributeValue);

    /// <summary>
    /// Every argument is optional: the store, vendor and customer ids default to 0; the
    /// created-date bounds, rsIds and customerEmail default to null; paging defaults to index 0
    /// with size int.MaxValue, one higher than the int.MaxValue - 1 default used by the other paged
    /// queries here.
    /// </summary>
    Task<IPagedList<CustomerRequest>> SearchCustomerRequestsAsync(int storeId = 0, int vendorId = 0, int customerId = 0, System.DateTime? createdFromUtc = null, System.DateTime? createdToUtc = null, List<int> rsIds = null, string customerEmail = null, int pageIndex = 0, int pageSize = int.MaxValue);

    Task<CustomerRequest> GetCustomerRequestByIdAsync(int customerRequestId);

    Task DeleteCustomerRequestAsync(CustomerRequest customerRequest);
    Task InsertCustomerRequestAsync(CustomerRequest customerRequest);
    Task UpdateCustomerRequestAsync(CustomerRequest customerRequest);
}
