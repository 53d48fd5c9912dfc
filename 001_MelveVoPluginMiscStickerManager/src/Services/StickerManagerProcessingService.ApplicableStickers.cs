/*
 * Builds the list of stickers to show in the top menu for a store. It queries published, undeleted
 * top-menu stickers whose optional start and end times bracket the current UTC time. Only when
 * some loaded sticker needs it does it narrow the query by customer role or store mapping. It then
 * returns the result sorted. Log lines are gathered in one buffer and written once through
 * LogAsync when logging is enabled.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Customers;
using Nop.Web.Framework.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Web.Framework.Models.Extensions;
using System.Linq.Expressions;
using System.Text;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{

    public partial class StickerManagerProcessingService : IStickerManagerProcessingService
    {
        public async Task<IList<StickerRecord>> GetApplicableStickerRecordsAsync(int storeId, int[] allowedCustomerRolesIds)
        {
            var sbLoggedMessage = new StringBuilder();
            //Log the current store for troubleshooting purposes
            if (_enableLogging)
            {
                sbLoggedMessage.AppendLine($"StickerManager - Store Id: {storeId}, Roles: {string.Join(",", allowedCustomerRolesIds)}");
            }
            // A null start or end date means no limit on that side; both comparisons are strict,
            // so a sticker whose start equals the current time is left out.
            var stickerQuery = from s in _stickerRecordRepository.Table
                               where !s.Deleted && s.Published && s.IncludeInTopMenu
                                     && (!s.DatenStartUtc.HasValue || s.DatenStartUtc.Value < DateTime.UtcNow)
                                     && (!s.DatenEndUtc.HasValue || s.DatenEndUtc.Value > DateTime.UtcNow)
                               select s;
            // This first load lets the code see whether any result uses role or store limits
            // before it builds and runs a filtered query.
            var allStickers = await stickerQuery.ToListAsync();
            //ACL (access control list)
            if (allStickers.Any(s => s.SubjectToAcl) || allStickers.Any(s => s.LimitedToStores))
            {
                //Customer roles
                if (allStickers.Any(s => s.SubjectToAcl))
                {
                    var customer = await _workContext.GetCurrentCustomerAsync();
                    var customerRoleIds = await _customerService.GetCustomerRoleIdsAsync(customer, false);
                    // The filter is applied to the same query, so it adds to the date and flag
                    // conditions; the role ids come from the current customer, not from the array
                    // passed in.
                    stickerQuery = await GetFilteredQueryAsync<StickerRecord>(stickerQuery, customerRoleIds);
                }
                //Store mapping
                if (allStickers.Any(s => s.LimitedToStores))
                {
                    stickerQuery = await GetFilteredQueryAsync<StickerRecord>(stickerQuery, storeId);
                }
                // Runs the combined query again and replaces the unfiltered list.
                allStickers = await stickerQuery.ToListAsync();
            }
            var qDisplayOrderedList = allStickers.OrderBy(s => s.TopMenuDisplayOrder);
            // Id breaks ties between equal display orders, e.g. two stickers with order 1 and ids
            // 7 and 3 come out as 3 then 7.
            var allStickerRecords = qDisplayOrderedList.ThenBy(s => s.Id).ToList();
            if (_enableLogging)
            {
                sbLoggedMessage.AppendLine($"Total Stickers available: {allStickerRecords.Count()}");

            }
            if (_enableLogging)
            {
                await LogAsync(sbLoggedMessage.ToString());
            }
            return allStickerRecords;
        }

        /// <summary>
        /// Checks the logging flag itself as well, so it can be called without a guard of its own.
        /// </summary>
        public virtual async Task LogAsync(string message)
        {
            if (_enableLogging)
            {
                await _logger.LogMessageAsync(message);
            }
        }
    }
}
