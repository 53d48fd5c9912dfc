using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    /// <summary>
    /// Represents a request type attribute list model
    /// </summary>
    public record RequestTypeAttributeListModel : BasePagedListModel<RequestTypeAttributeModel>
    {
    }
}
