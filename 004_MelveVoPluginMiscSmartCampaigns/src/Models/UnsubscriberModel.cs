/*
 * Carries one unsubscribed email address and its store, both as a numeric StoreId and as a Store
 * text, alongside selectable store options.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

/// <summary>
/// Represents a Unsubscriber model
/// </summary>
public record UnsubscriberModel : BaseNopEntityModel
{
    #region Ctor

    public UnsubscriberModel()
    {
        // Starts empty so the store options are never null for a freshly built model, even before
        // any are added.
        AvailableStores = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    public int StoreId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Unsubscriber.Fields.Store")]
    public IList<SelectListItem> AvailableStores { get; set; }

    public string Store { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Unsubscriber.Fields.Email")]
    public string Email { get; set; }

    #endregion
}
