using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
/// <summary>
/// Represents a request type list model
/// </summary>
public record RequestTypeListModel : BasePagedListModel<RequestTypeModel>
{
}
