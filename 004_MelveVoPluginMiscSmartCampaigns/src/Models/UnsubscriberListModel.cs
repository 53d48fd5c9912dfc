using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

/// <summary>
/// Represents a Unsubscriber list model
/// </summary>
public record UnsubscriberListModel : BasePagedListModel<UnsubscriberModel>
{

}
