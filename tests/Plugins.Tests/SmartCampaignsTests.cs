/*
 * Integration tests drive the smart-campaigns plugin through a running shop host. Each test posts
 * admin or storefront forms over HTTP, publishes shop events inside a service scope, or inserts
 * rows straight into the store. It then reads tables, settings and queued e-mails back through the
 * host to check the result. xUnit builds a new class instance for every fact, so each test starts
 * with its own ShopHost. Helper methods build forms, upload CSV files, page grids, add campaigns
 * with products and attach one-condition requirement trees. Tests call them in the order sending
 * needs: campaign and requirements first, then the event, run or send action.
 */
using System.Net;
using System.Net.Http.Headers;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;

namespace Plugins.Tests
{
    /// <summary>Part 004: smart campaigns — install, settings, unsubscribers, redirects, the unsubscribe link, the event and scheduled e-mails.</summary>
    public class SmartCampaignsTests : IDisposable
    {
        /// <summary>
        /// Base routes of the admin controllers; tests append action names such as "/List" or
        /// "/ImportCsv" to them.
        /// </summary>
        private const string Configure = "/Admin/SmartCampaignSettings/Configure";
        private const string Unsubscribers = "/Admin/SmartCampaignUnsubscriberAdmin";
        private const string Redirects = "/Admin/SmartCampaignEmailRedirectAdmin";
        /// <summary>
        /// Created together with the test instance, so every fact runs against a new host, which
        /// Dispose releases after the test.
        /// </summary>
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Assembly-qualified task type as stored in ScheduleTask.Type. The restart test rewrites
        /// it without the assembly part and expects the upgrade to put this exact value back.
        /// </summary>
        private const string TaskType = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask, MelveVo.Plugin.Misc.SmartCampaigns";

        /// <summary>
        /// Turns key/value tuples into the form dictionary the host posts; ToDictionary throws on a
        /// repeated key, so each field may appear only once.
        /// </summary>
        private static Dictionary<string, string> Form(params (string Key, string Value)[] values) => values.ToDictionary(v => v.Key, v => v.Value);

        [Fact]
        public async Task InstallCreatesTablesTaskSettingsAndResourcesAndUninstallRemovesThem()
        {
            // Installed state: the campaign table answers with no rows, the version setting reads
            // "323", the task is scheduled every 900 seconds and the menu resource exists.
            Assert.Empty(_host.All<SmartCampaign>());
            Assert.Equal("323", _host.Setting("smartcampaignsettings.version"));
            Assert.Contains(_host.All<ScheduleTask>(), t => t.Type == TaskType && t.Seconds == 900);
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "SmartCampaigns.Menu");

            // Uninstalls through the admin plugin endpoint, as an administrator would.
            await _host.PostAsync("/Admin/Plugin/Uninstall", Form(("systemName", "MelveVoSmartCampaigns")));

            Assert.Null(_host.Setting("smartcampaignsettings.version"));
            Assert.DoesNotContain(_host.All<ScheduleTask>(), t => t.Type.Contains("SmartCampaign"));
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName == "SmartCampaigns.Menu");
            // After uninstall the table itself is gone, so querying it throws instead of returning
            // an empty list.
            Assert.ThrowsAny<Exception>(() => _host.All<SmartCampaign>());

