/*
 * Paged list of MessageQueueModel rows for a grid; it adds no members.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    public record MessageQueueListModel : BasePagedListModel<MessageQueueModel>
    {
    }
}
