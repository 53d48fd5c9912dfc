namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public partial class ArticleTemplateListModel : Nop.Web.Framework.Models.BasePagedListModel<ArticleTemplateModel>
    {
    }
}
