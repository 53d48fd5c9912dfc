using System.Net;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;

namespace Plugins.Tests
{
    /// <summary>Part 005: stickers over the product pictures, their admin screens, the public overlay and page, and the settings.</summary>
    public class StickersTests : IDisposable
    {
        private const string Configure = "/Admin/StickersSettings/Configure";
        private const string Admin = "/Admin/StickersAdmin/";
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        private T Service<T>(Func<IStickerService, T> action) => _host.Use(s => action(s.GetRequiredService<IStickerService>()));

        private List<StickerRecord> Stickers() => Service(s => s.GetAllStickerRecords(showHidden: true).ToList());

        private HttpClient Client() => _host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        private static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
            new(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));

        private async Task<HttpResponseMessage> PostAsync(string url, params (string Key, string Value)[] values) =>
            await Client().PostAsync(url, Form(values));

        /// <summary>Creates a published sticker through the create screen; returns the page the screen answers.</summary>
        private async Task<string> CreateAsync(string systemName, params (string Key, string Value)[] values)
        {
            var response = await _host.CreateClient().PostAsync(Admin + "Create",
                Form(new[] { ("SystemName", systemName), ("Published", "true"), ("save", "") }.Concat(values).ToArray()));
            return await response.Content.ReadAsStringAsync();
        }

        private int StickerId(string systemName) => Stickers().Single(s => s.SystemName == systemName).Id;

        [Fact]
        public async Task InstallCreatesTablesSettingsWidgetAndResourcesAndUninstallDropsThem()
        {
            Assert.Equal("204", _host.Setting("stickerssettings.version"));
            Assert.Contains("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.Misc.Stickers.Records");
            Assert.Empty(Stickers());

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.Stickers" });

            Assert.Null(_host.Setting("stickerssettings.version"));
            Assert.DoesNotContain("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.ThrowsAny<Exception>(() => Stickers());

            await _host.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.Stickers" });

            Assert.Empty(Stickers());
            Assert.Equal("204", _host.Setting("stickerssettings.version"));
        }

        [Fact]
        public async Task StartupTaskRaisesAnOlderVersion()
        {
            _host.Use(s =>
            {
                var repository = s.GetRequiredService<Nop.Core.Data.IRepository<Nop.Core.Domain.Configuration.Setting>>();
                var version = repository.Table.Single(setting => setting.Name == "stickerssettings.version");
                version.Value = "203";
                repository.Update(version);
                return 0;
            });
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            await restarted.GetAsync("/");

            Assert.Equal("204", restarted.Setting("stickerssettings.version"));
        }

        [Fact]
        public async Task MenuAndPluginListLeadToTheScreensAndConfigureSavesTheSettingsAndTheWidget()
        {
            Assert.Contains("/Admin/StickersAdmin/List", await _host.GetAsync("/Admin"));
            Assert.Contains("/Admin/StickersSettings/Configure", await _host.GetAsync("/Admin/Plugin/List"));
            var page = await _host.GetAsync(Configure);
            Assert.Contains("The plugin is not registered", page);

            await PostAsync(Configure, ("Enabled", "false"), ("PageSize", "8"), ("PageSizeOptions", "8, 16"), ("SerialNumber", " ABC "), ("save", ""));

            Assert.Equal("8", _host.Setting("stickerssettings.pagesize"));
            Assert.Equal("ABC", _host.Setting("stickerssettings.serialnumber"));
            Assert.DoesNotContain("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.Contains("<span id=\"registered\">False</span>", await _host.GetAsync(Configure));

            await PostAsync(Configure, ("Enabled", "true"), ("PageSize", "8"), ("save", ""));

            Assert.Contains("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames"));
        }

        [Fact]
        public async Task SampleDataCreatesFourStickersWithPicturesAndTheDebugLogIsDownloadedAndCleared()
        {
            var response = await Client().GetAsync("/Admin/StickersSettings/CreateSampleData");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var stickers = Stickers();
            Assert.Equal(new[] { "Choose_best_quality", "New", "Sale", "The_best_news" }, stickers.Select(s => s.SystemName).OrderBy(n => n));
            Assert.All(stickers, s => Assert.True(s.PictureId > 0));
            Assert.All(stickers, s => Assert.NotEmpty(Service(x => x.GetStickerProductsByStickerId(s.Id, 0, 10))));

            await PostAsync(Configure, ("Enabled", "true"), ("showDebugInfo", "true"), ("PageSize", "4"), ("save", ""));
            await _host.GetAsync("/");
            var log = await Client().GetAsync("/Admin/StickersSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
            Assert.Contains("productbox_addinfo_before", await log.Content.ReadAsStringAsync());

            await Client().GetAsync("/Admin/StickersSettings/ClearLogFile");
            var cleared = await Client().GetAsync("/Admin/StickersSettings/GetLogFile");
            Assert.Equal(HttpStatusCode.Redirect, cleared.StatusCode);
            Assert.EndsWith(Configure, cleared.Headers.Location?.OriginalString);
        }

        [Fact]
        public async Task StickersAreListedCreatedEditedAndDeletedAndTheTrialStopsAtFive()
        {
            Assert.Contains("The plugin is not registered", await _host.GetAsync(Admin + "List"));
            for (var i = 1; i <= 5; i++)
                await CreateAsync("Sticker" + i, ("TextMessage", "Text " + i));

            var refused = await CreateAsync("Sticker6");
            Assert.Contains("The unregistered version holds at most 5 stickers.", refused);
            Assert.Equal(5, Stickers().Count);
            var grid = await (await PostAsync(Admin + "List", ("start", "0"), ("length", "2"))).Content.ReadAsStringAsync();
            Assert.Contains("\"recordsTotal\":5", grid);
            Assert.Contains("\"systemName\":\"Sticker5\"", grid);

            var id = StickerId("Sticker1");
            Assert.Contains("Sticker1", await _host.GetAsync(Admin + "Edit/" + id));
            await PostAsync(Admin + "Edit", ("Id", id.ToString()), ("SystemName", "Renamed"), ("TextMessage", "New text"), ("FontSize", "0"), ("save", ""));
            var edited = Stickers().Single(s => s.Id == id);
            Assert.Equal(("Renamed", "New text", 12), (edited.SystemName, edited.TextMessage, edited.FontSize));

            await PostAsync(Admin + "Delete/" + id);
            Assert.True(Service(s => s.GetStickerRecordById(id)).Deleted);
            Assert.DoesNotContain("Renamed", await (await PostAsync(Admin + "List", ("start", "0"), ("length", "10"))).Content.ReadAsStringAsync());
            Assert.DoesNotContain("at most 5", await CreateAsync("Sticker6"));
        }
    }
}
