/*
 * Drives the social widget plugin end to end through a ShopHost test site: admin forms are posted
 * as URL-encoded HTTP requests, and the stored records and settings are read back through the
 * host's services. Every test gets its own host, which Dispose releases. Records,
 * SaveSettingsAsync and CreateAsync are shared helpers; the tests check install and uninstall, the
 * version update on restart, the admin menu and grid, create/edit/delete with its validation and
 * record cap, the rendered public widget and Open Graph tags, per-store settings and the debug
 * log.
 */
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using MelveVo.Plugin.Misc.SocialWidget.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Stores;

namespace Plugins.Tests
{
    /// <summary>Part 002: social widgets, their admin screens, the public widget and the settings.</summary>
    public class SocialWidgetTests : IDisposable
    {
        /// <summary>
        /// Admin settings URL, used both to post the settings form and to check that a plain GET of
        /// the page fails.
        /// </summary>
        private const string Settings = "/Admin/SocialWidgetSettings/Configure";
        /// <summary>
        /// A new host for each test instance, so no test sees another test's records or settings.
        /// </summary>
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Reads every social widget record through the host's service provider, so the tests see
        /// what is stored rather than what the admin pages show.
        /// </summary>
        private List<SocialWidgetRec> Records() =>
            _host.Use(s => s.GetRequiredService<ISocialWidgetService>().GetAllSocialWidgetRecs().ToList());

        /// <summary>The settings form; its view name is blanked, so the page fails after the settings are saved.</summary>
        private async Task SaveSettingsAsync(HttpClient client = null, params (string Key, string Value)[] values)
        {
            // Default form that enables the plugin, Open Graph tags, Facebook and Twitter; the
            // appId and Twitter id appear later in the rendered SDK URL and in the "via=" share
            // parameter.
            var form = new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["EnableOpenGraphMetaTags"] = "true", ["Facebook_Enable"] = "true", ["Facebook_appId"] = "4711",
                ["Twitter_Enable"] = "true", ["Twitter_Id"] = "shop"
            };
            // Extra pairs replace defaults with the same key or add new fields, so callers can
            // override Twitter_Id or add flags such as showDebugInfo.
            foreach (var (key, value) in values)
                form[key] = value;
            // Posting with the caller's client keeps its cookies, such as a chosen store scope;
            // the response is not checked, because this page fails after the settings are saved.
            await (client ?? _host.CreateClient()).PostAsync(Settings, new FormUrlEncodedContent(form));
        }

