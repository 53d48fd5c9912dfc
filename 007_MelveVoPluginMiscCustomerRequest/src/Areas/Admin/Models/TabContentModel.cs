/*
 * Carries an entity group, an entity id and a form id together as one view model for tab content.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models
{
    public record TabContentModel : BaseNopModel
    {
        #region Properties

        public string EntityGroup { get; set; }
        public int EntityId { get; set; }
        public string FormId { get; set; }
        #endregion
    }
}
