using MelveVo.Plugin.Misc.StickerManager.Domain;
using Microsoft.Data.Sqlite;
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
