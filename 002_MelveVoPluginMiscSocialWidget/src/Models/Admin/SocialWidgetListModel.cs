/*
 * An empty record deriving from BaseNopModel, adding no members of its own.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public record SocialWidgetListModel : BaseNopModel
    {
    }
}
