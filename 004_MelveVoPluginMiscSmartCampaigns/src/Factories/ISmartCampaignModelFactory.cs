/*
 * Builds the admin models for the plugin's grids and edit pages. Most areas come as a pair:
 * Prepare...SearchModelAsync fills a search model, and Prepare...ListModelAsync turns that search
 * model into a list model of rows. This covers campaigns, logs, unsubscribers and e-mail
 * redirects. Products, reports and the message queue have only the list step here. Single
 * campaigns and campaign products get their own edit models.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Web.Framework.Models.Extensions;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Factories;

public interface ISmartCampaignModelFactory
{
    Task<SmartCampaignSearchModel> PrepareSmartCampaignSearchModelAsync(SmartCampaignSearchModel searchModel);
    Task<SmartCampaignListModel> PrepareSmartCampaignListModelAsync(SmartCampaignSearchModel searchModel);
    /// <summary>
    /// Takes the model to fill and the campaign entity it is built from; the excludeProperties flag
    /// is passed through to the implementation.
    /// </summary>
    Task<SmartCampaignModel> PrepareSmartCampaignModelAsync(SmartCampaignModel model, SmartCampaign smartCampaign, bool excludeProperties);
    Task<SmartCampaignLogSearchModel> PrepareSmartCampaignLogSearchModelAsync(SmartCampaignLogSearchModel searchModel);
    Task<SmartCampaignLogListModel> PrepareSmartCampaignLogListModelAsync(SmartCampaignLogSearchModel searchModel);
    Task<SmartCampaignProductListModel> PrepareSmartCampaignProductListModelAsync(SmartCampaignProductSearchModel searchModel);
    Task<SmartCampaignReportListModel> PrepareSmartCampaignReportListModelAsync(SmartCampaignReportSearchModel searchModel);
    Task<MessageQueueListModel> PrepareMessageQueueListModelAsync(MessageQueueSearchModel searchModel);
    Task<SmartCampaignProductModel> PrepareSmartCampaignProductModelAsync(SmartCampaignProduct smartCampaignProduct);
    Task<UnsubscriberSearchModel> PrepareUnsubscriberSearchModelAsync(UnsubscriberSearchModel searchModel);
    Task<UnsubscriberListModel> PrepareUnsubscriberListModelAsync(UnsubscriberSearchModel searchModel);
    Task<EmailRedirectSearchModel> PrepareEmailRedirectSearchModelAsync(EmailRedirectSearchModel searchModel);
    Task<EmailRedirectListModel> PrepareEmailRedirectListModelAsync(EmailRedirectSearchModel searchModel);
}
