using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type product list model
/// </summary>
public record RequestTypeProductListModel : BasePagedListModel<RequestTypeProductModel>;
