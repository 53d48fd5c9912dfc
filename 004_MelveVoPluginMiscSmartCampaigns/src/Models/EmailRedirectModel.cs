/*
 * Carries one email redirect for admin editing: the store it belongs to, the old and new
 * addresses, and the store options offered for selection. Field labels are looked up by locale
 * resource key.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;
/// <summary>
/// Represents a Email Redirect model.
/// </summary>
public record EmailRedirectModel : BaseNopEntityModel
{
    #region Ctor

    public EmailRedirectModel()
    {
        // Starting with an empty list lets a view enumerate the options before any are loaded.
        AvailableStores = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.EmailRedirect.Fields.Store")]
    public int StoreId { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }
    public string Store { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.EmailRedirect.Fields.OldEmail")]
    public string OldEmail { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.EmailRedirect.Fields.NewEmail")]
    public string NewEmail { get; set; }

    #endregion
}
