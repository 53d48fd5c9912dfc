/*
 * Entity holding one campaign's settings: sending account and Bcc handling, content, active UTC
 * window, send interval, consent and product filters. It implements IAclSupported and
 * ILocalizedEntity, so nopCommerce access control and localization can apply to it. Two enum
 * properties read and write the stored integer ids.
 */
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using System;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaign : BaseEntity, IAclSupported, ILocalizedEntity
    {
        public bool IsActive { get; set; }
        public int SmartCampaignTypeId { get; set; }
        public int EmailAccountId { get; set; }
        public string Bcc { get; set; }
        public bool DontSendToBcc { get; set; }
        /// <summary>
        /// Null means no amount is set. The type allows this where other numeric settings here
        /// cannot be null.
        /// </summary>
        public decimal? MinimumAmountForBcc { get; set; }
        public int StoreId { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime? StartDateTimeUtc { get; set; }
        public DateTime? EndDateTimeUtc { get; set; }
        public int SendViaInterval { get; set; }
        public int DaysBeforeBirthday { get; set; }
        public int SendViaIntervalTypeId { get; set; }
        public int CustomerViewedTypeId { get; set; }
        public bool OnlySubscriber { get; set; }
        public int RequiredGdprConsentId { get; set; }
        public int GdprConsentModeId { get; set; }
        public bool SendOneEmail { get; set; }
        public bool ForAllProduct { get; set; }
        public bool ForExistingOrders { get; set; }
        public string FiltersConditionBetweenProducts { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool SubjectToAcl { get; set; }
        /// <summary>
        /// SchemaMigration119 adds this column to databases that were created without it.
        /// </summary>
        public int AttachedDownloadId { get; set; }
        public DateTime? DontSendBeforeDateUtc { get; set; }

        /// <summary>
        /// Casts the stored id with no range check. An id with no matching SmartCampaignType member
        /// still comes back as that numeric value.
        /// </summary>
        public SmartCampaignType SmartCampaignType
        {
            get => (SmartCampaignType)SmartCampaignTypeId;
            set => SmartCampaignTypeId = (int)value;
        }

        /// <summary>
        /// Setting it stores the enum's integer in GdprConsentModeId, which is the value that is
        /// persisted.
        /// </summary>
        public GdprConsentMode GdprConsentMode
        {
            get => (GdprConsentMode)GdprConsentModeId;
            set => GdprConsentModeId = (int)value;
        }
    }
}
