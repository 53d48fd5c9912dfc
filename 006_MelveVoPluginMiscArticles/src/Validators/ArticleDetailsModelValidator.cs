/*
 * Validates article details: a posted comment must have non-empty text, and the check applies only
 * when AddNewComment is present.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.Articles.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

// ReSharper disable once CheckNamespace

namespace MelveVo.Plugin.Misc.Articles.Validators
{
    public class ArticleDetailsModelValidator: BaseNopValidator<ArticleDetailsModel>
    {
        /// <summary>
        /// The When condition prevents the rule from touching CommentText when AddNewComment is
        /// null; the message reuses the review-text resource.
        /// </summary>
        public ArticleDetailsModelValidator(ILocalizationService localizationService)
        {
            //article comments
            RuleFor(x => x.AddNewComment.CommentText)
                .NotEmpty()
                .WithMessage(localizationService.GetResource("Reviews.ReviewText.Required"))
                .When(x => x.AddNewComment!=null);
        }
    }
}
