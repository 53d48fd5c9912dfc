/*
 * Describes one queued campaign message for admin display: the campaign and customer it belongs
 * to, when it was created and may first be sent, and its linked order and message, each kept both
 * as an id and as HTML text.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    public record MessageQueueModel : BaseNopEntityModel
    {
        public MessageQueueModel()
        {
        }

        public int SmartCampaignId { get; set; }
        public int CustomerId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.CustomerEmail")]
        public string CustomerEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Nullable, so an entry may have no earliest send date; the UIHint selects the
        /// DateTimeNullable editor template.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.DontSendBeforeDate")]
        [UIHint("DateTimeNullable")]
        public DateTime? DontSendBeforeDate { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.Order")]
        public int OrderId { get; set; }

        public string OrderHTML { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.Message")]
        public int MessageId { get; set; }

        /// <summary>
        /// Uses the same display resource key as MessageId, so both fields show the same caption.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Messages.Fields.Message")]
        public string MessageHTML { get; set; }
    }
}
