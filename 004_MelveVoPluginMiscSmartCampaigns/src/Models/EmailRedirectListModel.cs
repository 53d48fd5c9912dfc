using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;
/// <summary>
/// Represents a Email Redirect list model.
/// </summary>
public record EmailRedirectListModel : BasePagedListModel<EmailRedirectModel>
{ 
}
