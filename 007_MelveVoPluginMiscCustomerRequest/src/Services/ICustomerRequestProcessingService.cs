/*
 * Declares the contract that yields request button models for a product, category, manufacturer
 * and widget zone, and the list of cached request types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services;

public interface ICustomerRequestProcessingService
{
    Task<IList<CustomerRequestButtonModel>> GetCustomerRequestButtonModelAsync(int productId, int categoryId, int manufacturerId, string widgetZone);

    Task<IList<RequestTypeCached>> GetAllRequestTypeCachedAsync();
}
