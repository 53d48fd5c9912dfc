namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public partial record ArticleTemplateListModel : Nop.Web.Framework.Models.BasePagedListModel<ArticleTemplateModel>
    {
    }
}
