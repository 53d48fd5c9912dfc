using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using System.Web;


namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public static partial class MessageTokenProviderExtensions
    {
        #region Email Redirect Extensions

        #endregion
    }
}
