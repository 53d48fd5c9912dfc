using Nop.Core.Domain.Localization;

namespace Plugins.Tests
{
    /// <summary>Part 003: price export, imports, mass update and maintenance from its configure page.</summary>
    public class PriceManagerTests : IDisposable
    {
        private const string Configure = "/Admin/PriceManagerSettings/Configure";
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task InstallSavesDefaultsAndResourcesAndUninstallDeletesTheSettings()
        {
            Assert.Equal("2", _host.Setting("pricemanagersettings.roundingxnumberofdigits"));
            Assert.Equal("True", _host.Setting("pricemanagersettings.updateprice"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.MelveVo.PriceManager.BgRunning");

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "MelveVo.PriceManager" });

            Assert.Null(_host.Setting("pricemanagersettings.roundingxnumberofdigits"));
        }

        [Fact]
        public async Task MenuAndPluginListOpenTheConfigurePageWhichSavesTheSettingsInTrialMode()
        {
            Assert.Contains("href=\"/Admin/PriceManagerSettings/Configure\">Price manager</a>", await _host.GetAsync("/Admin"));
            Assert.Contains("/Admin/PriceManagerSettings/Configure\">Configure</a>", await _host.GetAsync("/Admin/Plugin/List"));

            var page = await _host.PostAsync(Configure, new Dictionary<string, string> { ["showDebugInfo"] = "true", ["SerialNumber"] = " FN-123 ", ["save"] = "" });

            Assert.Equal(("True", "FN-123"), (_host.Setting("pricemanagersettings.showdebuginfo"), _host.Setting("pricemanagersettings.serialnumber")));
            Assert.Contains("The settings have been saved.", page);
            Assert.Contains("Price manager runs as a trial version.", page);
            Assert.Contains("<h1>Price manager</h1>", page);
        }
    }
}
