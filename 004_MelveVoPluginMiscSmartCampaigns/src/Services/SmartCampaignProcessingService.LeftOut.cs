// Left out of the build (see README): the methods of another product that stood in SmartCampaignProcessingService.cs;
// they read types and members this part does not have, and nothing calls them.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Areas.Admin.Models;
using MelveVo.Plugin.Misc.SmartCampaigns.Classes;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Gdpr;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Linq2DbExtensions = LinqToDB.Linq2DbExtensions;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.SmartCampaigns.Helpers;
using Nop.Core.Domain.Customers;
using MelveVo.Plugin.Misc.SmartCampaigns.Services.LongTask;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

public partial class SmartCampaignProcessingService
{
    private async Task<IList<SmartCampaignProduct>?> GetSmartCampaignProductsFromDbAsync(SmartCampaign smartCampaign)
    {
        var query = _smartCampaignService.GetExcludedProductsAsync(smartCampaign.Id).AsQueryable();

        return await query.ToListAsync();
    }

    /// <summary>
    /// The main purpose of the method is to clear caches if it is time to do it
    /// </summary>
    /// <returns></returns>
    private async Task UpdateCheckedItemsAsync()
    {
        if (CommonHelper.ClearCustomerCachedDataIfNeeded(_cacheManager))
        {

            await LogMessageAsync($"BEFORE ItemsAreCleared are cleared at {DateTime.Now}");

            _customersSkip = -1;

            _loginFrom = null;

            _customerIdsCachedInRuns = new Dictionary<int, int[]>();

            _customersInCacheCheck = new Dictionary<int, bool>();
            _customersInPurchasedWithOrderItemsCheck = new Dictionary<int, bool>();


            // Results of checking requirements
            _requirementResultsCache = new Dictionary<(int, int), bool?>();

            if (_isMultilingual)
            {
                _newsLetterSubscriptions = new List<NewsLetterSubscription>();
            }

            await LogMessageAsync($"AFTER ItemsAreCleared are cleared at {DateTime.Now}");
        }
    }
}
