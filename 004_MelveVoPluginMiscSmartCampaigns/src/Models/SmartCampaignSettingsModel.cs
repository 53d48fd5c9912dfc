/*
 * Carries the plugin's settings form, with store scope held in ActiveStoreScopeConfiguration as
 * ISettingsModel expects. Labelled fields cover picture size, message limits, days before messages
 * are cleared, debug output, GDPR consent, rich-editor use, serial number and store URL. Fields
 * with no resource label hold context: whether GDPR is enabled, the admin rich-editor flag,
 * license status and trial end.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models;

public record SmartCampaignSettingsModel : BaseNopModel, ISettingsModel
{
    #region Ctor

    /// <summary>
    /// A new model starts with ClearMessageDays at 60. A value set after construction, for example
    /// by binding, replaces it.
    /// </summary>
    public SmartCampaignSettingsModel()
    {
        ClearMessageDays = 60;
    }

    #endregion

    #region Properties

    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.ProductPictureSize")]
	public int ProductPictureSize { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.LimitOfMessagas")]
	public int LimitOfMessagas { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.LimitPerMinutes")]
	public int LimitPerMinutes { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.ClearMessageDays")]
	public int ClearMessageDays { get; set; }

	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.showDebugInfo")]
	public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.RespectGdprConsent")]
    public bool RespectGdprConsent { get; set; }
    /// <summary>
    /// Pairs with RespectGdprConsent but has no display label of its own.
    /// </summary>
    public bool GdprEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.UseRichEditorInMessageTemplates")]
    public bool UseRichEditorInMessageTemplates { get; set; }

    public bool AdminAreaUseRichEditorInMessageTemplates { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>
    /// TrialPeriodEnd is held as text, not a DateTime, so any formatting of it happens before it is
    /// set here.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }
    public string TrialPeriodEnd { get; set; }


    #endregion
}
