/*
 * Checks a request type model: button caption, page title, send button caption and widget must
 * each be filled in, and each failure has its own localized error message.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomerRequests.Validators
{
    public class RequestTypeValidator : BaseNopValidator<RequestTypeModel>
    {
        /// <summary>
        /// Messages are looked up once here, when the validator is built, not each time a model is
        /// checked.
        /// </summary>
        public RequestTypeValidator(ILocalizationService localizationService)
        {
            RuleFor(model => model.ButtonCaption).NotEmpty()
                .WithMessage(localizationService.GetResource("MelveVo.Plugins.CustomerRequests.Validators.FormFieldError"));

            RuleFor(model => model.PageTitle).NotEmpty()
                .WithMessage(localizationService.GetResource("MelveVo.Plugins.CustomerRequests.Validators.PageTitleError"));

            RuleFor(model => model.ButtonSendCaption).NotEmpty()
                .WithMessage(localizationService.GetResource("MelveVo.Plugins.CustomerRequests.Validators.ButtonSendCaptionError"));

            RuleFor(model => model.Widget).NotEmpty()
                .WithMessage(localizationService.GetResource("MelveVo.Plugins.CustomerRequests.Validators.WidgetError"));
        }
    }
}
