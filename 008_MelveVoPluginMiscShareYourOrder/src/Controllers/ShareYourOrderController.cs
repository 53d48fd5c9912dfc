/*
 * Lets the current customer share one of their own orders to a social network and receive a bonus
 * for it. ShareOrderIFrame builds the share page model: a title, a description made from up to
 * three order items, an image, a link, and a solicitation message with the bonus filled in.
 * LoadCoupon, a POST action, grants the bonus either as a single-use order-subtotal coupon or as
 * reward points. Both actions apply the same gate: the plugin is enabled, the order exists, is not
 * deleted, belongs to the current customer, meets the minimum total and passes CanOrderShareAsync
 * for the network. The debug-log flag is fixed when the controller is built; every other setting
 * is read on each request.
 */
using MelveVo.Plugin.Misc.ShareYourOrder.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Services.Catalog;
using Nop.Services.Discounts;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Web.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Services.Media;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.ShareYourOrder.Logger;
using MelveVo.Plugin.Misc.ShareYourOrder.Extentions;
using MelveVo.Plugin.Misc.ShareYourOrder.Helpers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Tax;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Controllers
{
    public class ShareYourOrderController : BasePublicController
    {
        #region Fields

        /// <summary>
        /// Threshold for the "[TEST]" discount count in LoadCoupon; the request is refused only
        /// when the count is strictly greater than this, so an 11th such discount triggers it.
        /// </summary>
        private const int MINIMUM_LIMITATIONTIMES = 10;

        private const int MINIMUM_LENGTH = 45;

        private readonly IDiscountService discountService;

        private readonly ICurrencyService currencyService;

        private readonly IPictureService pictureService;

        private readonly ICustomerService customerService;

        private readonly IProductService productService;

        private readonly IOrderService orderService;

        private readonly IUrlRecordService urlRecordService;

        private readonly IRewardPointService rewardPointService;

        private readonly IPriceFormatter priceFormatter;

        private readonly ILocalizationService localizationService;

        private readonly CurrencySettings currencySettings;

        private readonly IWorkContext workContext;

        private readonly IStoreContext storeContext;

        private readonly ShareYourOrderSettings shareYourOrderSettings;

        /// <summary>
        /// Copied once from the settings in the constructor, so changing showDebugInfo has no
        /// effect on a controller that already exists.
        /// </summary>
        private bool showLog;

        private readonly AllaVex logger;

        #endregion

        #region Constructors

        public ShareYourOrderController(IDiscountService discountService,
            ICurrencyService currencyService,
            IPictureService pictureService,
            IProductService productService,
            ICustomerService customerService,
            IOrderService orderService,
            IUrlRecordService urlRecordService,
            IRewardPointService rewardPointService,
            IPriceFormatter priceFormatter,
            ILocalizationService localizationService,
            CurrencySettings currencySettings,
            IWorkContext workContext,
            IStoreContext storeContext,
            ShareYourOrderSettings shareYourOrderSettings)
        {
            this.discountService = discountService;
            this.currencyService = currencyService;
            this.pictureService = pictureService;
            this.productService = productService;
            this.customerService = customerService;
            this.orderService = orderService;
            this.urlRecordService = urlRecordService;
            this.rewardPointService = rewardPointService;
            this.priceFormatter = priceFormatter;
            this.localizationService = localizationService;
            this.currencySettings = currencySettings;
            this.workContext = workContext;
            this.storeContext = storeContext;
            this.shareYourOrderSettings = shareYourOrderSettings;
            // The same flag both gates LogMessage and is handed to the logger, so logging stays
            // off at two levels when the flag is false.
            showLog = shareYourOrderSettings.showDebugInfo;
            logger = new AllaVex(showLog);
        }

        #endregion

        #region Methods

        private async System.Threading.Tasks.Task LogMessage(string message)
        {
            if (showLog)
                await logger.LogMessageAsync(message);
        }

        /// <summary>
        /// Appends the fixed terminator code 124 to a fragment; ShareOrderIFrame passes every
        /// description fragment through here so the fragments stay separated in the final text.
        /// </summary>
        private string ClearString(string message)
        {
            message = $"{message}{(char)124}";

            return message;
        }

        /// <summary>
        /// Takes the first 13 characters of a new GUID's default 36-character text form, which is 8
        /// hex digits, a hyphen and 4 more hex digits. The Length check only guards the Substring
        /// call.
        /// </summary>
        private string GenerateCouponCode()
        {
            int result = 13;

            string couponCode = Guid.NewGuid().ToString();
            if (couponCode.Length > result)
                couponCode = couponCode.Substring(0, result);

            return couponCode;
        }

        /// <summary>
        /// Flattens product HTML into one line of plain-ish text. Two codes become the substitution
        /// code, every entity reference such as &amp;name; is replaced, and head and script blocks
        /// are removed lazily across lines, ignoring case.
        /// </summary>
        private string ClearHTMLCode(string HTMLCode)
        {
            HTMLCode = HTMLCode.Replace($"{(char)160}", $"{(char)32}");
            HTMLCode = HTMLCode.Replace($"{(char)8223}", $"{(char)32}");
            HTMLCode = Regex.Replace(HTMLCode, @"&(\w+);", $"{(char)32}");
            HTMLCode = Regex.Replace(HTMLCode, "<head.*?</head>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            HTMLCode = Regex.Replace(HTMLCode, "<script.*?</script>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            var stringBuilder = new StringBuilder(HTMLCode);

            // Paired by index: oldChars[i] becomes newChars[i]. The pairs run in array order over
            // the whole text, so a code produced by one pair is rewritten again only if a later
            // pair has it as its source. Code 124, the ClearString terminator, is among the
            // sources, so cleaned full descriptions contain no stray terminators.
            string[] oldChars = { $"{(char)92}", $"{(char)60}", $"{(char)62}", $"{(char)124}", $"{(char)38}", $"{(char)34}", $"{(char)39}", $"{(char)61}" , $"{(char)13}" };
            string[] newChars = { $"{(char)32}", $"{(char)47}", $"{(char)92}", $"{(char)40}", $"{(char)64}", $"{(char)94}", $"{(char)96}", $"{(char)59}", $"{(char)45}" };

            for (int i = 0; i < oldChars.Length; i++)
                stringBuilder.Replace(oldChars[i], newChars[i]);

            stringBuilder.Replace($"{(char)42}", $"{(char)43}");
            stringBuilder.Replace($"{(char)33}", $"{(char)63}");
            stringBuilder.Replace($"{(char)9}", $"{(char)7}");

            // Runs of one or more of this last code are deleted outright rather than substituted.
            return Regex.Replace(stringBuilder.ToString(), $"{(char)10}+", "");
        }

        [HttpPost]
        public async System.Threading.Tasks.Task<IActionResult> LoadCoupon(string networkname, int orderid)
        {
            // Logged before any check, so rejected requests are recorded too.
            await LogMessage($"Load the coupon from network {networkname} to order {orderid}.");

            if (!shareYourOrderSettings.Enabled)
                return Json(new { success = false, message = "Invalid request", target = "Invalid request" });

            var order = await orderService.GetOrderByIdAsync(orderid);
            // Rejects a missing order, a deleted one or one owned by another customer with the
            // same JSON shape, so a caller cannot tell these three cases apart.
            if (order == null || order.Deleted || (await workContext.GetCurrentCustomerAsync()).Id != order.CustomerId)
                return Json(new { success = false, message = $"Invalid order {orderid}", target = $"Invalid order {orderid}" });

            // A MinOrderTotalAmount of 0 or less turns the check off; for example, with a minimum
            // of 50 an order total of 49.99 is refused.
            if (shareYourOrderSettings.MinOrderTotalAmount > 0 && order.OrderTotal < shareYourOrderSettings.MinOrderTotalAmount)
                return Json(new { success = false, message = $"Invalid order {orderid}", target = $"Invalid order {orderid}" });

            // CanOrderShareAsync is checked per network, so LoadCoupon takes the network name from
            // the request while ShareOrderIFrame always checks the Facebook network.
            if (!await order.CanOrderShareAsync(networkname))
                return Json(new { success = false, message = $"Order {orderid} already shares a reward", target = $"Order {orderid} already shares a reward" });

            // Applies only when TestDataPlugin reports IsRegisted as false. The request is refused
            // once more than MINIMUM_LIMITATIONTIMES order-subtotal discounts have names starting
            // with "[TEST]".
            if (!new TestDataPlugin().IsRegisted)
                if ((await discountService.GetAllDiscountsAsync(DiscountType.AssignedToOrderSubTotal)).Count(d => d.Name.StartsWith("[TEST]")) > MINIMUM_LIMITATIONTIMES)
                    return Json(new { success = false, message = await localizationService.GetResourceAsync("Plugins.Misc.ShareYourOrder.NotLimitTestInfo") });


            string value = "";
            // value becomes the JSON message: the coupon code, the localized reward-points text,
            // or an empty string when BonusType matches no case (success is still true).
            switch (shareYourOrderSettings.BonusType)
            {
                case BonusTypeAdjustment.Percent:
                case BonusTypeAdjustment.Amount:

                    // With prefix "SHARE" and suffix "X", the code is "SHARE", then 13 GUID
                    // characters, then "X": 19 characters in all.
                    value = GenerateCouponCode();
                    if (!string.IsNullOrWhiteSpace(shareYourOrderSettings.CouponPrefix))
                        value = $"{shareYourOrderSettings.CouponPrefix}{value}";

                    if (!string.IsNullOrWhiteSpace(shareYourOrderSettings.CouponSufix))
                        value = $"{value}{shareYourOrderSettings.CouponSufix}";

                    DateTime? expiryTime = null;
                    // A CouponExpiryTime of 0 or less leaves EndDateUtc null, so the coupon never
                    // expires; 7 gives a UTC end seven days after issue.
                    if (shareYourOrderSettings.CouponExpiryTime > 0)
                        expiryTime = DateTime.UtcNow.AddDays(shareYourOrderSettings.CouponExpiryTime);

                    // Both the percentage and the amount are stored, and UsePercentage decides
                    // which one applies. NTimesOnly with LimitationTimes 1 makes the coupon usable
                    // once. The name carries the network and order id for identification.
                    var discount = new Discount
                    {
                        Name = $"[Network]: {networkname}/[Order Id]: {orderid}",
                        DiscountType = DiscountType.AssignedToOrderSubTotal,
                        UsePercentage = shareYourOrderSettings.BonusType == BonusTypeAdjustment.Percent,
                        DiscountPercentage = shareYourOrderSettings.DiscountPercentage,
                        DiscountAmount = shareYourOrderSettings.DiscountAmount,
                        StartDateUtc = null,
                        EndDateUtc = expiryTime,
                        RequiresCouponCode = true,
                        CouponCode = value,
                        DiscountLimitation = DiscountLimitationType.NTimesOnly,
                        LimitationTimes = 1
                    };

                    await discountService.InsertDiscountAsync(discount);
                    break;
                case BonusTypeAdjustment.RewardPoints:

                    var customer = await workContext.GetCurrentCustomerAsync();
                    value = string.Format(await localizationService.GetResourceAsync("Plugins.Misc.ShareYourOrder.RewardPointObtainedInfo"), shareYourOrderSettings.RewardPointsValue);
                    // The history entry uses the order's store rather than the current store, and
                    // it reuses the same network/order label as the discount name.
                    await rewardPointService.AddRewardPointsHistoryEntryAsync(customer, shareYourOrderSettings.RewardPointsValue, order.StoreId, $"[Network]: {networkname}/[Order Id]: {orderid}");
                    // Persists the customer after the points entry has been added.
                    await customerService.UpdateCustomerAsync(customer);
                    break;
                default:
                    break;
            }

            return Json(new { success = true, message = value });
        }

        /// <summary>
        /// Each failed check returns an empty result instead of an error, so the embedding page
        /// shows nothing.
        /// </summary>
        [HttpsRequirementAttribute]
        public async System.Threading.Tasks.Task<IActionResult> ShareOrderIFrame(int orderId)
        {
            await LogMessage("Share Order.");

            if (!shareYourOrderSettings.Enabled)
                return new EmptyResult();

            if (orderId == 0)
                return new EmptyResult();

            var customer = await workContext.GetCurrentCustomerAsync();
            var store = await storeContext.GetCurrentStoreAsync();
            var language = await workContext.GetWorkingLanguageAsync();

            var order = await orderService.GetOrderByIdAsync(orderId);
            if (order == null || order.Deleted || customer.Id != order.CustomerId)
                return new EmptyResult();

            if (shareYourOrderSettings.MinOrderTotalAmount > 0 && order.OrderTotal < shareYourOrderSettings.MinOrderTotalAmount)
                return new EmptyResult();

            // Only the Facebook network is checked here, whatever network LoadCoupon is later
            // called with.
            if (!await order.CanOrderShareAsync(Constants.FACEBOOK_TRACKNETWORK))
                return new EmptyResult();

            var model = new ShareYourOrderModel
            {
                OrderId = orderId,
                BonusType = shareYourOrderSettings.BonusType
            };

            var bonus = "";

            switch (shareYourOrderSettings.BonusType)
            {
                case BonusTypeAdjustment.Percent:
                    // F2 formats with the current culture; for example, a DiscountPercentage of 10
                    // becomes "10.00" and is placed into BONUS_TEXT with the percentage sign.
                    bonus = string.Format(Constants.BONUS_TEXT, $"{shareYourOrderSettings.DiscountPercentage.ToString("F2")}", Constants.PERCENTAGE_SIGN);
                    break;
                case BonusTypeAdjustment.Amount:
                    var bonusAmount = shareYourOrderSettings.DiscountAmount.ToString("F2");
                    // The amount bonus is labelled with the primary store currency code, not with
                    // the order's customer currency.
                    var currency = await currencyService.GetCurrencyByIdAsync(currencySettings.PrimaryStoreCurrencyId);
                    bonus = string.Format(Constants.BONUS_TEXT, bonusAmount, currency.CurrencyCode);
                    break;
                case BonusTypeAdjustment.RewardPoints:
                    var pointsAmount = shareYourOrderSettings.RewardPointsValue;
                    var points = await localizationService.GetResourceAsync("Plugins.Misc.ShareYourOrder.Points");
                    bonus = string.Format(Constants.BONUS_TEXT, pointsAmount, points);
                    break;
                case BonusTypeAdjustment.None:
                default:
                    bonus = "";
                    break;
            }

            // The message is localized for the working language and the current store; its [BONUS]
            // placeholder takes the text built above, or an empty string when BonusType is None.
            model.SolicitationMessage = await localizationService.GetLocalizedSettingAsync(shareYourOrderSettings, ss => ss.SolicitationMessage, language.Id, store.Id);
            if (!string.IsNullOrWhiteSpace(model.SolicitationMessage))
                model.SolicitationMessage = model.SolicitationMessage.Replace("[BONUS]", bonus);

            model.FaceBookAppId = shareYourOrderSettings.FaceBookAppId;
            model.EnabledFaceBook = shareYourOrderSettings.EnabledFaceBook;
            model.StoreUrl = store.Url;
            model.StoreName = store.Name;

            var storeUrl = model.StoreUrl;
            // A store URL ending in "/" loses that last character before it is combined with route
            // URLs.
            if (!string.IsNullOrWhiteSpace(model.StoreUrl))
                if (model.StoreUrl.EndsWith("/"))
                    storeUrl = model.StoreUrl.Substring(0, model.StoreUrl.Length - 1);

            var description = new StringBuilder();
            var image = "";
            string name = "";
            string linkurl = "";

            // With a Static picture type, image is already set, so the per-product picture lookup
            // below is skipped.
            if (shareYourOrderSettings.PictureType == PictureTypeAdjustment.Static)
                image = shareYourOrderSettings.ImageUrl;

            var orderItems = await orderService.GetOrderItemsAsync(order.Id);
            // Only the first three items are used; an item whose product cannot be found adds
            // nothing, but it still counts toward the three.
            foreach (var orderItem in orderItems.Take(3))
                if (await productService.GetProductByIdAsync(orderItem.ProductId) is Product product)
                {
                    // The separator code goes only between products, since any earlier product has
                    // already made the builder non-empty.
                    if (description.Length > 0)
                        description.Append($"{(char)8230}");

                    var productName = await localizationService.GetLocalizedAsync(product, p => p.Name);
                    var productLine = string.Format(" {0}", productName);
                    // Call-for-price products never show a price. The unit price is converted with
                    // the order's own currency rate and formatted in the order's customer
                    // currency, including or excluding tax as the order recorded.
                    if (shareYourOrderSettings.ShowProductPrice && !product.CallForPrice)
                    {
                        string price;
                        if (order.CustomerTaxDisplayType == TaxDisplayType.IncludingTax)
                        {
                            var productPrice = currencyService.ConvertCurrency(orderItem.UnitPriceInclTax, order.CurrencyRate);
                            price = await priceFormatter.FormatPriceAsync(productPrice, true, order.CustomerCurrencyCode, language.Id, true);
                        }
                        else
                        {
                            var productPrice = currencyService.ConvertCurrency(orderItem.UnitPriceExclTax, order.CurrencyRate);
                            price = await priceFormatter.FormatPriceAsync(productPrice, true, order.CustomerCurrencyCode, language.Id, false);
                        }

                        productLine +=string.Format(" ({0})", price);
                    }

                    description.Append(ClearString(productLine));

                    var productUrl = Url.RouteUrl("Product", new {
                        SeName = await urlRecordService.GetSeNameAsync(product)
                    });
                    // Joins the trimmed store URL and the product route through BONUS_TEXT, and
                    // the result is added to the description as its own fragment.
                    productLine = string.Format(Constants.BONUS_TEXT, storeUrl, productUrl);

                    description.Append(ClearString(productLine));

                    // Takes the first picture of the first product that has one; later products
                    // are skipped once image is set.
                    if (shareYourOrderSettings.PictureType == PictureTypeAdjustment.Product && string.IsNullOrWhiteSpace(image))
                    {
                        var pictureSize = 0;
                        var picture = (await pictureService.GetPicturesByProductIdAsync(orderItem.ProductId, 1)).FirstOrDefault();
                        if (picture != null)
                            image = await pictureService.GetPictureUrlAsync(picture.Id, pictureSize);
                    }

                    // name and linkurl are fixed by the first product found, so [NAME] in the
                    // title and the shared link both refer to that product.
                    if (string.IsNullOrWhiteSpace(name))
                        name = await localizationService.GetLocalizedAsync(product, p => p.Name);

                    if (string.IsNullOrWhiteSpace(linkurl))
                    {
                        var productUrl2 = Url.RouteUrl("Product", new {
                            SeName = await urlRecordService.GetSeNameAsync(product)
                        });
                        linkurl = string.Format(Constants.BONUS_TEXT, storeUrl, productUrl2);
                    }
                }

            // Counts every order item, not just the three above, so descriptions are added only
            // for single-item orders.
            if (orderItems.Count() == 1)
            {
                var orderItem = orderItems.First();
                if (await productService.GetProductByIdAsync(orderItem.ProductId) is Product product)
                {
                    if (shareYourOrderSettings.SendShortDescription)
                    {
                        var shortDescription = await localizationService.GetLocalizedAsync(product, p => p.ShortDescription);
                        if (!string.IsNullOrWhiteSpace(shortDescription))
                            description.Append(ClearString(shortDescription));
                    }

                    if (shareYourOrderSettings.SendFullDescription)
                    {
                        var fullDescription = await localizationService.GetLocalizedAsync(product, p => p.FullDescription);
                        if (!string.IsNullOrWhiteSpace(fullDescription))
                            description.Append(ClearString(ClearHTMLCode(fullDescription)));
                    }
                }
            }

            var title = await localizationService.GetLocalizedSettingAsync(shareYourOrderSettings, ss => ss.Title, language.Id, store.Id);
            if (!string.IsNullOrWhiteSpace(title))
            {
                // Placeholders are replaced with the untrimmed store URL and the first product's
                // name, which is empty when no product was found.
                title = title.Replace("[STORENAME]", store.Name);
                title = title.Replace("[STOREURL]", model.StoreUrl);
                title = title.Replace("[NAME]", name);
            }

            // Closing code appended after all fragments.
            description.Append($"{(char)46}");

            // Caps the length at 10000 characters; for example, 10050 characters lose their last
            // 50, including the closing code just added.
            if (description.Length > 10000)
                description.Length = 10000;

            // With no usable product, the link falls back to the untrimmed store URL.
            if (string.IsNullOrWhiteSpace(linkurl))
                linkurl = model.StoreUrl;

            // Single quotes become double quotes in the title and description; a null title
            // becomes empty.
            model.Title = (title ?? "").Replace('\'', '"');
            model.Url = linkurl;
            model.Image = image;
            model.Description = description.Replace('\'', '"').ToString();
            var viewpath = await ResolveViewPathHelper.GetViewPathAsync("ShareOrderIFrame.cshtml");
            return View(viewpath, model);
        }

        #endregion
    }
}
