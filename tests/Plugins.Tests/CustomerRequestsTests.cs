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
        private const string Configure = "/Admin/CustomerRequestSettings/Configure";
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task InstallCreatesTablesSettingsAndResourcesAndUninstallRemovesThem()
        {
            Assert.Equal("True", _host.Setting("customerrequestssettings.enabled"));
            Assert.Equal("210", _host.Setting("customerrequestssettings.version"));
            Assert.Contains("Misc.CustomerRequests", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "MelveVo.CustomerRequests.Subject");
            Assert.Empty(_host.All<RequestType>());

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.CustomerRequests" });

            Assert.Null(_host.Setting("customerrequestssettings.enabled"));
            Assert.DoesNotContain("Misc.CustomerRequests", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName == "MelveVo.CustomerRequests.Subject");
            Assert.Equal(0, _host.Use(s => s.GetRequiredService<NopDataConnection>().Execute<int>(
                "SELECT COUNT(*) FROM sqlite_master WHERE name LIKE 'RequestType%' OR name = 'CustomerRequest'")));

            await _host.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.CustomerRequests" });
            Assert.Empty(_host.All<RequestType>());
        }

        [Fact]
        public async Task ConfigurePageSavesAndSampleDataCreatesRequestTypes()
        {
            var plugins = await _host.GetAsync("/Admin/Plugin/List");
            Assert.Contains("Admin/CustomerRequestSettings/Configure", plugins);
            var menu = await _host.GetAsync("/Admin");
            Assert.Contains("/Admin/CustomerRequestAdmin/List", menu);

            var page = await _host.PostAsync(Configure, new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["ProductDetailsPictureSize"] = "0", ["showDebugInfo"] = "false", ["save"] = ""
            });
            Assert.Contains("The plugin settings were saved.", page);
            Assert.Equal("415", _host.Setting("customerrequestssettings.productdetailspicturesize"));

            await _host.GetAsync("/Admin/CustomerRequestSettings/CreateSampleData");
            var types = _host.All<RequestType>();
            Assert.Equal(3, types.Count);
            Assert.All(types, t => Assert.Equal("productdetails_before_pictures", t.Widget));
            Assert.Equal(3, _host.All<RequestTypeAttribute>().Count);
        }

        /// <summary>Creates a request type through its admin form; returns its id.</summary>
        private async Task<int> CreateRequestTypeAsync(string name = "Ask for a discount", string widget = "productdetails_top", params (string Key, string Value)[] values)
        {
            var form = new Dictionary<string, string>
            {
                ["Name"] = name, ["Widget"] = widget, ["ButtonCaption"] = "Ask", ["PageTitle"] = "Ask us", ["ButtonSendCaption"] = "Send",
                ["ThankYouMessage"] = "Thank you!", ["Published"] = "true", ["NameEnabled"] = "true", ["EmailAddressEnabled"] = "true",
                ["EmailAddressRequired"] = "true", ["NotifyCustomer"] = "true", ["NotifyStoreOwner"] = "true", ["save-continue"] = ""
            };
            foreach (var (key, value) in values)
                form[key] = value;
            await _host.PostAsync("/Admin/RequestType/Create", form);
            return _host.All<RequestType>().Single(t => t.Name == name).Id;
        }

        [Fact]
        public async Task RequestTypesAreCreatedEditedLinkedAndDeleted()
        {
            var page = await _host.GetAsync("/Admin/RequestType/Create");
            Assert.Contains("productdetails_before_pictures", page);

            var id = await CreateRequestTypeAsync("Ask for a discount", "productdetails_top", ("Locales[0].LanguageId", "1"), ("Locales[0].ButtonCaption", "Fragen"));
            Assert.Contains("\"name\":\"Ask for a discount\"", await _host.PostAsync("/Admin/RequestType/List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" }));
            Assert.Contains(_host.All<LocalizedProperty>(), p => p.LocaleKeyGroup == "RequestType" && p.EntityId == id && p.LocaleValue == "Fragen");

            await _host.PostAsync("/Admin/RequestType/Edit", new Dictionary<string, string>
            {
                ["Id"] = id.ToString(), ["Name"] = "Ask for a price", ["Widget"] = "categorydetails_top", ["ButtonCaption"] = "Ask",
                ["PageTitle"] = "Ask us", ["ButtonSendCaption"] = "Send", ["Published"] = "true", ["SelectedStoreIds"] = "1", ["save"] = ""
            });
            var type = _host.All<RequestType>().Single();
            Assert.Equal(("Ask for a price", "categorydetails_top", true), (type.Name, type.Widget, type.LimitedToStores));

            var invalid = await _host.PostAsync("/Admin/RequestType/Edit", new Dictionary<string, string> { ["Id"] = id.ToString(), ["Name"] = "x", ["save"] = "" });
            Assert.Contains("Enter the page title.", invalid);

            await _host.PostAsync("/Admin/RequestType/ProductAdd", new Dictionary<string, string> { ["requestTypeId"] = id.ToString(), ["selectedProductIds"] = "1" });
            await _host.PostAsync("/Admin/RequestType/CategoryAdd", new Dictionary<string, string> { ["Id"] = id.ToString(), ["AddRequestTypeCategory.CategoryId"] = "2" });
            await _host.PostAsync("/Admin/RequestType/ManufacturerAdd", new Dictionary<string, string> { ["Id"] = id.ToString(), ["AddRequestTypeManufacturer.ManufacturerId"] = "1" });
            var grid = new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" };
            Assert.Contains("Notebook 14", await _host.PostAsync("/Admin/RequestType/ProductList", grid));
            Assert.Contains("Books", await _host.PostAsync("/Admin/RequestType/CategoryList", grid));
            Assert.Contains("Apple", await _host.PostAsync("/Admin/RequestType/ManufacturerList", grid));
            Assert.Contains("Ask for a price", await _host.PostAsync("/Admin/RequestType/TabList",
                new Dictionary<string, string> { ["EntityGroup"] = "Categories", ["EntityId"] = "2", ["Start"] = "0", ["Length"] = "15" }));

            await _host.PostAsync("/Admin/RequestType/Delete", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Empty(_host.All<RequestType>());
            Assert.Empty(_host.All<RequestTypeCategory>());
        }

        [Fact]
        public async Task AttributesGetValuesAndAConditionOnAnotherAttribute()
        {
            var id = await CreateRequestTypeAsync();
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Colour", ["AttributeControlTypeId"] = "1", ["IsRequired"] = "true" });
            await _host.PostAsync("/Admin/RequestType/AttributeCreate", new Dictionary<string, string>
                { ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4" });
            var colour = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Colour");
            var engraving = _host.All<RequestTypeAttribute>().Single(a => a.Name == "Engraving");
            await _host.PostAsync("/Admin/RequestType/ValuePopup", new Dictionary<string, string>
                { ["RequestTypeAttributeId"] = colour.Id.ToString(), ["Name"] = "Red", ["DisplayOrder"] = "1" });
            var red = _host.All<RequestTypeAttributeValue>().Single();

            var page = await _host.PostAsync("/Admin/RequestType/AttributeEdit", new Dictionary<string, string>
            {
                ["Id"] = engraving.Id.ToString(), ["RequestTypeId"] = id.ToString(), ["Name"] = "Engraving", ["AttributeControlTypeId"] = "4",
                ["ConditionModel.EnableCondition"] = "true", ["ConditionModel.SelectedAttributeId"] = colour.Id.ToString(),
                [$"ConditionAttributeValues_{colour.Id}"] = red.Id.ToString()
            });
            Assert.Contains("Red", page);
            Assert.Contains($"<RequestTypeAttribute ID=\"{colour.Id}\"><RequestTypeAttributeValue><Value>{red.Id}</Value>",
                _host.All<RequestTypeAttribute>().Single(a => a.Id == engraving.Id).ConditionAttributeXml);
            Assert.Contains("Red", await _host.PostAsync("/Admin/RequestType/ValueList",
                new Dictionary<string, string> { ["RequestTypeAttributeId"] = colour.Id.ToString(), ["Start"] = "0", ["Length"] = "15" }));
            Assert.Contains("Colour", await _host.PostAsync("/Admin/RequestType/AttributeList",
                new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" }));

            var popup = await _host.GetAsync($"/Admin/RequestType/ConditionPopup?requestTypeId={id}&conditionTypeId=1&conditionPropertyId=3");
            Assert.Contains("Greater Than", popup);
            await _host.PostAsync("/Admin/RequestType/ConditionPopup", new Dictionary<string, string>
            {
                ["RequestTypeId"] = id.ToString(), ["ConditionTypeId"] = "1", ["ConditionPropertyId"] = "3", ["ConditionOperatorId"] = "3", ["ConditionValue"] = "100"
            });
            Assert.Contains("Greater than", await _host.PostAsync("/Admin/RequestType/ConditionList",
                new Dictionary<string, string> { ["RequestTypeId"] = id.ToString(), ["Start"] = "0", ["Length"] = "15" }));
        }
    }
}
