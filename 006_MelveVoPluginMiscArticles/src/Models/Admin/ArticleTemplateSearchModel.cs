using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public partial record ArticleTemplateSearchModel : BaseSearchModel
    {
    }
}
