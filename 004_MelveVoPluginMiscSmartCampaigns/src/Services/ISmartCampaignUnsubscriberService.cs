/*
 * Declares the async contract for an unsubscribe list scoped by store and email. It covers paged
 * filtering, insert, update and delete, and a lookup by id or by an email and store pair.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public interface ISmartCampaignUnsubscriberService
    {
        Task<IPagedList<SmartCampaignUnsubscriber>> GetUnsubscribersAsync(
            int storeId = 0, 
            string email = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue - 1);

        Task InsertUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber);

        Task UpdateUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber);

         Task<SmartCampaignUnsubscriber> GetUnsubscriberByIdAsync(int unsubscriberId);

        Task DeleteUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber);

        /// <summary>
        /// Matches on the email and store id together rather than on the email alone.
        /// </summary>
        Task<SmartCampaignUnsubscriber> GetUnsubscriberByEmailandStoreIdAsync(string email, int storeId);
    }
}
