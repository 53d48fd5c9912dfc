/*
 * Declares the factory that builds customer request models: attribute lists for a request type,
 * the request form, the request list and one request's details.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories
{
    public interface ICustomerRequestModelFactory
    {
        IList<CustomerRequestModel.RequestTypeAttributeModel> PrepareCustomRequestTypeAttributes(RequestType requestType, string overrideAttributesXml = "");
        /// <summary>
        /// Callers may omit excludeProperties and the override XML, which then default to false and
        /// an empty string.
        /// </summary>
        CustomerRequestModel PrepareCustomerRequestModel(CustomerRequestModel model, RequestType requestType, int productId, bool excludeProperties = false, string overrideCustomCustomerAttributesXml = "");
        CustomerRequestListModel PrepareCustomerRequestsListModel();
        CustomerRequestDetailsModel PrepareRequestDetailsModel(CustomerRequest customerRequest);
    }
}
