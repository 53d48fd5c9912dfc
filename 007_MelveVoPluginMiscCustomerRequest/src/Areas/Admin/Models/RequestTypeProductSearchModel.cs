using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type product search model
/// </summary>
public record RequestTypeProductSearchModel : BaseSearchModel
{
    #region Properties

    public int RequestTypeId { get; set; }

    #endregion
}
