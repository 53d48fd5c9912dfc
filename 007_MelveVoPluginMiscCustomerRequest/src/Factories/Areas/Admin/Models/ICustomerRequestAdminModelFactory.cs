/*
 * Declares the admin contract for building customer request screens: a prepared search model is
 * also the input for the list, and the details model is filled from one stored customer request.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;

public interface ICustomerRequestAdminModelFactory
{
    Task<CustomerRequestSearchModel> PrepareCustomerRequestSearchModelAsync(CustomerRequestSearchModel searchModel);
    Task<CustomerRequestListModel> PrepareCustomerRequestListModelAsync(CustomerRequestSearchModel searchModel);
    Task<CustomerRequestDetailsModel> PrepareCustomerRequestDetailsModelAsync(CustomerRequestDetailsModel model, CustomerRequest customerRequest, bool excludeProperties);
}