            // Reinstalling must recreate the table, which starts empty again.
            await _host.PostAsync("/Admin/Plugin/Install", Form(("systemName", "MelveVoSmartCampaigns")));
            Assert.Empty(_host.All<SmartCampaign>());
        }

        [Fact]
        public async Task ConfigurePageShowsTheTrialAndSavesTheSettings()
        {
            // Without a serial number the configure page reports the unregistered trial state.
            var page = await _host.GetAsync(Configure);
            Assert.Contains("Unregistered", page);
            Assert.Contains("runs in trial mode", page);

            page = await _host.PostAsync(Configure, Form(("ProductPictureSize", "120"), ("LimitOfMessagas", "7"), ("showDebugInfo", "true"), ("SerialNumber", "")));

            // The success alert proves the post was accepted, not just re-rendered.
            Assert.Contains("class=\"alert alert-success\"", page);
            Assert.Equal("120", _host.Setting("smartcampaignsettings.productpicturesize"));
            // Boolean settings are read back as their stored string, so true comes back as "True".
            Assert.Equal("True", _host.Setting("smartcampaignsettings.showdebuginfo"));
        }

        [Fact]
        public async Task TrialRenewalIsRefusedAndTheDebugLogKeepsItUntilCleared()
        {
            // Debug info must be switched on first, otherwise the refused renewal would not be
            // written to the log this test reads.
            await _host.PostAsync(Configure, Form(("showDebugInfo", "true")));

            var page = await _host.GetAsync("/Admin/SmartCampaignSettings/ExtendTrial");
            Assert.Contains("The trial period could not be extended", page);

            // A raw HttpClient is used because the content type header is needed, and the host's
            // GetAsync returns only the body text.
            var client = _host.CreateClient();
            var log = await client.GetAsync("/Admin/SmartCampaignSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
            // While the log has content it is served as plain text and holds the refused renewal.
            Assert.Contains("trial renewal: no licence server", await log.Content.ReadAsStringAsync());

            await _host.GetAsync("/Admin/SmartCampaignSettings/ClearLogFile");
            log = await client.GetAsync("/Admin/SmartCampaignSettings/GetLogFile");
            // Once cleared, the log action no longer returns plain text; the test expects an HTML
            // response instead.
            Assert.Equal("text/html", log.Content.Headers.ContentType?.MediaType);
        }

        [Fact]
        public async Task TheTrialWarningAndTheMenuLeadToThePartsScreens()
        {
            var warnings = await _host.GetAsync("/Admin/Common/Warnings");
            // The trial notice appears on the system warnings page, prefixed with the plugin
            // system name.
            Assert.Contains("MelveVoSmartCampaigns:", warnings);

            var home = await _host.GetAsync("/Admin");
            // Each plugin screen must be linked from the admin home page, and each target is then
            // requested too.
            foreach (var url in new[] { Configure, Unsubscribers + "/List", Redirects + "/List" })
            {
                Assert.Contains($"href=\"{url}\"", home);
                await _host.GetAsync(url);
            }
        }
    
        /// <summary>
        /// Uploads the CSV text as a multipart file in the "importcsvfile" field to the
        /// controller's ImportCsv action. It returns the raw response so callers can call
        /// EnsureSuccessStatusCode.
        /// </summary>
        private async Task<HttpResponseMessage> ImportAsync(string controller, string csv)
        {
            var content = new MultipartFormDataContent();
            var file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(csv));
            file.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            content.Add(file, "importcsvfile", "import.csv");
            return await _host.CreateClient().PostAsync(controller + "/ImportCsv", content);
        }

        /// <summary>
        /// Posts DataTables-style paging (Start 0, Length 50) followed by the filters. An e-mail
        /// log path already names its action and is posted as is; every other controller gets
        /// "/List". A filter named Start or Length would throw as a duplicate key.
        /// </summary>
        private Task<string> GridAsync(string controller, params (string Key, string Value)[] filters) =>
            _host.PostAsync(controller.EndsWith("EmailLog") ? controller : controller + "/List", Form([("Start", "0"), ("Length", "50"), .. filters]));

        [Fact]
        public async Task UnsubscribersAreListedFilteredEditedImportedExportedAndCleared()
        {
            // The same address is inserted twice. The import below then repeats second@ and sends
            // first@ once more, without a store column.
            await _host.PostAsync(Unsubscribers + "/UnsubscriberInsert", Form(("StoreId", "0"), ("Email", "first@example.com")));
            await _host.PostAsync(Unsubscribers + "/UnsubscriberInsert", Form(("StoreId", "0"), ("Email", "first@example.com")));
            (await ImportAsync(Unsubscribers, "second@example.com,1\nsecond@example.com,1\nfirst@example.com\n")).EnsureSuccessStatusCode();

            // Two inserts plus three import lines end as two rows: addresses already present are
            // not stored again, whether they come from the insert action or the import.
            Assert.Equal(2, _host.All<SmartCampaignUnsubscriber>().Count);
            Assert.Contains("second@example.com", await GridAsync(Unsubscribers, ("SearchStoreId", "1")));
            // SearchEmail matches part of the address, so "second" finds second@ and leaves out
            // first@.
            Assert.DoesNotContain("first@example.com", await GridAsync(Unsubscribers, ("SearchEmail", "second")));

            var first = _host.All<SmartCampaignUnsubscriber>().Single(u => u.Email == "first@example.com");
            await _host.PostAsync(Unsubscribers + "/UnsubscriberUpdate", Form(("Id", first.Id.ToString()), ("Email", "renamed@example.com")));
            // Posting the List action with the exporttocsv key returns CSV lines of address and
            // store id. The renamed row keeps store 0 from its insert.
            var csv = await _host.PostAsync(Unsubscribers + "/List", Form(("exporttocsv", "")));
            Assert.Contains("renamed@example.com,0", csv);
            Assert.Contains("second@example.com,1", csv);

            // Deleting by id leaves one row; the clearall key on List then removes all remaining
            // rows.
            await _host.PostAsync(Unsubscribers + "/UnsubscriberDelete", Form(("id", first.Id.ToString())));
            Assert.Single(_host.All<SmartCampaignUnsubscriber>());
            await _host.PostAsync(Unsubscribers + "/List", Form(("clearall", "")));
            Assert.Empty(_host.All<SmartCampaignUnsubscriber>());
        }

        [Fact]
        public async Task RedirectsRefuseADuplicateOldAddressAndImportUpdatesByOldAddress()
        {
            // A successful insert answers with a JSON object whose result is true.
            Assert.Contains("\"result\":true", await _host.PostAsync(Redirects + "/EmailRedirectInsert", Form(("StoreId", "1"), ("OldEmail", "old@example.com"), ("NewEmail", "new@example.com"))));
            // The same old address in the same store is refused even with a different new address.
            var duplicate = await _host.PostAsync(Redirects + "/EmailRedirectInsert", Form(("StoreId", "1"), ("OldEmail", "old@example.com"), ("NewEmail", "other@example.com")));
            Assert.Contains("A redirect for this old address already exists", duplicate);

            (await ImportAsync(Redirects, "old@example.com,newer@example.com,1\nmore@example.com,most@example.com\n")).EnsureSuccessStatusCode();
            var redirects = _host.All<SmartCampaignEmailRedirect>();
            Assert.Equal(2, redirects.Count);
            Assert.Equal("newer@example.com", redirects.Single(r => r.OldEmail == "old@example.com").NewEmail);
            // The redirect imported without a store column is found under store 0.
            Assert.Contains("most@example.com", await GridAsync(Redirects, ("SearchStoreId", "0")));

            var redirect = redirects.Single(r => r.OldEmail == "more@example.com");
            await _host.PostAsync(Redirects + "/EmailRedirectUpdate", Form(("Id", redirect.Id.ToString()), ("OldEmail", "more@example.com"), ("NewEmail", "moved@example.com")));
            // The export confirms the edited new address and store id 0 for the imported line.
            Assert.Contains("more@example.com,moved@example.com,0", await _host.PostAsync(Redirects + "/List", Form(("exporttocsv", ""))));
            await _host.PostAsync(Redirects + "/EmailRedirectDelete", Form(("id", redirect.Id.ToString())));
            Assert.Single(_host.All<SmartCampaignEmailRedirect>());
            await _host.PostAsync(Redirects + "/List", Form(("clearall", "")));
            Assert.Empty(_host.All<SmartCampaignEmailRedirect>());
        }

        [Fact]
        public async Task UnsubscribeLinkAddsTheStoreUnsubscriberAndDropsTheNewsletterSubscription()
        {
            // An active subscription in store 1 that the unsubscribe link must remove.
            _host.Insert(new NewsLetterSubscription { Email = "reader@example.com", StoreId = 1, Active = true, NewsLetterSubscriptionGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow });

            // The link carries the address hex-encoded with HexadecimalEncoding; a capital R
            // checks that case does not matter.
            var page = await _host.GetAsync("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("Reader@example.com"));

            Assert.Contains("You have been unsubscribed", page);
            // The stored address is lower case although the link used "Reader", and it belongs to
            // store 1, the store of the subscription.
            Assert.Contains(_host.All<SmartCampaignUnsubscriber>(), u => u.Email == "reader@example.com" && u.StoreId == 1);
            Assert.Empty(_host.All<NewsLetterSubscription>());
            // A hex-encoded value that is not an e-mail address gets the error text and no row.
            Assert.Contains("Wrong e-mail address.", await _host.GetAsync("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("not-an-address")));
        }
    
        /// <summary>
        /// Publishes through IEventPublisher resolved inside a new EngineContext scope, so handlers
        /// get scoped services even outside an HTTP request.
        /// </summary>
        private static Task PublishAsync<TEvent>(TEvent eventMessage) =>
            EngineContext.Current.RunInScopeAsync(services => services.GetRequiredService<IEventPublisher>().PublishAsync(eventMessage));

        /// <summary>
        /// Inserts an active campaign of the given type, sending through e-mail account 1 with a
        /// store-name token in the subject. With no product names it applies to all products.
        /// Otherwise each name is looked up, and Single throws if the name is missing or shared.
        /// "AND" between products means an order must hold every listed product, as the
        /// three-product campaign in the requirement test shows.
        /// </summary>
        private SmartCampaign AddCampaign(SmartCampaignType type, string body = "Hello %Customer.Email%", params string[] products)
        {
            var campaign = new SmartCampaign
            {
                Name = type.ToString(), SmartCampaignType = type, IsActive = true, ForAllProduct = products.Length == 0, EmailAccountId = 1,
                Subject = "News from %Store.Name%", Body = body, CreatedOnUtc = DateTime.UtcNow.AddDays(-1), FiltersConditionBetweenProducts = "AND"
            };
            // The campaign is inserted before its product rows so its Id is set for
            // SmartCampaignId.
            _host.Insert(campaign);
            foreach (var name in products)
                _host.Insert(new SmartCampaignProduct { SmartCampaignId = campaign.Id, ProductId = _host.All<Product>().Single(p => p.Name == name).Id });
            return campaign;
        }

        [Fact]
        public async Task OrderEventsQueueOneEmailPerRecipientAndOrderFollowingRedirectsAndWriteTheReport()
        {
            // One campaign for each order stage; each body is distinct so the e-mails can be told
            // apart below.
            var placed = AddCampaign(SmartCampaignType.AfterOrderPlaced, "Thanks for your order");
            var paid = AddCampaign(SmartCampaignType.AfterOrderPaid, "Order %Order.OrderNumber%: %MelveVoSmartCampaigns.items% <a href=\"%NewsLetterSubscription.ActionUrl%\">unsubscribe</a>");
            var completed = AddCampaign(SmartCampaignType.AfterOrderCompletion, "Your order is complete");
            var delivered = AddCampaign(SmartCampaignType.AfterOrderDelivered, "Your order is delivered");
            // Store 0 redirect that sends every e-mail for the admin address to boss@ instead.
            _host.Insert(new SmartCampaignEmailRedirect { StoreId = 0, OldEmail = "admin@yourstore.com", NewEmail = "boss@example.com" });
            // The admin gets a billing address carrying the same e-mail. It is saved through the
            // repository inside the host's Use scope; the lambda returns 0 only because Use
            // expects a value.
            var billingAddress = new Nop.Core.Domain.Common.Address { Email = "admin@yourstore.com", CreatedOnUtc = DateTime.UtcNow };
            _host.Insert(billingAddress);
            var admin = _host.All<Customer>().Single(c => c.Email == "admin@yourstore.com");
            admin.BillingAddressId = billingAddress.Id;
            _host.Use(s => { s.GetRequiredService<Nop.Data.IRepository<Customer>>().UpdateAsync(admin).GetAwaiter().GetResult(); return 0; });

            // The storefront customer buys one notebook; placing the order raises the placed
            // stage.
            await _host.PostAsync("/ShoppingCart/AddProductToCart?productId=" + _host.All<Product>().Single(p => p.Name == "Notebook 14").Id, Form(("quantity", "1")));
            Assert.Contains("Thank you", await _host.PostAsync("/ShoppingCart/PlaceOrder", Form()));
            var order = _host.All<Order>().OrderBy(o => o.Id).Last();
            await _host.PostAsync($"/Admin/Order/MarkAsPaid/{order.Id}", Form());
            // The paid event is also published directly after MarkAsPaid. The four-e-mail count
            // below then shows that a second paid event for the same order queues nothing more.
            await PublishAsync(new OrderPaidEvent(order));
            await _host.PostAsync($"/Admin/Order/ChangeOrderStatus/{order.Id}", Form(("orderStatus", nameof(OrderStatus.Complete))));
            await _host.PostAsync($"/Admin/Order/Ship/{order.Id}", Form());
            // Shipping creates the single shipment, whose id the deliver action needs.
            await _host.PostAsync("/Admin/Order/Deliver?shipmentId=" + _host.All<Nop.Core.Domain.Shipping.Shipment>().Single().Id, Form());

            var emails = _host.All<QueuedEmail>();
            // Exactly one e-mail per campaign and order: 4 campaigns, 4 e-mails.
            Assert.Equal(4, emails.Count);
            // Every e-mail follows the redirect to boss@.
            Assert.All(emails, e => Assert.Equal("boss@example.com", e.To));
            var email = emails.Single(e => e.Body.StartsWith("Order"));
            Assert.Equal("News from Your store name", email.Subject);
            Assert.Contains($"Order {order.CustomOrderNumber}:", email.Body);
            Assert.Contains("Notebook 14", email.Body);
            // The unsubscribe token still encodes the original admin address, not the redirected
            // one.
            Assert.Contains("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("admin@yourstore.com"), email.Body);
            // The message queue row ties the campaign and order to the queued e-mail's id.
            Assert.Contains(_host.All<MessageQueue>(), q => q.SmartCampaignId == paid.Id && q.OrderId == order.Id && q.MessageId == email.Id);
            Assert.Contains(_host.All<SmartCampaignReport>(), r => r.SmartCampaignId == completed.Id && r.FullMessage.Contains("admin@yourstore.com"));
            // Campaign ids rise in creation order, so the sorted queue rows for the order must
            // equal placed, paid, completed, delivered.
            Assert.Equal(new[] { placed.Id, paid.Id, completed.Id, delivered.Id }, _host.All<MessageQueue>().Where(q => q.OrderId == order.Id).Select(q => q.SmartCampaignId).Order());
        }

        [Fact]
        public async Task RegistrationQueuesTheWelcomeUnlessTheAddressUnsubscribed()
        {
            AddCampaign(SmartCampaignType.AfterCustomerRegistration);
            // A store 0 unsubscriber, stored in lower case.
            _host.Insert(new SmartCampaignUnsubscriber { StoreId = 0, Email = "gone@example.com" });

            await _host.PostAsync("/register", Form(("email", "new@example.com")));
            // Registering with a capital G must still be blocked, so unsubscriber matching ignores
            // case.
            await _host.PostAsync("/register", Form(("email", "Gone@example.com")));

            var email = Assert.Single(_host.All<QueuedEmail>());
            Assert.Equal("new@example.com", email.To);
            // The %Customer.Email% token is replaced with the registered address.
            Assert.Equal("Hello new@example.com", email.Body);
        }
    
        /// <summary>
        /// Builds a two-level tree: a Root group with And, then one condition beneath it. The
        /// condition defaults to order total greater than the value. Root is inserted first so its
        /// Id can be the condition's ParentId.
        /// </summary>
        private void AddRequirement(SmartCampaign campaign, string value, string category = nameof(RequirementCategory.Order),
            string property = nameof(OrderTotalOperators.OrderTotal), string requirementOperator = SmartCampaignRequirement.GREATER_THEN_OPERATOR)
        {
            var root = new SmartCampaignRequirement { SmartCampaignId = campaign.Id, IsGroup = true, RequirementCategory = "Root", InteractionType = GroupInteractionType.And };
            _host.Insert(root);
            _host.Insert(new SmartCampaignRequirement
            {
                SmartCampaignId = campaign.Id, ParentId = root.Id, RequirementCategory = category,
                RequirementProperty = property, RequirementOperator = requirementOperator, RequirementValue = value
            });
        }

        [Fact]
        public async Task OrderCampaignsFollowTheirRequirementsAndWaitTheirInterval()
        {
            var met = AddCampaign(SmartCampaignType.AfterOrderPlaced);
            // A two-day delay, saved through the repository so the event handler reads it from the
            // store.
            met.SendViaInterval = 2;
            met.SendViaIntervalTypeId = (int)IntervalTypeAdjustment.Days;
            _host.Use(s => { s.GetRequiredService<Nop.Data.IRepository<SmartCampaign>>().UpdateAsync(met).GetAwaiter().GetResult(); return 0; });
            // Total above 1000 is expected to pass and above 2000 to fail. The assertions below
            // imply the seeded order's total lies between the two.
            AddRequirement(met, "1000");
            AddRequirement(AddCampaign(SmartCampaignType.AfterOrderPlaced), "2000");
            var bothProducts = AddCampaign(SmartCampaignType.AfterOrderPlaced, "Both products", "Notebook 14", "Summer Novel");
            // Needs Smart Phone as well; it is expected to be left out, since the order does not
            // hold all three products.
            AddCampaign(SmartCampaignType.AfterOrderPlaced, "Three products", "Notebook 14", "Summer Novel", "Smart Phone");
            var deletedConsent = AddCampaign(SmartCampaignType.AfterOrderPlaced, "Deleted consent");
            // Consent id 999 points at no consent. With GDPR enabled and RespectGdprConsent on,
            // this campaign is still expected in the queue.
            deletedConsent.RequiredGdprConsentId = 999;
            _host.Use(s =>
            {
                s.GetRequiredService<Nop.Data.IRepository<SmartCampaign>>().UpdateAsync(deletedConsent).GetAwaiter().GetResult();
                var settings = s.GetRequiredService<Nop.Services.Configuration.ISettingService>();
                var smartCampaignSettings = settings.LoadSetting<MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignSettings>();
                smartCampaignSettings.RespectGdprConsent = true;
                settings.SaveSetting(smartCampaignSettings);
                settings.SaveSetting(new Nop.Core.Domain.Gdpr.GdprSettings { GdprEnabled = true });
                return 0;
            });
            var level = new CustomerAttribute { Name = "Level", AttributeControlTypeId = 4 };
            _host.Insert(level);
            var admin = _host.All<Customer>().Single(c => c.Email == "admin@yourstore.com");
            // Gives the admin the value Gold for the new attribute in the XML form, keyed by the
            // attribute id.
            admin.CustomCustomerAttributesXML = $"<Attributes><Attribute ID=\"{level.Id}\"><AttributeValue><Value>Gold</Value></AttributeValue></Attribute></Attributes>";
            _host.Use(s => { s.GetRequiredService<Nop.Data.IRepository<Customer>>().UpdateAsync(admin).GetAwaiter().GetResult(); return 0; });
            var gold = AddCampaign(SmartCampaignType.AfterOrderPlaced, "Gold level");
            // Customer attribute condition: the property is the attribute id, and the value must
            // equal Gold.
            AddRequirement(gold, "Gold", nameof(RequirementCategory.CustomerAttributes), level.Id.ToString(), SmartCampaignRequirement.EQUALS_OPERATOR);

            await PublishAsync(new OrderPlacedEvent(_host.All<Order>().Single()));

            // Only met and the 2000 campaign use the default Hello body; a single Hello e-mail
            // means the 2000 campaign was skipped.
            var email = Assert.Single(_host.All<QueuedEmail>(), e => e.Body.StartsWith("Hello"));
            Assert.Equal("Hello admin@yourstore.com", email.Body);
            // Queued: met, both products, deleted consent and Gold. The 2000 and three-product
            // campaigns are not.
            Assert.Equal(new[] { met.Id, bothProducts.Id, deletedConsent.Id, gold.Id }, _host.All<MessageQueue>().Select(q => q.SmartCampaignId).Order());
            // Two days after queuing: the time is set slightly before this assertion's own now,
            // hence the five-minute lower margin.
            Assert.InRange(email.DontSendBeforeDateUtc!.Value, DateTime.UtcNow.AddDays(2).AddMinutes(-5), DateTime.UtcNow.AddDays(2));
        }

        [Fact]
        public async Task HostTokenListsGetTheUnsubscribeUrlAndTheOrderProductTable()
        {
            var tokens = new List<Token>();
            var order = _host.All<Order>().Single();
            // Calls the shop's token provider inside a scope, as message sending would, to see
            // what the plugin adds.
            await EngineContext.Current.RunInScopeAsync(s => s.GetRequiredService<IMessageTokenProvider>().AddOrderTokensAsync(tokens, order, 0));

            Assert.Contains("Summer Novel", tokens.Single(t => t.Key == "MelveVoSmartCampaigns.items").Value.ToString());
            // Order tokens alone do not carry the customer e-mail token.
            Assert.DoesNotContain(tokens, t => t.Key == "Customer.Email");
            var customerTokens = new List<Token>();
            // The lambda is async because the customer must be loaded inside the same scope before
            // its tokens are added.
            await EngineContext.Current.RunInScopeAsync(async s => s.GetRequiredService<IMessageTokenProvider>()
                .AddCustomerTokensAsync(customerTokens, await s.GetRequiredService<Nop.Services.Customers.ICustomerService>().GetCustomerByIdAsync(order.CustomerId)));
            // The newsletter action URL token is replaced by the plugin's unsubscribe link for the
            // customer's hex-encoded address.
            Assert.EndsWith("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("admin@yourstore.com"),
                customerTokens.Single(t => t.Key == "NewsLetterSubscription.ActionUrl").Value.ToString());
        }

        [Fact]
        public async Task ScheduledRunCleansOldReportsAndSendsBirthdaysOnceADayWithinTheTrialCap()
        {
            var campaign = AddCampaign(SmartCampaignType.BirthdayCongratulation);
            // A report 40 days old that the scheduled run is expected to delete.
            _host.Insert(new SmartCampaignReport { SmartCampaignId = campaign.Id, FullMessage = "old", CreatedOnUtc = DateTime.UtcNow.AddDays(-40) });
            var registered = _host.All<CustomerRole>().Single(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName);
            // 27 registered customers whose birthday is today, two more than the trial allows.
            for (var i = 0; i < 27; i++)
            {
                var customer = new Customer { Email = $"born{i}@example.com", Active = true, DateOfBirth = DateTime.UtcNow.AddYears(-30), CreatedOnUtc = DateTime.UtcNow };
                _host.Insert(customer);
                _host.Insert(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = registered.Id });
            }
            var task = _host.All<ScheduleTask>().Single(t => t.Type == TaskType);

            // Two runs on the same day: 25 e-mails in total shows a trial cap of 25 on the first
            // run and nothing more from the second.
            await _host.PostAsync($"/Admin/ScheduleTask/RunNow?id={task.Id}", Form());
            await _host.PostAsync($"/Admin/ScheduleTask/RunNow?id={task.Id}", Form());

            Assert.Equal(25, _host.All<QueuedEmail>().Count);
            // The run date is kept as a generic attribute on the campaign; the same-day second run
            // is expected to send nothing after it.
            Assert.Contains(_host.All<Nop.Core.Domain.Common.GenericAttribute>(), a => a.KeyGroup == nameof(SmartCampaign) && a.EntityId == campaign.Id && a.Key == "SmartCampaign.DateOfLastRun");
            Assert.DoesNotContain(_host.All<SmartCampaignReport>(), r => r.FullMessage == "old");
            // The trial cap is noted in a report.
            Assert.Contains(_host.All<SmartCampaignReport>(), r => r.FullMessage.Contains("Trial version"));

            // Simulates an older install: version setting 322 and a task type without its assembly
            // part.
            _host.Use(s =>
            {
                var settings = s.GetRequiredService<Nop.Data.IRepository<Nop.Core.Domain.Configuration.Setting>>();
                var version = settings.Table.Single(x => x.Name == "smartcampaignsettings.version");
                version.Value = "322";
                settings.UpdateAsync(version).GetAwaiter().GetResult();
                task.Type = "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask";
                s.GetRequiredService<Nop.Data.IRepository<ScheduleTask>>().UpdateAsync(task).GetAwaiter().GetResult();
                return 0;
            });
            var installed = _host.DataFile + ".plugins.json";
            // The plugins file next to the data file records installed versions; lowering it to
            // 3.22 makes the restart treat the plugin as needing an upgrade.
            File.WriteAllText(installed, File.ReadAllText(installed).Replace("\"MelveVoSmartCampaigns\":\"3.23\"", "\"MelveVoSmartCampaigns\":\"3.22\""));
            _host.Dispose();

            // A new host on the same data file runs the upgrade at start-up.
            using var restarted = new ShopHost(_host.DataFile);
            Assert.Equal("323", restarted.Setting("smartcampaignsettings.version"));
            Assert.Contains("<td>Smart Campaign</td>", await restarted.GetAsync("/Admin/ScheduleTask/List"));
            await restarted.PostAsync($"/Admin/ScheduleTask/RunNow?id={task.Id}", Form());
            // The run succeeds only once the task type is back to the qualified name, so
            // LastSuccessUtc is set.
            Assert.NotNull(restarted.All<ScheduleTask>().Single(t => t.Id == task.Id && t.Type == TaskType).LastSuccessUtc);
        }
    
        private const string Campaigns = "/Admin/SmartCampaign";

        /// <summary>
        /// The fields a valid create needs, returned as an array so callers can spread it into
        /// longer forms.
        /// </summary>
        private static (string, string)[] CampaignForm(string name, string subject, SmartCampaignType type = SmartCampaignType.ByAllNewsSubscribers) =>
            [("Name", name), ("Subject", subject), ("Body", "Hello %Customer.Email%"), ("SmartCampaignTypeId", ((int)type).ToString()),
             ("IsActive", "true"), ("EmailAccountId", "1"), ("StoreId", "0")];

        /// <summary>
        /// Creates through the admin action and reads the row back by name; Single throws if the
        /// name already exists.
        /// </summary>
        private async Task<SmartCampaign> CreateCampaignAsync(string name, SmartCampaignType type = SmartCampaignType.ByAllNewsSubscribers)
        {
            await _host.PostAsync(Campaigns + "/Create", Form(CampaignForm(name, "Subject of " + name, type)));
            return _host.All<SmartCampaign>().Single(c => c.Name == name);
        }

        [Fact]
        public async Task CampaignsAreListedCreatedValidatedEditedAndDeleted()
        {
            Assert.Contains("Smart campaigns", await _host.GetAsync(Campaigns + "/List"));
            // An empty name or subject re-renders the form with its message, and nothing is saved.
            Assert.Contains("Enter the name of the campaign", await _host.PostAsync(Campaigns + "/Create", Form(CampaignForm("", "A subject"))));
            Assert.Contains("Enter the subject of the e-mail", await _host.PostAsync(Campaigns + "/Create", Form(CampaignForm("No subject", ""))));
            Assert.Empty(_host.All<SmartCampaign>());

            // A successful create answers with the edit page of the new campaign.
            var edit = await _host.PostAsync(Campaigns + "/Create", Form(CampaignForm("Spring sale", "Spring is here")));
            Assert.Contains("value=\"Spring sale\"", edit);
            var campaign = _host.All<SmartCampaign>().Single();
            Assert.Equal(SmartCampaignType.ByAllNewsSubscribers, campaign.SmartCampaignType);
            Assert.Contains("Spring sale", await GridAsync(Campaigns, ("SearchSmartCampaignTypeId", ((int)SmartCampaignType.ByAllNewsSubscribers).ToString())));
            // The name filter "Autumn" leaves the spring campaign out.
            Assert.DoesNotContain("Spring sale", await GridAsync(Campaigns, ("SearchSmartCampaignName", "Autumn")));

            // Edit needs the Id in front of the usual fields.
            await _host.PostAsync(Campaigns + "/Edit", Form([("Id", campaign.Id.ToString()), .. CampaignForm("Summer sale", "Summer is here")]));
            Assert.Equal("Summer is here", _host.All<SmartCampaign>().Single().Subject);
            await _host.PostAsync(Campaigns + "/Delete", Form(("id", campaign.Id.ToString())));
            Assert.Empty(_host.All<SmartCampaign>());
        }

        [Fact]
        public async Task RequirementGroupChoosesTheRecipientsOfTheNextRun()
        {
            var campaign = await CreateCampaignAsync("Loyal", SmartCampaignType.ByAllCustomers);
            var registered = _host.All<CustomerRole>().Single(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName);
            foreach (var (email, points) in new[] { ("rich@example.com", 50), ("poor@example.com", 5), ("middle@example.com", 20) })
            {
                var customer = new Customer { Email = email, Active = true, CreatedOnUtc = DateTime.UtcNow };
                _host.Insert(customer);
                _host.Insert(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = registered.Id });
                _host.Insert(new RewardPointsHistory { CustomerId = customer.Id, StoreId = 1, Points = points, CreatedOnUtc = DateTime.UtcNow });
            }

            // The Or interaction id is read from the edit page's option list, since the group
            // action takes its numeric value.
            var or = System.Text.RegularExpressions.Regex.Match(await _host.GetAsync(Campaigns + "/Edit/" + campaign.Id), "<option value=\"(\\d+)\">Or</option>").Groups[1].Value;
            var group = await _host.PostAsync(Campaigns + "/AddRequirementGroup", Form(("smartCampaignId", campaign.Id.ToString()), ("groupName", "Points"), ("interactionTypeId", or)));
            // The group action answers with JSON whose id is a string, used as requirementGroupId
            // below.
            var groupId = System.Text.Json.JsonDocument.Parse(group).RootElement.GetProperty("id").GetString();
            // Within the Or group a customer passes with more than 40 points or fewer than 10.
            foreach (var (op, value) in new[] { (SmartCampaignRequirement.GREATER_THEN_OPERATOR, "40"), (SmartCampaignRequirement.LESS_THEN_OPERATOR, "10") })
                await _host.PostAsync(Campaigns + "/AddRequirement", Form(("smartCampaignId", campaign.Id.ToString()), ("requirementGroupId", groupId),
                    ("RequirementCategory", "Order"), ("RequirementProperty", "PointsBalance"), ("RequirementOperator", op), ("RequirementValue", value)));
            Assert.Contains("PointsBalance", await _host.GetAsync(Campaigns + "/RequirementProperties?requirementCategory=Order"));

            await _host.PostAsync(Campaigns + "/SendNow", Form(("id", campaign.Id.ToString())));

            // rich (50) and poor (5) pass and middle (20) does not. admin@ is expected too, so its
            // balance also falls outside 10 to 40.
            Assert.Equal(["admin@yourstore.com", "poor@example.com", "rich@example.com"], _host.All<QueuedEmail>().Select(e => e.To).Order());
            Assert.Contains("RequirementList", await _host.GetAsync(Campaigns + "/Edit/" + campaign.Id));
            async Task<string[]> RequirementsAsync() => System.Text.Json.JsonDocument.Parse(await _host.PostAsync(Campaigns + "/RequirementList",
                Form(("SmartCampaignId", campaign.Id.ToString())))).RootElement.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("name").GetString()).ToArray();
            var saved = await RequirementsAsync();
            // Three entries: the group, listed as "Points (Or)", and its two conditions.
            Assert.Equal(3, saved.Length);
            Assert.Contains("Points (Or)", saved);
            Assert.Contains(saved, name => name.EndsWith($"PointsBalance {SmartCampaignRequirement.LESS_THEN_OPERATOR} 10"));
            var lessThan = _host.All<SmartCampaignRequirement>().Single(r => r.RequirementValue == "10");
            await _host.PostAsync(Campaigns + "/DeleteRequirement", Form(("id", lessThan.Id.ToString())));
            Assert.DoesNotContain(await RequirementsAsync(), name => name.EndsWith($"PointsBalance {SmartCampaignRequirement.LESS_THEN_OPERATOR} 10"));

            var administrators = _host.All<CustomerRole>().Single(r => r.SystemName == NopCustomerDefaults.AdministratorsRoleName);
            // This campaign is limited to the Administrators role through SelectedCustomerRoleIds.
            await _host.PostAsync(Campaigns + "/Create", Form([.. CampaignForm("Staff", "For the staff", SmartCampaignType.ByAllCustomers), ("SelectedCustomerRoleIds", administrators.Id.ToString())]));
            await _host.PostAsync(Campaigns + "/SendNow", Form(("id", _host.All<SmartCampaign>().Single(c => c.Name == "Staff").Id.ToString())));
            // Skip(3) passes over the loyalty e-mails; only admin@ is in the role.
            Assert.Equal(["admin@yourstore.com"], _host.All<QueuedEmail>().Skip(3).Select(e => e.To));
        }

        [Fact]
        public async Task ProductsAreAddedListedAndDeleted()
        {
            var campaign = await CreateCampaignAsync("Books", SmartCampaignType.ByBuyersOfTheProduct);
            var color = new ProductAttribute { Name = "Color" };
            _host.Insert(color);
            // Color with Black and White on Smart Phone only, so the novel has no attributes.
            var phoneColor = new ProductAttributeMapping { ProductId = _host.All<Product>().Single(p => p.Name == "Smart Phone").Id, ProductAttributeId = color.Id, AttributeControlType = AttributeControlType.DropdownList };
            _host.Insert(phoneColor);
            foreach (var name in new[] { "Black", "White" })
                _host.Insert(new ProductAttributeValue { ProductAttributeMappingId = phoneColor.Id, Name = name });
            var white = _host.All<ProductAttributeValue>().Single(v => v.Name == "White");
            foreach (var name in new[] { "Novel", "Phone" })
            {
                // Product search answers with a JSON array; the first hit's id is a string.
                var found = System.Text.Json.JsonDocument.Parse(await _host.GetAsync(Campaigns + "/ProductSearch?keywords=" + name)).RootElement;
                var productId = found[0].GetProperty("id").GetString();
                Assert.Equal(name == "Phone", (await _host.GetAsync(Campaigns + "/ProductAttributes?productId=" + productId)).Contains("Black"));
                // Both posts send a White value for the phone's mapping. Only the phone has that
                // mapping, so only its row gets AttributesXml.
                await _host.PostAsync(Campaigns + "/ProductAdd", Form(("smartCampaignId", campaign.Id.ToString()), ("productId", productId), ($"product_attribute_{phoneColor.Id}", white.Id.ToString())));
            }

            var grid = await _host.PostAsync(Campaigns + "/ProductList", Form(("SmartCampaignId", campaign.Id.ToString()), ("Start", "0"), ("Length", "10")));
            Assert.Contains("Summer Novel", grid);
            Assert.Contains("Smart Phone", grid);
            // The grid shows the chosen attribute as "Color: White".
            Assert.Contains("Color: White", grid);
            Assert.Single(_host.All<SmartCampaignProduct>(), p => !string.IsNullOrEmpty(p.AttributesXml));

            await _host.PostAsync(Campaigns + "/ProductDelete", Form(("id", _host.All<SmartCampaignProduct>().First().Id.ToString())));
            Assert.Single(_host.All<SmartCampaignProduct>());
        }

        [Fact]
        public async Task SendNowQueuesSubscribersWithinTheTrialCapAndTheTestAndManualListQueueTheirs()
        {
            var campaign = await CreateCampaignAsync("Newsletter");
            // 27 active subscribers in store 1; reader0 is also unsubscribed.
            for (var i = 0; i < 27; i++)
                _host.Insert(new NewsLetterSubscription { Email = $"reader{i}@example.com", StoreId = 1, Active = true, NewsLetterSubscriptionGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow });
            _host.Insert(new SmartCampaignUnsubscriber { StoreId = 0, Email = "reader0@example.com" });

            await _host.PostAsync(Campaigns + "/SendNow", Form(("id", campaign.Id.ToString())));

            var queued = _host.All<QueuedEmail>();
            // reader0 is skipped, and the rest are cut to the trial cap of 25.
            Assert.Equal(25, queued.Count);
            Assert.DoesNotContain(queued, e => e.To == "reader0@example.com");
            var id = ("SmartCampaignId", campaign.Id.ToString());
            // The report sums up what the run queued.
            Assert.Contains("25 e-mail(s) queued in total.", await _host.PostAsync(Campaigns + "/ReportList", Form(id, ("Start", "0"), ("Length", "10"))));
            Assert.Contains("reader1@example.com", await _host.PostAsync(Campaigns + "/MessageQueueList", Form(id, ("Start", "0"), ("Length", "100"))));

            await _host.PostAsync(Campaigns + "/SendTestEmail", Form(("id", campaign.Id.ToString()), ("testEmail", "tester@example.com")));
            var manual = await CreateCampaignAsync("Manual", SmartCampaignType.ByManualEmailList);
            // The manual list is split on semicolons; surrounding spaces are not part of the
            // stored addresses.
            await _host.PostAsync(Campaigns + "/SendToManualList", Form(("id", manual.Id.ToString()), ("manualEmailList", "one@example.com; two@example.com")));

            var to = _host.All<QueuedEmail>().Select(e => e.To).ToList();
            Assert.Contains("tester@example.com", to);
            Assert.Contains("one@example.com", to);
            Assert.Contains("two@example.com", to);

            // The current customer's cart gets the notebook and the phone.
            foreach (var name in new[] { "Notebook 14", "Smart Phone" })
                await _host.PostAsync("/ShoppingCart/AddProductToCart?productId=" + _host.All<Product>().Single(p => p.Name == name).Id, Form(("quantity", "1")));
            // Limited to Smart Phone, so the cart token lists only that product, not the notebook.
            var cart = AddCampaign(SmartCampaignType.ByCustomerHasTheProductInTheCart, "In your cart: %ShoppingCart.CartProducts%%ProductList%", "Smart Phone");
            await _host.PostAsync(Campaigns + "/SendTestEmail", Form(("id", cart.Id.ToString()), ("testEmail", "admin@yourstore.com")));
            var cartEmail = _host.All<QueuedEmail>().Single(e => e.Body.StartsWith("In your cart"));
            Assert.Contains("Smart Phone", cartEmail.Body);
            Assert.DoesNotContain("Notebook 14", cartEmail.Body);
            var fans = await CreateCampaignAsync("Computer fans", SmartCampaignType.ByManualEmailList);
            // Only buyers in the Computers category pass the product condition.
            AddRequirement(fans, _host.All<Category>().Single(c => c.Name == "Computers").Id.ToString(), nameof(RequirementCategory.Product), nameof(ProductOperators.Category), SmartCampaignRequirement.EQUALS_OPERATOR);
            await _host.PostAsync(Campaigns + "/SendToManualList", Form(("id", fans.Id.ToString()), ("manualEmailList", "three@example.com; admin@yourstore.com")));
            // Of the two manual addresses, only admin@ reaches the queue; three@ is dropped by the
            // condition.
            Assert.Equal(["admin@yourstore.com"], _host.All<MessageQueue>().Where(m => m.SmartCampaignId == fans.Id).Select(m => m.Email));

            var address = new Nop.Core.Domain.Common.Address { Email = "novel.reader@example.com", CreatedOnUtc = DateTime.UtcNow };
            _host.Insert(address);
            // An order of customer 1 whose billing address carries novel.reader@ and holds only
            // the novel.
            var order = new Order { OrderGuid = Guid.NewGuid(), StoreId = 1, CustomerId = 1, BillingAddressId = address.Id, OrderStatus = OrderStatus.Complete, CreatedOnUtc = DateTime.UtcNow };
            _host.Insert(order);
            _host.Insert(new OrderItem { OrderId = order.Id, ProductId = _host.All<Product>().Single(p => p.Name == "Summer Novel").Id, Quantity = 1 });
            var notBuyers = AddCampaign(SmartCampaignType.ByNotBuyersOfTheProduct, "Not bought yet", "Notebook 14", "Smart Phone");
            await _host.PostAsync(Campaigns + "/SendNow", Form(("id", notBuyers.Id.ToString())));
            // The not-buyers e-mail goes to that billing address, because this order holds neither
            // listed product.
            Assert.Equal("novel.reader@example.com", _host.All<QueuedEmail>().Single(e => e.Body == "Not bought yet").To);
        }

        [Fact]
        public async Task EmailLogFiltersByLevelAndDateAndIsCleared()
        {
            var campaign = AddCampaign(SmartCampaignType.ByAllNewsSubscribers);
            _host.Insert(new SmartCampaignReport { SmartCampaignId = campaign.Id, ReportLevel = ReportLevel.Error, FullMessage = "went wrong", CreatedOnUtc = DateTime.UtcNow });
            // A success row ten days old, outside the date filter below.
            _host.Insert(new SmartCampaignReport { SmartCampaignId = campaign.Id, ReportLevel = ReportLevel.Success, FullMessage = "went well", CreatedOnUtc = DateTime.UtcNow.AddDays(-10) });

            Assert.Contains("E-mail log", await _host.GetAsync(Campaigns + "/EmailLog"));
            var errors = await GridAsync(Campaigns + "/EmailLog", ("ReportLevelId", ((int)ReportLevel.Error).ToString()));
            Assert.Contains("went wrong", errors);
            Assert.DoesNotContain("went well", errors);
            // CreatedOnFrom two days back, as yyyy-MM-dd, leaves out the ten-day-old row.
            Assert.DoesNotContain("went well", await GridAsync(Campaigns + "/EmailLog", ("CreatedOnFrom", DateTime.UtcNow.AddDays(-2).ToString("yyyy-MM-dd"))));

            // ClearReports removes every report, whatever its level or campaign.
            await _host.PostAsync(Campaigns + "/ClearReports", Form());
            Assert.Empty(_host.All<SmartCampaignReport>());
        }
    }
}
