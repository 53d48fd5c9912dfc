/*
 * Pages SmartCampaignReportModel rows through the paged-list base and adds no members of its own.
 */
using Nop.Web.Framework.Models;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    public record SmartCampaignLogListModel : BasePagedListModel<SmartCampaignReportModel>
    {
    }
}
