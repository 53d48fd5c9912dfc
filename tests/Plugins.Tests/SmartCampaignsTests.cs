using System.Net;
using System.Net.Http.Headers;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;

namespace Plugins.Tests
{
    /// <summary>Part 004: smart campaigns — install, settings, unsubscribers, redirects, the unsubscribe link, the event and scheduled e-mails.</summary>
    public class SmartCampaignsTests : IDisposable
    {
        private const string Configure = "/Admin/SmartCampaignSettings/Configure";
        private const string Unsubscribers = "/Admin/SmartCampaignUnsubscriberAdmin";
        private const string Redirects = "/Admin/SmartCampaignEmailRedirectAdmin";
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        private static Dictionary<string, string> Form(params (string Key, string Value)[] values) => values.ToDictionary(v => v.Key, v => v.Value);

        [Fact]
        public async Task InstallCreatesTablesTaskSettingsAndResourcesAndUninstallRemovesThem()
        {
            Assert.Empty(_host.All<SmartCampaign>());
            Assert.Equal("323", _host.Setting("smartcampaignsettings.version"));
            Assert.Contains(_host.All<ScheduleTask>(), t => t.Type == "MelveVo.Plugin.Misc.SmartCampaigns.SmartCampaignTask" && t.Seconds == 900);
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "SmartCampaigns.Menu");

            await _host.PostAsync("/Admin/Plugin/Uninstall", Form(("systemName", "MelveVoSmartCampaigns")));

