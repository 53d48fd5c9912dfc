/*
 * View model holding a list of top-menu entries, each pairing an entity id with a system name and
 * menu name.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Models
{
    public record StickerTopMenuModel : BaseNopModel
    {
        public StickerTopMenuModel()
        {
            // Starting with an empty list lets callers add items without a null check.
            TopMenuItems = new List<StickerTopMenuItemModel>();
        }

        public IList<StickerTopMenuItemModel> TopMenuItems { get; set; }

        public record StickerTopMenuItemModel : BaseNopEntityModel
        {
            public string? SystemName { get; set; }
            public string? TopMenuName { get; set; }
        }
    }
}
