/*
 * Admin model for one article template: a name, the path of the view to render, a display order
 * and the Id from BaseNopEntityModel, each labelled through a localized resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public partial record ArticleTemplateModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleTemplates.Name")]
        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleTemplates.ViewPath")]
        public string ViewPath { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleTemplates.DisplayOrder")]
        public int DisplayOrder { get; set; }
    }
}
