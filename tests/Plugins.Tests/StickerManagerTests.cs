using MelveVo.Plugin.Misc.StickerManager.Domain;
using Microsoft.Data.Sqlite;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;

namespace Plugins.Tests
{
    /// <summary>Part 001: the sticker manager.</summary>
    public class StickerManagerTests : IDisposable
    {
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        private List<string> Tables()
        {
            using var connection = new SqliteConnection($"Data Source={_host.DataFile}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
            using var reader = command.ExecuteReader();
            var tables = new List<string>();
            while (reader.Read())
                tables.Add(reader.GetString(0));
            return tables;
        }

        private const string Admin = "/Admin/StickerManagerAdmin/";

        /// <summary>Creates a sticker through the admin form; returns the page shown after the post.</summary>
        private Task<string> CreateStickerAsync(string systemName, params (string Key, string Value)[] values)
        {
            var form = new Dictionary<string, string>
            {
                ["SystemName"] = systemName, ["Name"] = systemName, ["Published"] = "true", ["TextMessage"] = systemName + " text",
                ["AlignmentTypeId"] = "0", ["BigPictureWidth"] = "0", ["SmallPictureWidth"] = "0", ["save"] = ""
            };
            foreach (var (key, value) in values)
                form[key] = value;
            return _host.PostAsync(Admin + "Create", form);
        }

        [Fact]
        public async Task ConfigurePageShowsTheTrialAndSavesSettings()
        {
            var plugins = await _host.GetAsync("/Admin/Plugin/List");
            Assert.Contains("Admin/StickerManagerSettings/Configure", plugins);
            var menu = await _host.GetAsync("/Admin");
            Assert.Contains("/Admin/StickerManagerAdmin/List", menu);

            var page = await _host.GetAsync("/Admin/StickerManagerSettings/Configure");
            Assert.Contains("The serial number is not valid for this store.", page);
            Assert.Contains("<option selected=\"selected\" value=\"header_menu_before\">", page);

            page = await _host.PostAsync("/Admin/StickerManagerSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "false", ["TopMenuWidgetZone"] = "header_menu_before", ["PageSize"] = "8",
                ["PageSizeOptions"] = "8, 16", ["AllowCustomersToSelectPageSize"] = "true"
            });
            Assert.Contains("The plugin settings were saved.", page);
            Assert.Equal("8", _host.Setting("stickermanagersettings.pagesize"));
            Assert.DoesNotContain("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames"));
        }

        [Fact]
        public async Task StickersAreCreatedListedEditedAndDeletedAtMostFiveUnregistered()
        {
            for (var i = 1; i <= 5; i++)
                await CreateStickerAsync("sticker" + i);
            var refused = await CreateStickerAsync("sticker6");
            Assert.Contains(MelveVo.Plugin.Misc.StickerManager.Logger.TestDataPlugin.INFO_LIMITED_DATA, refused);
            Assert.Equal(5, _host.All<StickerRecord>().Count);

            var list = await _host.PostAsync(Admin + "List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" });
            Assert.Contains("\"systemName\":\"sticker5\"", list);
            Assert.Contains("\"recordsTotal\":5", list);

            var sticker = _host.All<StickerRecord>().First(s => s.SystemName == "sticker1");
            Assert.Contains("value=\"sticker1\"", await _host.GetAsync(Admin + "Edit/" + sticker.Id));
            await _host.PostAsync(Admin + "Edit", new Dictionary<string, string>
            {
                ["Id"] = sticker.Id.ToString(), ["SystemName"] = "renamed", ["Name"] = "Renamed", ["Published"] = "true", ["save"] = ""
            });
            Assert.Equal("renamed", _host.All<StickerRecord>().Single(s => s.Id == sticker.Id).SystemName);

            await _host.PostAsync(Admin + "Delete", new Dictionary<string, string> { ["id"] = sticker.Id.ToString() });
            Assert.True(_host.All<StickerRecord>().Single(s => s.Id == sticker.Id).Deleted);
            Assert.DoesNotContain("\"systemName\":\"renamed\"", await _host.PostAsync(Admin + "List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" }));
        }

        [Fact]
        public async Task StickerShowsOverTheProductsItIsMappedTo()
        {
            await CreateStickerAsync("sale", ("TextMessage", "SALE"), ("FontSize", "14"));
            var sticker = _host.All<StickerRecord>().Single();
            var notebook = _host.All<Product>().Single(p => p.Name == "Notebook 14");
            await _host.PostAsync(Admin + "ProductAddPopup", new Dictionary<string, string>
            {
                ["stickerId"] = sticker.Id.ToString(), ["SelectedProductIds"] = notebook.Id.ToString(), ["save"] = ""
            });

            var home = await _host.GetAsync("/");
            var box = home[home.IndexOf($"data-productid=\"{notebook.Id}\"")..];
            Assert.Contains("<div class=\"zendatra_stbl_topleft\"><div class=\"zendatra_stkr\"><div><div class=\"zendatra_containerpic\"><div style=\"font-size:14px;\">SALE</div>", box);
            Assert.Single(home.Split("zendatra_stbl_topleft")[1..]);
            Assert.Contains("SALE", await _host.GetAsync("/notebook-14"));
            Assert.DoesNotContain("SALE", await _host.GetAsync("/summer-novel"));
        }

        [Fact]
        public async Task InstallCreatesTablesSettingsAndResourcesAndUninstallDropsThem()
        {
            Assert.Equal("303", _host.Setting("stickermanagersettings.version"));
            Assert.Contains("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Admin.MelveVo.StickerManager.StickerRecord.Fields.Name");
            Assert.Contains("FXNStickers", Tables());
            Assert.Empty(_host.All<StickerRecord>());

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.StickerManager" });

            Assert.Null(_host.Setting("stickermanagersettings.version"));
            Assert.DoesNotContain("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName.Contains("StickerManager."));
            Assert.DoesNotContain(Tables(), t => t.StartsWith("FXNSticker"));

            await _host.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.StickerManager" });
            Assert.Contains("FXNStickerCondition", Tables());
        }
    }
}
