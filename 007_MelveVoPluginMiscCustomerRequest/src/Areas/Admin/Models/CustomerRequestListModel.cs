/*
 * Paged list wrapper whose items are customer request detail records.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

public record CustomerRequestListModel : BasePagedListModel<CustomerRequestDetailsModel>
{
}
