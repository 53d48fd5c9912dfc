/*
 * Loads the email addresses for one smart campaign in one store by running a SQL Server stored
 * procedure, returning an empty list when the data provider is not the MS SQL one or when the call
 * throws. Failures are logged when displayLog is set and are always passed to errorNotification.
 */
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Methods

    public async Task<IList<string>> GetSmartCampaignEmailsAsync(int smartCampaignId, int storeId)
    {
        IList<string> result = new List<string>();

        // Any data provider other than MsSqlNopDataProvider skips the query and returns the empty
        // list.
        if (Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Data.INopDataProvider>() is not Nop.Data.DataProviders.MsSqlNopDataProvider)
            return result;

        //get parameters to pass to the stored procedure
        var storeIdParameter = SqlParameterHelper.GetInt32Parameter("SmartCampaignId", smartCampaignId);
        var hideStoresParameter = SqlParameterHelper.GetInt32Parameter("StoreId", storeId);

        try
        {
            //get the list of customer emails
            result = await dataProvider.QueryProcAsync<string>("ZENDATRA_SmartCampaignEmailListLoadAll",
                storeIdParameter, hideStoresParameter);
        }
        catch (Exception exception)
        {
            if (displayLog)
            {
                await LogMessageAsync($"SMART-CAMPAIGN: ERROR-2 ZENDATRA_SmartCampaignEmailListLoadAll (StoreId: {smartCampaignId}) {exception.Message}");
            }

            await errorNotification.ErrorAsync($"SMART-CAMPAIGN: ERROR-2 ZENDATRA_SmartCampaignEmailListLoadAll (StoreId: {smartCampaignId})", exception);
            // Resetting the result means callers get an empty list instead of an exception when
            // the procedure fails.
            result = new List<string>();
        }

        return result;
    }

    #endregion
}
