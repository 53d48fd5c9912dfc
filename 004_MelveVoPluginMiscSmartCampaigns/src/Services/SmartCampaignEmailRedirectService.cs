using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public class SmartCampaignEmailRedirectService : ISmartCampaignEmailRedirectService
    {
        #region Fields

        private readonly IRepository<SmartCampaignEmailRedirect> _smartCampaignEmailRedirectRepository;
        #endregion

        #region Ctor

        public SmartCampaignEmailRedirectService(IRepository<SmartCampaignEmailRedirect> smartCampaignEmailRedirectRepository)
        {
            _smartCampaignEmailRedirectRepository = smartCampaignEmailRedirectRepository;
        }

        #endregion

        #region Utilities

        #endregion

        #region Methods

        /// <summary>
        /// Gets email redirects by store ID
        /// </summary>
        /// <param name="storeId">Store ID</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Paged list of email redirects</returns>
        public virtual async Task<IPagedList<SmartCampaignEmailRedirect>> GetEmailRedirectsAsync(int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            return await _smartCampaignEmailRedirectRepository.GetAllPagedAsync(query =>
            {
                if (storeId > 0)
                    query = query.Where(x => x.StoreId == storeId || x.StoreId == 0);

                return query.OrderByDescending(x => x.Id);
            }, pageIndex, pageSize);
        }

        /// <summary>
        /// Gets all email redirects as dictionary
        /// </summary>
        /// <param name="storeId">Store ID</param>
        /// <returns>Dictionary of old email to new email</returns>
        public virtual async Task<IDictionary<string, string>> GetAllEmailRedirectsDictionaryAsync(int storeId)
        {
            // Get redirects for all stores (storeId=0) plus store-specific ones
            var allRedirects = await (from r in _smartCampaignEmailRedirectRepository.Table
                                    where r.StoreId == storeId || r.StoreId == 0
                                    orderby r.StoreId == storeId descending, r.Id descending // Store-specific first
                                    select r).ToListAsync();

            var dictionary = new Dictionary<string, string>();
            
            foreach (var redirect in allRedirects)
            {
                if (!string.IsNullOrWhiteSpace(redirect.OldEmail) && !string.IsNullOrWhiteSpace(redirect.NewEmail))
                {
                    var normalizedOldEmail = redirect.OldEmail.Trim().ToLower();
                    if (!dictionary.ContainsKey(normalizedOldEmail))
                    {
                        dictionary.Add(normalizedOldEmail, redirect.NewEmail.Trim());
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Inserts an email redirect
        /// </summary>
        /// <param name="emailRedirect">Email redirect</param>
        public virtual async Task InsertEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect == null)
                throw new ArgumentNullException(nameof(emailRedirect));

            if (!string.IsNullOrWhiteSpace(emailRedirect.OldEmail))
                emailRedirect.OldEmail = emailRedirect.OldEmail.Trim().ToLower();

            if (!string.IsNullOrWhiteSpace(emailRedirect.NewEmail))
                emailRedirect.NewEmail = emailRedirect.NewEmail.Trim().ToLower();

            await _smartCampaignEmailRedirectRepository.InsertAsync(emailRedirect);
        }

        /// <summary>
        /// Updates an email redirect
        /// </summary>
        /// <param name="emailRedirect">Email redirect</param>
        public virtual async Task UpdateEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect == null)
                throw new ArgumentNullException(nameof(emailRedirect));

            if (!string.IsNullOrWhiteSpace(emailRedirect.OldEmail))
                emailRedirect.OldEmail = emailRedirect.OldEmail.Trim().ToLower();

            if (!string.IsNullOrWhiteSpace(emailRedirect.NewEmail))
                emailRedirect.NewEmail = emailRedirect.NewEmail.Trim().ToLower();

            await _smartCampaignEmailRedirectRepository.UpdateAsync(emailRedirect);
        }

        /// <summary>
        /// Gets an email redirect by ID
        /// </summary>
        /// <param name="emailRedirectId">Email redirect ID</param>
        /// <returns>Email redirect</returns>
        public virtual async Task<SmartCampaignEmailRedirect> GetEmailRedirectByIdAsync(int emailRedirectId)
        {
            if (emailRedirectId == 0)
                return null;

            return await _smartCampaignEmailRedirectRepository.GetByIdAsync(emailRedirectId);
        }

        /// <summary>
        /// Deletes an email redirect
        /// </summary>
        /// <param name="emailRedirect">Email redirect</param>
        public virtual async Task DeleteEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect == null)
                throw new ArgumentNullException(nameof(emailRedirect));

            await _smartCampaignEmailRedirectRepository.DeleteAsync(emailRedirect);
        }

        /// <summary>
        /// Gets an email redirect by old email address (with store preference)
        /// </summary>
        /// <param name="oldEmail">Old email address</param>
        /// <param name="storeId">Store ID</param>
        /// <returns>Email redirect</returns>
        public virtual async Task<SmartCampaignEmailRedirect> GetEmailRedirectByOldEmailAndStoreIdAsync(string oldEmail, int storeId)
        {
            if (string.IsNullOrWhiteSpace(oldEmail))
                return null;

            var normalizedOldEmail = oldEmail.Trim().ToLower();
            
            // Get all redirects for this email, ordered by store preference then by ID
            var redirect = await (from r in _smartCampaignEmailRedirectRepository.Table
                    where (r.StoreId == storeId || r.StoreId == 0) && r.OldEmail.Trim().ToLower() == normalizedOldEmail
                    orderby r.StoreId == storeId descending, r.Id descending // Store-specific first, then newest
                    select r).FirstOrDefaultAsync();

            return redirect;
        }

        #endregion
    }
}
