/*
 * Entity for one queued message row. It links a campaign, order, store and recipient email to a
 * message id and a UTC creation time.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class MessageQueue : BaseEntity
    {
        public int SmartCampaignId { get; set; }
        public int OrderId { get; set; }
        public int StoreId { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Together with Email, it must be unique across rows because of the IX_FnSmartEmail index.
        /// </summary>
        public int MessageId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
