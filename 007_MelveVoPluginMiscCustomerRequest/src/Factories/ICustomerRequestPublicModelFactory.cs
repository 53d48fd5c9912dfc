/*
 * Declares the storefront contract for customer request models: attribute models for a request
 * type, the request form model for a product, a request list built with no arguments, and the
 * details of one request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories;

public interface ICustomerRequestPublicModelFactory
{
    Task<IList<CustomerRequestModel.RequestTypeAttributeModel>> PrepareCustomRequestTypeAttributesAsync(RequestType requestType, string overrideAttributesXml = "");

    /// <summary>
    /// Optional arguments default to excludeProperties false and an empty override XML string.
    /// </summary>
    Task<CustomerRequestModel> PrepareCustomerRequestModelAsync(CustomerRequestModel model, RequestType requestType, int productId,
        bool excludeProperties = false, string overrideCustomCustomerAttributesXml = "");

    Task<CustomerRequestListModel> PrepareCustomerRequestsListModelAsync();

    Task<CustomerRequestDetailsModel> PrepareRequestDetailsModelAsync(CustomerRequest customerRequest);
}
