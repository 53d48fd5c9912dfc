/*
 * Names an entity group, entity id and form id for an admin tab.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public record TabContentModel : BaseNopModel
    {
        public string EntityGroup { get; set; }
        public int EntityId { get; set; }
        public string FormId { get; set; }
    }
}
