/*
 * Stores per-store e-mail redirect records: a paged list, a string dictionary per store, CRUD by
 * entity or id, and lookup of a record by its old address and store id.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

public interface ISmartCampaignEmailRedirectService
{
    /// <summary>
    /// The default page size of int.MaxValue - 1 asks for all matching records in a single page.
    /// </summary>
    Task<IPagedList<SmartCampaignEmailRedirect>> GetEmailRedirectsAsync(int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1);
    Task<IDictionary<string, string>> GetAllEmailRedirectsDictionaryAsync(int storeId);
    Task InsertEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect);
    Task UpdateEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect);
    Task<SmartCampaignEmailRedirect> GetEmailRedirectByIdAsync(int emailRedirectId);
    Task DeleteEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect);
    Task<SmartCampaignEmailRedirect> GetEmailRedirectByOldEmailAndStoreIdAsync(string oldEmail, int storeId);
}
