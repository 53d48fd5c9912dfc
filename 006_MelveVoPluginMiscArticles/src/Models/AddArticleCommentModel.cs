/*
 * Form model for posting an article comment: the entered text plus a flag telling the view whether
 * to show a captcha.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record AddArticleCommentModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("MelveVo.Plugin.Misc.Articles.Comments.CommentText")]
        public string CommentText { get; set; }
        public bool DisplayCaptcha { get; set; }
    }
}
