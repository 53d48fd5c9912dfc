/*
 * Holds one report entry of a smart campaign for admin display: the campaign id and name, a level
 * text, the creation time and the full message. The labels of the last four come from localized
 * resource keys.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

public record SmartCampaignReportModel : BaseNopEntityModel
{
    public int SmartCampaignId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.Fields.SmartCampaign")]
    public string SmartCampaign { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.Fields.ReportLevel")]
    public string ReportLevel { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Report.Fields.FullMessage")]
	public string FullMessage { get; set; }
}
