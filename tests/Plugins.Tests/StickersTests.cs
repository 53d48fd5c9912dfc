/*
 * Integration tests drive the sticker plugin through a live shop host: admin screens, popups, ajax
 * endpoints and storefront pages are called over HTTP, and the database is checked through
 * IStickerService or repositories in a service scope. Each xUnit test gets its own ShopHost, which
 * is created with the class and disposed with it, so tests share no data. Most tests first create
 * a published sticker through the create screen, then look up its id by system name and post forms
 * that carry that id. Storefront checks cut the home page into product boxes to see which stickers
 * each product carries.
 */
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
        /// <summary>
        /// Configure screen of the plugin settings; several tests post here to switch the widget,
        /// page size or debug log.
        /// </summary>
        private const string Configure = "/Admin/StickersSettings/Configure";
        /// <summary>
        /// Prefix of every sticker admin action; action names are appended directly, so it keeps
        /// its trailing slash.
        /// </summary>
        private const string Admin = "/Admin/StickersAdmin/";
        private readonly ShopHost _host = new();

        /// <summary>
        /// Disposes the host created for this test instance; StartupTaskRaisesAnOlderVersion
        /// disposes it early and opens a second host on the same data file.
        /// </summary>
        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Resolves IStickerService inside a host scope and returns what the action computes, so
        /// the result must be materialised inside the action (as Stickers does with ToList).
        /// </summary>
        private T Service<T>(Func<IStickerService, T> action) => _host.Use(s => action(s.GetRequiredService<IStickerService>()));

        /// <summary>
        /// Reads the stored stickers with showHidden set, so unpublished ones are counted too.
        /// </summary>
        private List<StickerRecord> Stickers() => Service(s => s.GetAllStickerRecords(showHidden: true).ToList());

        /// <summary>
        /// Redirects are not followed, so tests can assert a Redirect status and its Location
        /// header directly.
        /// </summary>
        private HttpClient Client() => _host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        /// <summary>
        /// Turns key/value pairs into a url-encoded body; the same key may appear several times,
        /// which list posts like SelectedProductIds rely on.
        /// </summary>
        private static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
            new(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));

        /// <summary>
        /// Posts through a non-redirecting client, so the returned response is the action's own
        /// answer, not the page it redirects to.
        /// </summary>
        private async Task<HttpResponseMessage> PostAsync(string url, params (string Key, string Value)[] values) =>
            await Client().PostAsync(url, Form(values));

        /// <summary>Creates a published sticker through the create screen; returns the page the screen answers.</summary>
        private async Task<string> CreateAsync(string systemName, params (string Key, string Value)[] values)
        {
            // Uses the host's default client, which follows the redirect after a save, so a
            // refused create returns the create page with its error text. Extra values come after
            // SystemName, Published and save.
            var response = await _host.CreateClient().PostAsync(Admin + "Create",
                Form(new[] { ("SystemName", systemName), ("Published", "true"), ("save", "") }.Concat(values).ToArray()));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Single throws when no sticker or more than one sticker has this system name, so system
        /// names in a test must be unique.
        /// </summary>
        private int StickerId(string systemName) => Stickers().Single(s => s.SystemName == systemName).Id;

        /// <summary>
        /// Posts and reads the body as text; used for grids and ajax endpoints whose JSON is
        /// checked with Contains.
        /// </summary>
        private async Task<string> ReadAsync(string url, params (string Key, string Value)[] values) =>
            await (await PostAsync(url, values)).Content.ReadAsStringAsync();

        /// <summary>
        /// Finds the id of the one entity of this type matching the predicate; Single fails the
        /// test if the seeded data holds zero or several matches.
        /// </summary>
        private int EntityId<TEntity>(Func<TEntity, bool> predicate) where TEntity : Nop.Core.BaseEntity => _host.All<TEntity>().Single(predicate).Id;

        /// <summary>The product box of the home page that links to the product.</summary>
        private static string Box(string home, string seName) =>
            home.Split("class=\"product-item\"").Single(b => b.Contains($"href=\"/{seName}\""));

        /// <summary>
        /// Edits a product straight in the repository, bypassing the admin screens, for values the
        /// tests need set beforehand.
        /// </summary>
        private void UpdateProduct(string name, Action<Product> change) => _host.Use(s =>
        {
            var repository = s.GetRequiredService<Nop.Core.Data.IRepository<Product>>();
            var product = repository.Table.Single(p => p.Name == name);
            change(product);
            repository.Update(product);
            // The returned 0 carries no meaning; it only gives Use a result value.
            return 0;
        });

        /// <summary>
        /// Install state is checked, then uninstall must remove the version setting, the widget
        /// entry and the tables, and a fresh install must bring them back empty.
        /// </summary>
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
            // After uninstall the sticker query itself throws, which is how the dropped tables
            // show here.
            Assert.ThrowsAny<Exception>(() => Stickers());

            await _host.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.Stickers" });

            Assert.Empty(Stickers());
            // Reinstalling writes the same version value as the first install.
            Assert.Equal("204", _host.Setting("stickerssettings.version"));
        }

        [Fact]
        public async Task StartupTaskRaisesAnOlderVersion()
        {
            _host.Use(s =>
            {
                // The stored version is lowered in the settings table directly, so the next start
                // has to notice the older value.
                var repository = s.GetRequiredService<Nop.Core.Data.IRepository<Nop.Core.Domain.Configuration.Setting>>();
                var version = repository.Table.Single(setting => setting.Name == "stickerssettings.version");
                version.Value = "203";
                repository.Update(version);
                return 0;
            });
            // The first host is disposed before a second host is opened on its data file, so the
            // restart runs the plugin's startup work against the changed database.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            // A request to the home page makes sure the restarted host is fully running before its
            // settings are read.
            await restarted.GetAsync("/");

            Assert.Equal("204", restarted.Setting("stickerssettings.version"));
        }

        [Fact]
        public async Task MenuAndPluginListLeadToTheScreensAndConfigureSavesTheSettingsAndTheWidget()
        {
            Assert.Contains("/Admin/StickersAdmin/List", await _host.GetAsync("/Admin"));
            Assert.Contains("/Admin/StickersSettings/Configure", await _host.GetAsync("/Admin/Plugin/List"));
            // Without a serial number the settings page shows the unregistered notice.
            var page = await _host.GetAsync(Configure);
            Assert.Contains("The plugin is not registered", page);

            // Enabled false must take the plugin out of the active widgets; the serial number is
            // posted with spaces around it to check that it is stored trimmed.
            await PostAsync(Configure, ("Enabled", "false"), ("PageSize", "8"), ("PageSizeOptions", "8, 16"), ("SerialNumber", " ABC "), ("save", ""));

            Assert.Equal("8", _host.Setting("stickerssettings.pagesize"));
            Assert.Equal("ABC", _host.Setting("stickerssettings.serialnumber"));
            Assert.DoesNotContain("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            // A serial number that is stored still leaves the page reporting the plugin as not
            // registered.
            Assert.Contains("<span id=\"registered\">False</span>", await _host.GetAsync(Configure));

            // Enabling again must put the plugin back into the active widget list.
            await PostAsync(Configure, ("Enabled", "true"), ("PageSize", "8"), ("save", ""));

            Assert.Contains("Misc.Stickers", _host.Setting("widgetsettings.activewidgetsystemnames"));
        }

        [Fact]
        public async Task SampleDataCreatesFourStickersWithPicturesAndTheDebugLogIsDownloadedAndCleared()
        {
            // Sample data creation answers with a redirect; the client does not follow it, so the
            // status is checked as is.
            var response = await Client().GetAsync("/Admin/StickersSettings/CreateSampleData");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var stickers = Stickers();
            Assert.Equal(new[] { "Choose_best_quality", "New", "Sale", "The_best_news" }, stickers.Select(s => s.SystemName).OrderBy(n => n));
            Assert.All(stickers, s => Assert.True(s.PictureId > 0));
            // Each sample sticker must have a picture and at least one mapped product within the
            // first ten.
            Assert.All(stickers, s => Assert.NotEmpty(Service(x => x.GetStickerProductsByStickerId(s.Id, 0, 10))));

            // Debug info is switched on, then one home page render must write widget zone names
            // such as productbox_addinfo_before to the log.
            await PostAsync(Configure, ("Enabled", "true"), ("showDebugInfo", "true"), ("PageSize", "4"), ("save", ""));
            await _host.GetAsync("/");
            var log = await Client().GetAsync("/Admin/StickersSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType?.MediaType);
            Assert.Contains("productbox_addinfo_before", await log.Content.ReadAsStringAsync());

            // Once the log is cleared there is nothing to download, and GetLogFile redirects back
            // to the settings screen instead of returning text.
            await Client().GetAsync("/Admin/StickersSettings/ClearLogFile");
            var cleared = await Client().GetAsync("/Admin/StickersSettings/GetLogFile");
            Assert.Equal(HttpStatusCode.Redirect, cleared.StatusCode);
            Assert.EndsWith(Configure, cleared.Headers.Location?.OriginalString);
        }

        [Fact]
        public async Task StickersAreListedCreatedEditedAndDeletedAndTheTrialStopsAtFive()
        {
            // Unregistered, the trial allows five stickers; the sixth create is refused with a
            // message and nothing is stored.
            Assert.Contains("The plugin is not registered", await _host.GetAsync(Admin + "List"));
            for (var i = 1; i <= 5; i++)
                await CreateAsync("Sticker" + i, ("TextMessage", "Text " + i));

            var refused = await CreateAsync("Sticker6");
            Assert.Contains("The unregistered version holds at most 5 stickers.", refused);
            Assert.Equal(5, Stickers().Count);
            // The grid is asked for two rows of five; recordsTotal still reports all five, and the
            // first page must include Sticker5.
            var grid = await (await PostAsync(Admin + "List", ("start", "0"), ("length", "2"))).Content.ReadAsStringAsync();
            Assert.Contains("\"recordsTotal\":5", grid);
            Assert.Contains("\"systemName\":\"Sticker5\"", grid);

            var id = StickerId("Sticker1");
            Assert.Contains("Sticker1", await _host.GetAsync(Admin + "Edit/" + id));
            // FontSize is posted as zero; the assertion below expects it stored as 12.
            await PostAsync(Admin + "Edit", ("Id", id.ToString()), ("SystemName", "Renamed"), ("TextMessage", "New text"), ("FontSize", "0"), ("save", ""));
            var edited = Stickers().Single(s => s.Id == id);
            Assert.Equal(("Renamed", "New text", 12), (edited.SystemName, edited.TextMessage, edited.FontSize));

            await PostAsync(Admin + "Delete/" + id);
            // Delete marks the sticker as Deleted instead of removing the row, and the list grid
            // no longer shows it.
            Assert.True(Service(s => s.GetStickerRecordById(id)).Deleted);
            Assert.DoesNotContain("Renamed", await (await PostAsync(Admin + "List", ("start", "0"), ("length", "10"))).Content.ReadAsStringAsync());
            // A deleted sticker no longer counts towards the five-sticker limit, so a sixth create
            // goes through.
            Assert.DoesNotContain("at most 5", await CreateAsync("Sticker6"));
        }
        [Fact]
        public async Task ProductsAreAddedThroughThePopupAndDeletedAndTheTrialStopsAtSixProducts()
        {
            await CreateAsync("Mapped");
            var id = StickerId("Mapped").ToString();
            // The popup page carries the products grid; its list action filters by a name
            // fragment, so Note finds Notebook 14 but not Summer Novel.
            Assert.Contains("products-grid", await _host.GetAsync(Admin + "ProductAddPopup?stickerId=" + id));
            var found = await ReadAsync(Admin + "ProductAddPopupList", ("SearchProductName", "Note"), ("start", "0"), ("length", "10"));
            Assert.Contains("Notebook 14", found);
            Assert.DoesNotContain("Summer Novel", found);
            for (var i = 1; i <= 6; i++)
                _host.Insert(new Product { Name = "Extra " + i, Price = i, Published = true });
            // Six extra products make sure more products exist than the trial allows to map.
            var ids = _host.All<Product>().Select(p => ("SelectedProductIds", p.Id.ToString())).ToList();

            // Every product id is posted, with the first one repeated; the sticker must end up
            // with the first six distinct ids in posted order and the popup answers with its done
            // script.
            var popup = await ReadAsync(Admin + "ProductAddPopup?stickerId=" + id, ids.Append(("SelectedProductIds", ids[0].Item2)).Append(("save", "")).ToArray());

            Assert.Contains("stickerPopupDone", popup);
            var mapped = Service(s => s.GetStickerProductsByStickerId(int.Parse(id), 0, 100)).ToList();
            Assert.Equal(ids.Take(6).Select(i => int.Parse(i.Item2)), mapped.Select(m => m.ProductId));
            // This grid takes Page and PageSize instead of start and length.
            var grid = await ReadAsync(Admin + "ProductList", ("Page", "1"), ("PageSize", "10"), ("StickerId", id));
            Assert.Contains("\"productName\":\"Notebook 14\"", grid);

            // ProductDelete is a GET with the mapping id, not the product id; one of the six
            // mappings goes, leaving five.
            await Client().GetAsync(Admin + "ProductDelete?id=" + mapped[0].Id);
            Assert.Equal(5, Service(s => s.GetStickerProductsByStickerId(int.Parse(id), 0, 100)).Count);
        }

        [Fact]
        public async Task CategoriesAndManufacturersAreMappedOnceListedAndDeleted()
        {
            await CreateAsync("Mapped");
            var id = StickerId("Mapped").ToString();
            var books = EntityId<Category>(c => c.Name == "Books").ToString();
            var hp = EntityId<Manufacturer>(m => m.Name == "HP").ToString();

            // The same category is posted twice; only one mapping may be stored.
            await PostAsync(Admin + "CategoryInsert", ("StickerId", id), ("CategoryId", books));
            await PostAsync(Admin + "CategoryInsert", ("StickerId", id), ("CategoryId", books));
            await PostAsync(Admin + "ManufacturerInsert", ("StickerId", id), ("ManufacturerId", hp));

            var categories = Service(s => s.GetStickerCategoriesByStickerId(int.Parse(id)));
            Assert.Single(categories);
            Assert.Contains("\"category\":\"Books\"", await ReadAsync(Admin + "CategoryList", ("StickerId", id), ("start", "0"), ("length", "10")));
            Assert.Contains("\"manufacturer\":\"HP\"", await ReadAsync(Admin + "ManufacturerList", ("StickerId", id), ("start", "0"), ("length", "10")));

            // Deletes take the mapping ids read from the service, not the category or manufacturer
            // ids.
            await PostAsync(Admin + "CategoryDelete", ("id", categories[0].Id.ToString()));
            await PostAsync(Admin + "ManufacturerDelete", ("id", Service(s => s.GetStickerManufacturersByStickerId(int.Parse(id)))[0].Id.ToString()));
            Assert.Empty(Service(s => s.GetStickerCategoriesByStickerId(int.Parse(id))));
            Assert.Empty(Service(s => s.GetStickerManufacturersByStickerId(int.Parse(id))));
        }

        [Fact]
        public async Task ConditionsAreEditedInThePopupWithPropertiesAndOperatorsAnsweredByAjax()
        {
            await CreateAsync("Conditional");
            var id = StickerId("Conditional").ToString();
            // Id zero opens the popup for a new condition on this sticker.
            Assert.Contains("ConditionTypeId", await _host.GetAsync(Admin + "ConditionEditPopup?stickerConditionId=0&stickerId=" + id));
            // Properties and operators are loaded by ajax: the type selects the properties, and
            // the type and property select the operators.
            Assert.Contains("{\"id\":3,\"name\":\"Price\"}", await ReadAsync(Admin + "GetConditionProperties", ("conditionTypeId", "1")));
            var operators = await ReadAsync(Admin + "GetConditionOperators", ("conditionTypeId", "1"), ("conditionPropertyId", "3"));
            Assert.Contains("{\"id\":2,\"name\":\"Less Than\"}", operators);
            // The operator answer also carries the select markup for ConditionOperatorId,
            // JSON-encoded so its quotes show as escapes.
            Assert.Contains("name=\\u0022ConditionOperatorId\\u0022", operators);

            // A condition without a property is refused with a validation message and nothing is
            // saved.
            var refused = await ReadAsync(Admin + "ConditionEditPopup", ("StickerId", id), ("Id", "0"), ("ConditionGroupId", "1"), ("ConditionTypeId", "1"), ("save", ""));
            Assert.Contains("Select the condition property.", refused);
            Assert.Empty(Service(s => s.GetStickerConditionsByStickerId(int.Parse(id))));

            // A full condition stores the property, operator and value id as posted.
            await PostAsync(Admin + "ConditionEditPopup", ("StickerId", id), ("Id", "0"), ("ConditionGroupId", "1"), ("ConditionTypeId", "1"),
                ("ConditionPropertyId", "3"), ("ConditionOperatorId", "2"), ("ConditionValueId", "100"), ("save", ""));
            var condition = Assert.Single(Service(s => s.GetStickerConditionsByStickerId(int.Parse(id))));
            Assert.Equal((3, 2, 100), (condition.ConditionPropertyId, condition.ConditionOperatorId, condition.ConditionValueId));
            var grid = await ReadAsync(Admin + "StickerConditionList", ("StickerId", id), ("start", "0"), ("length", "10"));
            Assert.Contains("\"conditionProperty\":\"Price\"", grid);

            await PostAsync(Admin + "StickerConditionDelete", ("id", condition.Id.ToString()));
            Assert.Empty(Service(s => s.GetStickerConditionsByStickerId(int.Parse(id))));

            // This property is saved with a text ConditionValue instead of a value id, and the
            // edit popup must show that value as the selected option.
            await PostAsync(Admin + "ConditionEditPopup", ("StickerId", id), ("Id", "0"), ("ConditionGroupId", "1"), ("ConditionTypeId", "1"),
                ("ConditionPropertyId", "14"), ("ConditionOperatorId", "1"), ("ConditionValue", "false"), ("save", ""));
            var vendor = Assert.Single(Service(s => s.GetStickerConditionsByStickerId(int.Parse(id))));
            Assert.Contains("<option selected=\"selected\" value=\"false\">", await _host.GetAsync($"{Admin}ConditionEditPopup?stickerConditionId={vendor.Id}&stickerId={id}"));
        }

        [Fact]
        public async Task GalleryPicturesAreListedUsedAndDeletedInsideTheGalleryOnly()
        {
            await CreateAsync("Pictured");
            var id = StickerId("Pictured");
            // Gallery pictures live in the plugin's Content/pictures folder under the test output;
            // a copy of one picture gives a file that may be deleted.
            var gallery = Path.Combine(AppContext.BaseDirectory, "Plugins", "Misc.Stickers", "Content", "pictures");
            File.Copy(Path.Combine(gallery, "sale-red.png"), Path.Combine(gallery, "spare.png"), true);
            Assert.Contains("gallery-grid", await _host.GetAsync(Admin + "PictureGaleryPopup?stickerId=" + id));
            Assert.Contains("\"name\":\"sale-red.png\"", await ReadAsync(Admin + "PictureGaleryList", ("start", "0"), ("length", "10")));

            // Choosing a gallery file sets a picture on the sticker, seen as a PictureId above
            // zero.
            await Client().GetAsync($"{Admin}AddPictureFromGalery?stickerId={id}&pictureFileName=sale-red.png");
            Assert.True(Service(s => s.GetStickerRecordById(id)).PictureId > 0);

            await Client().GetAsync(Admin + "PictureGaleryDelete?pictureFileName=spare.png");
            // A file name that climbs out of the gallery folder must leave the plugin's own
            // plugin.json in place, while a plain gallery name is deleted.
            await Client().GetAsync(Admin + "PictureGaleryDelete?pictureFileName=../../plugin.json");
            Assert.False(File.Exists(Path.Combine(gallery, "spare.png")));
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Plugins", "Misc.Stickers", "plugin.json")));
        }

        [Fact]
        public async Task StickersTabOfTheAdminPagesListsAndAddsStickers()
        {
            await CreateAsync("Tabbed");
            var id = StickerId("Tabbed").ToString();
            var hp = EntityId<Manufacturer>(m => m.Name == "HP").ToString();
            _host.Use(s =>
            {
                //the page shows this part's tab only
                var settings = s.GetRequiredService<Nop.Services.Configuration.ISettingService>();
                // Saving WidgetSettings with only this plugin replaces the whole active widget
                // list.
                settings.SaveSetting(new Nop.Core.Domain.Cms.WidgetSettings { ActiveWidgetSystemNames = new List<string> { "Misc.Stickers" } });
                return 0;
            });
            _host.Use(s =>
            {
                var resources = s.GetRequiredService<Nop.Core.Data.IRepository<LocaleStringResource>>();
                // The tab caption follows the Admin.Header.AdminArea resource, so it is changed to
                // a value with an apostrophe to check the escaping in the injected script.
                var caption = resources.Table.Single(r => r.ResourceName == "Admin.Header.AdminArea");
                caption.ResourceValue = "Shop's admin";
                resources.Update(caption);
                return 0;
            });
            var edit = await _host.GetAsync("/Admin/Manufacturer/Edit/" + hp);
            Assert.Contains("AdminTabStripContent?entitygroup=Manufacturers", edit);
            // The tab link is added by script on the manufacturer edit page, with the apostrophe
            // written as a JavaScript escape.
            Assert.Contains($"append('<a id=\"stickers-tab\" href=\"/Admin/Manufacturer/Edit/{hp}\">Shop\\u0027s admin</a>')", edit);
            Assert.Contains("manufacturers-stickers-formcontent", await _host.GetAsync(Admin + $"AdminTabStripContent?entitygroup=Manufacturers&entityid={hp}"));
            Assert.Contains("stickers-grid", await _host.GetAsync(Admin + $"StickerAddPopup?entitygroup=Manufacturers&entityid={hp}"));

            // Adding from the entity side stores the same manufacturer mapping the sticker's own
            // screens use.
            var popup = await ReadAsync(Admin + "StickerAddPopup", ("EntityGroup", "Manufacturers"), ("EntityId", hp), ("SelectedStickerIds", id), ("save", ""));

            Assert.Contains("stickerPopupDone", popup);
            Assert.Equal(int.Parse(hp), Assert.Single(Service(s => s.GetStickerManufacturersByStickerId(int.Parse(id)))).ManufacturerId);
            Assert.Contains("\"systemName\":\"Tabbed\"", await ReadAsync(Admin + "AdminTabStripContentList", ("EntityGroup", "Manufacturers"), ("EntityId", hp), ("start", "0"), ("length", "10")));
            // Listing by another entity group and id must not show a sticker mapped only to the
            // manufacturer.
            Assert.DoesNotContain("Tabbed", await ReadAsync(Admin + "AdminTabStripContentList", ("EntityGroup", "Products"), ("EntityId", "1"), ("start", "0"), ("length", "10")));
        }

        [Fact]
        public async Task OverlayShowsStickersByMappingDateAndConditionWithTheStockAndDiscountTokens()
        {
            var computers = EntityId<Category>(c => c.Name == "Computers").ToString();
            // A 20 percent discount gives the Sale sticker's %discount% token its value.
            _host.Insert(new Nop.Core.Domain.Discounts.Discount { Name = "Summer", UsePercentage = true, DiscountPercentage = 20 });
            var discount = EntityId<Nop.Core.Domain.Discounts.Discount>(d => d.Name == "Summer").ToString();
            await CreateAsync("Stock", ("TextMessage", "Only %stock% left"));
            await CreateAsync("Cheap", ("TextMessage", "Cheap"));
            // A start date two days ahead keeps Later off every page until then.
            await CreateAsync("Later", ("TextMessage", "Later"), ("DatenStartUtc", DateTime.UtcNow.AddDays(2).ToString("s")));
            await CreateAsync("Sale", ("TextMessage", "Sale %discount%"), ("DiscountId", discount));
            // Three stickers reach the Computers products through their category; Sale reaches
            // Summer Novel only through a direct product mapping.
            foreach (var name in new[] { "Stock", "Cheap", "Later" })
                await PostAsync(Admin + "CategoryInsert", ("StickerId", StickerId(name).ToString()), ("CategoryId", computers));
            await ReadAsync(Admin + "ProductAddPopup?stickerId=" + StickerId("Sale"), ("SelectedProductIds", EntityId<Product>(p => p.Name == "Summer Novel").ToString()), ("save", ""));
            // Cheap gets a Price, Less Than condition with value 1000; the assertions expect it on
            // the smart phone and not on the notebook.
            await PostAsync(Admin + "ConditionEditPopup", ("StickerId", StickerId("Cheap").ToString()), ("Id", "0"), ("ConditionGroupId", "1"), ("ConditionTypeId", "1"),
                ("ConditionPropertyId", "3"), ("ConditionOperatorId", "2"), ("ConditionValueId", "1000"), ("save", ""));

            var home = await _host.GetAsync("/");
            // The %stock% token shows the stock quantity, zero here until the admin edit sets it.
            Assert.Contains("Only 0 left", Box(home, "notebook-14"));
            await _host.PostAsync($"/Admin/Product/Edit/{EntityId<Product>(p => p.Name == "Notebook 14")}", new Dictionary<string, string> { ["StockQuantity"] = "7" });
            home = await _host.GetAsync("/");

            Assert.Contains("Only 7 left", Box(home, "notebook-14"));
            // The rendered overlay must not leave two div tags run together.
            Assert.DoesNotContain("<div<div", home);
            Assert.Contains("Only 7 left", await _host.GetAsync("/notebook-14"));
            Assert.DoesNotContain("Cheap", Box(home, "notebook-14"));
            Assert.Contains("Cheap", Box(home, "smart-phone"));
            //the conditions and the block expire while the product's stickers are still cached
            var notebook = EntityId<Product>(p => p.Name == "Notebook 14");
            _host.Use(s =>
            {
                var cache = s.GetRequiredService<Nop.Core.Caching.IStaticCacheManager>();
                // Removing the condition cache and the notebook's page block cache forces them to
                // be rebuilt on the next request; Cheap must still stay off the notebook.
                cache.RemoveByPrefix("MelveVo.Stickers.Conditions.");
                cache.RemoveByPrefix($"MelveVo.Stickers.ProductId.{notebook}.Page.");
                return 0;
            });
            Assert.DoesNotContain("Cheap", Box(await _host.GetAsync("/"), "notebook-14"));
            // These checks use the page rendered before the cache removal.
            Assert.Contains("Sale -20%", Box(home, "summer-novel"));
            Assert.DoesNotContain("Only", Box(home, "summer-novel"));
            Assert.DoesNotContain("Later", home);
            var page = await _host.GetAsync("/summer-novel");
            Assert.Contains("Sale -20%", page);
            // The product page renders the sticker with the big block class, unlike the boxes on
            // the home page.
            Assert.Contains("zendatraBlock-big", page);
            // The stylesheet is included on a page with no product boxes too.
            Assert.Contains("/Plugins/Misc.Stickers/TemplatesJS/Default/stickers.css", await _host.GetAsync("/cart"));
        }

        [Fact]
        public async Task NotEqualToConditionsShowTheStickerOnlyWhereThePropertyDiffers()
        {
            var computers = EntityId<Category>(c => c.Name == "Computers").ToString();
            // Only the notebook is given an OldPrice, so the two Computers products differ on that
            // property.
            UpdateProduct("Notebook 14", p => p.OldPrice = 1500);
            await CreateAsync("NoOldPrice", ("TextMessage", "Regular price"));
            var id = StickerId("NoOldPrice").ToString();
            await PostAsync(Admin + "CategoryInsert", ("StickerId", id), ("CategoryId", computers));
            // Property 9 with operator 1 and value id 1 must leave the sticker off the notebook
            // and keep it on the smart phone.
            await PostAsync(Admin + "ConditionEditPopup", ("StickerId", id), ("Id", "0"), ("ConditionGroupId", "1"), ("ConditionTypeId", "1"),
                ("ConditionPropertyId", "9"), ("ConditionOperatorId", "1"), ("ConditionValueId", "1"), ("save", ""));

            var home = await _host.GetAsync("/");

            Assert.DoesNotContain("Regular price", Box(home, "notebook-14"));
            Assert.Contains("Regular price", Box(home, "smart-phone"));
        }

        [Fact]
        public async Task ProductsByStickerPageListsTheStickersProductsPageByPage()
        {
            var computers = EntityId<Category>(c => c.Name == "Computers").ToString();
            await CreateAsync("Featured", ("Name", "Featured things"));
            await PostAsync(Admin + "CategoryInsert", ("StickerId", StickerId("Featured").ToString()), ("CategoryId", computers));

            // The page lists the products reached through the sticker's category, titled by the
            // sticker's Name, not its system name.
            var page = await _host.GetAsync("/queringetact?systemName=Featured&pageSize=8");

            Assert.Contains("<h1>Featured things</h1>", page);
            Assert.Contains("Notebook 14", page);
            Assert.Contains("Smart Phone", page);
            Assert.DoesNotContain("Summer Novel", page);
            Assert.Contains("(2 products)", page);
            // A page size of 1 with customer-chosen sizes allowed splits the two products over two
            // pages.
            await PostAsync(Configure, ("Enabled", "true"), ("PageSize", "1"), ("PageSizeOptions", "1, 8"), ("AllowCustomersToSelectPageSize", "true"), ("save", ""));
            var second = await _host.GetAsync("/queringetact?systemName=Featured&pageNumber=2");
            Assert.Contains("Page 2 of 2", second);
            Assert.Contains("Smart Phone", second);
            Assert.DoesNotContain("Notebook 14", second);
            // An unknown system name answers Not Found.
            Assert.Equal(HttpStatusCode.NotFound, (await _host.CreateClient().GetAsync("/queringetact?systemName=Unknown")).StatusCode);
        }
        [Fact]
        public async Task DiscountUpdatesCopyTheirDatesToTheStickersAndDeletesUnpublishThem()
        {
            _host.Insert(new Nop.Core.Domain.Discounts.Discount { Name = "Week", UsePercentage = true, DiscountPercentage = 10 });
            var discountId = EntityId<Nop.Core.Domain.Discounts.Discount>(d => d.Name == "Week");
            await CreateAsync("Weekly", ("DiscountId", discountId.ToString()));
            var id = StickerId("Weekly");
            // The expected start date matches the StartDateUtc posted below; the end is seven days
            // later.
            var start = new DateTime(2030, 1, 1);

            // Editing the discount copies its start and end dates onto the sticker that uses it.
            await _host.PostAsync($"/Admin/Discount/Edit/{discountId}", new Dictionary<string, string>
            {
                ["Name"] = "Week", ["DiscountPercentage"] = "10", ["StartDateUtc"] = "2030-01-01T00:00", ["EndDateUtc"] = "2030-01-08T00:00"
            });

            var sticker = Service(s => s.GetStickerRecordById(id));
            Assert.Equal((start, start.AddDays(7)), (sticker.DatenStartUtc, sticker.DatenEndUtc));

            // Deleting the discount unpublishes the sticker and clears its DiscountId to zero.
            await _host.PostAsync($"/Admin/Discount/Delete/{discountId}", new Dictionary<string, string>());

            sticker = Service(s => s.GetStickerRecordById(id));
            Assert.Equal((false, 0), (sticker.Published, sticker.DiscountId));
        }
    }
}
