/*
 * Drives the customer requests plugin through a ShopHost by posting admin forms and fetching
 * storefront pages, then checks both the returned HTML or JSON and the stored rows read back
 * through All<T>, Setting and Use. xUnit builds a new class instance for every test, so each test
 * starts on the host created by the field initialiser and releases it in Dispose.
 * CreateRequestTypeAsync, SeedRequest, FormUrl and Upload build the inputs that several tests
 * repeat. Tests that check what survives a restart dispose the host early and open a second
 * ShopHost over the same DataFile.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Microsoft.Extensions.DependencyInjection;
using LinqToDB.Data;
using Nop.Data;
using Nop.Core.Domain.Localization;

namespace Plugins.Tests
{
    /// <summary>Part 007: customer requests, their types and their admin screens.</summary>
    public class CustomerRequestsTests : IDisposable
    {
        /// <summary>
        /// Admin settings form route, posted by the configuration test and the debug log test.
        /// </summary>
        private const string Configure = "/Admin/CustomerRequestSettings/Configure";
        /// <summary>
        /// Created once per test because xUnit makes a fresh instance per test method; DataFile is
        /// read from it even after it has been disposed.
        /// </summary>
        private readonly ShopHost _host = new();

        /// <summary>
        /// Two tests also call _host.Dispose themselves before the end, so this runs a second time
        /// for them.
        /// </summary>
        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Walks the full cycle: starts with the plugin installed, uses it on the cart page,
        /// uninstalls, restarts on the same data, then reinstalls and checks that a new request
        /// type works again.
        /// </summary>
        [Fact]
        public async Task InstallCreatesTablesSettingsAndResourcesAndUninstallRemovesThem()
        {
            // The host starts with the plugin already installed, so its settings rows exist before
            // any admin action.
            Assert.Equal("True", _host.Setting("customerrequestssettings.enabled"));
            Assert.Equal("210", _host.Setting("customerrequestssettings.version"));
            Assert.Contains("Misc.CustomerRequests", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "MelveVo.CustomerRequests.Subject");
            // Installing adds no request types of its own; only CreateSampleData adds them.
            Assert.Empty(_host.All<RequestType>());
            // A type in the order summary zone plus one cart line for customer 1 means /cart is
            // rendered with the plugin active just before it is uninstalled.
            await CreateRequestTypeAsync("Ask for a discount", "order_summary_content_before");
            _host.Insert(new Nop.Core.Domain.Orders.ShoppingCartItem { StoreId = 1, CustomerId = 1, ProductId = 1, Quantity = 1, ShoppingCartType = Nop.Core.Domain.Orders.ShoppingCartType.ShoppingCart });
            await _host.GetAsync("/cart");

            // Uninstall is addressed by system name, the same key used in the widget setting and
            // the plugins JSON file.
            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.CustomerRequests" });

            // Setting returns null once the row is gone, which is why the widget check below falls
            // back to an empty string.
            Assert.Null(_host.Setting("customerrequestssettings.enabled"));
            Assert.DoesNotContain("Misc.CustomerRequests", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName == "MelveVo.CustomerRequests.Subject");
            // Another plugin's settings page must still save after the uninstall, which shows that
            // the admin area keeps working without this plugin.
            Assert.Contains("The plugin settings were saved.", await _host.PostAsync("/Admin/SmartCampaignSettings/Configure",
                new Dictionary<string, string> { ["ProductPictureSize"] = "120", ["LimitOfMessagas"] = "7" }));
            Assert.DoesNotContain("CustomerRequests", await _host.GetAsync("/Admin"));
            Assert.DoesNotContain("Misc.CustomerRequests", await _host.GetAsync("/Admin/Common/Warnings"));
            // Released so that the next ShopHost opens the same DataFile and sees only what was
            // persisted.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            // Counts the SQLite tables named RequestType or starting with it, plus
            // CustomerRequest; zero means the uninstall dropped every one of them.
            Assert.Equal(0, restarted.Use(s => s.GetRequiredService<NopDataConnection>().Execute<int>(
                "SELECT COUNT(*) FROM sqlite_master WHERE name LIKE 'RequestType%' OR name = 'CustomerRequest'")));
            // The plugins JSON file beside the data file keeps the system name as a key with a
            // null value after the uninstall.
            Assert.Contains("\"Misc.CustomerRequests\":null", File.ReadAllText(_host.DataFile + ".plugins.json"));
            Assert.DoesNotContain("CustomerRequests", await restarted.GetAsync("/Admin"));

            // Reinstalling on the restarted host must start with no request types, because the old
            // tables were dropped.
            await restarted.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.CustomerRequests" });
            Assert.Empty(restarted.All<RequestType>());
            Assert.Contains("/Admin/CustomerRequestAdmin/List", await restarted.GetAsync("/Admin"));
            // After the reinstall the warnings page carries an entry that starts with the plugin's
            // system name.
            Assert.Contains("Misc.CustomerRequests: ", await restarted.GetAsync("/Admin/Common/Warnings"));
            // Posted directly instead of through CreateRequestTypeAsync, because that helper works
            // on _host, which is disposed at this point.
            await restarted.PostAsync("/Admin/RequestType/Create", new Dictionary<string, string>
            {
                ["Name"] = "Ask again", ["Widget"] = "productdetails_before_pictures", ["ButtonCaption"] = "Ask", ["PageTitle"] = "Ask us",
                ["ButtonSendCaption"] = "Send", ["Published"] = "true", ["save"] = ""
            });
            // A type with no product, category or manufacturer links shows its button on every
            // product page, here product 3.
            Assert.Contains(FormUrl(restarted.All<RequestType>().Single().Id, 3), await restarted.GetAsync("/smart-phone"));
        }

        /// <summary>
        /// Checks the admin entry points, saving the settings form and the sample data action.
        /// </summary>
        [Fact]
        public async Task ConfigurePageSavesAndSampleDataCreatesRequestTypes()
        {
            var plugins = await _host.GetAsync("/Admin/Plugin/List");
            Assert.Contains("Admin/CustomerRequestSettings/Configure", plugins);
            var menu = await _host.GetAsync("/Admin");
            Assert.Contains("/Admin/CustomerRequestAdmin/List", menu);

            // Posts a picture size of 0; the assertion below expects the stored setting to read
            // 415 afterwards, so the zero does not end up in the setting.
            var page = await _host.PostAsync(Configure, new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["ProductDetailsPictureSize"] = "0", ["showDebugInfo"] = "false", ["save"] = ""
            });
            Assert.Contains("The plugin settings were saved.", page);
            Assert.Equal("415", _host.Setting("customerrequestssettings.productdetailspicturesize"));

            // A plain GET creates the samples: three request types, all in the
            // productdetails_before_pictures zone, with three attributes between them.
            await _host.GetAsync("/Admin/CustomerRequestSettings/CreateSampleData");
            var types = _host.All<RequestType>();
            Assert.Equal(3, types.Count);
            Assert.All(types, t => Assert.Equal("productdetails_before_pictures", t.Widget));
            Assert.Equal(3, _host.All<RequestTypeAttribute>().Count);
        }

        /// <summary>Creates a request type through its admin form; returns its id.</summary>
        private async Task<int> CreateRequestTypeAsync(string name = "Ask for a discount", string widget = "productdetails_top", params (string Key, string Value)[] values)
        {
            // The defaults fill every field the create form requires, switch on the name and email
            // fields with email required, and turn on both notifications; "save-continue" picks
            // the save-and-continue submit button.
            var form = new Dictionary<string, string>
            {
                ["Name"] = name, ["Widget"] = widget, ["ButtonCaption"] = "Ask", ["PageTitle"] = "Ask us", ["ButtonSendCaption"] = "Send",
                ["ThankYouMessage"] = "Thank you!", ["Published"] = "true", ["NameEnabled"] = "true", ["EmailAddressEnabled"] = "true",
                ["EmailAddressRequired"] = "true", ["NotifyCustomer"] = "true", ["NotifyStoreOwner"] = "true", ["save-continue"] = ""
            };
            // Extra pairs add or replace form fields, for example ("Locales[0].ButtonCaption",
            // "Fragen") for a localized caption.
            foreach (var (key, value) in values)
                form[key] = value;
            await _host.PostAsync("/Admin/RequestType/Create", form);
            // The id is found by name, so Single throws unless exactly one type has that name; for
            // this reason the tests give every type they create a different name.
            return _host.All<RequestType>().Single(t => t.Name == name).Id;
        }

        /// <summary>
        /// Covers validation, create with a locale, list, edit, links to products, categories and
        /// manufacturers, the reverse tab list, and delete.
        /// </summary>
        [Fact]
        public async Task RequestTypesAreCreatedEditedLinkedAndDeleted()
        {
            var page = await _host.GetAsync("/Admin/RequestType/Create");
            Assert.Contains("productdetails_before_pictures", page);
            // An empty Name is refused. The redisplayed form must keep the chosen widget, store
            // and role selected and still fill its other dropdowns.
            var refused = await _host.PostAsync("/Admin/RequestType/Create", new Dictionary<string, string>
            {
                ["Name"] = "", ["Widget"] = "productdetails_top", ["ButtonCaption"] = "Ask", ["PageTitle"] = "Ask us", ["ButtonSendCaption"] = "Send",
                ["SelectedStoreIds"] = "1", ["SelectedCustomerRoleIds"] = "1", ["save"] = ""
            });
            Assert.Empty(_host.All<RequestType>());
            Assert.Contains("<option selected=\"selected\" value=\"productdetails_top\">", refused);
            Assert.Contains("test@mail.com</option>", refused);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Administrators</option>", refused);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Your store name</option>", refused);

            // The localized caption for language 1 is stored as a LocalizedProperty in the
            // RequestType key group for the new id.
            var id = await CreateRequestTypeAsync("Ask for a discount", "productdetails_top", ("Locales[0].LanguageId", "1"), ("Locales[0].ButtonCaption", "Fragen"));
            // The list endpoint answers with JSON that uses camel-cased property names.
            Assert.Contains("\"name\":\"Ask for a discount\"", await _host.PostAsync("/Admin/RequestType/List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" }));
            Assert.Contains(_host.All<LocalizedProperty>(), p => p.LocaleKeyGroup == "RequestType" && p.EntityId == id && p.LocaleValue == "Fragen");

            // Choosing store 1 on edit sets LimitedToStores; the same post also renames the type
            // and moves it to the category zone.
            await _host.PostAsync("/Admin/RequestType/Edit", new Dictionary<string, string>
            {
                ["Id"] = id.ToString(), ["Name"] = "Ask for a price", ["Widget"] = "categorydetails_top", ["ButtonCaption"] = "Ask",
                ["PageTitle"] = "Ask us", ["ButtonSendCaption"] = "Send", ["Published"] = "true", ["SelectedStoreIds"] = "1", ["save"] = ""
            });
            var type = _host.All<RequestType>().Single();
            Assert.Equal(("Ask for a price", "categorydetails_top", true), (type.Name, type.Widget, type.LimitedToStores));

            // An edit post that lacks the required captions and page title is refused with a
            // validation message instead of being saved.
            var invalid = await _host.PostAsync("/Admin/RequestType/Edit", new Dictionary<string, string> { ["Id"] = id.ToString(), ["Name"] = "x", ["save"] = "" });
            Assert.Contains("Enter the page title.", invalid);

            // The three link endpoints use different form keys: requestTypeId with
            // selectedProductIds for products, and Id with a nested AddRequestType… field for
            // categories and manufacturers.
            await _host.PostAsync("/Admin/RequestType/ProductAdd", new Dictionary<string, string> { ["requestTypeId"] = id.ToString(), ["selectedProductIds"] = "1" });
            await _host.PostAsync("/Admin/RequestType/CategoryAdd", new Dictionary<string, string> { ["Id"] = id.ToString(), ["AddRequestTypeCategory.CategoryId"] = "2" });
            await _host.PostAsync("/Admin/RequestType/ManufacturerAdd", new Dictionary<string, string> { ["Id"] = id.ToString(), ["AddRequestTypeManufacturer.ManufacturerId"] = "1" });
            var grid = new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" };
            // Each grid shows the seeded name of the entity linked above: product 1, category 2
            // and manufacturer 1.
            Assert.Contains("Notebook 14", await _host.PostAsync("/Admin/RequestType/ProductList", grid));
            Assert.Contains("Books", await _host.PostAsync("/Admin/RequestType/CategoryList", grid));
            Assert.Contains("Apple", await _host.PostAsync("/Admin/RequestType/ManufacturerList", grid));
            // TabList looks from the entity side: it lists the types linked to category 2, which
            // shows the renamed type.
            Assert.Contains("Ask for a price", await _host.PostAsync("/Admin/RequestType/TabList",
                new Dictionary<string, string> { ["EntityGroup"] = "Categories", ["EntityId"] = "2", ["Start"] = "0", ["Length"] = "15" }));

            // Deleting a type also removes its category links.
            await _host.PostAsync("/Admin/RequestType/Delete", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Empty(_host.All<RequestType>());
            Assert.Empty(_host.All<RequestTypeCategory>());
        }

        /// <summary>
        /// Builds two attributes, gives one a value, makes the other depend on that value, and adds
        /// a type-level condition.
        /// </summary>
        [Fact]
        public async Task AttributesGetValuesAndAConditionOnAnotherAttribute()
        {
            var id = await CreateRequestTypeAsync();
            // Colour is created as required; the control type ids are passed as raw numbers.
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Colour", ["AttributeControlTypeId"] = "1", ["IsRequired"] = "true" });
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4" });
            var colour = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Colour");
            var engraving = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Engraving");
            // Adds the value Red to Colour; it is the only value in the test, so Single finds it.
            await _host.PostAsync("/Admin/RequestType/ValuePopup", new Dictionary<string, string>
                { ["RequestTypeAttributeId"] = colour.Id.ToString(), ["Name"] = "Red", ["DisplayOrder"] = "1" });
            var red = _host.All<RequestTypeAttributeValue>().Single();

            // Turns on the condition for Engraving: it depends on Colour, and the field
            // ConditionAttributeValues_{colour id} carries the Colour value that must be chosen,
            // here Red.
            var page = await _host.PostAsync("/Admin/RequestType/AttributeEdit", new Dictionary<string, string>
            {
                ["Id"] = engraving.Id.ToString(), ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4",
                ["ConditionModel.EnableCondition"] = "true", ["ConditionModel.SelectedAttributeId"] = colour.Id.ToString(),
                [$"ConditionAttributeValues_{colour.Id}"] = red.Id.ToString()
            });
            Assert.Contains("Red", page);
            // The condition is stored as XML that names the Colour attribute id and the Red value
            // id.
            Assert.Contains($"<RequestTypeAttribute ID=\"{colour.Id}\"><RequestTypeAttributeValue><Value>{red.Id}</Value>",
                _host.All<RequestTypeAttribute>().Single(a => a.Id == engraving.Id).ConditionAttributeXml);
            Assert.Contains("Red", await _host.PostAsync("/Admin/RequestType/ValueList",
                new Dictionary<string, string> { ["RequestTypeAttributeId"] = colour.Id.ToString(), ["Start"] = "0", ["Length"] = "15" }));
            Assert.Contains("Colour", await _host.PostAsync("/Admin/RequestType/AttributeList",
                new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" }));

            // The popup for condition type 1 and property 3 offers a "Greater Than" operator.
            var popup = await _host.GetAsync($"/Admin/RequestType/ConditionPopup?requestTypeId={id}&conditionTypeId=1&conditionPropertyId=3");
            Assert.Contains("Greater Than", popup);
            // Saves a condition on the type with operator 3 and the value 100; the list below
            // shows it with the label "Greater than".
            await _host.PostAsync("/Admin/RequestType/ConditionPopup", new Dictionary<string, string>
            {
                ["RequestTypeId"] = id.ToString(), ["ConditionTypeId"] = "1", ["ConditionPropertyId"] = "3", ["ConditionOperatorId"] = "3", ["ConditionValue"] = "100"
            });
            Assert.Contains("Greater than", await _host.PostAsync("/Admin/RequestType/ConditionList",
                new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" }));
        }

        /// <summary>
        /// Storefront form route for a type and a product; 0 stands for no product, so FormUrl(5,
        /// 0) gives "/customerrequest/5/0".
        /// </summary>
        private static string FormUrl(int requestTypeId, int productId) => $"/customerrequest/{requestTypeId}/{productId}";

        /// <summary>
        /// Checks where buttons appear as product links, category links, a numeric condition and a
        /// specification condition are added.
        /// </summary>
        [Fact]
        public async Task ButtonsShowForTheLinkedProductsCategoriesAndConditionsAndFollowLinkChanges()
        {
            var id = await CreateRequestTypeAsync("Ask for a discount", "productdetails_before_pictures");
            // Before any links exist the type shows on product 3's page.
            Assert.Contains(FormUrl(id, 3), await _host.GetAsync("/smart-phone"));

            // Once product 1 is linked, the button shows only on product 1 and leaves product 3.
            await _host.PostAsync("/Admin/RequestType/ProductAdd", new Dictionary<string, string> { ["requestTypeId"] = id.ToString(), ["selectedProductIds"] = "1" });
            Assert.Contains(FormUrl(id, 1), await _host.GetAsync("/notebook-14"));
            Assert.DoesNotContain(FormUrl(id, 3), await _host.GetAsync("/smart-phone"));

            // A type in the category zone that is linked to category 1 appears on that category's
            // page with product id 0, but not on the books page.
            var categoryType = await CreateRequestTypeAsync("Ask about computers", "categorydetails_top");
            await _host.PostAsync("/Admin/RequestType/CategoryAdd", new Dictionary<string, string> { ["Id"] = categoryType.ToString(), ["AddRequestTypeCategory.CategoryId"] = "1" });
            Assert.Contains(FormUrl(categoryType, 0), await _host.GetAsync("/computers"));
            Assert.DoesNotContain(FormUrl(categoryType, 0), await _host.GetAsync("/books"));
            // Adds Laptops under category 1 and places the Summer Novel product in it; the test
            // then expects a product-zone type linked to category 1 to show on that product's
            // page.
            var laptops = new Nop.Core.Domain.Catalog.Category { Name = "Laptops", ParentCategoryId = 1 };
            _host.Insert(laptops);
            var novel = _host.All<Nop.Core.Domain.Catalog.Product>().Single(p => p.Name == "Summer Novel").Id;
            _host.Insert(new Nop.Core.Domain.Catalog.ProductCategory { ProductId = novel, CategoryId = laptops.Id });
            var subcategoryType = await CreateRequestTypeAsync("Ask about the computer books", "productdetails_before_pictures");
            await _host.PostAsync("/Admin/RequestType/CategoryAdd", new Dictionary<string, string> { ["Id"] = subcategoryType.ToString(), ["AddRequestTypeCategory.CategoryId"] = "1" });
            Assert.Contains(FormUrl(subcategoryType, novel), await _host.GetAsync("/summer-novel"));

            // With the same condition type, property and operator as before but the value 1000,
            // the button must stay on product 1 and leave product 3.
            var priceType = await CreateRequestTypeAsync("Ask for a bulk price", "productdetails_before_pictures");
            await _host.PostAsync("/Admin/RequestType/ConditionPopup", new Dictionary<string, string>
            {
                ["RequestTypeId"] = priceType.ToString(), ["ConditionTypeId"] = "1", ["ConditionPropertyId"] = "3", ["ConditionOperatorId"] = "3", ["ConditionValue"] = "1000"
            });
            Assert.Contains(FormUrl(priceType, 1), await _host.GetAsync("/notebook-14"));
            Assert.DoesNotContain(FormUrl(priceType, 3), await _host.GetAsync("/smart-phone"));

            // Gives product 1 both Colour options, Red and Blue; product 3 gets no Colour
            // specification.
            var colour = new Nop.Core.Domain.Catalog.SpecificationAttribute { Name = "Colour" };
            _host.Insert(colour);
            var (red, blue) = (new Nop.Core.Domain.Catalog.SpecificationAttributeOption { SpecificationAttributeId = colour.Id, Name = "Red" },
                new Nop.Core.Domain.Catalog.SpecificationAttributeOption { SpecificationAttributeId = colour.Id, Name = "Blue" });
            // Each option is inserted first so its generated id exists when the product link row
            // refers to it.
            foreach (var option in new[] { red, blue })
            {
                _host.Insert(option);
                _host.Insert(new Nop.Core.Domain.Catalog.ProductSpecificationAttribute { ProductId = 1, SpecificationAttributeOptionId = option.Id });
            }
            // Condition type 2 with operator 1 on Red hides the button on product 1, which carries
            // Red, and keeps it on product 3.
            var notRedType = await CreateRequestTypeAsync("Ask for another colour", "productdetails_before_pictures");
            await _host.PostAsync("/Admin/RequestType/ConditionPopup", new Dictionary<string, string>
            {
                ["RequestTypeId"] = notRedType.ToString(), ["ConditionTypeId"] = "2", ["ConditionOperatorId"] = "1", ["ConditionValueId"] = red.Id.ToString()
            });
            Assert.DoesNotContain(FormUrl(notRedType, 1), await _host.GetAsync("/notebook-14"));
            Assert.Contains(FormUrl(notRedType, 3), await _host.GetAsync("/smart-phone"));
        }

        /// <summary>
        /// Follows one request from the form page, through a file upload and validation, to
        /// storage, the admin download link and the queued emails.
        /// </summary>
        [Fact]
        public async Task TheRequestFormStoresTheRequestWithItsAttributesAndQueuesItsEmails()
        {
            // ShowProductNameInEmailSubject is switched on here so that the subjects checked below
            // end with the product name.
            var id = await CreateRequestTypeAsync("Ask for a discount", "productdetails_before_pictures", ("ShowProductNameInEmailSubject", "true"));
            // Quantity is required; Drawing is a file attribute that accepts only the txt
            // extension.
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Quantity", ["AttributeControlTypeId"] = "4", ["IsRequired"] = "true" });
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Drawing", ["AttributeControlTypeId"] = "30", ["ValidationFileAllowedExtensions"] = "txt" });
            var quantity = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Quantity");
            var drawing = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Drawing");

            // The form for product 1 shows the product name and names each input
            // request_type_attribute_{attribute id}.
            var page = await _host.GetAsync(FormUrl(id, 1));
            Assert.Contains("Notebook 14", page);
            Assert.Contains($"request_type_attribute_{quantity.Id}", page);

            // A separate client sends the uploads, so the raw JSON body can be read from each
            // response.
            var client = _host.CreateClient();
            // An .exe file breaks the txt-only rule, so the JSON reports success false.
            var refused = await (await client.PostAsync($"/uploadfilerequesttypeattribute/{drawing.Id}", Upload("drawing.exe"))).Content.ReadAsStringAsync();
            Assert.Contains("\"success\":false", refused);
            var uploaded = await (await client.PostAsync($"/uploadfilerequesttypeattribute/{drawing.Id}", Upload("drawing.txt"))).Content.ReadAsStringAsync();
            // The accepted upload returns a downloadGuid; the regex takes it so the form can refer
            // to the stored file.
            var guid = System.Text.RegularExpressions.Regex.Match(uploaded, "\"downloadGuid\":\"([^\"]+)\"").Groups[1].Value;

            // This first form leaves out the required Quantity, so the page shows a warning and no
            // request is stored.
            var form = new Dictionary<string, string> { ["Id"] = id.ToString(), ["ProductId"] = "1", ["Name"] = "Jane", ["EmailAddress"] = "jane@example.com",
                [$"request_type_attribute_{drawing.Id}"] = guid };
            var warning = await _host.PostAsync(FormUrl(id, 1), form);
            Assert.Contains("Please fill in or choose: Quantity", warning);
            Assert.Empty(_host.All<CustomerRequest>());

            // Adding Quantity 12 lets the post through; the thank-you page echoes the message
            // built from the attributes as "name : value".
            form[$"request_type_attribute_{quantity.Id}"] = "12";
            var sent = await _host.PostAsync(FormUrl(id, 1), form);
            Assert.Contains("Thank you!", sent);
            Assert.Contains("Quantity : 12", sent);
            var request = _host.All<CustomerRequest>().Single();
            // A request made from the form starts as Pending and keeps the type, the product and
            // the sender's email.
            Assert.Equal((id, 1, CustomerRequestStatus.Pending, "jane@example.com"), (request.RequestTypeId, request.ProductId, request.RequestStatus, request.CustomerEmail));
            Assert.Contains("drawing.txt", request.CustomerMessage);
            var edit = await _host.GetAsync($"/Admin/CustomerRequestAdmin/Edit/{request.Id}");
            // The admin page links to the file with an absolute URL; the regex keeps only the path
            // so that _host can fetch it and compare it with the uploaded text.
            var link = System.Text.RegularExpressions.Regex.Match(edit, "href=\"http[^\"]*?(/download/getfileupload/[^\"]+)\"").Groups[1].Value;
            Assert.Equal("a drawing", await _host.GetAsync(link));
            var emails = _host.All<Nop.Core.Domain.Messages.QueuedEmail>();
            // Two emails are queued, the customer's first and then the store owner's, and both
            // subjects follow "Your request #id - product name".
            Assert.Equal(new[] { "jane@example.com", "test@mail.com" }, emails.Select(e => e.To).ToArray());
            Assert.All(emails, e => Assert.Equal($"Your request #{request.Id} - Notebook 14", e.Subject));

            // A copy of the form with ProductId 0 goes to the popup endpoint and stores a second
            // request, so the count becomes 2.
            var popup = await _host.PostAsync("/customerrequest/popupwindowpost", new Dictionary<string, string>(form) { ["ProductId"] = "0" });
            Assert.Contains("Thank you!", popup);
            Assert.Equal(2, _host.All<CustomerRequest>().Count);
        }

        /// <summary>
        /// Multipart body with a single part named qqfile that holds the text "a drawing" under the
        /// given file name.
        /// </summary>
        private static MultipartFormDataContent Upload(string fileName) =>
            new() { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("a drawing")), "qqfile", fileName } };

        /// <summary>A request the customer (the seeded administrator) sent.</summary>
        private CustomerRequest SeedRequest(int requestTypeId, string message = "Quantity : 12")
        {
            // Written straight to the table, so no form validation runs and no email is queued;
            // CustomerId 1 ties the request to the customer the host's requests act as.
            var request = new CustomerRequest
            {
                StoreId = 1, CustomerId = 1, ProductId = 1, RequestTypeId = requestTypeId, RequestStatus = CustomerRequestStatus.Pending,
                CustomerEmail = "jane@example.com", CustomerName = "Jane", CustomerMessage = message, CreatedOnUtc = DateTime.UtcNow
            };
            _host.Insert(request);
            return request;
        }

        /// <summary>
        /// Checks the customer's history list, the details page and the answer for someone else's
        /// request.
        /// </summary>
        [Fact]
        public async Task TheCustomerSeesTheRequestHistoryAndDetails()
        {
            var id = await CreateRequestTypeAsync();
            var request = SeedRequest(id);
            var history = await _host.GetAsync("/customerrequest/history");
            Assert.Contains("Ask for a discount", history);
            Assert.Contains($"/customerrequest/details/{request.Id}", history);

            var details = await _host.GetAsync($"/customerrequest/details/{request.Id}");
            Assert.Contains("Quantity : 12", details);
            Assert.Contains("Pending", details);

            // A request for customer 99, inserted right after the seeded one; the test reaches it
            // as request.Id + 1 and expects a 404 instead of its details.
            _host.Insert(new CustomerRequest { CustomerId = 99, RequestTypeId = id, CreatedOnUtc = DateTime.UtcNow });
            var other = await _host.CreateClient().GetAsync($"/customerrequest/details/{request.Id + 1}");
            Assert.Equal(System.Net.HttpStatusCode.NotFound, other.StatusCode);
        }

        /// <summary>
        /// Covers filtering, jumping to a request by number, saving a response, changing status,
        /// notifying, cancelling and soft delete.
        /// </summary>
        [Fact]
        public async Task AdminListsEditsAnswersAndDeletesRequests()
        {
            // SendResponseToStoreOwner makes the response email below go to the store owner as
            // well as to the customer.
            var id = await CreateRequestTypeAsync(values: ("SendResponseToStoreOwner", "true"));
            var request = SeedRequest(id);
            // A partial email match together with status 10 finds the seeded Pending request;
            // filtering on status 30 leaves it out.
            var grid = await _host.PostAsync("/Admin/CustomerRequestAdmin/List", new Dictionary<string, string>
                { ["SearchCustomerEmail"] = "jane@", ["SearchRequestStatusIds"] = "10", ["Start"] = "0", ["Length"] = "15" });
            Assert.Contains("jane@example.com", grid);
            Assert.DoesNotContain("jane@example.com", await _host.PostAsync("/Admin/CustomerRequestAdmin/List", new Dictionary<string, string>
                { ["SearchRequestStatusIds"] = "30", ["Start"] = "0", ["Length"] = "15" }));

            // The go-to-request-by-number button opens the edit page of the request with the given
            // id instead of a grid.
            var found = await _host.PostAsync("/Admin/CustomerRequestAdmin/List", new Dictionary<string, string>
                { ["GoDirectlyToNumber"] = request.Id.ToString(), ["go-to-request-by-number"] = "" });
            Assert.Contains($"Customer request #{request.Id}", found);

            var edit = $"/Admin/CustomerRequestAdmin/Edit/{request.Id}";
            // Each post names a different submit button, and that name selects the action: save
            // stores the response and the comment, and btnSaveRequestStatus with 20 moves the
            // request to Processing.
            await _host.PostAsync(edit, new Dictionary<string, string> { ["Id"] = request.Id.ToString(), ["ResponseMessage"] = "Ten percent off", ["AdminComment"] = "ok", ["save"] = "" });
            await _host.PostAsync(edit, new Dictionary<string, string> { ["Id"] = request.Id.ToString(), ["RequestStatusId"] = "20", ["btnSaveRequestStatus"] = "" });
            var saved = _host.All<CustomerRequest>().Single();
            Assert.Equal(("Ten percent off", "ok", CustomerRequestStatus.Processing), (saved.ResponseMessage, saved.AdminComment, saved.RequestStatus));

            // notifyRecipient queues the response text as the body of one email to the customer
            // and one to the store owner.
            await _host.PostAsync(edit, new Dictionary<string, string> { ["Id"] = request.Id.ToString(), ["ResponseMessage"] = "Ten percent off", ["notifyRecipient"] = "" });
            var emails = _host.All<Nop.Core.Domain.Messages.QueuedEmail>();
            Assert.Equal(new[] { "jane@example.com", "test@mail.com" }, emails.Select(e => e.To).ToArray());
            Assert.All(emails, e => Assert.Equal("Ten percent off", e.Body));

            await _host.PostAsync(edit, new Dictionary<string, string> { ["Id"] = request.Id.ToString(), ["cancelrequest"] = "" });
            Assert.Equal(CustomerRequestStatus.Cancelled, _host.All<CustomerRequest>().Single().RequestStatus);
            // Delete only marks the row as Deleted; the row stays in the table, but the grid no
            // longer lists it.
            await _host.PostAsync($"/Admin/CustomerRequestAdmin/Delete/{request.Id}", new Dictionary<string, string>());
            Assert.True(_host.All<CustomerRequest>().Single().Deleted);
            Assert.DoesNotContain("jane@example.com", await _host.PostAsync("/Admin/CustomerRequestAdmin/List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" }));
        }

        /// <summary>
        /// Checks the trial warning and the debug log, which records widget calls once
        /// showDebugInfo is on.
        /// </summary>
        [Fact]
        public async Task DebugLogIsDownloadedAndClearedAndTheTrialWarns()
        {
            Assert.Contains("Misc.CustomerRequests: The plugin runs in trial mode", await _host.GetAsync("/Admin/Common/Warnings"));

            await _host.PostAsync(Configure, new Dictionary<string, string> { ["Enabled"] = "true", ["ProductDetailsPictureSize"] = "300", ["showDebugInfo"] = "true", ["save"] = "" });
            await CreateRequestTypeAsync("Ask for a discount", "productdetails_before_pictures");
            // With debug on, visiting a product page that has a button writes the zone name into
            // the log that GetLogFile downloads.
            await _host.GetAsync("/notebook-14");
            Assert.Contains("WidgetZone: productdetails_before_pictures", await _host.GetAsync("/Admin/CustomerRequestSettings/GetLogFile"));

            // ClearLogFile empties the log, so the zone line is gone when the log is downloaded
            // again.
            await _host.GetAsync("/Admin/CustomerRequestSettings/ClearLogFile");
            Assert.DoesNotContain("WidgetZone", await _host.GetAsync("/Admin/CustomerRequestSettings/GetLogFile"));
        }

        /// <summary>
        /// Lowers the stored version to 200 and deletes one resource, then restarts and expects the
        /// startup update to restore both.
        /// </summary>
        [Fact]
        public async Task StartUpdatesAnOlderVersionAndAddsMissingResources()
        {
            // Use expects a return value, so the lambda returns 0; the repository calls are
            // awaited synchronously inside it.
            _host.Use(s =>
            {
                var settings = s.GetRequiredService<IRepository<Nop.Core.Domain.Configuration.Setting>>();
                var version = settings.Table.Single(x => x.Name == "customerrequestssettings.version");
                version.Value = "200";
                settings.UpdateAsync(version).GetAwaiter().GetResult();
                var resources = s.GetRequiredService<IRepository<LocaleStringResource>>();
                resources.DeleteAsync(resources.Table.Single(r => r.ResourceName == "MelveVo.CustomerRequests.Subject")).GetAwaiter().GetResult();
                return 0;
            });
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            // After the restart the version reads 209 and the deleted resource is back.
            Assert.Equal("209", restarted.Setting("customerrequestssettings.version"));
            Assert.Contains(restarted.All<LocaleStringResource>(), r => r.ResourceName == "MelveVo.CustomerRequests.Subject");
        }

        /// <summary>
        /// Shows that an attribute whose condition is not met is dropped, even when it is required
        /// and has a value.
        /// </summary>
        [Fact]
        public async Task AnAttributeWhoseConditionIsNotMetIsLeftOutOfTheRequest()
        {
            var id = await CreateRequestTypeAsync();
            // Colour gets the values Red and Blue; Engraving is made required and shown only when
            // Colour is Red.
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Colour", ["AttributeControlTypeId"] = "2" });
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4" });
            var colour = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Colour");
            var engraving = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Engraving");
            foreach (var name in new[] { "Red", "Blue" })
                await _host.PostAsync("/Admin/RequestType/ValuePopup", new Dictionary<string, string> { ["RequestTypeAttributeId"] = colour.Id.ToString(), ["Name"] = name });
            var values = _host.All<RequestTypeAttributeValue>();
            await _host.PostAsync("/Admin/RequestType/AttributeEdit", new Dictionary<string, string>
            {
                ["Id"] = engraving.Id.ToString(), ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4", ["IsRequired"] = "true",
                ["ConditionModel.EnableCondition"] = "true", ["ConditionModel.SelectedAttributeId"] = colour.Id.ToString(),
                [$"ConditionAttributeValues_{colour.Id}"] = values.Single(v => v.Name == "Red").Id.ToString()
            });

            // With Engraving filled: Red meets the condition and stores "Colour : Red<br
            // />Engraving : J.D."; Blue does not, so the engraving is dropped and only "Colour :
            // Blue" is stored.
            foreach (var value in values)
                await _host.PostAsync(FormUrl(id, 0), new Dictionary<string, string> { ["Name"] = "Jane", ["EmailAddress"] = "jane@example.com",
                    [$"request_type_attribute_{colour.Id}"] = value.Id.ToString(), [$"request_type_attribute_{engraving.Id}"] = "J.D." });

            // Without Engraving: Red meets the condition, so the required field is missing and no
            // row is stored; Blue stores "Colour : Blue" again, which leaves three rows.
            foreach (var value in values)
                await _host.PostAsync(FormUrl(id, 0), new Dictionary<string, string> { ["Name"] = "Jane", ["EmailAddress"] = "jane@example.com",
                    [$"request_type_attribute_{colour.Id}"] = value.Id.ToString() });

            var messages = _host.All<CustomerRequest>().Select(r => r.CustomerMessage).ToList();
            // The expected order relies on All returning Red before Blue and the rows in insertion
            // order.
            Assert.Equal(new[] { "Colour : Red<br />Engraving : J.D.", "Colour : Blue", "Colour : Blue" }, messages);
        }
    }
}