            Assert.Null(_host.Setting("smartcampaignsettings.version"));
            Assert.DoesNotContain(_host.All<ScheduleTask>(), t => t.Type.Contains("SmartCampaign"));
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName == "SmartCampaigns.Menu");
        }

        [Fact]
        public async Task ConfigurePageShowsTheTrialAndSavesTheSettings()
        {
            var page = await _host.GetAsync(Configure);
            Assert.Contains("Unregistered", page);
            Assert.Contains("runs in trial mode", page);

            page = await _host.PostAsync(Configure, Form(("ProductPictureSize", "120"), ("LimitOfMessagas", "7"), ("showDebugInfo", "true"), ("SerialNumber", "")));

            Assert.Contains("class=\"alert alert-success\"", page);
            Assert.Equal("120", _host.Setting("smartcampaignsettings.productpicturesize"));
            Assert.Equal("True", _host.Setting("smartcampaignsettings.showdebuginfo"));
        }

        [Fact]
        public async Task TrialRenewalIsRefusedAndTheDebugLogKeepsItUntilCleared()
        {
            await _host.PostAsync(Configure, Form(("showDebugInfo", "true")));

            var page = await _host.GetAsync("/Admin/SmartCampaignSettings/ExtendTrial");
            Assert.Contains("The trial period could not be extended", page);

            var client = _host.CreateClient();
            var log = await client.GetAsync("/Admin/SmartCampaignSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
            Assert.Contains("trial renewal: no licence server", await log.Content.ReadAsStringAsync());

            await _host.GetAsync("/Admin/SmartCampaignSettings/ClearLogFile");
            log = await client.GetAsync("/Admin/SmartCampaignSettings/GetLogFile");
            Assert.Equal("text/html", log.Content.Headers.ContentType?.MediaType);
        }

        [Fact]
        public async Task TheTrialWarningAndTheMenuLeadToThePartsScreens()
        {
            var warnings = await _host.GetAsync("/Admin/Common/Warnings");
            Assert.Contains("MelveVoSmartCampaigns:", warnings);

            var home = await _host.GetAsync("/Admin");
            foreach (var url in new[] { Configure, Unsubscribers + "/List", Redirects + "/List" })
            {
                Assert.Contains($"href=\"{url}\"", home);
                await _host.GetAsync(url);
            }
        }
    
        private async Task<HttpResponseMessage> ImportAsync(string controller, string csv)
        {
            var content = new MultipartFormDataContent();
            var file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(csv));
            file.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            content.Add(file, "importcsvfile", "import.csv");
            return await _host.CreateClient().PostAsync(controller + "/ImportCsv", content);
        }

        private Task<string> GridAsync(string controller, params (string Key, string Value)[] filters) =>
            _host.PostAsync(controller + "/List", Form([("Page", "1"), ("PageSize", "50"), .. filters]));

        [Fact]
        public async Task UnsubscribersAreListedFilteredEditedImportedExportedAndCleared()
        {
            await _host.PostAsync(Unsubscribers + "/UnsubscriberInsert", Form(("StoreId", "0"), ("Email", "first@example.com")));
            await _host.PostAsync(Unsubscribers + "/UnsubscriberInsert", Form(("StoreId", "0"), ("Email", "first@example.com")));
            (await ImportAsync(Unsubscribers, "second@example.com,1\nsecond@example.com,1\nfirst@example.com\n")).EnsureSuccessStatusCode();

            Assert.Equal(2, _host.All<SmartCampaignUnsubscriber>().Count);
            Assert.Contains("second@example.com", await GridAsync(Unsubscribers, ("SearchStoreId", "1")));
            Assert.DoesNotContain("first@example.com", await GridAsync(Unsubscribers, ("SearchEmail", "second")));

            var first = _host.All<SmartCampaignUnsubscriber>().Single(u => u.Email == "first@example.com");
            await _host.PostAsync(Unsubscribers + "/UnsubscriberUpdate", Form(("Id", first.Id.ToString()), ("Email", "renamed@example.com")));
            var csv = await _host.PostAsync(Unsubscribers + "/List", Form(("exporttocsv", "")));
            Assert.Contains("renamed@example.com,0", csv);
            Assert.Contains("second@example.com,1", csv);

            await _host.PostAsync(Unsubscribers + "/UnsubscriberDelete", Form(("id", first.Id.ToString())));
            Assert.Single(_host.All<SmartCampaignUnsubscriber>());
            await _host.PostAsync(Unsubscribers + "/List", Form(("clearall", "")));
            Assert.Empty(_host.All<SmartCampaignUnsubscriber>());
        }

        [Fact]
        public async Task RedirectsRefuseADuplicateOldAddressAndImportUpdatesByOldAddress()
        {
            Assert.Contains("\"result\":true", await _host.PostAsync(Redirects + "/EmailRedirectInsert", Form(("StoreId", "1"), ("OldEmail", "old@example.com"), ("NewEmail", "new@example.com"))));
            var duplicate = await _host.PostAsync(Redirects + "/EmailRedirectInsert", Form(("StoreId", "1"), ("OldEmail", "old@example.com"), ("NewEmail", "other@example.com")));
            Assert.Contains("A redirect for this old address already exists", duplicate);

            (await ImportAsync(Redirects, "old@example.com,newer@example.com,1\nmore@example.com,most@example.com\n")).EnsureSuccessStatusCode();
            var redirects = _host.All<SmartCampaignEmailRedirect>();
            Assert.Equal(2, redirects.Count);
            Assert.Equal("newer@example.com", redirects.Single(r => r.OldEmail == "old@example.com").NewEmail);
            Assert.Contains("most@example.com", await GridAsync(Redirects, ("SearchStoreId", "0")));

            var redirect = redirects.Single(r => r.OldEmail == "more@example.com");
            await _host.PostAsync(Redirects + "/EmailRedirectUpdate", Form(("Id", redirect.Id.ToString()), ("OldEmail", "more@example.com"), ("NewEmail", "moved@example.com")));
            Assert.Contains("more@example.com,moved@example.com,0", await _host.PostAsync(Redirects + "/List", Form(("exporttocsv", ""))));
            await _host.PostAsync(Redirects + "/EmailRedirectDelete", Form(("id", redirect.Id.ToString())));
            Assert.Single(_host.All<SmartCampaignEmailRedirect>());
            await _host.PostAsync(Redirects + "/List", Form(("clearall", "")));
            Assert.Empty(_host.All<SmartCampaignEmailRedirect>());
        }

        [Fact]
        public async Task UnsubscribeLinkAddsTheStoreUnsubscriberAndDropsTheNewsletterSubscription()
        {
            _host.Insert(new NewsLetterSubscription { Email = "reader@example.com", StoreId = 1, Active = true, NewsLetterSubscriptionGuid = Guid.NewGuid(), CreatedOnUtc = DateTime.UtcNow });

            var page = await _host.GetAsync("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("Reader@example.com"));

            Assert.Contains("You have been unsubscribed", page);
            Assert.Contains(_host.All<SmartCampaignUnsubscriber>(), u => u.Email == "reader@example.com" && u.StoreId == 1);
            Assert.Empty(_host.All<NewsLetterSubscription>());
            Assert.Contains("Wrong e-mail address.", await _host.GetAsync("/smartcampaignunsubscriber/unsubscribe/" + HexadecimalEncoding.ToHexString("not-an-address")));
        }
    }
}
