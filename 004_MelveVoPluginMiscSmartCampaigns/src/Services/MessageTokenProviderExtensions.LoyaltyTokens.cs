/*
 * Adds two message tokens for a customer. One is the sum of valid reward points that expire on a
 * target day, and the other is that day written as a long date. The target day is today's UTC date
 * moved forward by the campaign's DaysBeforeBirthday. Without a customer, both tokens are still
 * added, with empty values.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Html;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Tax;
using Nop.Web.Models.Media;
using Nop.Web.Models.ShoppingCart;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public static partial class MessageTokenProviderExtensions
    {
        #region Methods

        public static async Task AddLoyaltyTokens(this Customer customer, Store store, SmartCampaign smartCampaign, IList<Token> tokens, IMessageTokenProvider messageTokenProvider)
        {
            if (customer != null)
            {
                #region Set remaining reward points

                //reward points
                var rewardPointsSettings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<RewardPointsSettings>(store.Id);

                var pointDate = DateTime.UtcNow;
                // Cut the time so the window covers a whole calendar day; for example, 14:30 UTC
                // becomes 00:00, and with 3 days added it becomes midnight three days later.
                pointDate = new DateTime(pointDate.Year, pointDate.Month, pointDate.Day);
                pointDate = pointDate.AddDays(smartCampaign.DaysBeforeBirthday);

                // Half-open range [pointDate, pointDate + 1 day) matches expiry times anywhere on
                // that day; records with no valid points left are skipped.
                var rewardPointsHistory = EngineContext.Current.Resolve<IRepository<RewardPointsHistory>>().Table
                    .Where(rph => rph.CustomerId == customer.Id && rph.EndDateUtc >= pointDate && rph.EndDateUtc < pointDate.AddDays(1) && rph.ValidPoints > 0);

                // Narrow to this store only when points are kept per store.
                if (!rewardPointsSettings.PointsAccumulatedForAllStores)
                    rewardPointsHistory = rewardPointsHistory.Where(rph => rph.StoreId == store.Id);

                tokens.Add(new Token(MelveVoSmartCampaignsDefaults.CustomerPoints, (await rewardPointsHistory.SumAsync(ph => ph.ValidPoints)).ToString()));

                //Expiration Date
                var language = await messageTokenProvider.EnsureLanguageIsActiveAsync(0, store.Id);
                // "D" is the long date pattern of the culture of the language that
                // EnsureLanguageIsActiveAsync returns for this store.
                tokens.Add(new Token(MelveVoSmartCampaignsDefaults.CustomerPointPointDate, pointDate.ToString("D", new System.Globalization.CultureInfo(language!.LanguageCulture))));

                #endregion
            }
            else
            {
                // Empty values still register the tokens.
                tokens.Add(new Token(MelveVoSmartCampaignsDefaults.CustomerPoints, ""));
                tokens.Add(new Token(MelveVoSmartCampaignsDefaults.CustomerPointPointDate, ""));
            }
        }

        #endregion
    }
}
