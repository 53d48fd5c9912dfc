/*
 * Holds the sending side of campaign processing. A serializable requirement node can nest child
 * nodes to form a tree for caching. A helper maps an email through an optional redirect
 * dictionary. Public entry points validate their input and then hand off to the two-argument send
 * overload. Stores are resolved from the campaign's store id, and the scheduled entry point cleans
 * up reports before it runs the campaigns.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// SmartCampaign processing service
/// </summary>
public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Nested classes

    /// <summary>
    /// Requirement for caching class
    /// </summary>
    [Serializable]
    public class RequirementForCaching
    {
        public RequirementForCaching()
        {
            // The list is created here so a group node can add children right away, without a null
            // check.
            ChildRequirements = new List<RequirementForCaching>();
        }

        public int Id { get; set; }

        public int ExternalId { get; set; }

        public bool IsGroup { get; set; }

        public GroupInteractionType? InteractionType { get; set; }

        public IList<RequirementForCaching> ChildRequirements { get; set; }

        public string RequirementCategory { get; set; }

        public string RequirementProperty { get; set; }

        public string RequirementOperator { get; set; }

        public string RequirementValue { get; set; }

        public bool ForAllCart { get; set; }
    }

    #endregion

    #region Utils

    private string GetMappedValue(string value)
    {
        // A blank value, or a missing or empty redirect dictionary, returns the input unchanged.
        if (string.IsNullOrWhiteSpace(value) || _emailRedirects == null || _emailRedirects.Count == 0)
            return value;

        var key = value.Trim().ToLower();
        // A blank mapped value is ignored, and the original untrimmed value comes back.
        if (_emailRedirects.TryGetValue(key, out var mappedValue) && !string.IsNullOrWhiteSpace(mappedValue))
            return mappedValue;

        return value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sends the present email for the whole rigth recipients
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign to process</param>
    /// <returns>Sent email count</returns>
    public virtual async Task<int> SendEmailsSmartCampaignAsync(SmartCampaign smartCampaign)
    {
        // The manual-list entry point calls the same overload but passes a non-empty list.
        return await SendEmailsSmartCampaignAsync(smartCampaign, null);
    }

    /// <summary>
    /// Sends smart campaign only to the manual entered emails
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign to process</param>
    /// <param name="manualEmails">Manual emails to send campaign to</param>
    /// <returns>Sent email count</returns>
    public virtual async Task<int> SendEmailsToManualListAsync(SmartCampaign smartCampaign, IList<string> manualEmails)
    {
        if (smartCampaign == null)
            throw new ArgumentNullException(nameof(smartCampaign));

        // The type is checked before the list, so a wrong-type campaign throws even when the list
        // is empty.
        if (smartCampaign.SmartCampaignType != SmartCampaignType.ByManualEmailList)
            throw new NopException("This method only processes SmartCampaigns of type 'ByManualEmailList'.");

        // A null or empty list returns 0 without calling the send overload.
        if (manualEmails == null || !manualEmails.Any())
            return 0;

        return await SendEmailsSmartCampaignAsync(smartCampaign, manualEmails);
    }

    /// <summary>
    /// Gets stores for sending emails
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <returns>Stores</returns>
    public async Task<IList<Store>> GetStoresAsync(SmartCampaign smartCampaign)
    {
        IList<Store> stores = new List<Store>();

        // A store id of 0 selects every store. An unknown id yields an empty list rather than an
        // error.
        if (smartCampaign.StoreId != 0)
        {
            var store = await _storeService.GetStoreByIdAsync(smartCampaign.StoreId);
            if (store != null)
                stores.Add(store);
        }
        else
            stores = await _storeService.GetAllStoresAsync();
        return stores;
    }

    public virtual async Task SendEmailsAsync()
    {
        await ClearReportsAsync();

        var days = 30;

        if (days > 0)
        {
            var fromDate = DateTime.UtcNow.AddDays(-days);
            // Uses a from date 30 days back and asks for a very large page, so that most matching
            // reports come back in one call.
            var reports = await _smartCampaignService.GetAllReportsAsync(null, fromDate, null, 0, 0, int.MaxValue - 1);

            // Delete is called only when the query returned something.
            if (reports.Any())
                await _smartCampaignService.DeleteReportsAsync(reports);
        }

        // Campaigns run only after both report cleanup steps have finished.
        await ExecuteSmartCampaignsAsync();
    }

    #endregion
}
