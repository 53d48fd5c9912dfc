/*
 * Integration tests that drive the price manager plugin through its admin configure page on an
 * in-process shop host: install and uninstall, settings, CSV export, background imports, mass
 * updates, maintenance buttons and the debug log. Each test gets a fresh PriceHost and one
 * HttpClient, and PostAsync reads the antiforgery token with that same client before posting, so
 * the token and its cookie belong together. Imports and mass updates answer at once and finish in
 * the background, so tests poll the database with Until, and check Running where the next step
 * needs the runner idle. Update and the host helpers read and write entities directly to set up
 * and check data.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;

namespace Plugins.Tests
{
    /// <summary>Part 003: price export, imports, mass update and maintenance from its configure page.</summary>
    public class PriceManagerTests : IDisposable
    {
        /// <summary>
        /// Every form post through PostAsync first loads this page to pick up a fresh antiforgery
        /// token.
        /// </summary>
        private const string Configure = "/Admin/PriceManagerSettings/Configure";
        private readonly PriceHost _host = new();
        /// <summary>
        /// Created from _host, which must exist first; all PostAsync calls share it, so the cookies
        /// set by the configure page go back with the form.
        /// </summary>
        private readonly HttpClient _client;

        /// <summary>The host whose own HTTP client reaches it in-process, so the background self-call runs.</summary>
        private class PriceHost : ShopHost
        {
            protected override void ConfigureWebHost(IWebHostBuilder builder)
            {
                base.ConfigureWebHost(builder);
                // Points the default named HttpClient at the test server's own handler, so
                // requests the plugin makes back to the shop are served in-process rather than
                // over the network.
                builder.ConfigureServices(s => s.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler()));
            }
        }

        public PriceManagerTests() => _client = _host.CreateClient();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Looks a product up by exact name; Single throws if the seeded catalog holds none or
        /// several.
        /// </summary>
        private Product Product(string name) => _host.All<Product>().Single(p => p.Name == name);

        /// <summary>
        /// Saves the entity through its repository in a service scope; the lambda returns 0 only
        /// because Use expects a result.
        /// </summary>
        private void Update<T>(T entity) where T : Nop.Core.BaseEntity =>
            _host.Use(s => { s.GetRequiredService<Nop.Core.Data.IRepository<T>>().Update(entity); return 0; });

        /// <summary>
        /// Gives the three seeded products the SKUs that the Sku-keyed exports and imports match
        /// on.
        /// </summary>
        private void SetSkus()
        {
            foreach (var (name, sku) in new[] { ("Notebook 14", "NB-14"), ("Smart Phone", "PH-1"), ("Summer Novel", "BK-1") })
            {
                var product = Product(name);
                product.Sku = sku;
                Update(product);
            }
        }

        /// <summary>Out of stock, but still on sale through backorders.</summary>
        private void AllowBackorders(string name)
        {
            var product = Product(name);
            (product.ManageInventoryMethod, product.BackorderMode) = (ManageInventoryMethod.ManageStock, BackorderMode.AllowQtyBelow0);
            Update(product);
        }

        /// <summary>Posts a form of the configure page with its antiforgery token; a file goes up as the named upload.</summary>
        private async Task<HttpResponseMessage> PostAsync(string action, Dictionary<string, string> form, (string Field, string Csv)? file = null)
        {
            // Loads the page with the same client, so the token read below matches that client's
            // antiforgery cookie.
            var page = await _host.GetAsync(Configure, _client);
            // The token is written into the caller's dictionary, so callers that reuse a base form
            // pass a copy.
            form["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            HttpContent content = new FormUrlEncodedContent(form);
            // With a file, the same fields are resent as multipart parts, since a file upload
            // cannot travel in a URL-encoded body.
            if (file is var (field, csv))
            {
                var multipart = new MultipartFormDataContent();
                foreach (var (key, value) in form)
                    multipart.Add(new StringContent(value), key);
                // The CSV goes up as UTF-8 bytes under the given field name, which the controller
                // action reads as its upload; the file name is fixed.
                multipart.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(csv)), field, "prices.csv");
                content = multipart;
            }
            var response = await _client.PostAsync($"/Admin/PriceManagerSettings/{action}", content);
            // Throws on any non-success status, so a rejected post fails the test here rather than
            // at a later assertion.
            response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// Resolves the plugin's runner from the host's services and asks whether a background task
        /// is still running.
        /// </summary>
        private bool Running() => _host.Use(s => s.GetRequiredService<MelveVo.Plugin.Misc.PriceManager.Service.IAsyncRunner>()).IsRunning();

        /// <summary>Waits for the background task to give the expected state.</summary>
        private static async Task Until(Func<bool> done)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds in all, and stops as soon as the
            // condition holds.
            for (var i = 0; i < 300 && !done(); i++)
                await Task.Delay(100);
            // Checks once more, so a condition still false after the last wait fails the test.
            Assert.True(done());
        }

        [Fact]
        public async Task InstallSavesDefaultsAndResourcesAndUninstallDeletesTheSettings()
        {
            // Install stores its defaults under lower-cased setting keys, for example rounding to
            // 2 digits and price updating switched on.
            Assert.Equal("2", _host.Setting("pricemanagersettings.roundingxnumberofdigits"));
            Assert.Equal("True", _host.Setting("pricemanagersettings.updateprice"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.MelveVo.PriceManager.BgRunning");

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "MelveVo.PriceManager" });

            // After uninstall the plugin's settings are gone, so Setting returns null.
            Assert.Null(_host.Setting("pricemanagersettings.roundingxnumberofdigits"));
        }

        [Fact]
        public async Task MenuAndPluginListOpenTheConfigurePageWhichSavesTheSettingsInTrialMode()
        {
            Assert.Contains("href=\"/Admin/PriceManagerSettings/Configure\">Price manager</a>", await _host.GetAsync("/Admin"));
            Assert.Contains("/Admin/PriceManagerSettings/Configure\">Configure</a>", await _host.GetAsync("/Admin/Plugin/List"));

            // SerialNumber is posted with surrounding spaces; the save is expected to store it
            // trimmed.
            var page = await _host.PostAsync(Configure, new Dictionary<string, string> { ["showDebugInfo"] = "true", ["SerialNumber"] = " FN-123 ", ["save"] = "" });

            Assert.Equal(("True", "FN-123"), (_host.Setting("pricemanagersettings.showdebuginfo"), _host.Setting("pricemanagersettings.serialnumber")));
            Assert.Contains("The settings have been saved.", page);
            Assert.Contains("Price manager runs as a trial version.", page);
            Assert.Contains("<h1>Price manager</h1>", page);
        }

        [Fact]
        public async Task ExportWritesTheFilteredProductsWithTheirTierPrices()
        {
            SetSkus();
            var notebook = Product("Notebook 14");
            notebook.HasTierPrices = true;
            Update(notebook);
            // Two notebook tiers: quantity 5 with a start date and no store, and quantity 10 for
            // store 1; HasTierPrices is set so the export includes them.
            _host.Insert(new TierPrice { ProductId = notebook.Id, Quantity = 5, Price = 1100m, StartDateTimeUtc = new DateTime(2026, 3, 1) });
            _host.Insert(new TierPrice { ProductId = notebook.Id, Quantity = 10, Price = 1000m, StoreId = 1 });
            var computers = _host.All<Category>().Single(c => c.Name == "Computers").Id.ToString();

            // One row per product with a header line, filtered to the Computers category, which
            // holds the notebook and the phone but not the novel; format 0 packs all tiers into
            // one bracketed field as quantity:price:role:store:start:end entries ending in
            // semicolons, with a missing role or store written as 0 and a missing date left blank.
            var oneColumn = await PostAsync("ExportPriceToFile", new Dictionary<string, string>
            {
                ["ExportProductKey"] = "Sku", ["ExportPrice"] = "true", ["ExportTierPrices"] = "true", ["ExportTierPricesFormatId"] = "0",
                ["CreateHeaderLine"] = "true", ["ExportExtraParameters"] = "true", ["SearchCategoryId"] = computers
            });
            // Format 1 writes one row per tier price, each led by the product id and its cost,
            // filtered by name to the notebook.
            var rowPerTier = await PostAsync("ExportPriceToFile", new Dictionary<string, string>
            {
                ["ExportProductKey"] = "Id", ["ExportPriceCost"] = "true", ["ExportTierPrices"] = "true", ["ExportTierPricesFormatId"] = "1",
                ["SearchProductName"] = "Notebook"
            });

            // Extra parameters append name, URL, SKU, GTIN and manufacturer part number after the
            // prices; the byte order mark is trimmed because the file starts with one.
            Assert.Equal(new[]
            {
                "ProductSku,ProductPrice,TierPrices,ProductName,Url,ProductSku,ProductGtin,ManufacturerPartNumber",
                "NB-14,1200,[5:1100:0:0:1/3/2026:;10:1000:0:1::;],Notebook 14,http://localhost:5000/ProductDetails.aspx?ProductId=1,NB-14,,",
                "PH-1,650,,Smart Phone,http://localhost:5000/ProductDetails.aspx?ProductId=3,PH-1,,"
            }, (await oneColumn.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine));
            Assert.Equal(new[] { $"{notebook.Id},0,5,1100,0,0,1/3/2026,", $"{notebook.Id},0,10,1000,0,1,," },
                (await rowPerTier.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine));
            // Exports save their form as settings; the last export posts no CreateHeaderLine, so
            // the stored flag ends as False.
            Assert.Equal("False", _host.Setting("pricemanagersettings.createheaderline"));

            // With backorders allowed the out-of-stock phone counts as available for sale, and its
            // combination is exported as its own SKU row with its overridden price.
            AllowBackorders("Smart Phone");
            _host.Insert(new ProductAttributeCombination { ProductId = Product("Smart Phone").Id, Sku = "PH-1-RED", OverriddenPrice = 690m });
            var forSale = await PostAsync("ExportPriceToFile", new Dictionary<string, string>
            {
                ["ExportProductKey"] = "Sku", ["ExportPrice"] = "true", ["ExportTierPrices"] = "true", ["ExportTierPricesFormatId"] = "1",
                ["ExportProductCombinationPrice"] = "true", ["AvailableForSale"] = "true", ["SearchCategoryId"] = computers
            });
            var lines = (await forSale.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine);
            Assert.Contains("PH-1,650,,,,,,", lines);
            Assert.Contains("PH-1-RED,690,,,,,,", lines);
        }
    

        [Fact]
        public async Task ImportRunsInTheBackgroundOnProductsAndCombinationsBySku()
        {
            SetSkus();
            var notebook = Product("Notebook 14");
            _host.Insert(new ProductAttributeCombination { ProductId = notebook.Id, Sku = "NB-14-RED", OverriddenPrice = 1250m });

            // Rows are SKU, price, cost, old price and tier list; NO-SUCH matches no product or
            // combination, and tier entries may leave out trailing fields.
            var response = await PostAsync("ImportPriceFromFile", new Dictionary<string, string>
            {
                ["ImportProductKey"] = "Sku", ["SkipHeaderLine"] = "true", ["UpdatePrice"] = "true", ["UpdateOldPrice"] = "true", ["UpdateTiersPrice"] = "true"
            }, ("importcsvfile", "ProductSku,Price,Cost,OldPrice,TierPrices\nBK-1,24,0,\nNB-14,1150.5,0,1300,[5:1100;10:1050:3;2:1190:0:0::31/12/2026]\nNB-14-RED,1275,0,0,\nNO-SUCH,1,0,1,\n"));

            // The response arrives before the import has finished.
            Assert.Contains("The import has started", await response.Content.ReadAsStringAsync());
            // Waits until the combination's price from the file has been written.
            await Until(() => _host.All<ProductAttributeCombination>().Single().OverriddenPrice == 1275m);
            notebook = Product("Notebook 14");
            Assert.Equal((1150.5m, 1300m, true), (notebook.Price, notebook.OldPrice, notebook.HasTierPrices));
            // Each tier entry gives quantity and price, then optional role, store, start and end;
            // role 0 is stored as null, so only the quantity-10 tier gets role 3 and only the
            // quantity-2 tier an end date.
            Assert.Equal(new[] { (2, 1190m, (int?)null, (DateTime?)null, (DateTime?)new DateTime(2026, 12, 31)), (5, 1100m, null, null, null), (10, 1050m, 3, null, null) },
                _host.All<TierPrice>().Select(t => (t.Quantity, t.Price, t.CustomerRoleId, t.StartDateTimeUtc, t.EndDateTimeUtc)).OrderBy(t => t.Quantity));
            // The phone has no row and keeps 650; the novel is expected to keep its price of 25.
            Assert.Equal(new[] { 650m, 25m }, new[] { Product("Smart Phone").Price, Product("Summer Novel").Price });

            //an upload while a task runs is not taken
            var runner = _host.Use(s => s.GetRequiredService<MelveVo.Plugin.Misc.PriceManager.Service.IAsyncRunner>());
            // Forcing the runner's private _finished field to true makes the controller answer a
            // new upload as if a task were running.
            var finished = typeof(MelveVo.Plugin.Misc.PriceManager.Service.AsyncRunner).GetField("_finished", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            finished.SetValue(runner, true);
            var refused = await (await PostAsync("ImportPriceFromFile", new Dictionary<string, string> { ["ImportProductKey"] = "Sku", ["UpdatePrice"] = "true" },
                ("importcsvfile", "PH-1,600\n"))).Content.ReadAsStringAsync();
            // Set back to false once the refused response has been read.
            finished.SetValue(runner, false);
            Assert.DoesNotContain("The import has started", refused);
            Assert.Contains("A background task is running", refused);
        }
    

        [Fact]
        public async Task AdvancedImportByGtinTakesAPercentageOffTheSourcePriceWithRounding()
        {
            var phone = Product("Smart Phone");
            phone.Gtin = "4006381333931";
            Update(phone);
            // The product and its combination carry distinct GTINs, which the import keys on.
            _host.Insert(new ProductAttributeCombination { ProductId = phone.Id, Gtin = "4006381333948", OverriddenPrice = 700m });

            // Advanced updating takes 20 percent off the file's price and rounds to whole units
            // before writing to OldPrice: 999 × 0.8 = 799.2, stored as 799, while Price stays 650.
            await PostAsync("ImportPriceFromFile", new Dictionary<string, string>
            {
                ["ImportProductKey"] = "Gtin", ["UpdatePrice"] = "true", ["AdvancedUpdating"] = "true", ["ImportFromPriceKey"] = "Price",
                ["ImportToPriceKey"] = "OldPrice", ["ImportUsePercentage"] = "true", ["ImportPricePercentage"] = "20", ["ImportRoundingXNumberOfDigits"] = "0"
            }, ("importcsvfile", "4006381333931,999\n4006381333948,710\n"));

            // The combination is expected to take 710 from the file as it stands.
            await Until(() => _host.All<ProductAttributeCombination>().Single().OverriddenPrice == 710m);
            Assert.Equal((650m, 799m), (Product("Smart Phone").Price, Product("Smart Phone").OldPrice));
        }

        [Fact]
        public async Task SimpleImportAddsTierPricesRowByRow()
        {
            var (notebook, phone, novel) = (Product("Notebook 14"), Product("Smart Phone"), Product("Summer Novel"));
            var registered = _host.All<Nop.Core.Domain.Customers.CustomerRole>().Single(r => r.SystemName == "Registered").Id;

            // Each row is product id, price, quantity and an optional role system name; the header
            // is skipped, a quoted id is accepted, and a bracketed row carries the full
            // quantity:price:role:store:start:end form.
            await PostAsync("SimpleImportPriceFromFile", new Dictionary<string, string>
            {
                ["SimpleImportProductKey"] = "Id", ["SimpleImportPriceKey"] = "TiersPrice", ["SimpleImportSkipHeaderLine"] = "true"
            }, ("simpleimportcsvfile", $"Id,Price,Quantity,Role\n{notebook.Id},1100,5\n{notebook.Id},1000,10,Registered\n\"{phone.Id}\",600,2\n{novel.Id},[4:20:0:1:1/3/2026:31/12/2026]\n"));

            // The import sets HasTierPrices on each product that receives a tier price.
            await Until(() => Product("Smart Phone").HasTierPrices && Product("Summer Novel").HasTierPrices);
            Assert.True(Product("Notebook 14").HasTierPrices);
            // The Registered role name is resolved to its id; the bracketed row gives store 1 and
            // its role 0 is stored as null.
            Assert.Equal(new[] { (notebook.Id, 5, 1100m, (int?)null, 0), (notebook.Id, 10, 1000m, registered, 0), (novel.Id, 4, 20m, null, 1), (phone.Id, 2, 600m, null, 0) },
                _host.All<TierPrice>().Select(t => (t.ProductId, t.Quantity, t.Price, t.CustomerRoleId, t.StoreId)).OrderBy(t => t.ProductId).ThenBy(t => t.Quantity));
            Assert.Equal(new DateTime(2026, 12, 31), _host.All<TierPrice>().Single(t => t.ProductId == novel.Id).EndDateTimeUtc);
        }

        [Fact]
        public async Task MassUpdateTakesAPercentageOffTheFilteredProductsWithRounding()
        {
            // Backorders keep the out-of-stock phone available for sale, so it passes the filter.
            AllowBackorders("Smart Phone");
            // 12.5 percent off the Computers products with one digit: 1200 × 0.875 = 1050 and 650
            // × 0.875 = 568.75, rounded to 568.8; the novel is outside the category and keeps 25.
            await PostAsync("MassUpdate", new Dictionary<string, string>
            {
                ["AvailableForSale"] = "true",
                ["SearchCategoryId"] = _host.All<Category>().Single(c => c.Name == "Computers").Id.ToString(), ["MassUpdateToPriceKey"] = "Price",
                ["UsePercentage"] = "true", ["PricePercentage"] = "12.5", ["RoundingXNumberOfDigits"] = "1"
            });

            await Until(() => Product("Smart Phone").Price != 650m);
            Assert.Equal(new[] { 1050m, 568.8m, 25m }, new[] { Product("Notebook 14").Price, Product("Smart Phone").Price, Product("Summer Novel").Price });
            // The mass update stores its percentage options as settings.
            Assert.Equal(("True", "12.5"), (_host.Setting("pricemanagersettings.usepercentage"), _host.Setting("pricemanagersettings.pricepercentage")));

            await Until(() => !Running());
            // A direct post to the task endpoint once the runner has stopped leaves the notebook
            // at 1050, so the update is not applied a second time.
            await _client.PostAsync("/plugins/MelveVo.PriceManager/RunTask/", new FormUrlEncodedContent(new Dictionary<string, string> { ["typetask"] = "Update" }));
            Assert.Equal(1050m, Product("Notebook 14").Price);
        }

        [Fact]
        public async Task MassUpdateCreatesTierPricesAndUpdatesCombinationsAndAttributeValues()
        {
            var notebook = Product("Notebook 14");
            _host.Insert(new ProductAttributeCombination { ProductId = notebook.Id, Sku = "NB-14-RED", OverriddenPrice = 1250m });
            // A mapping with two values: one adjusted by 80 and one with no adjustment.
            var mapping = new ProductAttributeMapping { ProductId = notebook.Id, ProductAttributeId = 1 };
            _host.Insert(mapping);
            _host.Insert(new ProductAttributeValue { ProductAttributeMappingId = mapping.Id, Name = "16 GB", PriceAdjustment = 80m });
            _host.Insert(new ProductAttributeValue { ProductAttributeMappingId = mapping.Id, Name = "8 GB" });
            // Base form: products named Notebook, 10 percent off, two digits; each post copies it
            // because PostAsync writes the token into the dictionary it receives.
            var form = new Dictionary<string, string> { ["SearchProductName"] = "Notebook", ["UsePercentage"] = "true", ["PricePercentage"] = "10", ["RoundingXNumberOfDigits"] = "2" };

            // From Price into a quantity-3 tier, created since none exists: 1200 × 0.9 = 1080,
            // which the 99-cents option turns into 1079.99.
            await PostAsync("MassUpdate", new Dictionary<string, string>(form)
            {
                ["AnotherSourcePricing"] = "true", ["MassUpdateFromPriceKey"] = "Price", ["MassUpdateToPriceKey"] = "TiersPrice", ["MassUpdateToTierQuantity"] = "3",
                ["MassUpdateTierCreateIfNoExists"] = "true", ["AddInThe99Cents"] = "true"
            });
            await Until(() => _host.All<TierPrice>().Any());
            // Then the combination: 1250 × 0.9 = 1125.
            await PostAsync("MassUpdate", new Dictionary<string, string>(form) { ["MassUpdateToPriceKey"] = "AttributeCombination" });
            await Until(() => _host.All<ProductAttributeCombination>().Single().OverriddenPrice != 1250m);
            // Then attribute value adjustments: 80 × 0.9 = 72, while the value without an
            // adjustment stays 0.
            await PostAsync("MassUpdate", new Dictionary<string, string>(form) { ["MassUpdateToPriceKey"] = "ProductAttribute" });
            await Until(() => _host.All<ProductAttributeValue>().Any(v => v.PriceAdjustment != 80m && v.PriceAdjustment > 0));

            Assert.Equal((notebook.Id, 3, 1079.99m), _host.All<TierPrice>().Select(t => (t.ProductId, t.Quantity, t.Price)).Single());
            Assert.True(Product("Notebook 14").HasTierPrices);
            Assert.Equal(1125m, _host.All<ProductAttributeCombination>().Single().OverriddenPrice);
            Assert.Equal(new[] { 72m, 0m }, _host.All<ProductAttributeValue>().OrderBy(v => v.Id).Select(v => v.PriceAdjustment));
            // None of the three targets touches the product's own price.
            Assert.Equal(1200m, Product("Notebook 14").Price);

            // The runner must be idle before the next mass update is posted.
            await Until(() => !Running());
            // From the quantity-3 tier into Price for the Computers category: 1079.99 × 0.9 =
            // 971.991, rounded to 971.99; the phone has no such tier and keeps 650.
            await PostAsync("MassUpdate", new Dictionary<string, string>(form)
            {
                ["SearchProductName"] = "", ["SearchCategoryId"] = _host.All<Category>().Single(c => c.Name == "Computers").Id.ToString(), ["AnotherSourcePricing"] = "true",
                ["MassUpdateFromPriceKey"] = "TiersPrice", ["MassUpdateFromTierQuantity"] = "3", ["MassUpdateToPriceKey"] = "Price"
            });
            await Until(() => Product("Notebook 14").Price != 1200m);
            // Waits for the task to end as well, so the phone's unchanged price is checked after
            // every product was processed.
            await Until(() => !Running());
            Assert.Equal((971.99m, 650m), (Product("Notebook 14").Price, Product("Smart Phone").Price));
        }

        [Fact]
        public async Task MaintenanceButtonsClearStaleTierPriceFlagsAndRemoveDuplicates()
        {
            var (notebook, novel) = (Product("Notebook 14"), Product("Summer Novel"));
            // Both flags are set but only the notebook gets tier rows, two of them sharing
            // quantity 5.
            notebook.HasTierPrices = novel.HasTierPrices = true;
            Update(notebook);
            Update(novel);
            foreach (var (quantity, price) in new[] { (5, 1100m), (5, 1090m), (10, 1000m) })
                _host.Insert(new TierPrice { ProductId = notebook.Id, Quantity = quantity, Price = price });

            // The first button resets HasTierPrices from the tier rows that exist; the second
            // keeps one tier per duplicated quantity, and the earlier inserted 1100 survives.
            await _host.PostAsync(Configure, new Dictionary<string, string> { ["updatehastierprices"] = "" });
            await _host.PostAsync(Configure, new Dictionary<string, string> { ["removeduplicatetierprices"] = "" });

            Assert.Equal((true, false), (Product("Notebook 14").HasTierPrices, Product("Summer Novel").HasTierPrices));
            Assert.Equal(new[] { 1100m, 1000m }, _host.All<TierPrice>().OrderBy(t => t.Id).Select(t => t.Price));
        }

        [Fact]
        public async Task DebugLogIsDownloadedAndCleared()
        {
            // The log lives under the app base directory; deleting it first means its content
            // comes from this test only.
            var log = Path.Combine(AppContext.BaseDirectory, "Plugins/MelveVo.PriceManager/_log.txt");
            File.Delete(log);
            await _host.PostAsync(Configure, new Dictionary<string, string> { ["showDebugInfo"] = "true", ["save"] = "" });
            // An export with no filter covers the three seeded products, which the log reports as
            // 3 rows.
            await PostAsync("ExportPriceToFile", new Dictionary<string, string> { ["ExportPrice"] = "true" });

            var download = await _client.GetAsync("/Admin/PriceManagerSettings/GetLogFile");
            Assert.Equal("text/plain", download.Content.Headers.ContentType?.MediaType);
            Assert.Contains("Export - 3 row(s) exported.", await download.Content.ReadAsStringAsync());

            await _host.GetAsync("/Admin/PriceManagerSettings/ClearLogFile");

            Assert.False(File.Exists(log));
            // With the file deleted, GetLogFile answers with the configure page instead.
            Assert.Contains("<h1>Price manager</h1>", await _host.GetAsync("/Admin/PriceManagerSettings/GetLogFile"));
        }
    }
}
