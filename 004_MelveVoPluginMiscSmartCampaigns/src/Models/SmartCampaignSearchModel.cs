/*
 * Carries the admin list filters for smart campaigns: a name text, a type id and a store id. It
 * also holds the dropdown options for types and stores, a flag to hide the store list, and a
 * campaign id.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

public record SmartCampaignSearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// Both option lists start empty rather than null, so they can be filled or rendered without a
    /// null check.
    /// </summary>
    public SmartCampaignSearchModel()
    {
        AvailableSmartCampaignTypes = [];
        AvailableStores = [];
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SearchSmartCampaignName")]
    public string SearchSmartCampaignName { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.SmartCampaignType")]
	public int SearchSmartCampaignTypeId { get; set; }

    public IList<SelectListItem> AvailableSmartCampaignTypes { get; set; }

    [NopResourceDisplayName("Admin.Promotions.NewsLetterSubscriptions.List.SearchStore")]
    public int SearchStoreId { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    public bool HideStoresList { get; set; }

    public int SmartCampaignId { get; set; }

	#endregion
}
