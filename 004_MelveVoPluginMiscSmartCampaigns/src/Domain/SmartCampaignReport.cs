/*
 * Entity for one timestamped report message tied to a campaign, with a level.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class SmartCampaignReport : BaseEntity
    {
        public int SmartCampaignId { get; set; }
        public int ReportLevelId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public string FullMessage { get; set; }

        /// <summary>
        /// Casts ReportLevelId with no range check. Setting it writes the enum's integer back to
        /// the id.
        /// </summary>
        public ReportLevel ReportLevel
        {
            get => (ReportLevel)ReportLevelId;
            set => ReportLevelId = (int)value;
        }
    }
}
