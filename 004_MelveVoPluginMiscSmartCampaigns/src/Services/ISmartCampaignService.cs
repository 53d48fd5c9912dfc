/*
 * Declares the async contract for storing and querying smart campaigns and the records tied to a
 * campaign by its id: its products, requirements, reports and queued messages. Every member
 * returns a Task, so callers await each call. List queries return Nop.Core's IPagedList, which
 * carries the page index, page size and totals along with the items. Requirements can be read
 * three ways: every requirement for a campaign, only the top-level ones, or those under a given
 * requirement.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using Nop.Services.Stores;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public interface ISmartCampaignService
    {
        Task InsertSmartCampaignAsync(SmartCampaign smartCampaign);
        Task UpdateSmartCampaignAsync(SmartCampaign smartCampaign);
        Task DeleteSmartCampaignAsync(SmartCampaign campaign);
        Task<SmartCampaign> GetSmartCampaignByIdAsync(int smartCampaignId);
        /// <summary>
        /// Every filter is optional. With no paging arguments, pageIndex 0 and a pageSize of
        /// int.MaxValue - 1 ask for a single page big enough to hold the whole result.
        /// </summary>
        Task<IPagedList<SmartCampaign>> GetAllSmartCampaignsAsync(
                List<int> scTypeIds = null, 
                int storeId = 0, 
                string keywords = null,
                int pageIndex = 0,
                int pageSize = int.MaxValue - 1,
                bool showHidden = false);

        /// <summary>
        /// Uses the same paging defaults as the campaign list, so callers that pass only the
        /// campaign id get one all-inclusive page.
        /// </summary>
        Task<IPagedList<SmartCampaignProduct>> GetSmartCampaignProductBySmartCampaignIdAsync(int smartCampaignId,
                                                      int pageIndex = 0,
                                                      int pageSize = int.MaxValue - 1);

        Task<SmartCampaignProduct> GetSmartCampaignProductByIdAsync(int smartCampaignProductId);
        Task DeleteSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct);
        Task InsertSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct);
        Task UpdateSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct);

        /// <summary>
        /// topLevelOnly defaults to false, so callers must opt in to leaving out nested
        /// requirements.
        /// </summary>
        Task<IList<SmartCampaignRequirement>> GetRequirementsBySmartCampaignIdAsync(int smartCampaignId, bool topLevelOnly = false);
        Task<SmartCampaignRequirement> GetRequirementByIdAsync(int smartCampaignRequirementId);
        Task DeleteRequirementAsync(SmartCampaignRequirement smartCampaignRequirement);
        Task InsertRequirementAsync(SmartCampaignRequirement smartCampaignRequirement);
        Task UpdateRequirementAsync(SmartCampaignRequirement smartCampaignRequirement);
        /// <summary>
        /// Takes the parent requirement entity itself, not its id.
        /// </summary>
        Task<IList<SmartCampaignRequirement>> GetRequirementsByParentAsync(SmartCampaignRequirement smartCampaignRequirement);

        /// <summary>
        /// Both date bounds and the level are nullable, so each can be left off on its own.
        /// </summary>
        Task<IPagedList<SmartCampaignReport>> GetAllReportsAsync(
            DateTime? fromUtc = null,
            DateTime? toUtc = null,
            ReportLevel? reportLevel = null,
            int smartCampaignId = 0,
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1);
        Task<SmartCampaignReport> GetReportByIdAsync(int smartCampaignReportId);
        /// <summary>
        /// Looks up several reports at once from an id array, which pairs with DeleteReportsAsync
        /// for removing them in bulk.
        /// </summary>
        Task<IList<SmartCampaignReport>> GetReportByIdsAsync(int[] smartCampaignReportIds);
        Task DeleteReportAsync(SmartCampaignReport smartCampaignReport);
        Task DeleteReportsAsync(IList<SmartCampaignReport> smartCampaignReports);
        Task InsertReportAsync(SmartCampaignReport smartCampaignReport);
        Task UpdateReportAsync(SmartCampaignReport smartCampaignReport);
        /// <summary>
        /// Takes no arguments, unlike ClearMessagesAsync, which is limited to one campaign and a
        /// day count.
        /// </summary>
        Task ClearReportsAsync();

        /// <summary>
        /// The campaign id is required. The order id and email are optional filters that default to
        /// 0 and null.
        /// </summary>
        Task<IPagedList<MessageQueue>> GetMessageQueuesBySmartCampaignIdAsync(
            int smartCampaignId,
            int orderId = 0,
            string email = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1);

        Task InsertMessageQueueAsync(MessageQueue messageQueue);
        Task UpdateMessageQueueAsync(MessageQueue messageQueue);

        Task<MessageQueue> GetMessageQueueByIdAsync(int messageQueueId);
        Task DeleteMessageQueueAsync(MessageQueue messageQueue);
        /// <summary>
        /// The caller passes the campaign and the number of days as a plain integer.
        /// </summary>
        Task ClearMessagesAsync(int smartCampaignId, int clearMessageDays);
    }
}
