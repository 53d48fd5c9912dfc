/*
 * Holds one language's translatable text for an article in the admin edit form: title, author,
 * body, the meta fields and SeName. ArticleModel keeps a list of these in Locales, one entry per
 * language.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    /// <summary>
    /// Represents an article localized model
    /// </summary>
    public class ArticleLocalizedModel : ILocalizedLocaleModel
    {
        /// <summary>
        /// Ties this entry to one language, as ILocalizedLocaleModel requires.
        /// </summary>
        public int LanguageId { get; set; }

        /// <summary>
        /// The labels use the same resource keys as the matching ArticleModel fields, so both forms
        /// show the same captions.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Title")]
        public string Title { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Author")]
        public string Author { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Body")]
        public string Body { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaKeywords")]
        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaDescription")]
        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.MetaTitle")]
        public string MetaTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.SeName")]
        public string SeName { get; set; }
    }
}
