/*
 * Drives the sticker manager plugin through a ShopHost test site, posting its admin forms and
 * reading stickers, mappings, settings and SQLite table names back to check the results. Each test
 * gets a new host; CreateStickerAsync, MapProductAsync and Sticker are shared helpers for creating
 * a sticker, mapping products to it and looking it up by system name. The tests cover
 * configuration, the unregistered caps of five stickers and six products, product, category and
 * condition mappings, rendering on catalog pages, the top-menu virtual category and carousel,
 * discount and stock changes, date windows, the 300-to-303 update on restart, and
 * install/uninstall.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using Microsoft.Data.Sqlite;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.Tests
{
    /// <summary>Part 001: the sticker manager.</summary>
    public class StickerManagerTests : IDisposable
    {
        /// <summary>
        /// A new host for each test instance, so stickers and settings never carry over between
        /// tests.
        /// </summary>
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Lists the table names from sqlite_master in the host's data file, so the tests can check
        /// which tables install and uninstall leave behind.
        /// </summary>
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
            // Minimum form for a published sticker, with Name and TextMessage derived from the
            // system name; since this is a dictionary, each extra pair replaces a default or adds
            // one single-valued field.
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
            // The plugin list and admin menu link to the list and settings screens; the menu must
            // not link to the StickerType list or show the raw resource key.
            Assert.Contains("Admin/StickerManagerSettings/Configure", plugins);
            var menu = await _host.GetAsync("/Admin");
            Assert.Contains("/Admin/StickerManagerAdmin/List", menu);
            Assert.Contains("/Admin/StickerManagerSettings/Configure", menu);
            Assert.DoesNotContain("/Admin/StickerType/List", menu);
            Assert.DoesNotContain(">Misc.StickerManager.Menu<", menu);

            var page = await _host.GetAsync("/Admin/StickerManagerSettings/Configure");
            // The configure page shows the serial-number warning, and header_menu_before is the
            // preselected top-menu zone.
            Assert.Contains("The serial number is not valid for this store.", page);
            Assert.Contains("<option selected=\"selected\" value=\"header_menu_before\">", page);

            page = await _host.PostAsync("/Admin/StickerManagerSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "false", ["TopMenuWidgetZone"] = "header_menu_before", ["PageSize"] = "8",
                ["PageSizeOptions"] = "8, 16", ["AllowCustomersToSelectPageSize"] = "true"
            });
            Assert.Contains("The plugin settings were saved.", page);
            Assert.Equal("8", _host.Setting("stickermanagersettings.pagesize"));
            // Saving with Enabled false takes the plugin out of the active widget list.
            Assert.DoesNotContain("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames"));
        }

        [Fact]
        public async Task StickersAreCreatedListedEditedAndDeletedAtMostFiveUnregistered()
        {
            // Five creates succeed; the sixth returns the limited-data message and the count stays
            // at 5.
            for (var i = 1; i <= 5; i++)
                await CreateStickerAsync("sticker" + i);
            var refused = await CreateStickerAsync("sticker6");
            Assert.Contains(MelveVo.Plugin.Misc.StickerManager.Logger.TestDataPlugin.INFO_LIMITED_DATA, refused);
            Assert.Equal(5, _host.All<StickerRecord>().Count);

            // Start and Length are the grid's paging fields; a length of 15 returns all five
            // stickers and reports recordsTotal 5.
            var list = await _host.PostAsync(Admin + "List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" });
            Assert.Contains("\"systemName\":\"sticker5\"", list);
            Assert.Contains("\"recordsTotal\":5", list);

            var sticker = _host.All<StickerRecord>().First(s => s.SystemName == "sticker1");
            Assert.Contains("value=\"sticker1\"", await _host.GetAsync(Admin + "Edit/" + sticker.Id));
            // The edit form renames the system name, and the stored record reflects it.
            await _host.PostAsync(Admin + "Edit", new Dictionary<string, string>
            {
                ["Id"] = sticker.Id.ToString(), ["SystemName"] = "renamed", ["Name"] = "Renamed", ["Published"] = "true", ["save"] = ""
            });
            Assert.Equal("renamed", _host.All<StickerRecord>().Single(s => s.Id == sticker.Id).SystemName);

            // Deleting only sets the Deleted flag: the row stays in the table but no longer
            // appears in the admin list.
            await _host.PostAsync(Admin + "Delete", new Dictionary<string, string> { ["id"] = sticker.Id.ToString() });
            Assert.True(_host.All<StickerRecord>().Single(s => s.Id == sticker.Id).Deleted);
            Assert.DoesNotContain("\"systemName\":\"renamed\"", await _host.PostAsync(Admin + "List", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = "15" }));
        }

        [Fact]
        public async Task StickerShowsOverTheProductsItIsMappedTo()
        {
            // FontSize 14 ends up as an inline font-size style around the sticker text.
            await CreateStickerAsync("sale", ("TextMessage", "SALE"), ("FontSize", "14"));
            var sticker = _host.All<StickerRecord>().Single();
            var notebook = _host.All<Product>().Single(p => p.Name == "Notebook 14");
            await _host.PostAsync(Admin + "ProductAddPopup", new Dictionary<string, string>
            {
                ["stickerId"] = sticker.Id.ToString(), ["SelectedProductIds"] = notebook.Id.ToString(), ["save"] = ""
            });

            var home = await _host.GetAsync("/");
            // Cuts the page from the notebook's product box onward, so the sticker markup must
            // follow that box.
            var box = home[home.IndexOf($"data-productid=\"{notebook.Id}\"")..];
            Assert.Contains("<div class=\"zendatra_stbl_topleft\"><div class=\"zendatra_stkr\"><div><div class=\"zendatra_containerpic\"><div style=\"font-size:14px;\">SALE</div>", box);
            // The home page has exactly one top-left sticker block, so the sticker shows only over
            // its one mapped product.
            Assert.Single(home.Split("zendatra_stbl_topleft")[1..]);
            Assert.Contains("SALE", await _host.GetAsync("/notebook-14"));
            Assert.DoesNotContain("SALE", await _host.GetAsync("/summer-novel"));
        }

        private StickerRecord Sticker(string systemName) => _host.All<StickerRecord>().Single(s => s.SystemName == systemName);

        private async Task MapProductAsync(StickerRecord sticker, params int[] productIds)
        {
            // A list rather than a dictionary, so SelectedProductIds can be sent once per product;
            // EnsureSuccessStatusCode makes a failed mapping fail the test.
            var form = new List<KeyValuePair<string, string>> { new("stickerId", sticker.Id.ToString()), new("save", "") };
            form.AddRange(productIds.Select(id => new KeyValuePair<string, string>("SelectedProductIds", id.ToString())));
            (await _host.CreateClient().PostAsync(Admin + "ProductAddPopup", new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task SampleDataDebugLogAndTrialWarning()
        {
            // Creating sample data returns the sticker manager page and adds four stickers, each
            // with a picture and at least one product mapping.
            var page = await _host.GetAsync("/Admin/StickerManagerSettings/CreateSampleData");
            Assert.Contains("<h1>Sticker manager</h1>", page);
            var samples = _host.All<StickerRecord>();
            Assert.Equal(new[] { "sticker_custom", "sticker_discount", "sticker_new", "sticker_sale" }, samples.Select(s => s.SystemName).OrderBy(n => n));
            Assert.All(samples, s => Assert.True(s.PictureId > 0));
            Assert.NotEmpty(_host.All<StickerProduct>());

            // The admin warnings page flags the plugin as running unregistered.
            Assert.Contains("Sticker manager runs unregistered", await _host.GetAsync("/Admin/Common/Warnings"));

            // Saving with showDebugInfo makes a storefront request log
            // PrepareStickerBlockModelAsync; after ClearLogFile the log no longer contains it.
            await _host.PostAsync("/Admin/StickerManagerSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["TopMenuWidgetZone"] = "header_menu_before", ["PageSize"] = "4", ["PageSizeOptions"] = "4", ["showDebugInfo"] = "true"
            });
            await _host.GetAsync("/");
            Assert.Contains("PrepareStickerBlockModelAsync", await _host.GetAsync("/Admin/StickerManagerSettings/GetLogFile"));
            await _host.GetAsync("/Admin/StickerManagerSettings/ClearLogFile");
            Assert.DoesNotContain("PrepareStickerBlockModelAsync", await _host.GetAsync("/Admin/StickerManagerSettings/GetLogFile"));
        }

        [Fact]
        public async Task CategoriesConditionsAndGalleryOfASticker()
        {
            await CreateStickerAsync("mapped", ("TextMessage", "MAPPED"));
            var sticker = Sticker("mapped");
            var books = _host.All<Category>().Single(c => c.Name == "Books");
            // Mapping the Books category puts the sticker on the category's product and not on the
            // notebook.
            await _host.PostAsync(Admin + "CategoryInsert", new Dictionary<string, string> { ["StickerId"] = sticker.Id.ToString(), ["CategoryId"] = books.Id.ToString(), ["Published"] = "true" });
            var categories = await _host.PostAsync(Admin + "CategoryList", new Dictionary<string, string> { ["StickerId"] = sticker.Id.ToString(), ["Start"] = "0", ["Length"] = "15" });
            Assert.Contains("\"category\":\"Books\"", categories);
            Assert.Contains("MAPPED", await _host.GetAsync("/summer-novel"));
            Assert.DoesNotContain("MAPPED", await _host.GetAsync("/notebook-14"));
            // A sticker mapped only to a category with no products lists no products in its
            // virtual category.
            var empty = new Category { Name = "Empty" };
            _host.Insert(empty);
            await CreateStickerAsync("emptied");
            await _host.PostAsync(Admin + "CategoryInsert", new Dictionary<string, string> { ["StickerId"] = Sticker("emptied").Id.ToString(), ["CategoryId"] = empty.Id.ToString(), ["Published"] = "true" });
            Assert.DoesNotContain("Notebook 14", await _host.GetAsync("/stickers/virtualcategory/emptied"));

            // For condition type 1, the property list includes Price with id 3; the operators for
            // property 6 come back as HTML inside the JSON field tableView.
            var properties = await _host.PostAsync(Admin + "GetConditionProperties", new Dictionary<string, string> { ["conditionTypeId"] = "1" });
            Assert.Contains("{\"id\":3,\"name\":\"Price\"}", properties);
            var operators = await _host.PostAsync(Admin + "GetConditionOperators", new Dictionary<string, string> { ["conditionTypeId"] = "1", ["conditionPropertyId"] = "6" });
            var table = System.Text.Json.JsonDocument.Parse(operators).RootElement.GetProperty("tableView").GetString();
            Assert.Contains("<option value=\"1\">true</option>", table);

            // The condition form's sticker field is named SticketId, so the post below must use
            // that exact key.
            Assert.Contains("name=\"SticketId\"", await _host.GetAsync($"{Admin}ConditionEditPopup?stickerConditionId=0&stickerId={sticker.Id}"));
            // Adding a condition (Price, operator 3, value 100) to the category-mapped sticker
            // lists as "is greater than" and hides the sticker on the book page.
            await _host.PostAsync(Admin + "ConditionEditPopup", new Dictionary<string, string>
            {
                ["SticketId"] = sticker.Id.ToString(), ["Id"] = "0", ["ConditionGroupId"] = "1", ["ConditionTypeId"] = "1",
                ["ConditionPropertyId"] = "3", ["ConditionOperatorId"] = "3", ["ConditionValueId"] = "100", ["save"] = ""
            });
            Assert.Contains("\"conditionOperator\":\"is greater than\"", await _host.PostAsync(Admin + "ConditionList",
                new Dictionary<string, string> { ["StickerId"] = sticker.Id.ToString(), ["Start"] = "0", ["Length"] = "15" }));
            Assert.DoesNotContain("MAPPED", await _host.GetAsync("/summer-novel"));

            // Builds a Color attribute with Red and Blue options and gives the notebook both
            // options, so a condition on Red applies to it.
            var color = new SpecificationAttribute { Name = "Color" };
            _host.Insert(color);
            var (red, blue) = (new SpecificationAttributeOption { SpecificationAttributeId = color.Id, Name = "Red" }, new SpecificationAttributeOption { SpecificationAttributeId = color.Id, Name = "Blue" });
            _host.Insert(red);
            _host.Insert(blue);
            foreach (var option in new[] { red, blue })
                _host.Insert(new ProductSpecificationAttribute { ProductId = _host.All<Product>().Single(p => p.Name == "Notebook 14").Id, SpecificationAttributeOptionId = option.Id });
            await CreateStickerAsync("notred", ("TextMessage", "NOT RED"));
            // Condition type 2 uses the attribute id as property and Red as value; the unmapped
            // sticker then drops from the notebook and its virtual category but stays on Smart
            // Phone.
            await _host.PostAsync(Admin + "ConditionEditPopup", new Dictionary<string, string>
            {
                ["SticketId"] = Sticker("notred").Id.ToString(), ["Id"] = "0", ["ConditionGroupId"] = "1", ["ConditionTypeId"] = "2",
                ["ConditionPropertyId"] = color.Id.ToString(), ["ConditionOperatorId"] = "1", ["ConditionValueId"] = red.Id.ToString(), ["save"] = ""
            });
            Assert.DoesNotContain("NOT RED", await _host.GetAsync("/notebook-14"));
            Assert.Contains("NOT RED", await _host.GetAsync("/smart-phone"));
            var notRed = await _host.GetAsync("/stickers/virtualcategory/notred");
            Assert.DoesNotContain("Notebook 14", notRed);
            Assert.Contains("Smart Phone", notRed);

            // The gallery offers two pictures; Start 1 with Length 1 returns one item while
            // recordsTotal stays 2.
            var gallery = await _host.PostAsync(Admin + "PictureGaleryList", new Dictionary<string, string> { ["StickerId"] = sticker.Id.ToString(), ["Start"] = "0", ["Length"] = "15" });
            Assert.Contains("sticker_hot.png", gallery);
            var secondPage = System.Text.Json.JsonDocument.Parse(await _host.PostAsync(Admin + "PictureGaleryList",
                new Dictionary<string, string> { ["StickerId"] = sticker.Id.ToString(), ["Start"] = "1", ["Length"] = "1" })).RootElement;
            Assert.Equal((2, 1), (secondPage.GetProperty("recordsTotal").GetInt32(), secondPage.GetProperty("data").GetArrayLength()));
            // Picking a gallery file by name gives the sticker a picture id.
            await _host.GetAsync($"{Admin}AddPictureFromGalery?stickerId={sticker.Id}&pictureFileName=sticker_hot.png");
            Assert.True(Sticker("mapped").PictureId > 0);
        }

        [Fact]
        public async Task StickersTabOfTheAdminProductPage()
        {
            await CreateStickerAsync("tabbed");
            var notebook = _host.All<Product>().Single(p => p.Name == "Notebook 14");
            // The product page's stickers tab and its add popup render from the entity group and
            // id in the query string.
            Assert.Contains("id=\"product-stickers-formcontent\"", await _host.GetAsync($"{Admin}AdminTabStripContent?entitygroup=Product&entityid={notebook.Id}"));
            Assert.Contains("name=\"SelectedStickerIds\"", await _host.GetAsync($"{Admin}StickerAddPopup?entitygroup=Product&entityid={notebook.Id}"));

            // Mapping from the product side: the sticker then appears in the tab's list for that
            // product.
            await _host.PostAsync(Admin + "StickerAddPopup", new Dictionary<string, string>
            {
                ["EntityGroup"] = "Product", ["EntityId"] = notebook.Id.ToString(), ["SelectedStickerIds"] = Sticker("tabbed").Id.ToString(), ["save"] = ""
            });
            var list = await _host.PostAsync(Admin + "AdminTabStripContentList", new Dictionary<string, string>
            {
                ["EntityGroup"] = "Product", ["EntityId"] = notebook.Id.ToString(), ["Start"] = "0", ["Length"] = "15"
            });
            Assert.Contains("\"systemName\":\"tabbed\"", list);
        }

        [Fact]
        public async Task TopMenuVirtualCategoryAndCarousel()
        {
            // IncludeInTopMenu with a TopMenuName adds a menu link to the sticker's virtual
            // category page, which is titled with the system name.
            await CreateStickerAsync("hot", ("IncludeInTopMenu", "true"), ("TopMenuName", "Hot deals"));
            var notebook = _host.All<Product>().Single(p => p.Name == "Notebook 14");
            await MapProductAsync(Sticker("hot"), notebook.Id);

            Assert.Contains("<a href=\"/stickers/virtualcategory/hot\">Hot deals</a>", await _host.GetAsync("/"));
            var category = await _host.GetAsync("/stickers/virtualcategory/hot");
            Assert.Contains("<h1>hot</h1>", category);
            Assert.Contains("<title>hot</title>", category);
            Assert.Contains("<header>", category);
            Assert.Contains("Notebook 14", category);
            Assert.DoesNotContain("Summer Novel", category);
            // The category products endpoint and the carousel endpoint both return the mapped
            // notebook.
            Assert.Contains("Notebook 14", await _host.GetAsync($"/StickerManager/GetCategoryProducts?stickerRecordId={Sticker("hot").Id}&pagenumber=1"));
            Assert.Contains("Notebook 14", await _host.GetAsync("/StickerManager/Content_JCarouse?systemName=hot"));
            // A system name with no sticker returns 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _host.CreateClient().GetAsync("/stickers/virtualcategory/none")).StatusCode);

            // Moving the top-menu zone to home_page_top makes the link appear before the featured
            // products heading.
            await _host.PostAsync("/Admin/StickerManagerSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["TopMenuWidgetZone"] = "home_page_top", ["PageSize"] = "4", ["PageSizeOptions"] = "4"
            });
            var home = await _host.GetAsync("/");
            Assert.InRange(home.IndexOf("Hot deals"), 0, home.IndexOf("<h1>Featured products</h1>"));
        }

        [Fact]
        public async Task DiscountChangesReachTheStickersAndEditsClearTheCache()
        {
            // A 10% SKU discount mapped to the novel; HasDiscountsApplied is set through the
            // repository, and the Task returned from Use is waited on.
            _host.Insert(new Discount { Name = "Summer", DiscountType = DiscountType.AssignedToSkus, UsePercentage = true, DiscountPercentage = 10 });
            var discount = _host.All<Discount>().Single();
            var novel = _host.All<Product>().Single(p => p.Name == "Summer Novel");
            _host.Insert(new DiscountProductMapping { DiscountId = discount.Id, EntityId = novel.Id });
            _host.Use(s =>
            {
                novel.HasDiscountsApplied = true;
                return s.GetRequiredService<Nop.Data.IRepository<Product>>().UpdateAsync(novel);
            }).GetAwaiter().GetResult();
            // %discount% and %stock% are filled per product: the novel shows "-10%" and stock 0,
            // and the notebook, which lacks the discount, gets no sticker.
            await CreateStickerAsync("summer", ("DiscountId", discount.Id.ToString()), ("TextMessage", "SUMMER %discount% %stock%"));
            Assert.Contains("SUMMER -10% 0", await _host.GetAsync("/summer-novel"));
            Assert.DoesNotContain("SUMMER", await _host.GetAsync("/notebook-14"));
            // Changing stock to 9 shows up in the sticker text, so the product edit clears any
            // cached sticker text.
            await _host.PostAsync($"/Admin/Product/Edit/{novel.Id}", new Dictionary<string, string> { ["StockQuantity"] = "9" });
            Assert.Contains("SUMMER -10% 9", await _host.GetAsync("/summer-novel"));
            // A non-numeric stock is refused: only one stock history entry exists, holding 9, and
            // the sticker still shows 9.
            Assert.Contains("The value &#x27;abc&#x27; is not valid.", await _host.PostAsync($"/Admin/Product/Edit/{novel.Id}", new Dictionary<string, string> { ["StockQuantity"] = "abc" }));
            Assert.Equal(9, Assert.Single(_host.All<StockQuantityHistory>()).StockQuantity);
            Assert.Contains("SUMMER -10% 9", await _host.GetAsync("/summer-novel"));

            Assert.Contains($"/Admin/Discount/Edit/{discount.Id}", await _host.GetAsync("/Admin/Discount/List"));
            // The discount's end date is copied to the sticker's DatenEndUtc as a UTC value.
            await _host.PostAsync($"/Admin/Discount/Edit/{discount.Id}", new Dictionary<string, string>
            {
                ["Name"] = "Summer", ["DiscountPercentage"] = "10", ["EndDateUtc"] = "2030-01-01T00:00"
            });
            Assert.Equal(new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), Sticker("summer").DatenEndUtc);
            // An unparsable date is refused, and both the discount and the sticker keep
            // 2030-01-01.
            Assert.Contains("The value &#x27;not-a-date&#x27; is not valid for EndDateUtc.", await _host.PostAsync($"/Admin/Discount/Edit/{discount.Id}",
                new Dictionary<string, string> { ["Name"] = "Summer", ["DiscountPercentage"] = "10", ["EndDateUtc"] = "not-a-date" }));
            Assert.Equal(new DateTime(2030, 1, 1), _host.All<Discount>().Single().EndDateUtc);
            Assert.Equal(new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), Sticker("summer").DatenEndUtc);
            // Deleting the discount unpublishes its sticker and resets DiscountId to 0, so the
            // novel shows nothing.
            await _host.PostAsync($"/Admin/Discount/Delete/{discount.Id}", new Dictionary<string, string>());
            var sticker = Sticker("summer");
            Assert.False(sticker.Published);
            Assert.Equal(0, sticker.DiscountId);
            Assert.DoesNotContain("SUMMER", await _host.GetAsync("/summer-novel"));
        }

        [Fact]
        public async Task DateWindowHidesStickersOutsideIt()
        {
            // Dates use the form's "yyyy-MM-ddTHH:mm" format: a start two days ahead and an end
            // two days back both hide their sticker, and an end two days ahead keeps it.
            await CreateStickerAsync("later", ("TextMessage", "LATER"), ("DatenStartUtc", DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-ddTHH:mm")));
            await CreateStickerAsync("over", ("TextMessage", "OVER"), ("DatenEndUtc", DateTime.UtcNow.AddDays(-2).ToString("yyyy-MM-ddTHH:mm")));
            await CreateStickerAsync("now", ("TextMessage", "NOW"), ("DatenEndUtc", DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-ddTHH:mm")));
            var page = await _host.GetAsync("/notebook-14");
            Assert.DoesNotContain("LATER", page);
            Assert.DoesNotContain("OVER", page);
            Assert.Contains("NOW", page);
        }

        [Fact]
        public async Task AtMostSixProductsPerStickerUnregistered()
        {
            await CreateStickerAsync("many");
            var ids = new List<int>();
            // Seven new products are mapped in one post; only six mappings are kept.
            for (var i = 0; i < 7; i++)
            {
                var product = new Product { Name = "Extra " + i, Price = 10, Published = true };
                _host.Insert(product);
                ids.Add(product.Id);
            }
            await MapProductAsync(Sticker("many"), ids.ToArray());
            Assert.Equal(6, _host.All<StickerProduct>().Count);
        }

        [Fact]
        public async Task UpdateFrom300RecomputesTheMappingFlags()
        {
            await CreateStickerAsync("old");
            // Sets HasProducts on a sticker that has no product mappings and stores version 300,
            // so the update has something to recompute.
            _host.Use(s =>
            {
                var sticker = Sticker("old");
                sticker.HasProducts = true;
                s.GetRequiredService<Nop.Data.IRepository<StickerRecord>>().UpdateAsync(sticker).GetAwaiter().GetResult();
                var settings = s.GetRequiredService<MelveVo.Plugin.Misc.StickerManager.StickerManagerSettings>();
                settings.Version = 300;
                s.GetRequiredService<Nop.Services.Configuration.ISettingService>().SaveSetting(settings, x => x.Version);
                return 0;
            });
            // Rewrites the installed version in the host's plugins file from 3.03 to 3.00, so the
            // restarted host runs the update from 300.
            var installed = _host.DataFile + ".plugins.json";
            File.WriteAllText(installed, File.ReadAllText(installed).Replace("\"Misc.StickerManager\":\"3.03\"", "\"Misc.StickerManager\":\"3.00\""));
            // Releases the first host before a second host opens the same data file.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            // After restart the version is 303 and HasProducts is recomputed as false.
            Assert.Equal("303", restarted.Setting("stickermanagersettings.version"));
            Assert.False(restarted.All<StickerRecord>().Single().HasProducts);
        }

        [Fact]
        public async Task InstallCreatesTablesSettingsAndResourcesAndUninstallDropsThem()
        {
            // A fresh install stores version 303, activates the widget, adds the resources and
            // creates the FXNStickers table with no stickers.
            Assert.Equal("303", _host.Setting("stickermanagersettings.version"));
            Assert.Contains("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Admin.MelveVo.StickerManager.StickerRecord.Fields.Name");
            Assert.Contains("FXNStickers", Tables());
            Assert.Empty(_host.All<StickerRecord>());

            // Uninstall removes the settings, the widget activation, the resources and every
            // FXNSticker table; the test still finds a table named StickerRecord afterwards.
            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "Misc.StickerManager" });

            Assert.Null(_host.Setting("stickermanagersettings.version"));
            Assert.DoesNotContain("Misc.StickerManager", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(_host.All<LocaleStringResource>(), r => r.ResourceName.Contains("StickerManager."));
            Assert.DoesNotContain(Tables(), t => t.StartsWith("FXNSticker"));
            Assert.Contains("StickerRecord", Tables());

            // Installing again brings back the FXNStickerCondition table.
            await _host.PostAsync("/Admin/Plugin/Install", new Dictionary<string, string> { ["systemName"] = "Misc.StickerManager" });
            Assert.Contains("FXNStickerCondition", Tables());
        }
    }
}
