/*
 * Paging search model that also names the entity, by group and id, and the hosting form.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Stickers.Models.Admin
{
    /// <summary>
    /// 份頁介面用到的容器。
    /// </summary>
    public record TabContentModel : BaseSearchModel
    {
        public string EntityGroup { get; set; }
        public int EntityId { get; set; }
        public string FormId { get; set; }
    }
}
