/*
 * Holds one language's versions of a request type's customer-facing texts for admin editing, with
 * one instance per language. The display attributes take field labels from locale resource keys
 * rather than from literal text.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;

/// <summary>
/// Represents a request type localized model
/// </summary>
public class RequestTypeLocalizedModel : ILocalizedLocaleModel
{
    #region Properties

    /// <summary>
    /// Ties the texts below to the language they are written in, which is what separates one locale
    /// entry from another.
    /// </summary>
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ButtonCaption")]
    public string ButtonCaption { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.PageTitle")]
    public string PageTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ThankYouMessage")]
    public string ThankYouMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ButtonSendCaption")]
    public string ButtonSendCaption { get; set; }

    #endregion
}
