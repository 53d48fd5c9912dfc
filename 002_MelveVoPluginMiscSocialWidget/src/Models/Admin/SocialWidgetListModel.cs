using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public class SocialWidgetListModel : BaseNopModel
    {
    }
}
