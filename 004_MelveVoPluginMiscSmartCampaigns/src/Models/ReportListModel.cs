/*
 * Holds the admin filter for searching campaign log reports: an optional creation date range, a
 * chosen report level, and the options offered for that level.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    using Nop.Web.Framework.Mvc;

    public record SmartCampaignLogSearchModel : BaseSearchModel
    {
        public SmartCampaignLogSearchModel()
        {
            // Starts empty rather than null, so a view can enumerate the options before any are
            // added.
            AvailableReportLevels = new List<SelectListItem>();
        }

        /// <summary>
        /// Either date bound may be left null and is edited through the DateNullable template.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.List.CreatedOnFrom")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnFrom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.List.CreatedOnTo")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnTo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.List.ReportLevel")]
        public int ReportLevelId { get; set; }
        public IList<SelectListItem> AvailableReportLevels { get; set; }
    }
}
