/*
 * Data access for the smart campaign plugin. It wraps one repository per entity (campaigns, their
 * products, requirements, reports, message queue rows, unsubscribers and email redirects) plus the
 * platform's queued-email table, and offers insert, update, delete, by-id and filtered queries
 * over them. The only state the methods share is the injected repositories, so they can be called
 * in any order. In store-scoped queries, StoreId 0 counts as every store. Unsubscriber and
 * redirect addresses are trimmed and lowercased on write. Two methods also work on the
 * queued-email table: ClearMessagesAsync checks it to decide which message queue rows may be
 * purged, and InsertUnsubscriberAsync deletes scheduled future mail for a newly unsubscribed
 * address.
 */
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// SmartCampaign service
    /// </summary>
    public class SmartCampaignService : ISmartCampaignService
    {
        #region Fields

        /// <summary>
        /// Each repository covers one entity table. All are set once in the constructor and never
        /// reassigned, so the service keeps no mutable state of its own.
        /// </summary>
        private readonly IRepository<Domain.SmartCampaign> _smartCampaignRepository;
        private readonly IRepository<Domain.SmartCampaignProduct> _smartCampaigProductRepository;
        private readonly IRepository<SmartCampaignReport> _smartCampaigReportRepository;
        private readonly IRepository<SmartCampaignRequirement> _smartCampaignRequirementRepository;
        private readonly IRepository<Domain.MessageQueue> _messageQueueRepository;
        private readonly IRepository<Domain.SmartCampaignUnsubscriber> _smartCampaignUnsubscriberRepository;
        private readonly IRepository<Domain.SmartCampaignEmailRedirect> _smartCampaignEmailRedirectRepository;
        /// <summary>
        /// The platform's outgoing email queue. This service reads it in ClearMessagesAsync to see
        /// whether a message queue row's email has been sent, and deletes future scheduled entries
        /// from it in InsertUnsubscriberAsync.
        /// </summary>
        private readonly IRepository<QueuedEmail> _queuedEmailRepository;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public SmartCampaignService(IRepository<Domain.SmartCampaign> smartCampaignRepository,
            IRepository<Domain.SmartCampaignProduct> smartCampaigProductRepository,
            IRepository<SmartCampaignReport> smartCampaigReportRepository,
            IRepository<SmartCampaignRequirement> smartCampaignRequirementRepository,
            IRepository<Domain.MessageQueue> messageQueueRepository,
            IRepository<Domain.SmartCampaignUnsubscriber> smartCampaignUnsubscriberRepository,
            IRepository<Domain.SmartCampaignEmailRedirect> smartCampaignEmailRedirectRepository,
            IRepository<QueuedEmail> queuedEmailRepository)
        {
            _smartCampaignRepository = smartCampaignRepository;
            _smartCampaigProductRepository = smartCampaigProductRepository;
            _smartCampaigReportRepository = smartCampaigReportRepository;
            _smartCampaignRequirementRepository = smartCampaignRequirementRepository;
            _messageQueueRepository = messageQueueRepository;
            _queuedEmailRepository = queuedEmailRepository;
            _smartCampaignUnsubscriberRepository = smartCampaignUnsubscriberRepository;
            _smartCampaignEmailRedirectRepository = smartCampaignEmailRedirectRepository;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Insert a smartCampaign
        /// </summary>
        /// <param name="smartCampaign">smartCampaign</param>
        public virtual async Task InsertSmartCampaignAsync(SmartCampaign smartCampaign)
        {
            // Null is rejected before the repository is called. The same guard is repeated in
            // every insert, update and delete below.
            if (smartCampaign is null)
                throw new ArgumentNullException(nameof(smartCampaign));

            await _smartCampaignRepository.InsertAsync(smartCampaign);
        }


        /// <summary>
        /// Update a smartCampaign
        /// </summary>
        /// <param name="smartCampaign">smartCampaign</param>
        public virtual async Task UpdateSmartCampaignAsync(SmartCampaign smartCampaign)
        {
            if (smartCampaign is null)
                throw new ArgumentNullException(nameof(smartCampaign));

            await _smartCampaignRepository.UpdateAsync(smartCampaign);
        }


        /// <summary>
        /// Delete a smartCampaign
        /// </summary>
        /// <param name="smartCampaign">smartCampaign</param>
        public virtual async Task DeleteSmartCampaignAsync(SmartCampaign smartCampaign)
        {
            // Only the campaign row is deleted through its repository. Its products, requirements,
            // reports and message queue rows are not touched by this method.
            if (smartCampaign is null)
                throw new ArgumentNullException(nameof(smartCampaign));

            await _smartCampaignRepository.DeleteAsync(smartCampaign);
        }


        /// <summary>
        /// Gets a smartCampaign by smartCampaign identifier
        /// </summary>
        /// <param name="smartCampaignId">SmartCampaign identifier</param>
        /// <returns>SmartCampaign</returns>
        public virtual async Task<SmartCampaign> GetSmartCampaignByIdAsync(int smartCampaignId)
        {
            // Identifier 0 means no campaign and returns null without a database round trip.
            // Negative values are passed on to the repository.
            if (smartCampaignId == 0)
                return null;

            // Passes a cache-key factory that returns null, while the other by-id lookups in this
            // service pass no factory at all. How this argument affects caching is decided by the
            // repository.
            return await _smartCampaignRepository.GetByIdAsync(smartCampaignId, cache => null);
        }

        /// <summary>
        /// Gets all smartCampaigns
        /// </summary>
        /// <param name="scTypeIds">SmartCampaign Type Ids</param>
        /// <param name="storeId">Store ID</param>
        /// <param name="keywords">Keywords</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">Whether to show hidden records</param>
        /// <returns>smartCampaigns</returns>
        public virtual async Task<IPagedList<Domain.SmartCampaign>> GetAllSmartCampaignsAsync(List<int> scTypeIds = null, int storeId = 0, string keywords = null,
            int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            // Filters are added to the query inside the callback and run as one paged database
            // query. Each filter is only added when its argument is set. With all defaults, the
            // call returns every active campaign, newest first, in a single page of up to
            // int.MaxValue - 1 items.
            var campaigns = await _smartCampaignRepository.GetAllPagedAsync(query =>
            {
                // A null or empty type list means no type filter, not "match nothing". A positive
                // storeId then keeps campaigns of that store plus those with StoreId 0, which
                // apply to every store; storeId 0 or below skips store filtering. Non-blank
                // keywords are matched as a substring of Name.
                if (scTypeIds != null && scTypeIds.Any())
                    query = query.Where(c => scTypeIds.Contains(c.SmartCampaignTypeId));

                //Store mapping
                if (storeId > 0)
                    query = query.Where(c => c.StoreId == 0 || c.StoreId == storeId);

                //Keywords
                if (!string.IsNullOrWhiteSpace(keywords))
                    query = query.Where(c => c.Name.Contains(keywords));

                // With showHidden false, only IsActive campaigns are kept. Passing true also
                // returns inactive ones.
                if (!showHidden)
                    query = query.Where(c => c.IsActive);

                // Ordering is applied after every filter and before paging, so page 0 holds the
                // most recently created campaigns that passed the filters.
                query = query.OrderByDescending(c => c.CreatedOnUtc);

                return query;
            }, pageIndex, pageSize);

            return campaigns;
        }

        #endregion

        #region SmartCampaignProducts

        /// <summary>
        /// Gets SmartCampaignaProduct collection
        /// </summary>
        /// <param name="smartCampaignId">SmartCampaign identifier</param>
        /// <returns>SmartCampaignProduct collection</returns>
        public virtual async Task<IPagedList<Domain.SmartCampaignProduct>> GetSmartCampaignProductBySmartCampaignIdAsync(int smartCampaignId,
            int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            // Identifier 0 returns an empty paged list that carries the requested index and size,
            // instead of querying, so callers can page over the result without a null check.
            if (smartCampaignId == 0)
                return new PagedList<SmartCampaignProduct>(new List<SmartCampaignProduct>(), pageIndex, pageSize);

            var scp = await _smartCampaigProductRepository.GetAllPagedAsync(query => {
                // Products are tied to a campaign through SmartCampaignId. Ordering by ascending
                // Id gives paging a fixed order across pages.
                query = query.Where(c => c.SmartCampaignId == smartCampaignId);
                query = query.OrderBy(c => c.Id);

                return query;
            }, pageIndex, pageSize);

            return scp;
        }

        /// <summary>
        /// Gets a SmartCampaigProduct
        /// </summary>
        /// <param name="smartCampaignProductId">SmartCampaignProduct identifier</param>
        /// <returns>SmartCampaignProduct</returns>
        public virtual async Task<SmartCampaignProduct> GetSmartCampaignProductByIdAsync(int smartCampaignProductId)
        {
            // As with campaigns, identifier 0 returns null without querying.
            if (smartCampaignProductId == 0)
                return null;

            return await _smartCampaigProductRepository.GetByIdAsync(smartCampaignProductId);
        }

        /// <summary>
        /// Deletes a smartCampaignProduct
        /// </summary>
        /// <param name="smartCampaignProduct">SmartCampaignProduct</param>
        public virtual async Task DeleteSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct)
        {
            if (smartCampaignProduct == null)
                throw new ArgumentNullException(nameof(smartCampaignProduct));

            await _smartCampaigProductRepository.DeleteAsync(smartCampaignProduct);
        }

        /// <summary>
        /// Inserts a smartCampaignProduct
        /// </summary>
        /// <param name="smartCampaignProduct">SmartCampaignProduct</param>
        public virtual async Task InsertSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct)
        {
            if (smartCampaignProduct is null)
                throw new ArgumentNullException(nameof(smartCampaignProduct));

            await _smartCampaigProductRepository.InsertAsync(smartCampaignProduct);
        }

        /// <summary>
        /// Updates the smartCampaignProduct
        /// </summary>
        /// <param name="smartCampaignProduct">SmartCampaignProduct</param>
        public virtual async Task UpdateSmartCampaignProductAsync(SmartCampaignProduct smartCampaignProduct)
        {
            if (smartCampaignProduct is null)
                throw new ArgumentNullException(nameof(smartCampaignProduct));

            await _smartCampaigProductRepository.UpdateAsync(smartCampaignProduct);
        }

        #endregion

        #region Requirements

        /// <summary>
        /// Gets all SmartCampaignRequirements by SmartCampaign identifier
        /// </summary>
        /// <param name="smartCampaignId">The SmartCampaign identifier</param>
        /// <param name="topLevelOnly">Top level only</param>
        /// <returns>SmartCampaignRequirements</returns>
        public virtual async Task<IList<SmartCampaignRequirement>> GetRequirementsBySmartCampaignIdAsync(int smartCampaignId, bool topLevelOnly = false)
        {
            // Identifier 0 returns an empty list. A negative identifier skips the campaign filter
            // in the next step, so the query then covers the requirements of every campaign.
            if (smartCampaignId == 0)
                return new List<SmartCampaignRequirement>();

            var query = _smartCampaignRequirementRepository.Table;

            if (smartCampaignId > 0)
                query = query.Where(s => s.SmartCampaignId == smartCampaignId);

            // Top-level requirements are those with no ParentId. Child requirements hold their
            // parent's Id, which forms a tree that GetRequirementsByParentAsync walks one level at
            // a time.
            if (topLevelOnly)
                query = query.Where(s => s.ParentId.HasValue == false);

            query = query.OrderBy(smartCampaignRequirement => smartCampaignRequirement.Id);

            // This list is not paged, unlike most lists here: the whole filtered set is loaded
            // into memory, ordered by ascending Id.
            var requirements = await query.ToListAsync();

            return requirements;
        }

        /// <summary>
        /// Gets a SmartCampaignRequirement
        /// </summary>
        /// <param name="smartCampaignRequirementId">SmartCampaignRequirement identifier</param>
        /// <returns>SmartCampaignRequirement</returns>
        public virtual async Task<SmartCampaignRequirement> GetRequirementByIdAsync(int smartCampaignRequirementId)
        {
            if (smartCampaignRequirementId == 0)
                return null;

            return await _smartCampaignRequirementRepository.GetByIdAsync(smartCampaignRequirementId);
        }

        /// <summary>
        /// Deletes a SmartCampaignRequirement
        /// </summary>
        /// <param name="smartCampaignRequirement">SmartCampaignRequirement</param>
        public virtual async Task DeleteRequirementAsync(SmartCampaignRequirement smartCampaignRequirement)
        {
            if (smartCampaignRequirement is null)
                throw new ArgumentNullException(nameof(smartCampaignRequirement));

            // Only this requirement row is deleted. Child requirements that point to it through
            // ParentId are not touched here.
            await _smartCampaignRequirementRepository.DeleteAsync(smartCampaignRequirement);
        }

        /// <summary>
        /// Inserts a SmartCampaignRequirement
        /// </summary>
        /// <param name="smartCampaignRequirement">SmartCampaignRequirement</param>
        public virtual async Task InsertRequirementAsync(SmartCampaignRequirement smartCampaignRequirement)
        {
            if (smartCampaignRequirement is null)
                throw new ArgumentNullException(nameof(smartCampaignRequirement));

            await _smartCampaignRequirementRepository.InsertAsync(smartCampaignRequirement);
        }

        /// <summary>
        /// Updates a SmartCampaignRequirement
        /// </summary>
        /// <param name="smartCampaignRequirement">SmartCampaignRequirement</param>
        public virtual async Task UpdateRequirementAsync(SmartCampaignRequirement smartCampaignRequirement)
        {
            if (smartCampaignRequirement is null)
                throw new ArgumentNullException(nameof(smartCampaignRequirement));

            await _smartCampaignRequirementRepository.UpdateAsync(smartCampaignRequirement);
        }

        /// <summary>
        /// Gets all SmartCampaignRequirements by parent
        /// </summary>
        /// <param name="smartCampaignRequirement">SmartCampaignRequirement</param>
        /// <returns>SmartCampaignRequirements</returns>
        public virtual async Task<IList<SmartCampaignRequirement>> GetRequirementsByParentAsync(SmartCampaignRequirement smartCampaignRequirement)
        {
            if (smartCampaignRequirement is null)
                throw new ArgumentNullException(nameof(smartCampaignRequirement));

            // Returns only the direct children of the given requirement, matched on its Id, with
            // no ordering applied. Reaching deeper levels takes one more call per child.
            var query = _smartCampaignRequirementRepository.Table.Where(s => s.ParentId == smartCampaignRequirement.Id);

            var requirements = await query.ToListAsync();

            return requirements;
        }

        #endregion

        #region Reports

        /// <summary>
        /// Gets all SmartCampaign reports
        /// </summary>
        /// <param name="fromUtc">SmartCampaign report entry creation from; null to load all records</param>
        /// <param name="toUtc">SmartCampaign report entry creation to; null to load all records</param>
        /// <param name="reportLevel">Report level</param>
        /// <param name="smartCampaignReportId">SmartCampaign rpoert Id</param>
        /// <returns>SmartCampaign report entries</returns>
        public virtual async Task<IPagedList<SmartCampaignReport>> GetAllReportsAsync(DateTime? fromUtc = null,
            DateTime? toUtc = null, ReportLevel? reportLevel = null, int smartCampaignReportId = 0,
            int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            // Every filter is optional. With no arguments, all report entries are returned, newest
            // first.
            var reports = await _smartCampaigReportRepository.GetAllPagedAsync(query =>
            {
                // Both date bounds are inclusive: an entry created exactly at fromUtc or exactly
                // at toUtc is kept. Either bound can be given alone to leave that side open.
                if (fromUtc.HasValue)
                    query = query.Where(tag => fromUtc.Value <= tag.CreatedOnUtc);
                if (toUtc.HasValue)
                    query = query.Where(tag => toUtc.Value >= tag.CreatedOnUtc);
                if (reportLevel != null)
                {
                    // The enum is converted to its int value outside the lambda, so the query
                    // compares a plain int with the stored ReportLevelId column.
                    var reportLevelId = (int)reportLevel;
                    query = query.Where(tag => reportLevelId == tag.ReportLevelId);
                }
                // A positive smartCampaignReportId is compared with SmartCampaignId. It therefore
                // narrows the result to the reports of one campaign, not to a single report entry.
                if (smartCampaignReportId > 0)
                    query = query.Where(tag => tag.SmartCampaignId == smartCampaignReportId);

                query = query.OrderByDescending(tag => tag.CreatedOnUtc);

                return query;
            }, pageIndex, pageSize);

            return reports;
        }

        /// <summary>
        /// Gets a SmartCampaign report
        /// </summary>
        /// <param name="smartCampaignReportId">The SmartCampaign identifier</param>
        /// <returns>SmartCampaign report</returns>
        public virtual async Task<SmartCampaignReport> GetReportByIdAsync(int smartCampaignReportId)
        {
            // Identifier 0 returns null without querying.
            if (smartCampaignReportId == 0)
                return null;

            return await _smartCampaigReportRepository.GetByIdAsync(smartCampaignReportId);
        }

        /// <summary>
        /// Gets a SmartCampaign report
        /// </summary>
        /// <param name="smartCampaignReportIds">The SmartCampaign identifiers</param>
        /// <returns>SmartCampaign report</returns>
        public virtual async Task<IList<SmartCampaignReport>> GetReportByIdsAsync(int[] smartCampaignReportIds)
        {
            // A null or empty id array returns an empty list without a database call.
            if (smartCampaignReportIds == null || smartCampaignReportIds.Length == 0)
                return new List<SmartCampaignReport>();

            return await _smartCampaigReportRepository.GetByIdsAsync(smartCampaignReportIds);
        }

        /// <summary>
        /// Deletes a SmartCampaign report
        /// </summary>
        /// <param name="smartCampaignReport">The SmartCampaign report entry</param>
        public virtual async Task DeleteReportAsync(SmartCampaignReport smartCampaignReport)
        {
            if (smartCampaignReport == null)
                throw new ArgumentNullException(nameof(smartCampaignReport));

            await _smartCampaigReportRepository.DeleteAsync(smartCampaignReport);
        }

        /// <summary>
        /// Delete SmartCampaign report entries
        /// </summary>
        /// <param name="smartCampaignReports">SmartCampaign report entries</param>
        public virtual async Task DeleteReportsAsync(IList<SmartCampaignReport> smartCampaignReports)
        {
            if (smartCampaignReports == null)
                throw new ArgumentNullException(nameof(smartCampaignReports));

            // The whole list is removed in one repository call. Only null is rejected, so an empty
            // list is passed through.
            await _smartCampaigReportRepository.DeleteAsync(smartCampaignReports);
        }

        /// <summary>
        /// Add a SmartCampaign report entry
        /// </summary>
        /// <param name="smartCampaignReport">SmartCampaign report entry</param>
        public virtual async Task InsertReportAsync(SmartCampaignReport smartCampaignReport)
        {
            if (smartCampaignReport is null)
                throw new ArgumentNullException(nameof(smartCampaignReport));

            await _smartCampaigReportRepository.InsertAsync(smartCampaignReport);
        }

        /// <summary>
        /// Updates a SmartCampaign report
        /// </summary>
        /// <param name="smartCampaignReport">SmartCampaign report entry</param>
        public virtual async Task UpdateReportAsync(SmartCampaignReport smartCampaignReport)
        {
            if (smartCampaignReport is null)
                throw new ArgumentNullException(nameof(smartCampaignReport));

            await _smartCampaigReportRepository.UpdateAsync(smartCampaignReport);
        }

        /// <summary>
        /// Clears a SmartCampaign report
        /// </summary>
        public virtual async Task ClearReportsAsync()
        {
            // Truncates the entire report table, removing entries for every campaign at once.
            // DeleteReportsAsync, by contrast, removes only the entries it is given.
            await _smartCampaigReportRepository.TruncateAsync();
        }

        #endregion

        #region MessageQueue

        /// <summary>
        /// Gets MessageQueue collection
        /// </summary>
        /// <param name="smartCampaignId">SmartCampaign identifier</param>
        /// <param name="orderId">Order Id</param>
        /// <param name="email">Email</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>MessageQueue collection</returns>
        public virtual async Task<IPagedList<MessageQueue>> GetMessageQueuesBySmartCampaignIdAsync(int smartCampaignId,
            int orderId = 0,
            string email = null,
            int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            // Identifier 0 returns an empty paged list without querying, the same pattern as the
            // product lookup.
            if (smartCampaignId == 0)
                return new PagedList<MessageQueue>(new List<MessageQueue>(), pageIndex, pageSize);

            var mq = await _messageQueueRepository.GetAllPagedAsync(query => {
                // The campaign filter is always applied. A positive orderId and a non-blank email
                // each narrow the result further.
                query = query.Where(c => c.SmartCampaignId == smartCampaignId);

                if (orderId > 0)
                    query = query.Where(c => c.OrderId == orderId);

                // The email filter uses exact equality, unlike the substring match in
                // GetUnsubscribersAsync, so the value must match the stored address as written.
                if (!string.IsNullOrWhiteSpace(email))
                    query = query.Where(c => c.Email.Equals(email));

                // Rows with the highest Id come first.
                query = query.OrderByDescending(c => c.Id);

                return query;
            }, pageIndex, pageSize);

            return mq;
        }

        /// <summary>
        /// Inserts the MessageQueue
        /// </summary>
        /// <param name="messageQueue">MessageQueue</param>
        public virtual async Task InsertMessageQueueAsync(MessageQueue messageQueue)
        {
            if (messageQueue is null)
                throw new ArgumentNullException(nameof(messageQueue));

            await _messageQueueRepository.InsertAsync(messageQueue);
        }

        /// <summary>
        /// Updates the MessageQueue
        /// </summary>
        /// <param name="messageQueue">MessageQueue</param>
        public virtual async Task UpdateMessageQueueAsync(MessageQueue messageQueue)
        {
            if (messageQueue is null)
                throw new ArgumentNullException(nameof(messageQueue));

            await _messageQueueRepository.UpdateAsync(messageQueue);
        }

        /// <summary>
        /// Gets a MessageQueue
        /// </summary>
        /// <param name="messageQueueId">MessageQueue identifier</param>
        /// <returns>MessageQueue</returns>
        public virtual async Task<MessageQueue> GetMessageQueueByIdAsync(int messageQueueId)
        {
            // Identifier 0 returns null without querying.
            if (messageQueueId == 0)
                return null;

            return await _messageQueueRepository.GetByIdAsync(messageQueueId);
        }

        /// <summary>
        /// Deletes a MessageQueue
        /// </summary>
        /// <param name="messageQueue">MessageQueue</param>
        public virtual async Task DeleteMessageQueueAsync(MessageQueue messageQueue)
        {
            if (messageQueue == null)
                throw new ArgumentNullException(nameof(messageQueue));

            await _messageQueueRepository.DeleteAsync(messageQueue);
        }

        #endregion

        #region Messages

        /// <summary>
        /// Clear all SmartCampaign messages
        /// </summary>
        /// <param name="smartCampaignId">SmartCampaign identifier</param>
        /// <param name="clearMessageDays">Clear message days</param>
        public virtual async Task ClearMessagesAsync(int smartCampaignId, int clearMessageDays)
        {
            // The cutoff is clearMessageDays before the current UTC time, and a non-positive
            // smartCampaignId removes the campaign filter so rows of all campaigns are considered.
            // Example: clearMessageDays 30 selects rows created more than 30 days ago. All
            // matching rows are loaded into memory before any deletion starts.
            var messageQueues = await _messageQueueRepository.Table
                .Where(scm => smartCampaignId <= 0 || scm.SmartCampaignId == smartCampaignId)
                .Where(scm => scm.CreatedOnUtc < DateTime.UtcNow.AddDays(-clearMessageDays))
                .ToListAsync();

            foreach (var mq in messageQueues)
            {
                // A MessageId of 0 means the row has no linked queued email, so there is nothing
                // to wait for and the row is deleted at once.
                if (mq.MessageId == 0)
                {
                    await _messageQueueRepository.DeleteAsync(mq);
                    continue;
                }

                // Each row costs one queued-email lookup, so the total work grows with the number
                // of old rows.
                var queuedEmail = await _queuedEmailRepository.GetByIdAsync(mq.MessageId);
                // The row is deleted if its queued email no longer exists or was sent before the
                // cutoff. It is kept while the email is unsent or was sent after the cutoff.
                // Example with 30 days: a row whose email went out 35 days ago is deleted, one
                // whose email went out 10 days ago stays. The cutoff is recomputed from
                // DateTime.UtcNow on each check.
                if (queuedEmail is null || (queuedEmail.SentOnUtc.HasValue && queuedEmail.SentOnUtc.Value < DateTime.UtcNow.AddDays(-clearMessageDays)))
                    await _messageQueueRepository.DeleteAsync(mq);
            }

        }

        #endregion

        #region Unsubscribers

        /// <summary>
        /// Gets SmartCampaignaUnsubscribers collection
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <param name="email">Email</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>SmartCampaignUnsubscriber collection</returns>
        public virtual async Task<IPagedList<SmartCampaignUnsubscriber>> GetUnsubscribersAsync(int storeId = 0, string email = null, int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {

            // A positive storeId keeps that store's rows plus global rows with StoreId 0. A
            // non-blank email is matched as a substring, which suits searching. Results run from
            // highest Id down.
            var unsubscribers = await _smartCampaignUnsubscriberRepository.GetAllPagedAsync(query => {

                if (storeId > 0)
                    query = query.Where(c => c.StoreId == storeId || c.StoreId == 0);

                if (!string.IsNullOrWhiteSpace(email))
                    query = query.Where(c => c.Email.Contains(email));

                query = query.OrderByDescending(c => c.Id);

                return query;
            }, pageIndex, pageSize);

            return unsubscribers;
        }

        /// <summary>
        /// Inserts a SmartCampaignaUnsubscriber.
        /// </summary>
        /// <param name="unsubscriber">SmartCampaignUnsubscriber</param>
        public virtual async Task InsertUnsubscriberAsync(Domain.SmartCampaignUnsubscriber unsubscriber)
        {
            if (unsubscriber is null)
                throw new ArgumentNullException(nameof(unsubscriber));

            // A blank address is rejected as well, because there would be nothing to normalize or
            // match.
            if (string.IsNullOrWhiteSpace(unsubscriber.Email))
                throw new ArgumentNullException(nameof(unsubscriber.Email));

            // Trimming and lowercasing give every stored address one canonical form, so a value
            // with surrounding spaces or capital letters is saved the same way as its plain
            // lowercase version. Queued emails are then deleted only if addressed to this
            // normalized value and their DontSendBeforeDateUtc lies in the future; mail that is
            // already due, or has no send-after date, stays queued.
            var normalizedEmail = unsubscriber.Email.Trim().ToLower();

            //remove emails still scheduled for this address
            await _queuedEmailRepository.DeleteAsync(x => x.To.Equals(normalizedEmail) && x.DontSendBeforeDateUtc.HasValue && x.DontSendBeforeDateUtc > DateTime.UtcNow);

            // The normalized value is written back before the insert, so the caller's object
            // carries it too. The queued-email delete runs first; if it throws, no unsubscriber
            // row is created.
            unsubscriber.Email = normalizedEmail;

            await _smartCampaignUnsubscriberRepository.InsertAsync(unsubscriber);
        }

        /// <summary>
        /// Updates a SmartCampaignaUnsubscriber
        /// </summary>
        /// <param name="unsubscriber">SmartCampaignUnsubscriber</param>
        public virtual async Task UpdateUnsubscriberAsync(Domain.SmartCampaignUnsubscriber unsubscriber)
        {
            if (unsubscriber is null)
                throw new ArgumentNullException(nameof(unsubscriber));

            // Applies the same normalization as the insert but leaves queued emails untouched.
            var normalizedEmail = unsubscriber.Email.Trim().ToLower();

            unsubscriber.Email = normalizedEmail;

            await _smartCampaignUnsubscriberRepository.UpdateAsync(unsubscriber);
        }

        /// <summary>
        /// Gets a SmartCampaignaUnsubscriber by SmartCampaignaUnsubscriber identifier
        /// </summary>
        /// <param name="unsubscriberId">SmartCampaignaUnsubscriber identifier</param>
        /// <returns>SmartCampaignaUnsubscriber</returns>
        public virtual async Task<Domain.SmartCampaignUnsubscriber> GetUnsubscriberByIdAsync(int unsubscriberId)
        {
            if (unsubscriberId == 0)
                return null;

            return await _smartCampaignUnsubscriberRepository.GetByIdAsync(unsubscriberId);
        }

        /// <summary>
        /// Deletes a SmartCampaignaUnsubscriber
        /// </summary>
        /// <param name="unsubscriber">SmartCampaignaUnsubscriber</param>
        public virtual async Task DeleteUnsubscriberAsync(Domain.SmartCampaignUnsubscriber unsubscriber)
        {
            if (unsubscriber == null)
                throw new ArgumentNullException(nameof(unsubscriber));

            await _smartCampaignUnsubscriberRepository.DeleteAsync(unsubscriber);
        }

        /// <summary>
        /// Gets a SmartCampaignaUnsubscriber by email and store
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="storeId">StoreId</param>
        /// <returns>SmartCampaignaUnsubscriber</returns>
        public virtual async Task<Domain.SmartCampaignUnsubscriber> GetUnsubscriberByEmailandStoreIdAsync(string email, int storeId)
        {
            // The email is compared as given, without trimming or lowercasing, while insert and
            // update store the normalized form, so a match needs trimmed lowercase input.
            // Store-specific and global rows both match; no ordering is applied, so with several
            // matches which one is returned is not fixed.
            var unsubscriber = await _smartCampaignUnsubscriberRepository.Table
                    .Where(x => (x.StoreId == storeId || x.StoreId == 0) && x.Email == email)
                    .FirstOrDefaultAsync();

            return unsubscriber;
        }

        #endregion

        #region Email Redirects

        /// <summary>
        /// Gets SmartCampaignaEmailRedirects collection
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>SmartCampaignEmailRedirect collection</returns>
        public virtual async Task<IPagedList<SmartCampaignEmailRedirect>> GetEmailRedirectsAsync(int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            // storeId 0 or below returns redirects of all stores. Otherwise the store's own rows
            // and global rows are returned, highest Id first.
            var emailRedirects = await _smartCampaignEmailRedirectRepository.GetAllPagedAsync(query =>
            {
                if (storeId > 0)
                    query = query.Where(c => c.StoreId == storeId || c.StoreId == 0);

                query = query.OrderByDescending(c => c.Id);

                return query;
            }, pageIndex, pageSize);

            return emailRedirects;
        }

        /// <summary>
        /// Builds an in-memory lookup from normalized old address to new address for one store,
        /// including global rows with StoreId 0. The lookup is not paged and loads every matching
        /// row.
        /// </summary>
        public virtual async Task<IDictionary<string, string>> GetAllEmailRedirectsDictionaryAsync(int storeId)
        {
            var all = await _smartCampaignEmailRedirectRepository
                .Table
                .Where(x => x.StoreId == storeId || x.StoreId == 0)
                .ToListAsync();

            var dict = new Dictionary<string, string>();
            foreach (var redirect in all)
            {
                // Rows missing either address are skipped, because they cannot form a usable
                // mapping.
                if (string.IsNullOrWhiteSpace(redirect.OldEmail) ||
                    string.IsNullOrWhiteSpace(redirect.NewEmail))
                    continue;

                // Keys are trimmed and lowercased, so lookups must use the same normalization.
                // Values are only trimmed and keep the case they were stored with.
                var key = redirect.OldEmail.Trim().ToLower();

                // With duplicate keys, the first row returned wins and later ones are ignored. No
                // ordering is applied, so when a store-specific and a global redirect share an
                // address, which one wins is not fixed.
                if (!dict.ContainsKey(key))
                    dict.Add(key, redirect.NewEmail.Trim());
            }

            return dict;
        }


        /// <summary>
        /// Inserts a SmartCampaignaEmailRedirect.
        /// </summary>
        /// <param name="emailRedirect">SmartCampaignEmailRedirect</param>
        public virtual async Task InsertEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect is null)
                throw new ArgumentNullException(nameof(emailRedirect));

            // Both addresses are normalized before saving, so the stored OldEmail lines up with
            // the dictionary keys. Blank values are left as they are rather than rejected.
            if (!string.IsNullOrWhiteSpace(emailRedirect.OldEmail))
                emailRedirect.OldEmail = emailRedirect.OldEmail.Trim().ToLower();

            if (!string.IsNullOrWhiteSpace(emailRedirect.NewEmail))
                emailRedirect.NewEmail = emailRedirect.NewEmail.Trim().ToLower();

            await _smartCampaignEmailRedirectRepository.InsertAsync(emailRedirect);
        }

        /// <summary>
        /// Updates a SmartCampaignaEmailRedirect
        /// </summary>
        /// <param name="emailRedirect">SmartCampaignEmailRedirect</param>
        public virtual async Task UpdateEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect is null)
                throw new ArgumentNullException(nameof(emailRedirect));

            // The same normalization as the insert, so edits keep stored addresses in canonical
            // form.
            if (!string.IsNullOrWhiteSpace(emailRedirect.OldEmail))
                emailRedirect.OldEmail = emailRedirect.OldEmail.Trim().ToLower();

            if (!string.IsNullOrWhiteSpace(emailRedirect.NewEmail))
                emailRedirect.NewEmail = emailRedirect.NewEmail.Trim().ToLower();

            await _smartCampaignEmailRedirectRepository.UpdateAsync(emailRedirect);
        }

        /// <summary>
        /// Gets a SmartCampaignaEmailRedirect by SmartCampaignaEmailRedirect identifier
        /// </summary>
        /// <param name="emailRedirectId">SmartCampaignaEmailRedirect identifier</param>
        /// <returns>SmartCampaignaEmailRedirect</returns>
        public virtual async Task<SmartCampaignEmailRedirect> GetEmailRedirectByIdAsync(int emailRedirectId)
        {
            if (emailRedirectId == 0)
                return null;

            return await _smartCampaignEmailRedirectRepository.GetByIdAsync(emailRedirectId);
        }

        /// <summary>
        /// Deletes a SmartCampaignaEmailRedirect
        /// </summary>
        /// <param name="emailRedirect">SmartCampaignaEmailRedirect</param>
        public virtual async Task DeleteEmailRedirectAsync(SmartCampaignEmailRedirect emailRedirect)
        {
            if (emailRedirect == null)
                throw new ArgumentNullException(nameof(emailRedirect));

            await _smartCampaignEmailRedirectRepository.DeleteAsync(emailRedirect);
        }

        /// <summary>
        /// Gets a SmartCampaignaEmailRedirect by old email and store
        /// </summary>
        /// <param name="oldEmail">OldEmail</param>
        /// <param name="storeId">Store Id</param>
        /// <returns>SmartCampaignaEmailRedirect</returns>
        public virtual async Task<SmartCampaignEmailRedirect> GetEmailRedirectByOldEmailAndStoreIdAsync(string oldEmail, int storeId)
        {
            // Blank input returns null without querying. Otherwise the input is trimmed and
            // lowercased for comparison.
            if (string.IsNullOrWhiteSpace(oldEmail))
                return null;

            var normalized = oldEmail.Trim().ToLower();

            // The stored OldEmail is lowercased inside the query, so rows that differ from the
            // input only in case still match. Store-specific and global rows both qualify, and the
            // first one returned is used.
            var redirect = await _smartCampaignEmailRedirectRepository.Table
                .FirstOrDefaultAsync(
                x => (x.StoreId == storeId || x.StoreId == 0) &&
                      x.OldEmail.ToLower() == normalized);

            return redirect;
        }

        #endregion
    }
}
