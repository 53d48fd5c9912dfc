/*
 * Registers AutoMapper maps in both directions between the plugin's campaign, report,
 * unsubscriber, email-redirect and settings entities and their admin models. Each member marked
 * Ignore is left with whatever value the destination already holds, so it has to be set outside
 * these maps. All other members are copied by matching names.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Mapper;

/// <summary>
/// Represents AutoMapper configuration for admin area models
/// </summary>
public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    #region Ctor
    /// <summary>
    /// AutoMapper reads a profile's maps from its constructor, so every CreateMap call must run
    /// here.
    /// </summary>
    public AdminMapperConfiguration()
    {
        // The local-time date members, token lists, locales, test and manual email fields and
        // every Available* dropdown list on the model have no same-named source on the entity.
        // They stay at their defaults after mapping and must be filled in separately.
        CreateMap<SmartCampaign, SmartCampaignModel>()
            .ForMember(dest => dest.ClearMessageDays, mo => mo.Ignore())
            .ForMember(dest => dest.StartDateTime, mo => mo.Ignore())
            .ForMember(dest => dest.EndDateTime, mo => mo.Ignore())
            .ForMember(dest => dest.CreatedOn, mo => mo.Ignore())
            .ForMember(dest => dest.DontSendBeforeDate, mo => mo.Ignore())
            .ForMember(dest => dest.AllowedTokens, mo => mo.Ignore())
            .ForMember(dest => dest.Locales, mo => mo.Ignore())
            .ForMember(dest => dest.OrderAllowedTokens, mo => mo.Ignore())
            .ForMember(dest => dest.TestEmail, mo => mo.Ignore())
            .ForMember(dest => dest.ManualEmailList, mo => mo.Ignore())
            .ForMember(dest => dest.SmartCampaignTypeName, mo => mo.Ignore())
            .ForMember(dest => dest.HasAttachedDownload, options => options.Ignore())
            .ForMember(dest => dest.TypeReport, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableTypeReports, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableSmartCampaignTypes, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableEmailAccounts, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableFiltersConditionBetweenProducts, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableSendViaIntervalTypes, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableGdprConsents, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableGdprConsentModes, mo => mo.Ignore())
            .ForMember(dest => dest.GdprEnabled, mo => mo.Ignore())
            .ForMember(dest => dest.RespectGdprConsent, mo => mo.Ignore())
            .ForMember(dest => dest.RequiredGdprConsentIsMissing, mo => mo.Ignore());
        
        // Mapping a model onto an existing entity keeps the entity's UTC dates, GdprConsentMode
        // and SmartCampaignType unchanged. Converting the model's local dates to UTC and setting
        // these enum values must be done separately.
        CreateMap<SmartCampaignModel, SmartCampaign>()
            .ForMember(dest => dest.StartDateTimeUtc, mo => mo.Ignore())
            .ForMember(dest => dest.EndDateTimeUtc, mo => mo.Ignore())
            .ForMember(dest => dest.CreatedOnUtc, mo => mo.Ignore())
            .ForMember(dest => dest.DontSendBeforeDateUtc, mo => mo.Ignore())
            .ForMember(dest => dest.GdprConsentMode, mo => mo.Ignore())
            .ForMember(dest => dest.SmartCampaignType, mo => mo.Ignore());
        
        // ReportLevel is ignored in both directions, so it is never copied between report and
        // model.
        CreateMap<SmartCampaignReport, SmartCampaignReportModel>()
            .ForMember(dest => dest.CreatedOn,mo=>mo.Ignore())
            .ForMember(dest => dest.ReportLevel,mo =>mo.Ignore());
        
        CreateMap<SmartCampaignReportModel, SmartCampaignReport>()
            .ForMember(dest => dest.ReportLevel, mo => mo.Ignore());
        
        // The unsubscriber and email-redirect reverse maps have no ignores, so every same-named
        // model member overwrites the entity value.
        CreateMap<SmartCampaignUnsubscriber, UnsubscriberModel>()
            .ForMember(dest => dest.Store, mo => mo.Ignore());
        CreateMap<UnsubscriberModel, SmartCampaignUnsubscriber>();
        
        CreateMap<SmartCampaignEmailRedirect, EmailRedirectModel>()
            .ForMember(dest => dest.Store, mo => mo.Ignore())
            .ForMember(dest => dest.AvailableStores, mo => mo.Ignore());
        CreateMap<EmailRedirectModel, SmartCampaignEmailRedirect>();

        // The settings model's display-only members, such as StoreUrl and LicenseStatus, are not
        // filled from stored settings.
        CreateMap<SmartCampaignSettings, SmartCampaignSettingsModel>()
            .ForMember(dest => dest.ClearMessageDays, mo => mo.Ignore())
            .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
            .ForMember(dest => dest.GdprEnabled, mo => mo.Ignore())
            .ForMember(dest => dest.AdminAreaUseRichEditorInMessageTemplates, mo => mo.Ignore())
            .ForMember(dest => dest.LicenseStatus, mo => mo.Ignore());
        
        CreateMap<SmartCampaignSettingsModel, SmartCampaignSettings>();
    }

    #endregion
    
    /// <summary>
    /// Order of this mapper implementation
    /// </summary>
    public int Order => 0;
}
