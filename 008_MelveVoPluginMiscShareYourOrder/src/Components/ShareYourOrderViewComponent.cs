/*
 * Renders the ShareYourOrder widget for a placed order when the plugin and its Facebook option are
 * both enabled. InvokeAsync takes the order id from the widget's additional data. Failing that, on
 * the order-details completed zone it uses the customer's first search result in the current
 * store, and elsewhere the Checkout/Completed route values. Empty content is returned when no id
 * is found, the order is missing or deleted, or it cannot be shared to the Facebook network.
 * Otherwise the order id goes in a model to a resolved view, and debug messages are logged only
 * when the debug setting was on at construction.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ShareYourOrder.Extentions;
using Nop.Core.Domain.Customers;
using MelveVo.Plugin.Misc.ShareYourOrder.Models;
using MelveVo.Plugin.Misc.ShareYourOrder.Helpers;
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Components
{
    [ViewComponent(Name = "ShareYourOrder")]    
    public class ShareYourOrderViewComponent : NopViewComponent
    {
        #region Fields
        private readonly IOrderService orderService;
        private readonly IStoreContext storeContext;
        private readonly IWorkContext workContext;
        private readonly ShareYourOrderSettings shareYourOrderSettings;

        /// <summary>
        /// Copied from the settings once per instance, so a later change to the setting is not seen
        /// by this component.
        /// </summary>
        private bool showDebugInfo;
        private readonly AllaVex logger;

        #endregion
        #region ctor
        public ShareYourOrderViewComponent(IOrderService orderService,
            IStoreContext storeContext,IWorkContext workContext, ShareYourOrderSettings shareYourOrderSettings)
        {
            this.orderService = orderService;
            this.storeContext = storeContext;
            this.workContext = workContext;
            this.shareYourOrderSettings = shareYourOrderSettings;

            // The same flag is handed to the logger, so both gate on the value read here.
            showDebugInfo = this.shareYourOrderSettings.showDebugInfo;
            logger = new AllaVex(showDebugInfo);
        }
        #endregion

        #region Methods
        #region Invoke
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            await LogMessage("InvokeAsync - ViewComponent called for hook: " + widgetZone);

            // Either switch being off returns empty content, so the zone renders nothing and no
            // order lookup happens.
            if (!shareYourOrderSettings.Enabled)
                return Content("");

            if (!shareYourOrderSettings.EnabledFaceBook)
                return Content("");

            var orderId = 0;
            try
            {
                // Only an int or a CheckoutCompletedModel yields an id; any other type, or null,
                // leaves orderId at 0 for the fallbacks below.
                if (additionalData != null)
                {
                    if (additionalData is int)
                        orderId = (int)additionalData;

                    if (additionalData is Nop.Web.Models.Checkout.CheckoutCompletedModel)
                        orderId = ((Nop.Web.Models.Checkout.CheckoutCompletedModel)additionalData).OrderId;
                }

            }
            catch
            {
                orderId = 0;
            }



            var customer = await workContext.GetCurrentCustomerAsync();
            var store = await storeContext.GetCurrentStoreAsync();

            if (orderId == 0)
            {
                if (widgetZone.Equals("ORDERDETAILS_COMPLETED_PAGE_BOTTOM", StringComparison.InvariantCultureIgnoreCase))
                {
                    // pageSize 1 with FirstOrDefault keeps just the first order the search returns
                    // for this customer and store, or null if they have none.
                    var lastOrder = (await orderService.SearchOrdersAsync(storeId: store.Id,
                                customerId: customer.Id, pageSize: 1)).FirstOrDefault();
                    if (lastOrder != null)
                        orderId = lastOrder.Id;
                }
                else
                {
                    var rData = RouteData;
                    try
                    {
                        // A missing key gives null and TryParse then fails, leaving 0; a
                        // non-string value throws and the empty catch also leaves orderId at 0.
                        var controller = (string)rData.Values["controller"];
                        var action = (string)rData.Values["action"];

                        if (controller == "Checkout" && action == "Completed")
                        {
                            // TryParse writes 0 on failure, so a non-numeric route value ends as
                            // "no order".
                            int.TryParse((string)rData.Values["orderId"], out orderId);
                        }
                    }
                    catch { }
                }
            }

            await LogMessage($"InvokeAsync - last OrderId: {orderId}");

            // Still 0 after every fallback means no order could be identified for this request.
            if (orderId == 0)
                return Content("");

            var order = await orderService.GetOrderByIdAsync(orderId);
            if (order == null || order.Deleted)
                return Content("");

            // Orders that fail the share check for the Facebook network render nothing, even
            // though they exist.
            bool canOrderShare = await order.CanOrderShareAsync(Constants.FACEBOOK_TRACKNETWORK);
            if (!canOrderShare)
                return Content("");

            // The view receives only the order id; anything else it shows must be loaded from that
            // id.
            ShareYourOrderModel shareYourOrderModel = new ShareYourOrderModel();
            shareYourOrderModel.OrderId = order.Id;
            string viewPath = await ResolveViewPathHelper.GetViewPathAsync("ShareYourOrder");
            return View(viewPath, shareYourOrderModel);
        }
        #endregion
        /// <summary>
        /// Skips the awaited logger call entirely when debug output is off.
        /// </summary>
        private async Task LogMessage(string message)
        {
            if (showDebugInfo)
                await logger.LogMessageAsync(message);
        }
        #endregion
    }
}
