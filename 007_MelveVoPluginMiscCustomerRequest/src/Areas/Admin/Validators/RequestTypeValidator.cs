/*
 * Checks the admin model for a request type: five text fields must be non-empty, and each failing
 * rule reports its own localized resource message. Unlike the attribute validators, this
 * constructor adds no database-derived rules.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Validators;

/// <summary>
/// Represents request type model validator
/// </summary>
public class RequestTypeValidator : BaseNopValidator<RequestTypeModel>
{
    public RequestTypeValidator(ILocalizationService localizationService)
    {
        //set validation rules
        RuleFor(model => model.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestType.Name.Required"));

        // Each rule is checked on its own, so a model missing several fields gets one message per
        // field, for example three messages when name, page title and widget are all blank.
        RuleFor(model => model.ButtonCaption)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestType.ButtonCaption.Required"));

        RuleFor(model => model.PageTitle)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestType.PageTitle.Required"));

        RuleFor(model => model.ButtonSendCaption)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestType.ButtonSendCaption.Required"));

        RuleFor(model => model.Widget)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestType.Widget.Required"));
    }
}
