using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Data;
using Nop.Core;
using Nop.Services.Stores;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// Service for managing unsubscribers.
/// </summary>
public class SmartCampaignUnsubscriberService : ISmartCampaignUnsubscriberService
{
    private readonly IRepository<SmartCampaignUnsubscriber> _smartCampaignUnsubscriberRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartCampaignUnsubscriberService"/> class.
    /// </summary>
    /// <param name="smartCampaignUnsubscriberRepository">The repository for unsubscribers.</param>
    public SmartCampaignUnsubscriberService(IRepository<SmartCampaignUnsubscriber> smartCampaignUnsubscriberRepository)
    {
        _smartCampaignUnsubscriberRepository = smartCampaignUnsubscriberRepository;
    }

    /// <summary>
    /// Gets all unsubscribers.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    /// <param name="email">Email.</param>
    /// <param name="pageIndex">Page index.</param>
    /// <param name="pageSize">Page size.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the Paged list of unsubscribers.
    /// </returns>
    public virtual async Task<IPagedList<SmartCampaignUnsubscriber>> GetUnsubscribersAsync(int storeId = 0,
        string email = null,
        int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        var unsubscribers = await _smartCampaignUnsubscriberRepository.GetAllPagedAsync(query =>
        {
            if (storeId > 0)
                query = query.Where(rq => rq.StoreId == storeId || rq.StoreId == 0);
            if (!string.IsNullOrWhiteSpace(email))
                query = query.Where(rq => rq.Email.Contains(email));
            return query.OrderByDescending(unsubscriber => unsubscriber.Id);

        }, pageIndex, pageSize);

        return unsubscribers;
    }

    /// <summary>
    /// Inserts a unsubscriber.
    /// </summary>
    /// <param name="unsubscriber">Unsubscriber.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public virtual async Task InsertUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber)
    {
        if (unsubscriber == null)
            throw new ArgumentNullException(nameof(unsubscriber));

        if (string.IsNullOrWhiteSpace(unsubscriber.Email))
            throw new ArgumentNullException(nameof(unsubscriber.Email));

        unsubscriber.Email = unsubscriber.Email.Trim().ToLower();
        
        await _smartCampaignUnsubscriberRepository.InsertAsync(unsubscriber, true);
    }

    /// <summary> 
    /// Updates a unsubscriber.
    /// </summary>
    /// <param name="unsubscriber">Unsubscriber.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public virtual async Task UpdateUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber)
    {
        if (unsubscriber == null)
            throw new ArgumentNullException(nameof(unsubscriber));

        unsubscriber.Email = unsubscriber.Email.Trim().ToLower();

        await _smartCampaignUnsubscriberRepository.UpdateAsync(unsubscriber, true);
    }

    /// <summary>
    /// Gets unsubscriber by unsubscriber identifier.
    /// </summary>
    /// <param name="unsubscriberId">Unsubscriber identifier.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the Unsubscriber. Null if not found.
    /// </returns>
    public virtual async Task<SmartCampaignUnsubscriber?> GetUnsubscriberByIdAsync(int unsubscriberId)
    {
        if (unsubscriberId == 0)
            return null;

        return await _smartCampaignUnsubscriberRepository.GetByIdAsync(unsubscriberId);
    }

    /// <summary>
    /// Deletes a unsubscriber.
    /// </summary>
    /// <param name="unsubscriber">Unsubscriber.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// </returns>
    public virtual async Task DeleteUnsubscriberAsync(SmartCampaignUnsubscriber unsubscriber)
    {
        if (unsubscriber == null)
            throw new ArgumentNullException(nameof(unsubscriber));

        await _smartCampaignUnsubscriberRepository.DeleteAsync(unsubscriber, true);
    }


    /// <summary>
    /// Gets a unsubscriber by email and store identifier
    /// </summary>
    /// <param name="email">Email.</param>
    /// <param name="storeId">Store identifier.</param>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the Unsubscriber. Null if not found.
    /// </returns>
    public virtual async Task<SmartCampaignUnsubscriber?> GetUnsubscriberByEmailandStoreIdAsync(string email, int storeId)
    {
        if (string.IsNullOrWhiteSpace(email))
            return null;
        var normalizedEmail = email.Trim().ToLower();

        var query = _smartCampaignUnsubscriberRepository.Table
            .Where(x => (x.StoreId == storeId || x.StoreId == 0) &&
                        x.Email.Trim().ToLower() == normalizedEmail);

        return await query.FirstOrDefaultAsync();
    }
}
