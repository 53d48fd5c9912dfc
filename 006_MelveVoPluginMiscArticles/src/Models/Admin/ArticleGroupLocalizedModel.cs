/*
 * Holds one language's translations of an article group's name, description and meta fields;
 * instances fill the Locales list of the admin group model, one per language.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    public class ArticleGroupLocalizedModel : ILocalizedLocaleModel
    {
        /// <summary>
        /// Identifies the language these values belong to, so entries in a Locales list can be told
        /// apart.
        /// </summary>
        public int LanguageId { get; set; }

        /// <summary>
        /// The resource keys match those on the group model, so localized and default fields show
        /// the same labels.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.Name")]
        public string Name { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaKeywords")]
        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaDescription")]
        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.MetaTitle")]
        public string MetaTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.SeName")]
        public string SeName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.ArticleGroup.Fields.Description")]
        public string Description { get; set; }
    }
}
