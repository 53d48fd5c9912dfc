/*
 * Rejects an article template with a null, empty or whitespace Name or ViewPath. Messages are
 * looked up once in the constructor, so they stay in the language current at that time.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.Articles.Validators.Admin
{
    public class ArticleTemplateValidator : BaseNopValidator<ArticleTemplateModel>
    {
        public ArticleTemplateValidator(ILocalizationService localizationService)
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage(localizationService.GetResource("Admin.Content.ArticleTemplates.Fields.Name.Required"));
            RuleFor(x => x.ViewPath).NotEmpty().WithMessage(localizationService.GetResource("Admin.Content.ArticleTemplates.Fields.ViewPath.Required"));
        }
    }
}