        private Task<string> CreateAsync(params (string Key, string Value)[] values)
        {
            // A list rather than a dictionary, so CheckedSocialButtons and SelectedStoreIds can be
            // sent several times; WidgetFile, Published and save are always sent.
            var form = new List<KeyValuePair<string, string>>
            {
                new("WidgetFile", "Widget.cshtml"), new("Published", "true"), new("save", "")
            };
            form.AddRange(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));
            // Returns the page body whatever the status, so callers can look for validation
            // messages on a refused create.
            return _host.CreateClient().PostAsync("/Admin/SocialWidgetAdmin/Create", new FormUrlEncodedContent(form))
                .ContinueWith(t => t.Result.Content.ReadAsStringAsync()).Unwrap();
        }

        [Fact]
        public async Task InstallCreatesTheTableWithTwoRecordsAndUninstallDropsIt()
        {
            // Right after install the stored version is 201, the plugin is among the active
            // widgets, and its menu resource exists.
            Assert.Equal("201", _host.Setting("socialwidgetsettings.version"));
            Assert.Contains("MelveVo.Plugin.Misc.SocialWidget", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Nav.SocialWidgetConfig");
            // Install seeds exactly two records, Twitter first and Facebook second, in the order
            // GetAllSocialWidgetRecs returns them.
            Assert.Equal(new[] { "tw_twitter/page", "fb_facebook/page" }, Records().Select(r => r.SocialSetting));

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "MelveVo.Plugin.Misc.SocialWidget" });

            // Uninstall removes the settings and the plugin's entry in the active widget list; "??
            // \"\"" keeps the check working if that setting is gone entirely.
            Assert.Null(_host.Setting("socialwidgetsettings.enabled"));
            Assert.DoesNotContain("SocialWidget", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            // With the table dropped, reading the records throws.
            Assert.ThrowsAny<Exception>(() => Records());
        }

        [Fact]
        public async Task StartupTaskUpdatesAnOlderVersion()
        {
            // Sets the stored version back to 200 by writing the Setting row straight through the
            // repository, so no plugin code reacts to the change.
            _host.Use(s =>
            {
                var settings = s.GetRequiredService<Nop.Services.Configuration.ISettingService>();
                var version = settings.GetSetting("socialwidgetsettings.version");
                version.Value = "200";
                s.GetRequiredService<Nop.Core.Data.IRepository<Nop.Core.Domain.Configuration.Setting>>().Update(version);
                return 0;
            });
            // The first host has to be released before a second host opens the same data file.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            // One request is enough to start the restarted site; afterwards its startup task has
            // raised the version to 201.
            await restarted.GetAsync("/");

            Assert.Equal("201", restarted.Setting("socialwidgetsettings.version"));
        }

        [Fact]
        public async Task MenuAndPluginListLeadToTheScreens()
        {
            // The dashboard menu links to both the list and the settings screen, and the plugin
            // list's Configure link goes to the settings screen.
            var dashboard = await _host.GetAsync("/Admin");
            Assert.Contains("href=\"/Admin/SocialWidgetAdmin/List\">Social widget</a>", dashboard);
            Assert.Contains("href=\"/Admin/SocialWidgetSettings/Configure\">Settings</a>", dashboard);
            Assert.Contains("/Admin/SocialWidgetSettings/Configure\">Configure</a>", await _host.GetAsync("/Admin/Plugin/List"));
        }

        [Fact]
        public async Task ListPageAndGridData()
        {
            Assert.Contains("<h1>Social widgets</h1>", await _host.GetAsync("/Admin/SocialWidgetAdmin/List"));

            // With page 1 and page size 1, the grid reports a total of 2 but returns only the
            // first seeded record (Twitter); Facebook is on the next page.
            var grid = await _host.PostAsync("/Admin/SocialWidgetAdmin/List", new Dictionary<string, string> { ["Page"] = "1", ["PageSize"] = "1" });

            Assert.Contains("\"total\":2", grid);
            Assert.Contains("\"adminComment\":\"Twitter social meta tags\"", grid);
            Assert.DoesNotContain("Facebook social meta tags", grid);
        }

        [Fact]
        public async Task CreateEditAndDeleteARecord()
        {
            // The zone drop-down on the create page lists home_page_top.
            Assert.Contains("<option value=\"home_page_top\">home_page_top</option>", await _host.GetAsync("/Admin/SocialWidgetAdmin/Create"));
            // The two checked buttons are stored joined by "&" in the order they were posted, and
            // selecting store 1 sets LimitedToStores.
            await CreateAsync(("Widget", "home_page_top"), ("CheckedSocialButtons", "fb_facebook/video"), ("CheckedSocialButtons", "tw_twitter/photo"),
                ("SelectedStoreIds", "1"));
            // Assumes the new record is the first one GetAllSocialWidgetRecs returns, ahead of the
            // two seeded ones.
            var created = Records().First();
            Assert.Equal("fb_facebook/video&tw_twitter/photo", created.SocialSetting);
            Assert.True(created.LimitedToStores);

            var edit = await _host.GetAsync($"/Admin/SocialWidgetAdmin/Edit/{created.Id}");
            Assert.Contains("value=\"tw_twitter/photo\" checked=\"checked\"", edit);
            // This edit sends no SelectedStoreIds, which clears LimitedToStores; the single
            // checked button replaces the earlier pair.
            await _host.PostAsync("/Admin/SocialWidgetAdmin/Edit", new Dictionary<string, string>
            {
                ["Id"] = created.Id.ToString(), ["Widget"] = "orderdetails_page_bottom", ["WidgetFile"] = "Widget.cshtml", ["CheckedSocialButtons"] = "fb_like/other", ["save"] = ""
            });
            var edited = Records().First();
            Assert.Equal(("orderdetails_page_bottom", "fb_like/other", false), (edited.Widget, edited.SocialSetting, edited.LimitedToStores));
            // An empty zone is refused: the form comes back with the message and the posted
            // WidgetFile, and the stored WidgetFile stays "Widget.cshtml".
            var refused = await _host.PostAsync("/Admin/SocialWidgetAdmin/Edit", new Dictionary<string, string>
            {
                ["Id"] = created.Id.ToString(), ["Widget"] = "", ["WidgetFile"] = "Other.cshtml", ["save"] = ""
            });
            Assert.Contains("Choose a widget zone.", refused);
            Assert.Contains("value=\"Other.cshtml\"", refused);
            Assert.Equal("Widget.cshtml", Records().First().WidgetFile);

            // Deleting brings the count back to the two seeded records, and each admin action
            // writes one activity log entry, in order add, edit, delete.
            await _host.PostAsync($"/Admin/SocialWidgetAdmin/Delete/{created.Id}", new Dictionary<string, string>());
            Assert.Equal(2, Records().Count);
            Assert.Equal(new[] { "AddNewSocialWidget", "EditSocialWidget", "DeleteSocialWidget" }, _host.All<ActivityLog>().Select(a => a.SystemKeyword));
        }

        [Fact]
        public async Task CreateRefusesAnEmptyZoneAndTheTwentySixthRecordWhileUnregistered()
        {
            // A create with an empty zone is refused and saves nothing, yet its checked button
            // comes back still checked.
            var refusedZone = await CreateAsync(("Widget", ""), ("CheckedSocialButtons", "pk_pocket/page"));
            Assert.Contains("Choose a widget zone.", refusedZone);
            Assert.Contains("value=\"pk_pocket/page\" checked=\"checked\"", refusedZone);

            // Inserts 23 records through the service, bypassing the admin limit: 2 seeded + 23 =
            // 25 records.
            _host.Use(s =>
            {
                var service = s.GetRequiredService<ISocialWidgetService>();
                for (var i = 0; i < 23; i++)
                    service.InsertSocialWidgetRec(new SocialWidgetRec { Widget = "home_page_top", WidgetFile = "Widget.cshtml" });
                return 0;
            });

            // The 26th create through the admin form is refused with the trial message, and the
            // count stays at 25.
            var refused = await CreateAsync(("Widget", "home_page_top"));

            Assert.Contains("The trial version keeps at most 25 social widgets.", refused);
            Assert.Equal(25, Records().Count);
        }

        [Fact]
        public async Task PublicWidgetRendersButtonsScriptsAndOpenGraphTags()
        {
            // A second store, so the third record can be limited to a store that the default
            // client does not browse.
            _host.Insert(new Store { Name = "Second store", Url = "http://second/", DisplayOrder = 2 });
            await CreateAsync(("Widget", "home_page_top"), ("CheckedSocialButtons", "fb_facebook/video"), ("CheckedSocialButtons", "tw_twitter/photo"));
            await CreateAsync(("Widget", "home_page_top"), ("CheckedSocialButtons", "yt_youtube/page"), ("CheckedSocialButtons", "pk_pocket/page"),
                ("CheckedSocialButtons", "em_email/page"));
            await CreateAsync(("Widget", "home_page_top"), ("CheckedSocialButtons", "fb_like/other"),
                ("SelectedStoreIds", _host.All<Store>().Single(s => s.Name == "Second store").Id.ToString()));
            // The records exist but nothing renders until the settings form is saved, which
            // enables the plugin.
            Assert.DoesNotContain("social-buttons", await _host.GetAsync("/"));

            await SaveSettingsAsync();

            var home = await _host.GetAsync("/");
            Assert.Contains("class=\"social-button fb_facebook/video\" href=\"https://www.facebook.com/sharer/sharer.php", home);
            Assert.Contains("via=shop\">Twitter</a>", home);
            // The record limited to the second store does not render on the default store's home
            // page.
            Assert.DoesNotContain("fb_like/other", home);
            Assert.Contains("class=\"social-button yt_youtube/page\"", home);
            Assert.Contains("class=\"social-button pk_pocket/page\" href=\"https://getpocket.com/save?url=", home);
            Assert.Contains("class=\"social-button em_email/page\" href=\"mailto:?body=", home);
            // The Facebook SDK URL carries the posted appId, and the Twitter widgets script is
            // included.
            Assert.Contains("sdk.js#xfbml=1&version=v19.0&appId=4711", home);
            Assert.Contains("platform.twitter.com/widgets.js", home);
            // The home page carries no og:title; the category page below does, built from the
            // category's name, description and picture id.
            Assert.DoesNotContain("og:title", home);

            var category = await _host.GetAsync("/computers");
            Assert.Equal("Computers", ShopHost.Meta(category, "og:title"));
            Assert.Equal("Desktops and notebooks", ShopHost.Meta(category, "og:description"));
            Assert.EndsWith($"/images/{_host.All<Category>().Single(c => c.Name == "Computers").PictureId}", ShopHost.Meta(category, "og:image"));
            // A second page gets its own og:description.
            Assert.Equal("Computers and phones", ShopHost.Meta(await _host.GetAsync("/apple"), "og:description"));
        }

        [Fact]
        public async Task SettingsAreSavedPerStoreThoughThePageHasNoViewName()
        {
            _host.Insert(new Store { Name = "Second store", Url = "http://second/", DisplayOrder = 2 });
            // The same client sets the store scope and then posts the settings, so the scope
            // cookie applies to the save.
            var second = _host.All<Store>().Single(s => s.Name == "Second store");
            var client = _host.CreateClient();
            await _host.PostAsync("/Admin/Setting/ChangeStoreScopeConfiguration", new Dictionary<string, string> { ["storeId"] = second.Id.ToString() }, client);

            // Only Twitter_Id is marked to override for the store; the serial number is sent with
            // spaces around it.
            await SaveSettingsAsync(client, ("Twitter_Id", "second"), ("Twitter_Id_OverrideForStore", "true"), ("SerialNumber", " key "));

            // Under the second store only the overridden Twitter_Id is stored, Enabled is not, and
            // the serial number is stored trimmed at the default scope.
            Assert.Equal("second", _host.Setting("socialwidgetsettings.twitter_id", second.Id));
            Assert.Null(_host.Setting("socialwidgetsettings.enabled", second.Id));
            Assert.Equal("key", _host.Setting("socialwidgetsettings.serialnumber"));
            // A fresh client without store scope gets no success status from the settings page.
            Assert.False((await _host.CreateClient().GetAsync(Settings)).IsSuccessStatusCode);
        }

        [Fact]
        public async Task DebugLogIsWrittenAndCleared()
        {
            // Log file inside the plugin's folder under the test output directory; it is deleted
            // first so that only this test's output is checked.
            var log = Path.Combine(AppContext.BaseDirectory, "Plugins/MelveVo.Plugin.Misc.SocialWidget/MelveVo.Plugin.Misc.SocialWidget.log");
            File.Delete(log);
            // With showDebugInfo on, one home page request writes the zone invocation line to the
            // log.
            await SaveSettingsAsync(null, ("showDebugInfo", "true"));
            await _host.GetAsync("/");
            Assert.Contains("Invoking widget zone: head_html_tag", File.ReadAllText(log));

            // Turns off redirect following so the test sees the 302 from ClearLogFile itself and
            // not the page it points to.
            var client = _host.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var cleared = await client.GetAsync("/Admin/SocialWidgetSettings/ClearLogFile");

            Assert.Equal(System.Net.HttpStatusCode.Redirect, cleared.StatusCode);
            Assert.False(File.Exists(log));
        }
    }
}
