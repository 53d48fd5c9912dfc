using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type search model
/// </summary>
public record RequestTypeSearchModel : BaseSearchModel
{
    #region Properties

    public int RequestTypeId { get; set; }

    #endregion
}
