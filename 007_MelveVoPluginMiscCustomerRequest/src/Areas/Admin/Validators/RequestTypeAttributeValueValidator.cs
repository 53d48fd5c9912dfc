/*
 * Checks the admin model for one request type attribute value: a required name with a localized
 * message, plus rules from the RequestTypeAttributeValue entity's database mapping.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Validators;

/// <summary>
/// Represents attribute value model validator
/// </summary>
public class RequestTypeAttributeValueValidator : BaseNopValidator<RequestTypeAttributeValueModel>
{
    public RequestTypeAttributeValueValidator(ILocalizationService localizationService)
    {
        //set validation rules
        RuleFor(model => model.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.CustomerRequests.Admin.RequestTypeAttributeValue.Name.Required"));

        // Uses the value entity rather than the attribute entity for these limits.
        SetDatabaseValidationRules<RequestTypeAttributeValue>();
    }
}
