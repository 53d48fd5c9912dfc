/*
 * Requires a non-null Title and DateUtc. NotNull, unlike NotEmpty, accepts an empty Title string;
 * messages are fetched once when the validator is built.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.Articles.Validators.Admin
{
    public class ArticleValidator : BaseNopValidator<ArticleModel>
    {
        public ArticleValidator(ILocalizationService localizationService)
        {
            RuleFor(x => x.Title).NotNull().WithMessage(localizationService.GetResource("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Title.Required"));
            RuleFor(x => x.DateUtc).NotNull().WithMessage(localizationService.GetResource("Admin.MelveVo.Plugin.Misc.Articles.Article.Fields.Date.Required"));
        }
    }
}
