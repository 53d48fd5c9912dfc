/*
 * End-to-end checks of an articles plugin running inside an in-process shop host. Each test drives
 * the admin and public sites over HTTP: it posts forms, fetches pages and JSON grids, then reads
 * the repositories directly to see which rows, settings, slugs and localized values resulted. A
 * set of small helpers wraps the host. One reads a whole table, one folds form pairs into a
 * dictionary, two scrape hidden input values out of returned HTML, and one posts the article
 * create form with defaults. Tests that need the host's per-client state, such as a chosen store
 * scope or an antiforgery pair, reuse one client across their requests, and PublicCatalogAsync
 * seeds the group tree and articles that the public-page tests share.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.Articles;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;

namespace Plugins.Tests
{
    /// <summary>Part 006: articles, groups, templates, comments and the settings.</summary>
    public class ArticlesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts from its
        /// own freshly installed host; Dispose releases it afterwards.
        /// </summary>
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Resolves the URL record service inside a host call and returns the slug it reports for
        /// the article, so tests compare slugs without knowing how URL records are stored.
        /// </summary>
        private string SeName(Article article) => _host.Use(s => s.GetRequiredService<Nop.Services.Seo.IUrlRecordService>().GetSeName(article));

        /// <summary>
        /// Loads the entire table through its repository and materializes it with ToList, so the
        /// rows can be inspected after the call returns; if the table has been dropped the read
        /// throws, which the uninstall test relies on.
        /// </summary>
        private List<TEntity> Rows<TEntity>() where TEntity : Nop.Core.BaseEntity =>
            _host.Use(s => s.GetRequiredService<Nop.Core.Data.IRepository<TEntity>>().Table.ToList());

        /// <summary>
        /// Form pairs are grouped by key and the last value of each key wins, so a caller can
        /// override a default by appending the same key: posting ("Body", "Text of Second news")
        /// and then ("Body", "Goal scored") sends only "Goal scored". Repeated keys therefore
        /// cannot be sent through this helper.
        /// </summary>
        private Task<string> PostAsync(string url, params (string Key, string Value)[] form) =>
            _host.PostAsync(url, form.GroupBy(f => f.Key).ToDictionary(f => f.Key, f => f.Last().Value));

        /// <summary>
        /// Parses a response body and hands back its root element for property lookups on grid and
        /// AJAX results.
        /// </summary>
        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        /// <summary>
        /// Finds the first tag whose name attribute equals the escaped name and returns the value
        /// attribute that follows it in the same tag; for &lt;input name="SeName" type="text"
        /// value="first-news"&gt; it gives first-news. With no match it returns an empty string,
        /// and a tag that puts value before name is not matched.
        /// </summary>
        private static string Value(string html, string name) =>
            System.Text.RegularExpressions.Regex.Match(html, $"name=\"{System.Text.RegularExpressions.Regex.Escape(name)}\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Posts the admin create form with a title, a body of "Text of " plus the title, Published
        /// set and a save button; the extra values are appended after these defaults, so through
        /// PostAsync they replace any default with the same key.
        /// </summary>
        private Task<string> CreateArticleAsync(string title, params (string Key, string Value)[] values) =>
            PostAsync("/Admin/ArticleAdmin/Create", new[] { ("Title", title), ("Body", "Text of " + title), ("Published", "true"), ("DateUtc", "2026-01-02"), ("save", "") }
                .Concat(values).ToArray());

        [Fact]
        public async Task InstallCreatesTablesSettingsResourcesTemplatesAndUninstallDropsThem()
        {
            // The host installs the plugin when it starts, so its setting version, widget
            // activation, resources, default template, notification message template and enabled
            // activity type are already present before any request.
            Assert.Equal("302", _host.Setting("articlessettings.version"));
            Assert.Contains("MelveVo-Articles", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.Misc.Articles.Menu.Articles");
            Assert.Equal("ArticlePage", Assert.Single(Rows<ArticleTemplate>()).ViewPath);
            Assert.Single(Rows<MessageTemplate>(), t => t.Name == "Articles.ArticleCommentStoreOwnerNotification");
            Assert.Contains(Rows<Nop.Core.Domain.Logging.ActivityLogType>(), t => t.SystemKeyword == "PublicStore.AddArticleComment" && t.Enabled);
            //the store's own privacy topic in place of the one the plugin made
            _host.Use(s =>
            {
                // The privacy topic the plugin created is replaced with one of the store's own, so
                // the final assertion shows that uninstalling removes only what the plugin made
                // and leaves this topic in place.
                var topics = s.GetRequiredService<Nop.Core.Data.IRepository<Nop.Core.Domain.Topics.Topic>>();
                topics.Delete(topics.Table.Single(t => t.SystemName == "PrivacyInfo"));
                topics.Insert(new Nop.Core.Domain.Topics.Topic { SystemName = "PrivacyInfo", Body = "Our policy", Published = true });
                // Use needs a result to return, so host calls made only for their side effects
                // return 0.
                return 0;
            });

            // Uninstall is triggered the way the admin does it, by posting the plugin's system
            // name.
            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "MelveVo-Articles" });

            Assert.Null(_host.Setting("articlessettings.version"));
            // The widget setting may be removed entirely, and the fallback to an empty string
            // keeps DoesNotContain from receiving null.
            Assert.DoesNotContain("MelveVo-Articles", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.DoesNotContain(Rows<MessageTemplate>(), t => t.Name == "Articles.ArticleCommentStoreOwnerNotification");
            // After uninstall the article table no longer exists, so reading it through the
            // repository throws.
            Assert.ThrowsAny<Exception>(() => Rows<Article>());
            Assert.Equal("Our policy", Rows<Nop.Core.Domain.Topics.Topic>().Single(t => t.SystemName == "PrivacyInfo").Body);
        }

        [Fact]
        public async Task SettingsPageShowsTheTrialAndSavesPerStoreOverrides()
        {
            var page = await _host.GetAsync("/Admin/ArticlesSettings/Configure");
            Assert.Contains("name=\"PageSize\"", page);
            // The settings page shows the trial notice because no registration has been entered.
            Assert.Contains("The plugin is not registered", page);

            _host.Insert(new Store { Name = "Second store", Url = "http://second/", DisplayOrder = 2 });
            var second = _host.All<Store>().Single(s => s.Name == "Second store");
            // One client is used for the scope change and the save, so the second store chosen on
            // the next line is still in effect when the settings are posted.
            var client = _host.CreateClient();
            await _host.PostAsync("/Admin/Setting/ChangeStoreScopeConfiguration", new Dictionary<string, string> { ["storeId"] = second.Id.ToString() }, client);
            // Only PageSize carries an override flag; NumberOfTags is posted without one.
            await _host.PostAsync("/Admin/ArticlesSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["PageSize"] = "7", ["PageSize_OverrideForStore"] = "true", ["NumberOfTags"] = "9"
            }, client);

            // The overridden value is stored for the second store only, while the store-wide
            // PageSize keeps 10; NumberOfTags, lacking its flag, gets no row for that store and
            // reads back as null.
            Assert.Equal("7", _host.Setting("articlessettings.pagesize", second.Id));
            Assert.Equal("10", _host.Setting("articlessettings.pagesize"));
            Assert.Null(_host.Setting("articlessettings.numberoftags", second.Id));
        }

        [Fact]
        public async Task DebugLogIsDownloadedAndCleared()
        {
            // Posting showDebugInfo switches on the plugin's log, so the tab-list request that
            // follows writes a line naming its action and arguments.
            await _host.PostAsync("/Admin/ArticlesSettings/Configure", new Dictionary<string, string> { ["Enabled"] = "true", ["PageSize"] = "10", ["showDebugInfo"] = "true" });
            await PostAsync("/Admin/ArticleAdmin/AdminTabStripContentList", ("Page", "1"), ("PageSize", "10"), ("entitygroup", "p.productid"), ("entityid", "1"));

            Assert.Contains("AdminTabStripContentList 1: entitygroup=p.productid", await _host.GetAsync("/Admin/ArticlesSettings/GetLogFile"));

            // Clearing the log removes the entry, and a second download no longer contains it.
            await _host.GetAsync("/Admin/ArticlesSettings/ClearLogFile");
            Assert.DoesNotContain("AdminTabStripContentList", await _host.GetAsync("/Admin/ArticlesSettings/GetLogFile"));
        }

        [Fact]
        public async Task SampleDataCreatesNestedGroupsAndArticlesWithSlugs()
        {
            // The sample-data action creates eleven groups, at least one of them nested under a
            // parent, and three articles, each with a picture and an Article URL record; the admin
            // list then reports a total of 3.
            await _host.GetAsync("/Admin/ArticlesSettings/CreateSampleData");

            var groups = Rows<ArticleGroup>();
            Assert.Equal(11, groups.Count);
            Assert.Contains(groups, g => g.ParentGroupId > 0);
            Assert.Equal(3, Rows<Article>().Count);
            Assert.All(Rows<Article>(), a => Assert.NotEqual(0, a.PictureId));
            Assert.All(Rows<Article>(), a => Assert.Contains(_host.All<UrlRecord>(), u => u.EntityName == "Article" && u.EntityId == a.Id));
            var list = Json(await PostAsync("/Admin/ArticleAdmin/List", ("Page", "1"), ("PageSize", "10")));
            Assert.Equal(3, list.GetProperty("total").GetInt32());
        }

        [Fact]
        public async Task ArticlesAreCreatedEditedAndDeletedWithSlugAndLocales()
        {
            Assert.Contains("name=\"Title\"", await _host.GetAsync("/Admin/ArticleAdmin/Create"));
            // Locales[0] with language 1 carries a translated title, which is saved as a
            // LocalizedProperty row keyed by the Article group and the Title key.
            await CreateArticleAsync("First news", ("SeName", "first-news"), ("Locales[0].LanguageId", "1"), ("Locales[0].Title", "Erste"));
            var article = Assert.Single(Rows<Article>());
            Assert.Equal("first-news", SeName(article));
            Assert.Contains(_host.All<LocalizedProperty>(), p => p.LocaleKeyGroup == "Article" && p.LocaleKey == "Title" && p.LocaleValue == "Erste");

            var editPage = await _host.GetAsync($"/Admin/ArticleAdmin/Edit/{article.Id}");
            Assert.Contains("First news", editPage);
            // The edit form is posted with the SeName read back from the edit page, so renaming
            // the article to "Renamed" keeps the slug first-news, and the public page is then
            // served at /first-news with the new heading.
            await PostAsync("/Admin/ArticleAdmin/Edit", ("Id", article.Id.ToString()), ("Title", "Renamed"), ("Body", "b"), ("DateUtc", "2026-01-02"),
                ("SeName", Value(editPage, "SeName")), ("save", ""));
            Assert.Equal("Renamed", Assert.Single(Rows<Article>()).Title);
            Assert.Equal("first-news", SeName(Rows<Article>()[0]));
            Assert.Contains("<h1>Renamed</h1>", await _host.GetAsync("/first-news"));

            // Delete takes the article id in the path and removes the row.
            await PostAsync($"/Admin/ArticleAdmin/Delete/{article.Id}");
            Assert.Empty(Rows<Article>());
        }

        [Fact]
        public async Task AnEmptyTitleIsRefusedAndTheTrialStopsAt25Articles()
        {
            // An empty title fails validation, the page comes back with the validation summary,
            // and nothing is stored.
            var refused = await CreateArticleAsync("");
            Assert.Contains("validation-summary-errors", refused);
            Assert.Empty(Rows<Article>());

            // Twenty-five articles are inserted through the service, bypassing the controller. Use
            // runs each lambda before the loop moves on, so the titles run from A0 to A24. The
            // twenty-sixth create through the admin form is then refused with the trial message,
            // and the count stays at 25.
            for (var i = 0; i < 25; i++)
                _host.Use(s => { s.GetRequiredService<IArticleService>().InsertArticle(new Article { Title = $"A{i}", Body = "b", Published = true, DateUtc = DateTime.UtcNow }); return 0; });
            var page = await CreateArticleAsync("Twenty-sixth");
            Assert.Contains("The trial version allows at most 25 articles.", page);
            Assert.Equal(25, Rows<Article>().Count);
        }

        /// <summary>
        /// Scrapes the antiforgery token, expecting its attributes in the order name, type, value;
        /// when no such input exists it returns an empty string.
        /// </summary>
        private static string Token(string html) =>
            System.Text.RegularExpressions.Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        [Fact]
        public async Task GroupsAreCreatedEditedWithTheirArticlesAndDeleted()
        {
            Assert.Contains("name=\"Name\"", await _host.GetAsync("/Admin/ArticleGroup/Create"));
            await PostAsync("/Admin/ArticleGroup/Create", ("Name", "News"), ("Published", "true"), ("SeName", "news"), ("save", ""));
            var root = Assert.Single(Rows<ArticleGroup>());
            // The child group names the first group as its parent, and the admin list builds the
            // breadcrumb News/Sport from that chain.
            await PostAsync("/Admin/ArticleGroup/Create", ("Name", "Sport"), ("ParentGroupId", root.Id.ToString()), ("Published", "true"), ("SeName", "my-sport"), ("save", ""));
            var child = Rows<ArticleGroup>().Single(g => g.Name == "Sport");
            Assert.Equal(root.Id, child.ParentGroupId);

            var list = Json(await PostAsync("/Admin/ArticleGroup/List", ("Page", "1"), ("PageSize", "10")));
            Assert.Contains(list.GetProperty("data").EnumerateArray(), g => g.GetProperty("breadcrumb").GetString() == "News/Sport");

            // The edit page is fetched and posted with one client, because ASP.NET Core
            // antiforgery checks the form token against the cookie issued to that same client.
            var client = _host.CreateClient();
            var edit = await _host.GetAsync($"/Admin/ArticleGroup/Edit/{child.Id}", client);
            // The group is renamed to Football while the scraped SeName is posted back unchanged,
            // so the active URL record keeps the slug my-sport and the public page at /my-sport
            // shows the new name.
            await _host.PostAsync("/Admin/ArticleGroup/Edit", new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = Token(edit), ["Id"] = child.Id.ToString(), ["Name"] = "Football", ["ParentGroupId"] = root.Id.ToString(),
                ["Published"] = "true", ["SeName"] = Value(edit, "SeName"), ["save"] = ""
            }, client);
            Assert.Equal("Football", Rows<ArticleGroup>().Single(g => g.Id == child.Id).Name);
            Assert.Equal("my-sport", _host.All<UrlRecord>().Single(u => u.EntityName == "ArticleGroup" && u.EntityId == child.Id && u.IsActive).Slug);
            Assert.Contains("<h1>Football</h1>", await _host.GetAsync("/my-sport"));

            await CreateArticleAsync("Match report");
            var article = Assert.Single(Rows<Article>());
            // The popup form already carries the group id, and posting it with the selected
            // article creates the group-article mapping that the article grid then lists.
            Assert.Contains("value=\"" + child.Id + "\"", await _host.GetAsync($"/Admin/ArticleGroup/ArticleAddPopup?groupId={child.Id}"));
            await PostAsync("/Admin/ArticleGroup/ArticleAddPopup", ("GroupId", child.Id.ToString()), ("SelectedArticleIds", article.Id.ToString()), ("save", ""));
            var articles = Json(await PostAsync("/Admin/ArticleGroup/ArticleList", ("Page", "1"), ("PageSize", "10"), ("articlegroupId", child.Id.ToString())));
            Assert.Equal("Match report", Assert.Single(articles.GetProperty("data").EnumerateArray()).GetProperty("articleTitle").GetString());
            var mappingId = Assert.Single(articles.GetProperty("data").EnumerateArray()).GetProperty("id").GetInt32();
            // ArticleDelete answers a GET with 405, so a mapping can only be removed by POST, as
            // the next line does.
            Assert.Equal(System.Net.HttpStatusCode.MethodNotAllowed, (await _host.CreateClient().GetAsync($"/Admin/ArticleGroup/ArticleDelete?id={mappingId}")).StatusCode);
            await PostAsync("/Admin/ArticleGroup/ArticleDelete", ("id", mappingId.ToString()));
            Assert.Empty(Json(await PostAsync("/Admin/ArticleGroup/ArticleList", ("Page", "1"), ("PageSize", "10"), ("articlegroupId", child.Id.ToString()))).GetProperty("data").EnumerateArray());

            await PostAsync($"/Admin/ArticleGroup/Delete/{child.Id}");
            // Either form of deletion satisfies the assertion: the row may be gone or kept with
            // Deleted set.
            Assert.DoesNotContain(Rows<ArticleGroup>(), g => g.Id == child.Id && !g.Deleted);
        }

        [Fact]
        public async Task TemplatesAreListedAddedUpdatedAndDeleted()
        {
            Assert.Contains("article-templates", await _host.GetAsync("/Admin/ArticleTemplate/ArticleTemplates"));
            await PostAsync("/Admin/ArticleTemplate/ArticleTemplateAdd", ("Name", "Wide"), ("ViewPath", "WidePage"), ("DisplayOrder", "2"));
            // Start and Length page the template grid; recordsTotal is 2, the installed
            // ArticlePage template plus Wide.
            var list = Json(await PostAsync("/Admin/ArticleTemplate/ArticleTemplates", ("Start", "0"), ("Length", "15")));
            Assert.Equal(2, list.GetProperty("recordsTotal").GetInt32());
            var wide = Rows<ArticleTemplate>().Single(t => t.Name == "Wide");

            await PostAsync("/Admin/ArticleTemplate/ArticleTemplateUpdate", ("Id", wide.Id.ToString()), ("Name", "Wider"), ("ViewPath", "WidePage"), ("DisplayOrder", "3"));
            Assert.Equal("Wider", Rows<ArticleTemplate>().Single(t => t.Id == wide.Id).Name);
            // A template with an empty name and view path is rejected with a response containing
            // "error".
            Assert.Contains("error", await PostAsync("/Admin/ArticleTemplate/ArticleTemplateAdd", ("Name", ""), ("ViewPath", "")));

            await PostAsync("/Admin/ArticleTemplate/ArticleTemplateDelete", ("id", wide.Id.ToString()));
            // Deleting Wide leaves only the template created at install.
            Assert.Single(Rows<ArticleTemplate>());
        }

        [Fact]
        public async Task CommentsAreListedPageByPageFilteredAndDeletedWithTheCountKept()
        {
            await CreateArticleAsync("First");
            await CreateArticleAsync("Second");
            var (first, second) = (Rows<Article>().Single(a => a.Title == "First"), Rows<Article>().Single(a => a.Title == "Second"));
            var customerId = _host.All<Nop.Core.Domain.Customers.Customer>()[0].Id;
            // The comments are written straight to the repository: two on First and one on Second.
            _host.Use(s =>
            {
                var comments = s.GetRequiredService<Nop.Core.Data.IRepository<ArticleComment>>();
                foreach (var (article, text) in new[] { (first, "one"), (first, "two"), (second, "three") })
                    comments.Insert(new ArticleComment { ArticleId = article.Id, CustomerId = customerId, CommentText = text, CreatedOnUtc = DateTime.UtcNow });
                return 0;
            });
            Assert.Contains("id=\"comments\"", await _host.GetAsync("/Admin/ArticleAdmin/Comments"));

            // Page 2 with a page size of 2 over three comments holds one row, while total still
            // reports all 3.
            var page2 = Json(await PostAsync("/Admin/ArticleAdmin/Comments", ("Page", "2"), ("PageSize", "2")));
            Assert.Equal(3, page2.GetProperty("total").GetInt32());
            Assert.Single(page2.GetProperty("data").EnumerateArray());
            var ofFirst = Json(await PostAsync("/Admin/ArticleAdmin/Comments", ("Page", "1"), ("PageSize", "10"), ("filterByArticleId", first.Id.ToString())));
            // Filtering by article returns only First's comments, in the order one, two.
            Assert.Equal(new[] { "one", "two" }, ofFirst.GetProperty("data").EnumerateArray().Select(c => c.GetProperty("comment").GetString()));

            var ids = Rows<ArticleComment>().Where(c => c.ArticleId == first.Id).Select(c => c.Id).ToList();
            // After each delete the stored CommentCount equals the comments left on the article,
            // going from two to 1 after this single delete and to 0 after the batch delete by
            // selectedIds; Second's comment remains.
            await PostAsync("/Admin/ArticleAdmin/CommentDelete", ("id", ids[0].ToString()));
            Assert.Equal(1, Rows<Article>().Single(a => a.Id == first.Id).CommentCount);
            await PostAsync("/Admin/ArticleAdmin/DeleteSelectedComments", ("selectedIds", ids[1].ToString()));
            Assert.Equal(0, Rows<Article>().Single(a => a.Id == first.Id).CommentCount);
            Assert.Single(Rows<ArticleComment>());
        }

        [Fact]
        public async Task EntityTabsListAddAndRemoveTheArticlesOfAProductAndAManufacturerAndTheCustomerTabListsTheirComments()
        {
            await CreateArticleAsync("Review");
            var article = Assert.Single(Rows<Article>());
            var product = _host.All<Nop.Core.Domain.Catalog.Product>()[0];
            var manufacturer = _host.All<Nop.Core.Domain.Catalog.Manufacturer>()[0];

            // Posts the tab grid for an entity group and id and returns the article titles it
            // lists.
            async Task<string[]> TitlesAsync(string group, int id) =>
                Json(await PostAsync("/Admin/ArticleAdmin/AdminTabStripContentList", ("Page", "1"), ("PageSize", "10"), ("entitygroup", group), ("entityid", id.ToString())))
                    .GetProperty("data").EnumerateArray().Select(a => a.GetProperty("title").GetString()).ToArray();
            // The same add-and-list steps run for a product and for a manufacturer, each
            // identified by its entity group string and id.
            foreach (var (group, id) in new[] { ("p.productid", product.Id), ("p.manufacturerid", manufacturer.Id) })
            {
                Assert.Contains($"data-group=\"{group}\"", await _host.GetAsync($"/Admin/ArticleAdmin/AdminTabStripContent?entitygroup={group}&entityid={id}"));
                Assert.Contains($"value=\"{group}\"", await _host.GetAsync($"/Admin/ArticleAdmin/ArticleAddPopup?entitygroup={group}&entityid={id}"));
                await PostAsync("/Admin/ArticleAdmin/ArticleAddPopup", ("EntityGroup", group), ("EntityId", id.ToString()), ("SelectedArticleIds", article.Id.ToString()), ("save", ""));
                Assert.Equal(new[] { "Review" }, await TitlesAsync(group, id));
            }
            // No article was attached to any category, so the category tab lists nothing.
            Assert.Empty(await TitlesAsync("c.categoryid", _host.All<Nop.Core.Domain.Catalog.Category>()[0].Id));

            // Removing the article from the product tab deletes only the product mapping, and the
            // manufacturer mapping is still there.
            await PostAsync("/Admin/ArticleAdmin/AdminTabStripContentDelete", ("id", article.Id.ToString()), ("entitygroup", "p.productid"), ("entityid", product.Id.ToString()));
            Assert.Empty(await TitlesAsync("p.productid", product.Id));
            Assert.Single(Rows<ArticleManufacturer>());

            var customerId = _host.All<Nop.Core.Domain.Customers.Customer>()[0].Id;
            _host.Use(s => { s.GetRequiredService<Nop.Core.Data.IRepository<ArticleComment>>().Insert(new ArticleComment { ArticleId = article.Id, CustomerId = customerId, CommentText = "Well said", CreatedOnUtc = DateTime.UtcNow }); return 0; });
            // The customer edit page embeds the plugin's comment tab, and that tab's list returns
            // the comment together with its article's title.
            Assert.Contains("AdminTabStripContentCustomerList", await _host.GetAsync($"/Admin/Customer/Edit/{customerId}"));
            Assert.Contains("AdminTabStripContentCustomerList", await _host.GetAsync($"/Admin/ArticleAdmin/AdminTabStripContentCustomer?entitygroup=admin_customer_details_block&entityid={customerId}"));
            var comments = Json(await PostAsync("/Admin/ArticleAdmin/AdminTabStripContentCustomerList", ("Page", "1"), ("PageSize", "10"), ("entityid", customerId.ToString())));
            Assert.Equal("Review", Assert.Single(comments.GetProperty("data").EnumerateArray()).GetProperty("articleTitle").GetString());
        }

        [Fact]
        public async Task AnArticlesProductsCategoriesManufacturersAndGroupsAreEditedInItsGrids()
        {
            await CreateArticleAsync("Guide");
            var article = Assert.Single(Rows<Article>());
            var id = article.Id.ToString();
            var editPage = await _host.GetAsync($"/Admin/ArticleAdmin/Edit/{id}");
            // The edit page offers category, manufacturer and group selects for attaching the
            // article.
            Assert.All(new[] { "CategoryId", "ManufacturerId", "GroupId" }, field => Assert.Contains($"<select name=\"{field}\">", editPage));
            var product = _host.All<Nop.Core.Domain.Catalog.Product>()[0];
            Assert.Contains("id=\"search-products\"", await _host.GetAsync($"/Admin/ArticleAdmin/ProductAddPopup?articleid={id}"));
            // Searching by the product's exact name returns just that product, whose id is then
            // posted to the popup to map it.
            var found = Json(await PostAsync("/Admin/ArticleAdmin/ProductAddPopupList", ("Page", "1"), ("PageSize", "10"), ("SearchProductName", product.Name)));
            Assert.Equal(product.Id, Assert.Single(found.GetProperty("data").EnumerateArray()).GetProperty("id").GetInt32());
            await PostAsync("/Admin/ArticleAdmin/ProductAddPopup", ("ArticleId", id), ("SelectedProductIds", product.Id.ToString()), ("save", ""));
            var mapping = Assert.Single(Rows<ArticleProduct>());
            // The grid update changes only DisplayOrder1 of the mapping, and the list reads back
            // 5.
            await PostAsync("/Admin/ArticleAdmin/ProductUpdate", ("Id", mapping.Id.ToString()), ("DisplayOrder1", "5"));
            var products = Json(await PostAsync("/Admin/ArticleAdmin/ProductList", ("Page", "1"), ("PageSize", "10"), ("articleId", id)));
            Assert.Equal(5, Assert.Single(products.GetProperty("data").EnumerateArray()).GetProperty("displayOrder1").GetInt32());
            await PostAsync("/Admin/ArticleAdmin/ProductDelete", ("id", mapping.Id.ToString()));
            Assert.Empty(Rows<ArticleProduct>());

            var category = _host.All<Nop.Core.Domain.Catalog.Category>()[0];
            // Category, manufacturer and group mappings are added through their insert actions,
            // and each grid lists the mapped name.
            await PostAsync("/Admin/ArticleAdmin/ArticleCategoryInsert", ("ArticleId", id), ("CategoryId", category.Id.ToString()), ("DisplayOrder2", "1"));
            var categories = Json(await PostAsync("/Admin/ArticleAdmin/ArticleCategoryList", ("Page", "1"), ("PageSize", "10"), ("articleId", id)));
            Assert.Equal(category.Name, Assert.Single(categories.GetProperty("data").EnumerateArray()).GetProperty("category").GetString());
            var manufacturer = _host.All<Nop.Core.Domain.Catalog.Manufacturer>()[0];
            await PostAsync("/Admin/ArticleAdmin/ArticleManufacturerInsert", ("ArticleId", id), ("ManufacturerId", manufacturer.Id.ToString()));
            Assert.Equal(manufacturer.Id, Assert.Single(Rows<ArticleManufacturer>()).ManufacturerId);

            await PostAsync("/Admin/ArticleGroup/Create", ("Name", "Guides"), ("Published", "true"), ("save", ""));
            var group = Assert.Single(Rows<ArticleGroup>());
            await PostAsync("/Admin/ArticleAdmin/ArticleGroupInsert", ("ArticleId", id), ("GroupId", group.Id.ToString()));
            var groups = Json(await PostAsync("/Admin/ArticleAdmin/ArticleGroupList", ("Page", "1"), ("PageSize", "10"), ("articleId", id)));
            Assert.Equal("Guides", Assert.Single(groups.GetProperty("data").EnumerateArray()).GetProperty("group").GetString());
        }

        /// <summary>A group "News" (slug news) with a subgroup "Sport", and the articles "First news" (in News, tag "city") and "Second news" (in Sport).</summary>
        private async Task<(ArticleGroup News, ArticleGroup Sport)> PublicCatalogAsync()
        {
            await PostAsync("/Admin/ArticleGroup/Create", ("Name", "News"), ("Published", "true"), ("SeName", "news"), ("save", ""));
            var news = Rows<ArticleGroup>().Single();
            await PostAsync("/Admin/ArticleGroup/Create", ("Name", "Sport"), ("ParentGroupId", news.Id.ToString()), ("Published", "true"), ("SeName", "sport"), ("save", ""));
            var sport = Rows<ArticleGroup>().Single(g => g.Name == "Sport");
            // Only First news gets a tag, comments, sitemap inclusion and the home-page flag; the
            // later tests tell the two articles apart by these differences.
            await CreateArticleAsync("First news", ("SeName", "first-news"), ("Tags", "city"), ("AllowComments", "true"), ("IncludeInSitemap", "true"), ("ShowOnHomePage", "true"));
            // The appended Body replaces the default text, so "goal" appears only in Second news.
            await CreateArticleAsync("Second news", ("SeName", "second-news"), ("Body", "Goal scored"));
            // Articles are attached to groups after creation, First news to News and Second news
            // to Sport.
            foreach (var (title, group) in new[] { ("First news", news), ("Second news", sport) })
                await PostAsync("/Admin/ArticleAdmin/ArticleGroupInsert", ("ArticleId", Rows<Article>().Single(a => a.Title == title).Id.ToString()), ("GroupId", group.Id.ToString()));
            return (news, sport);
        }

        [Fact]
        public async Task AllArticlesAndGroupPagesListTheirArticlesBySlugAndAMissingGroupIsNotFound()
        {
            await PublicCatalogAsync();
            var all = await _host.GetAsync("/articles/");
            Assert.Contains("<title>Articles</title>", all);
            Assert.Contains("href=\"/first-news\"", all);
            Assert.Contains("href=\"/second-news\"", all);
            var news = await _host.GetAsync("/news");
            Assert.Contains("<title>News</title>", news);
            Assert.Contains("<h1>News</h1>", news);
            Assert.Contains("First news", news);
            // The assertion fails only on that exact link text followed by a newline, not on every
            // occurrence of the title on the News page.
            Assert.DoesNotContain("Second news</a>\n", news);
            Assert.Contains("Second news", await _host.GetAsync("/sport"));
            // A group id that does not exist answers 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _host.CreateClient().GetAsync("/articles/List/999")).StatusCode);
        }

        [Fact]
        public async Task AnArticlePageShowsOpenGraphAndJsonLdHasAPrintViewAndOldUrlsRedirect()
        {
            await PublicCatalogAsync();
            var page = await _host.GetAsync("/first-news");
            Assert.Contains("<h1>First news</h1>", page);
            // Only the part before </head> is searched, so the title and the og:title are checked
            // where the head puts them and not in the body.
            var head = page[..page.IndexOf("</head>")];
            Assert.Contains("<title>First news</title>", head);
            Assert.Equal("First news", ShopHost.Meta(head, "og:title"));
            // Exactly one JSON-LD script is rendered, and its mainEntityOfPage has the type
            // ImageObject.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(page, "<script type=\"application/ld\\+json\">"));
            var ld = System.Text.RegularExpressions.Regex.Match(page, "<script type=\"application/ld\\+json\">(.*?)</script>", System.Text.RegularExpressions.RegexOptions.Singleline);
            Assert.Equal("ImageObject", Json(ld.Groups[1].Value).GetProperty("mainEntityOfPage").GetProperty("@type").GetString());
            // command=print renders a page that calls window.print() and omits the site header.
            var print = await _host.GetAsync("/first-news?command=print");
            Assert.Contains("window.print()", print);
            Assert.DoesNotContain("<header>", print);
            // Automatic redirects are off, so the 301 from the old /article/first-news address and
            // its Location of /first-news can be read directly.
            var client = _host.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var old = await client.GetAsync("/article/first-news");
            Assert.Equal(System.Net.HttpStatusCode.MovedPermanently, old.StatusCode);
            Assert.Equal("/first-news", old.Headers.Location?.OriginalString);
        }

        [Fact]
        public async Task ACommentIsAddedCountedAndNotifiedWithTheTrialFooterAndAnEmptyOneIsRefused()
        {
            await PublicCatalogAsync();
            // The notification flag makes each accepted comment queue an email to the store owner.
            await _host.PostAsync("/Admin/ArticlesSettings/Configure", new Dictionary<string, string> { ["Enabled"] = "true", ["NotifyAboutNewBlogComments"] = "true" });
            var article = Rows<Article>().Single(a => a.Title == "First news");
            var client = _host.CreateClient();
            // Each comment fetches the article page again with the same client, giving a fresh
            // antiforgery token that matches that client's cookie.
            async Task<string> CommentAsync(string text) => await _host.PostAsync($"/ArticleRead/ArticlePost?articleId={article.Id}", new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = Token(await _host.GetAsync("/first-news", client)), ["AddNewComment.CommentText"] = text, ["add-comment"] = ""
            }, client);

            // An empty comment is refused with validation errors and nothing is stored.
            Assert.Contains("validation-summary-errors", await CommentAsync(""));
            Assert.Empty(Rows<ArticleComment>());
            Assert.Contains("Nice", await CommentAsync("Nice"));
            Assert.Equal(1, Rows<Article>().Single(a => a.Id == article.Id).CommentCount);
            // One accepted comment raises CommentCount to 1 and queues one email whose body names
            // the article and the comment and ends with the trial footer.
            var email = Assert.Single(_host.All<QueuedEmail>(), e => e.Subject.Contains("Article Comment notification"));
            Assert.EndsWith("-- Create By Nop.Plugin.Misc.Articles", email.Body.TrimEnd());
            Assert.Contains("Article name: First news", email.Body);
            Assert.Contains("Comment text:Nice", email.Body);
            // Markup in a comment is shown HTML-encoded, not rendered.
            Assert.Contains("&lt;b&gt;bold&lt;/b&gt;", await CommentAsync("<b>bold</b>"));
        }

        [Fact]
        public async Task SearchFindsByKeywordInAGroupAndItsSubgroupsAndWarnsOfShortTerms()
        {
            var (news, _) = await PublicCatalogAsync();
            // "ne" is two characters, under the minimum of 3, so the warning is shown.
            Assert.Contains("Search term minimum length is 3 characters", await _host.GetAsync("/articles/search/?q=ne"));
            var byTitle = await _host.GetAsync("/articles/search/?q=news");
            Assert.Contains("href=\"/first-news\"", byTitle);
            Assert.Contains("href=\"/second-news\"", byTitle);
            Assert.Contains("<title>Search articles</title>", byTitle);
            Assert.Contains("article-short\">Text of First news", byTitle);
            // The adv value is read from the search form and sent back with the advanced queries.
            var adv = Value(await _host.GetAsync("/articles/search/"), "adv");
            // The query strings are written by hand so that repeated keys survive, which PostAsync
            // would collapse. With cid set to News and isc false, Second news, which sits in
            // Sport, is left out. With isc=true&isc=false, the pair a checkbox form sends, the
            // first value binds, so subgroups are searched and Second news is found.
            Assert.DoesNotContain("href=\"/second-news\"", await _host.GetAsync($"/articles/search/?adv={adv}&q=news&cid={news.Id}&isc=false"));
            Assert.Contains("href=\"/second-news\"", await _host.GetAsync($"/articles/search/?adv={adv}&q=news&cid={news.Id}&isc=true&isc=false"));
            // With no group and sid given as true, "goal" matches only the body "Goal scored", so
            // the hit shows that article bodies are searched.
            Assert.Contains("href=\"/second-news\"", await _host.GetAsync($"/articles/search/?adv={adv}&q=goal&cid=0&sid=true&sid=false"));
        }

        [Fact]
        public async Task TagPageAndTagCloudListTheTaggedArticles()
        {
            await PublicCatalogAsync();
            // The tag page lists only the article tagged city, and the News page carries a
            // tag-cloud link to it.
            var tagged = await _host.GetAsync("/article/tag/city");
            Assert.Contains("href=\"/first-news\"", tagged);
            Assert.DoesNotContain("href=\"/second-news\"", tagged);
            Assert.Contains("href=\"/article/tag/city\"", await _host.GetAsync("/news"));
        }

        [Fact]
        public async Task TheRssFeedListsTheArticlesWhenEnabled()
        {
            await PublicCatalogAsync();
            // Until the setting is enabled the feed contains no items.
            Assert.DoesNotContain("<item>", await _host.GetAsync("/articles/rss/1"));
            await _host.PostAsync("/Admin/ArticlesSettings/Configure", new Dictionary<string, string> { ["Enabled"] = "true", ["ShowHeaderRssUrl"] = "true" });
            var feed = await _host.GetAsync("/articles/rss/1");
            Assert.Contains("rel=\"alternate\" type=\"application/rss+xml\" title=", await _host.GetAsync("/"));
            Assert.Contains("<title>First news</title>", feed);
            // The first item's link is absolute on the test host, and fetching it serves the
            // article page.
            var link = System.Text.RegularExpressions.Regex.Match(feed, "<item>.*?<link>([^<]*)</link>", System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;
            Assert.StartsWith("http://localhost/", link);
            Assert.Contains("<h1>First news</h1>", await _host.GetAsync(link));
        }

        [Fact]
        public async Task TheSitemapListsTheArticlesMarkedForIt()
        {
            await PublicCatalogAsync();
            var sitemap = await _host.GetAsync("/sitemap.xml");
            // Only First news was marked for the sitemap, and the store's product URL is still
            // listed, so the plugin adds its entries alongside the store's own.
            Assert.Contains("/first-news</loc>", sitemap);
            Assert.DoesNotContain("/second-news</loc>", sitemap);
            Assert.Contains("/notebook-14</loc>", sitemap);
        }

        [Fact]
        public async Task WidgetsShowHomePageArticlesNewslineNavigationAndRelatedArticlesAndProducts()
        {
            await PublicCatalogAsync();
            // These settings switch on the home-page list, its one-per-page pager, the newsline in
            // home_page_top, the related-product and related-article blocks, group article counts
            // and the article menu.
            await _host.PostAsync("/Admin/ArticlesSettings/Configure", new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["ShowArticleOnHomePage"] = "true", ["HomePageArticlesPerPage"] = "1", ["EnablePagerOfArticlesOnHomePage"] = "true",
                ["Newsline_Enable"] = "true", ["Newsline_WidgetZone"] = "home_page_top", ["Newsline_PageSize"] = "4", ["ProductPageArticlesPerPage"] = "4",
                ["ArticlePageProductsPerPage"] = "4", ["ShowArticleGroupArticleNumber"] = "true", ["ArticleMenuEnabled"] = "true"
            });
            var product = _host.All<Nop.Core.Domain.Catalog.Product>().Single(p => p.Name == "Notebook 14");
            var first = Rows<Article>().Single(a => a.Title == "First news");
            await PostAsync("/Admin/ArticleAdmin/ProductAddPopup", ("ArticleId", first.Id.ToString()), ("SelectedProductIds", product.Id.ToString()), ("save", ""));

            var home = await _host.GetAsync("/");
            Assert.Contains("home-page-articles", home);
            Assert.Contains("class=\"newsline\"", home);
            // The home-page AJAX pager returns JSON whose htmlmessage holds the page 1 markup,
            // which includes the article's link.
            var more = Json(await PostAsync("/ArticleRead/HomePage_Ajax", ("pagenomer", "1")));
            Assert.Contains("/first-news", more.GetProperty("htmlmessage").GetString());

            // Once the product is mapped to First news, the product page links the article and the
            // article page links the product.
            Assert.Contains("href=\"/first-news\"", await _host.GetAsync("/notebook-14"));
            var article = await _host.GetAsync("/first-news");
            Assert.Contains("href=\"/notebook-14\"", article);
            var navigation = await _host.GetAsync("/news");
            Assert.Contains("href=\"/sport\"", navigation);

            // The category page shows the article menu but not the home-page article block.
            var category = await _host.GetAsync("/computers");
            Assert.Contains("class=\"article-menu\"", category);
            Assert.DoesNotContain("home-page-articles", category);
            Assert.Contains("href=\"/articles", category);
        }

        [Fact]
        public void TheStartupTaskUpgradesAnOlderVersionOnTheNextStart()
        {
            _host.Use(s =>
            {
                var settings = s.GetRequiredService<Nop.Services.Configuration.ISettingService>();
                // The store-wide settings are set back to version 200 and the comment notification
                // template is deleted, leaving the data in the state of an older install.
                var articles = settings.LoadSetting<ArticlesSettings>(0);
                articles.Version = 200;
                settings.SaveSetting(articles);
                var templates = s.GetRequiredService<Nop.Data.IRepository<MessageTemplate>>();
                templates.DeleteAsync(templates.Table.Single(t => t.Name == MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION)).GetAwaiter().GetResult();
                return 0;
            });
            // The host is shut down and a new one is started on the same data file. On that start
            // the plugin raises the version to 302 and recreates the template, while the article
            // table stays readable and empty.
            _host.Dispose();

            using var restarted = new ShopHost(_host.DataFile);
            Assert.Equal("302", restarted.Setting("articlessettings.version"));
            Assert.Contains(restarted.All<MessageTemplate>(), t => t.Name == MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION);
            Assert.Empty(restarted.Use(s => s.GetRequiredService<Nop.Core.Data.IRepository<Article>>().Table.ToList()));
        }
    }
}
