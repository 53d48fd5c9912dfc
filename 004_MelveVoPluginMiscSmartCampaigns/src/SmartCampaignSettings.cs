using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

/// <summary>
/// Represents settings of the SmartCampaign plugin
/// </summary>
public class SmartCampaignSettings : ISettings
{
    /// <summary>
    /// Gets or sets the product picture resolution.        
    /// </summary>
    public int ProductPictureSize { get; set; }

    public int LimitOfMessagas { get; set; }
    public int LimitPerMinutes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show debug information.
    /// </summary>
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to respect the customer's GDPR consent.   
    /// </summary>
    public bool RespectGdprConsent { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use the rich editor in email templates.
    /// </summary>
    public bool UseRichEditorInMessageTemplates { get; set; }

    /// <summary>
    /// Gets or sets driver serial 
    /// </summary>
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets driver version
    /// </summary>
    public int Version { get; set; }
}
