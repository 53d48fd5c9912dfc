using MelveVo.Plugin.Misc.CustomerRequests.Domain;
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
    }
}
