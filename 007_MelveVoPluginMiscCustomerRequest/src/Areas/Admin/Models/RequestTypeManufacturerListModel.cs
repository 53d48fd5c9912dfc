using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
/// <summary>
/// Represents a request type manufacturer list model
/// </summary>
public record RequestTypeManufacturerListModel : BasePagedListModel<RequestTypeManufacturerModel>
{
}
