/*
 * Integration tests for the share-your-order plugin on a fresh ShopHost: install, uninstall and
 * restart, the configure page with localized texts and per-store overrides, the widget on order
 * pages, the share page's meta tags, the coupon or reward-points endpoint, the debug log and the
 * warnings page. Form builds the configure post from the install defaults with Enabled switched
 * on, and SaveAsync posts it, so calling SaveAsync with no arguments simply enables the plugin.
 * LoadCouponAsync posts the share of one order on one network, which is what creates a discount or
 * reward points.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace Plugins.Tests
{
    /// <summary>Part 008: the share-your-order widget, its share page, its reward and its settings.</summary>
    public class ShareYourOrderTests : IDisposable
    {
        private const string Configure = "/Admin/ShareYourOrderSettings/Configure";
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        /// <summary>The settings form as the configure page posts it, with the install defaults and the plugin enabled.</summary>
        private static Dictionary<string, string> Form(params (string Key, string Value)[] values)
        {
            // Bracketed placeholders in Title and SolicitationMessage are filled in on the share
            // page, as SharePageDescribesTheOrder checks.
            var form = new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["EnabledFaceBook"] = "true", ["BonusType"] = "Percent", ["DiscountPercentage"] = "5",
                ["CouponExpiryTime"] = "14", ["WidgetZone"] = "orderdetails_page_bottom", ["ShowOnComplitedPage"] = "true",
                ["ShowProductPrice"] = "true", ["PictureType"] = "Product",
                ["Title"] = "I have just ordered [NAME] at [STORENAME]", ["SolicitationMessage"] = "Share your order and get [BONUS] off!"
            };
            // Given values replace defaults or add fields the defaults lack, such as store
            // override flags and locales.
            foreach (var (key, value) in values)
                form[key] = value;
            return form;
        }

        private Task<string> SaveAsync(params (string Key, string Value)[] values) => _host.PostAsync(Configure, Form(values));

        /// <summary>
        /// FaceBook is the network that Form enables.
        /// </summary>
        private Task<string> LoadCouponAsync(int orderId, string network = "FaceBook") =>
            _host.PostAsync("/ShareYourOrder/LoadCoupon", new Dictionary<string, string> { ["networkname"] = network, ["orderid"] = orderId.ToString() });

        [Fact]
        public async Task InstallSavesDefaultsAndUninstallRemovesThem()
        {
            // Installed disabled, yet with the widget already active and its resources added.
            Assert.Equal("False", _host.Setting("shareyourordersettings.enabled"));
            Assert.Contains("Misc.ShareYourOrder", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.Misc.ShareYourOrder.Points");

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.ShareYourOrder" });

            Assert.Null(_host.Setting("shareyourordersettings.enabled"));
            Assert.DoesNotContain("Misc.ShareYourOrder", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName.Contains("ShareYourOrder"));
        }

        [Fact]
        public async Task RestartKeepsTheInstalledPluginAndItsSettings()
        {
            await SaveAsync(("CouponPrefix", "KEEP-"));
            // Disposing the host and reopening its data file with a second host shows that
            // settings and the installed plugin survive a restart.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            var page = await restarted.GetAsync(Configure);

            Assert.Contains("value=\"KEEP-\"", page);
            Assert.Equal("True", restarted.Setting("shareyourordersettings.enabled"));
        }

        [Fact]
        public async Task ConfigurePageSavesSettingsAndLocalizedTexts()
        {
            var language = _host.All<Language>().Single();
            // Locales[0] binds the localized title for the store's only language.
            var page = await SaveAsync(("CouponPrefix", "SHARE-"), ("BonusType", "RewardPoints"),
                ("Locales[0].LanguageId", language.Id.ToString()), ("Locales[0].Title", "Localized title"));

            Assert.Contains("The settings have been saved.", page);
            Assert.Contains("value=\"SHARE-\"", page);
            Assert.Contains("<option selected=\"selected\" value=\"RewardPoints\">", page);
            Assert.Contains("value=\"Localized title\"", page);
            Assert.Equal("RewardPoints", _host.Setting("shareyourordersettings.bonustype"));
        }

        [Fact]
        public async Task ConfigurePageOverridesOnlyTheCheckedSettingsForTheChosenStore()
        {
            _host.Insert(new Store { Name = "Second store", Url = "http://second/", DisplayOrder = 2 });
            var second = _host.All<Store>().Single(s => s.Name == "Second store");
            // A separate client keeps the chosen store scope for its later requests.
            var client = _host.CreateClient();
            await _host.PostAsync("/Admin/Setting/ChangeStoreScopeConfiguration", new Dictionary<string, string> { ["storeId"] = second.Id.ToString() }, client);

            // Only CouponPrefix and WidgetZone carry the override flag; CouponSufix is posted
            // without one and is expected not to be stored for the store.
            var form = Form(("CouponPrefix", "STORE2-"), ("CouponPrefix_OverrideForStore", "true"), ("CouponSufix", "-X"),
                ("WidgetZone", "home_page_top"), ("WidgetZone_OverrideForStore", "true"));
            var page = await _host.PostAsync(Configure, form, client);

            Assert.Contains("CouponPrefix_OverrideForStore", page);
            Assert.Contains("value=\"home_page_top\"", await _host.GetAsync(Configure, client));
            Assert.Equal("home_page_top", _host.Setting("shareyourordersettings.widgetzone", second.Id));
            // The all-stores widget zone keeps its install default.
            Assert.Equal("orderdetails_page_bottom", _host.Setting("shareyourordersettings.widgetzone"));
            Assert.Equal("STORE2-", _host.Setting("shareyourordersettings.couponprefix", second.Id));
            Assert.Equal("", _host.Setting("shareyourordersettings.couponprefix"));
            Assert.Null(_host.Setting("shareyourordersettings.couponsufix", second.Id));
        }

        [Fact]
        public async Task DebugLogIsDownloadedAndCleared()
        {
            await SaveAsync(("showDebugInfo", "true"));
            // With debug info on, rendering the share page writes "Share Order." to the log.
            await _host.GetAsync("/ShareYourOrder/ShareOrderIFrame?orderId=1");

            var log = await _host.GetAsync("/Admin/ShareYourOrderSettings/GetLogFile");
            Assert.Contains("Share Order.", log);

            await _host.GetAsync("/Admin/ShareYourOrderSettings/ClearLogFile");
            var afterClear = await _host.GetAsync("/Admin/ShareYourOrderSettings/GetLogFile");
            Assert.DoesNotContain("Share Order.", afterClear);
        }

        [Fact]
        public async Task WidgetShowsOnCheckoutCompletedAndOrderDetailsOnlyWhenEnabled()
        {
            // The plugin installs disabled, so no iframe is rendered yet.
            Assert.DoesNotContain("ShareOrderIFrame", await _host.GetAsync("/checkout/completed/1"));

            await SaveAsync();

            Assert.Contains("/ShareYourOrder/ShareOrderIFrame?orderId=1", await _host.GetAsync("/checkout/completed/1"));
            Assert.Contains("/ShareYourOrder/ShareOrderIFrame?orderId=1", await _host.GetAsync("/orderdetails/1"));

            // The zone moves to the checkout completed page and the completed-page switch is
            // turned off; the iframe still shows there through the zone, while order details, no
            // longer in the zone, shows none.
            await SaveAsync(("WidgetZone", "checkout_completed_top"), ("ShowOnComplitedPage", "false"));
            Assert.Contains("value=\"checkout_completed_top\"", await _host.GetAsync(Configure));
            Assert.Contains("/ShareYourOrder/ShareOrderIFrame?orderId=1", await _host.GetAsync("/checkout/completed/1"));
            Assert.DoesNotContain("ShareOrderIFrame", await _host.GetAsync("/orderdetails/1"));
        }

        [Fact]
        public async Task SharePageDescribesTheOrder()
        {
            await SaveAsync();

            var page = await _host.GetAsync("/ShareYourOrder/ShareOrderIFrame?orderId=1");

            // [NAME] becomes the first product's name and [STORENAME] the store name; the URL and
            // image come from that product.
            Assert.Equal("I have just ordered Notebook 14 at Your store name", ShopHost.Meta(page, "og:title"));
            Assert.Equal("http://localhost:5000/notebook-14", ShopHost.Meta(page, "og:url"));
            Assert.EndsWith($"/images/{_host.All<ProductPicture>().Single().PictureId}", ShopHost.Meta(page, "og:image"));
            var description = ShopHost.Meta(page, "og:description");
            // With ShowProductPrice on, each ordered product is listed with its formatted price;
            // [BONUS] becomes the 5 percent discount.
            Assert.Contains("Notebook 14 ($1,200.00)", description);
            Assert.Contains("Summer Novel ($25.00)", description);
            Assert.Contains("Share your order and get 5.00% off!", page);
        }

        [Fact]
        public async Task SharePageIsEmptyBelowTheMinimumTotalOrForAnotherCustomersOrder()
        {
            // A 5000 minimum is above order 1's total: the share page comes back empty, the coupon
            // call reports the order invalid and no discount is made.
            await SaveAsync(("MinOrderTotalAmount", "5000"));
            Assert.Equal("", await _host.GetAsync("/ShareYourOrder/ShareOrderIFrame?orderId=1"));
            Assert.Contains("Invalid order 1", await LoadCouponAsync(1));
            Assert.Empty(_host.All<Discount>());

            await SaveAsync();
            // An order inserted for another customer id is refused in the same way.
            _host.Insert(new Order { CustomerId = 999, StoreId = 1, OrderTotal = 10, CustomerCurrencyCode = "USD", CreatedOnUtc = DateTime.UtcNow });
            var other = _host.All<Order>().Single(o => o.CustomerId == 999);
            Assert.Equal("", await _host.GetAsync($"/ShareYourOrder/ShareOrderIFrame?orderId={other.Id}"));
            Assert.Contains($"Invalid order {other.Id}", await LoadCouponAsync(other.Id));
        }

        [Fact]
        public async Task SharingCreatesOneCouponPerOrderAndNetwork()
        {
            await SaveAsync(("CouponPrefix", "SHARE-"));

            var first = await LoadCouponAsync(1);
            // Sharing the same order on the same network twice.
            var second = await LoadCouponAsync(1);

            Assert.Contains("\"success\":true", first);
            var discount = Assert.Single(_host.All<Discount>());
            // The discount's name records network and order id; its code starts with the
            // configured prefix, and its percentage and expiry come from the 5 percent and 14 days
            // in Form.
            Assert.Equal("[Network]: FaceBook/[Order Id]: 1", discount.Name);
            Assert.StartsWith("SHARE-", discount.CouponCode);
            Assert.Contains(discount.CouponCode, first);
            Assert.True(discount.UsePercentage);
            Assert.Equal(5m, discount.DiscountPercentage);
            Assert.True(discount.EndDateUtc > DateTime.UtcNow.AddDays(13));
            Assert.Contains("already shares a reward", second);
            // The admin edit rejects an empty name, and the discount keeps its name.
            Assert.Contains("Enter the name.", await _host.PostAsync($"/Admin/Discount/Edit/{discount.Id}",
                new Dictionary<string, string> { ["Name"] = "", ["DiscountPercentage"] = "5" }));
            Assert.Equal("[Network]: FaceBook/[Order Id]: 1", Assert.Single(_host.All<Discount>()).Name);
            // Once the order has been shared, order details no longer shows the widget.
            Assert.DoesNotContain("ShareOrderIFrame", await _host.GetAsync("/orderdetails/1"));
        }

        [Fact]
        public async Task SharingAddsRewardPointsWhenSoSet()
        {
            // Reward points replace the coupon: one history entry of 50 points and no discount.
            await SaveAsync(("BonusType", "RewardPoints"), ("RewardPointsValue", "50"));

            var result = await LoadCouponAsync(1);

            Assert.Contains("You have got 50 reward points.", result);
            var entry = Assert.Single(_host.All<RewardPointsHistory>());
            Assert.Equal(50, entry.Points);
            Assert.Empty(_host.All<Discount>());
            // A second share of the same order is refused here as well.
            Assert.Contains("already shares a reward", await LoadCouponAsync(1));
        }

        [Fact]
        public async Task UnregisteredPluginWarnsOnTheSystemWarningsPage()
        {
            // No warning while the plugin is disabled; once enabled, the warnings page reports it
            // as not registered.
            Assert.DoesNotContain("Misc.ShareYourOrder", await _host.GetAsync("/Admin/Common/Warnings"));

            await SaveAsync();

            Assert.Contains("Misc.ShareYourOrder</br>The plugin is not registered.", await _host.GetAsync("/Admin/Common/Warnings"));
        }
    }
}
