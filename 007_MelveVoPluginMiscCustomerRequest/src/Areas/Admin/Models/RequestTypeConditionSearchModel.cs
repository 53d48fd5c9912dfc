using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type condition search model
/// </summary>
public record RequestTypeConditionSearchModel : BaseSearchModel
{

    public int RequestTypeId { get; set; }

}
