using System.Text;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Core;
using Nop.Services.Localization;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.DataProviders;
using Nop.Services.Helpers;
using Nop.Services.Messages;
using Nop.Services.Security;
using LinqToDB.Data;
using Nop.Core.Domain.Customers;
using Task = System.Threading.Tasks.Task;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

#region Extensions

/// <summary>
/// Represents extended functionality for the plugin
/// </summary>
public static class SmartCampaignExtensions
{
    /// <summary>
    /// Find a product-smartCampaing mapping
    /// </summary>
    /// <param name="source">Source</param>
    /// <param name="productId">Product identifier</param>
    /// <param name="smartCampaignId">SmartCampaign identifier</param>
    /// <returns>SmartCampaign mapping</returns>
    public static SmartCampaignProduct FindProductSmartCampaign(this IList<SmartCampaignProduct> source, int productId, int smartCampaignId)
    {
        foreach (var item in source)
        {
            if (item.ProductId == productId && item.SmartCampaignId == smartCampaignId && string.IsNullOrWhiteSpace(item.AttributesXml))
                return item;
        }

        return null;
    }

    /// <summary>
    /// Get the recently viewed products for the selected smart campaign.
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <param name="customer">Customer</param>
    /// <param name="store">Store</param>
    /// <returns>Task</returns>
    public static async Task<IList<Product>> GetRecentlyViewedProductsAsync(this SmartCampaign smartCampaign, Customer customer, Store store)
    {
        if (smartCampaign == null)
            throw new ArgumentNullException(nameof(smartCampaign));

        if (customer == null)
            throw new ArgumentNullException(nameof(customer));

        if (store == null)
            throw new ArgumentNullException(nameof(store));

        IList<Product> products = new List<Product>();

        var dataProvider = EngineContext.Current.Resolve<INopDataProvider>();

        // NOTE: stored procedure "SmartCampaign_GetRecentlyViewedProducts" only works with MSSQL.
        if (dataProvider is not MsSqlNopDataProvider)
        {
            return products;
        }

        var settings = EngineContext.Current.Resolve<SmartCampaignSettings>();

        var sbLogger = new StringBuilder();

        sbLogger.AppendLine($"SmartCampaign: {smartCampaign.Id}, Customer: {customer.Id}, Store: {store.Id}");

        var p1 = SqlParameterHelper.GetInt32Parameter("SmartCampaignId", smartCampaign.Id);
        var p2 = SqlParameterHelper.GetInt32Parameter("CustomerId", customer.Id);
        var p3 = SqlParameterHelper.GetInt32Parameter("StoreId", store.Id);

        try
        {
            products = await dataProvider.QueryProcAsync<Product>("SmartCampaign_GetRecentlyViewedProducts", p1, p2, p3);
        }
        catch (Exception ex)
        {
            products = new List<Product>();

            sbLogger.AppendLine($"Error: {ex.Message}");
        }

        if (settings.showDebugInfo)
        {
            sbLogger.AppendLine($"Products: {products.Count()}");

            var logger = new AllaVex(settings.showDebugInfo);

            await logger.LogMessageAsync(sbLogger.ToString());
        }
        
        return products;
    }

    /// <summary>
    /// Get all notsending messages.
    /// </summary>
    /// <returns></returns>
    public static IList<MessageQueue> GetNotSendingMessages(this ISmartCampaignService smartCampaignService)
    {
        var messageQueueRepo = EngineContext.Current.Resolve<IRepository<MessageQueue>>();

        return [.. messageQueueRepo.Table.Where(x => x.MessageId == 0)];
    }

    private static readonly char[] ManualEmailSeparators = [',', ';', '\r', '\n', '\t', ' '];

    /// <summary>
    /// Parses manual email input into unique, valid recipient email addresses.
    /// </summary>
    /// <param name="text">Raw text from the manual recipients editor</param>
    /// <param name="invalidEntries">Entries that do not look like a valid email address</param>
    /// <returns>Unique list of valid email addresses in input order</returns>
    public static IList<string> ParseManualEmailList(string text, out IList<string> invalidEntries)
    {
        var validEmails = new List<string>();
        invalidEntries = new List<string>();

        if (string.IsNullOrWhiteSpace(text))
            return validEmails;

        var uniqueEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var rawEntry in text.Split(ManualEmailSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            //strip common wrappers around an email address, e.g. <user@example.com>
            var entry = rawEntry.Trim('"', '\'', '<', '>');

            if (entry.Length == 0 || !uniqueEmails.Add(entry))
                continue;

            if (CommonHelper.IsValidEmail(entry))
                validEmails.Add(entry);
            else
                invalidEntries.Add(entry);
        }

        return validEmails;
    }

    /// <summary>
    /// Save a report for a smartcampaign.
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <param name="reportMessages">reportMessages</param>
    /// <param name="reportLevel">reportLevel</param>
    /// <returns>Task</returns>
    public static async Task SaveReportAsync(
       this SmartCampaign smartCampaign,
       IList<string> reportMessages,
       ReportLevel reportLevel = ReportLevel.Error)
    {
        //Validate if there are messages to log
        if (smartCampaign == null || reportMessages == null || !reportMessages.Any())
            return;

        var fullMessage = string.Join("\r\n", reportMessages);

        //max of 1000 chars.
        if (fullMessage.Length > 1000)
            fullMessage = fullMessage.Substring(0, 1000);

        //Do the Logging
        var reportService = EngineContext.Current.Resolve<ISmartCampaignService>();

        await reportService.InsertReportAsync(new SmartCampaignReport
        {
            SmartCampaignId = smartCampaign.Id,
            ReportLevel = reportLevel,
            CreatedOnUtc = DateTime.UtcNow,
            FullMessage = fullMessage
        });
    }

    /// <summary>
    /// Get Requirement Name in the selected language
    /// </summary>
    /// <param name="requirement">SmartCampaignRequirement</param>
    /// <param name="localizationService">ILocalizationService</param>
    /// <returns>Task</returns>
    public static async Task<string> GetRequirementNameAsync(this SmartCampaignRequirement requirement, ILocalizationService localizationService)
    {
        if (!string.IsNullOrEmpty(requirement.RequirementCategory) && Enum.IsDefined(typeof(RequirementCategory), requirement.RequirementCategory))
        {
            return await localizationService
                .GetLocalizedEnumAsync(Enum.Parse<RequirementCategory>(requirement.RequirementCategory));
        }
        else
        {
            return requirement.RequirementCategory;
        }
    }
}

#endregion
