/*
 * Serves the public side of an article catalogue: paged home-page article lists loaded over AJAX,
 * article group pages, single article pages, a search page, an RSS feed and posting of comments.
 * Slug routes first resolve a URL record, can switch the working language, redirect inactive slugs
 * to the active one, and then hand the entity id to List or ArticlePost. List and ArticlePost
 * return 404 for groups or articles that are unpublished, or that fail ACL or store mapping. All
 * views are resolved through ResolveViewPathHelper.GetThemesPath. Debug tracing is controlled by a
 * flag read from the plugin settings when the controller is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Web.Framework.Controllers;
using Nop.Web.Controllers;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Media;
using Nop.Services.Logging;
using Nop.Services.Topics;
using Nop.Services.Stores;
using Nop.Core.Rss;
using Nop.Core.Domain.Stores;
using Nop.Web.Framework.Security;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Messages;
using Nop.Web.Framework.Mvc;
using MelveVo.Plugin.Misc.Articles.Helpers;
using MelveVo.Plugin.Misc.Articles.Factories;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Extensions;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core.Caching;
using Nop.Core.Domain.Security;
using MelveVo.Plugin.Misc.Articles.Logger;
using Microsoft.Extensions.Primitives;

namespace MelveVo.Plugin.Misc.Articles.Controllers
{
    public partial class ArticleReadController : BasePublicController
    {
        #region Fields
        private readonly IArticleModelFactory _articleModelFactory;
        private readonly IArticleService _articleService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly IWebHelper _webHelper;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IStaticCacheManager _cacheManager;
        private readonly LocalizationSettings _localizationSettings;
        private readonly CaptchaSettings _captchaSettings;
        private readonly ArticlesSettings _articleSettings;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IPermissionService _permissionService;

        private readonly IArticleTemplateService _articleTemplateService;

        /// <summary>
        /// Copied from the settings once in the constructor, so a settings change takes effect only
        /// for controller instances created afterwards.
        /// </summary>
        private bool showDebugInfo = false;
        /// <summary>
        /// Built with the same debug flag; WriteDebugInfo only calls it while that flag is set.
        /// </summary>
        private readonly AllaVex CurrentLogger;
        #endregion

        #region Ctor
        public ArticleReadController(
            IArticleModelFactory articleModelFactory,
            IArticleService articleService,
            IWorkContext workContext,
            IStoreContext storeContext,
            ILocalizationService localizationService,
            IWebHelper webHelper,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            IUrlRecordService urlRecordService,
            IStaticCacheManager cacheManager,
            IWorkflowMessageService workflowMessageService,
            LocalizationSettings localizationSettings,
            CaptchaSettings captchaSettings,
            ArticlesSettings articleSettings,
            ICustomerActivityService customerActivityService,
            IPermissionService permissionService,
            IArticleTemplateService articleTemplateService)
        {
            _articleModelFactory = articleModelFactory;
            _articleService = articleService;
            _workContext = workContext;
            _storeContext = storeContext;
            _localizationService = localizationService;
            _webHelper = webHelper;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _urlRecordService = urlRecordService;
            _workflowMessageService = workflowMessageService;
            _cacheManager = cacheManager;
            _localizationSettings = localizationSettings;
            _captchaSettings = captchaSettings;
            _customerActivityService = customerActivityService;
            _permissionService = permissionService;

            _articleTemplateService = articleTemplateService;

            this._articleSettings = articleSettings;

            // Must run after _articleSettings is assigned on the line above, because the flag is
            // read from it.
            showDebugInfo = _articleSettings.showDebugInfo;

            CurrentLogger = new AllaVex(showDebugInfo);
        }
        #endregion

        private void WriteDebugInfo(string message)
        {
            // Checks the flag itself, so callers' own showDebugInfo checks only skip building the
            // message string.
            if (showDebugInfo)
                CurrentLogger.LogMessage(message);

        }
        /// <summary>
        /// Returns one page of home-page articles as rendered HTML inside JSON, for an AJAX pager;
        /// pagenomer is 1-based.
        /// </summary>
        [HttpPost]
        public IActionResult HomePage_Ajax(int pagenomer)
        {
            // Page 0 (the default when the value is missing) is treated as the first page.
            if (pagenomer == 0)
                pagenomer = 1;

            // Converts the 1-based page number to a 0-based index and falls back to 4 articles per
            // page when the setting is zero or negative. For example, pagenomer 3 with the setting
            // 0 requests index 2 with size 4.
            var articles = _articleService.GetAllArticlesDisplayedOnHomePage(pagenomer - 1, _articleSettings.HomePageArticlesPerPage <= 0 ? 4 : _articleSettings.HomePageArticlesPerPage, ArticleSortingEnum.CreatedOn);

            var model = _articleModelFactory.PrepareArticleOverviewModels(articles, true);

            // The paging model is built separately from the article models and passed to the view
            // through ViewBag, not as part of the model.
            var control = new ArticlePagingFilteringModel()
            {
                AllowAjaxPager = _articleSettings.EnablePagerOfArticlesOnHomePage,
                PageNumber = pagenomer
            };

            // Uses the same page-size fallback as the service call, so the pager agrees with the
            // articles that were actually fetched.
            if (control.PageSize <= 0) control.PageSize = _articleSettings.HomePageArticlesPerPage <= 0 ? 4 : _articleSettings.HomePageArticlesPerPage;
            if (control.PageNumber <= 0) control.PageNumber = 1;

            // Copies the totals and page info from the paged result into the pager.
            control.LoadPagedList(articles);

            ViewBag.PagingFilteringContext = control;

            // Renders the partial view to a string so it can travel in the JSON field htmlmessage.
            string strview = RenderPartialViewToString(ResolveViewPathHelper.GetThemesPath("ArticleReadHomePageArticles"), model);

            // Page 1 yields an empty label and page 3 yields "Page 3", so the client shows a page
            // label only beyond the first page.
            string pegenumberstring = "";
            if (pagenomer > 1)
                pegenumberstring = "Page " + pagenomer.ToString();

            return Json(new  { success = true, htmlmessage = strview, paging = pegenumberstring });

        }
        #region Articles

        /// <summary>
        /// Index has no content of its own; List then binds articlegroupId as 0.
        /// </summary>
        [HttpsRequirement(SslRequirement.No)]
        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        //articles by SeName url
        [HttpsRequirement(SslRequirement.No)]
        public IActionResult ArticleGroupPostSlug(string SeName, ArticlePagingFilteringModel command)
        {
            // Resolves a group slug, switches language if needed, redirects inactive slugs, and
            // otherwise renders List under the slug URL.
            if (showDebugInfo)
                WriteDebugInfo("Look for ArticleGroup " + SeName);

            // The URL record service is resolved from the engine here, not taken from the injected
            // _urlRecordService field.
            var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
            var urlRecordforArticle = urlRecordService.GetBySlug(SeName);

            // Unknown slugs go to the articles home route, not to a 404.
            if (urlRecordforArticle == null)
            {
                return RedirectToRoute("ArticlesHome");
            }

            if (showDebugInfo)
                WriteDebugInfo(string.Format("Found Slug Entity '{0}' with id '{1}'", urlRecordforArticle.EntityName, urlRecordforArticle.EntityId));

            // A slug that belongs to another entity type, such as an Article, is not served as a
            // group.
            if (!urlRecordforArticle.EntityName.Equals("ArticleGroup"))
            {
                return RedirectToRoute("ArticlesHome");
            }

            //ensure that article group slug is the same as active slug for this id
            var activeSlug = urlRecordforArticle.IsActive ? string.Empty : urlRecordService.GetActiveSlug(urlRecordforArticle.EntityId, urlRecordforArticle.EntityName, urlRecordforArticle.LanguageId);

            // Switches the working language to the slug's language, but only when that language
            // exists and is published; otherwise the current language is kept.
            if (_workContext.WorkingLanguage.Id != urlRecordforArticle.LanguageId)
            {
                var language = EngineContext.Current.Resolve<ILanguageService>().GetLanguageById(urlRecordforArticle.LanguageId, true);

                if (language != null && language.Published)
                    _workContext.WorkingLanguage = language;
            }

            // An inactive slug redirects to the active slug for the same group and language, or to
            // the articles home route when there is none.
            if (!urlRecordforArticle.IsActive)
            {
                if (!string.IsNullOrWhiteSpace(activeSlug))
                {
                    return RedirectToRoute("ArticleGroupPostSlug", new { SeName = activeSlug });
                }

                return RedirectToRoute("ArticlesHome");
            }

            // Calls List directly, so the URL stays on the slug and List's checks still apply to
            // the resolved id.
            return List(urlRecordforArticle.EntityId, command);
        }

        /// <summary>
        /// articlegroupId 0 means no group: all checks are skipped and the factory receives a null
        /// group.
        /// </summary>
        [HttpsRequirement(SslRequirement.No)]
        public IActionResult List(int articlegroupId, ArticlePagingFilteringModel command)
        {
            ArticleGroup articleGroup = null;

            if (articlegroupId > 0)
            {
                articleGroup = _articleService.GetArticleGroupById(articlegroupId);
                // A missing or deleted group returns 404.
                if (articleGroup == null || articleGroup.Deleted)
                    return InvokeHttp404();

                // An unpublished group is shown only to users with the ManageCategories
                // permission; everyone else gets 404.
                if (!articleGroup.Published && !_permissionService.Authorize(StandardPermissionProvider.ManageCategories))
                    return InvokeHttp404();

                //ACL
                if (!_aclService.Authorize(articleGroup))
                    return InvokeHttp404();
                //Store mapping
                if (!_storeMappingService.Authorize(articleGroup))
                    return InvokeHttp404();
            }

            //'Admin area > Categories > Manage Category Products'
            if (articlegroupId != 0 && _permissionService.Authorize(StandardPermissionProvider.AccessAdminPanel) && _permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                DisplayEditLink(Url.Action("Edit", "ArticleGroup", new { id = articlegroupId, area = "Admin" }));
            }

            //prepare model
            var model = _articleModelFactory.PrepareArticleGroupDetailsModel(articleGroup, command);

            return View(ResolveViewPathHelper.GetThemesPath("ArticleReadGroupDetails"), model);
        }

        [HttpsRequirement(SslRequirement.No)]
        public IActionResult ArticlePostSlug(string SeName)
        {
            // The "command" query value is read here and later passed to ArticlePost as its
            // printerview argument, so ?command=print leads to the print view.
            var currentcommandstring = HttpContext.Request.Query["command"].ToString();

            if (showDebugInfo)
                WriteDebugInfo("Look for Article '" + SeName + "' with command string '" + currentcommandstring);

            var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
            var urlRecordforArticle = urlRecordService.GetBySlug(SeName);

            // Unlike the group slug action, unknown or mismatched slugs redirect to the store home
            // page.
            if (urlRecordforArticle == null)
            {
                return RedirectToAction("Index", "Home");
            }

            if (showDebugInfo)
                WriteDebugInfo(string.Format("Found Slug Entity '{0}' with id '{1}'", urlRecordforArticle.EntityName, urlRecordforArticle.EntityId));

            if (!urlRecordforArticle.EntityName.Equals("Article"))
            {
                return RedirectToAction("Index", "Home");
            }

            // The work context is resolved from the engine here instead of using the injected
            // _workContext field.
            var workContext = EngineContext.Current.Resolve<IWorkContext>();

            // Same language switch as for groups: only to an existing, published language.
            if (workContext.WorkingLanguage.Id != urlRecordforArticle.LanguageId)
            {
                var language = EngineContext.Current.Resolve<ILanguageService>().GetLanguageById(urlRecordforArticle.LanguageId, true);

                if (language != null && language.Published)
                    workContext.WorkingLanguage = language;
            }

            //ensure that article slug is the same as active slug for this id
            var activeSlug = urlRecordforArticle.IsActive ? string.Empty : urlRecordService.GetActiveSlug(urlRecordforArticle.EntityId, urlRecordforArticle.EntityName, urlRecordforArticle.LanguageId);

            // An inactive slug redirects to the active one, keeping the command value. If the
            // active slug equals the requested one ignoring case, there is no redirect and the
            // article is rendered.
            if (!urlRecordforArticle.IsActive)
            {
                if (!string.IsNullOrWhiteSpace(activeSlug))
                {
                    //we should make validation above because some entities does not have SeName for standard (ID) language
                    if (!activeSlug.Equals(SeName, StringComparison.InvariantCultureIgnoreCase))
                        return RedirectToRoute("ArticlePostSlug", new { SeName = activeSlug, command = currentcommandstring });
                }
                else
                {
                    //no active slug found
                    return RedirectToAction("Index", "Home");
                }
            }

            // Renders the article directly, so the URL stays on the slug.
            return ArticlePost(urlRecordforArticle.EntityId, currentcommandstring);
        }

        /// <summary>
        /// printerview "print" (case-insensitive) picks the print view; any other value, including
        /// empty, picks the article's template view.
        /// </summary>
        [HttpsRequirement(SslRequirement.No)]
        public IActionResult ArticlePost(int articleId, string printerview="")
        {
            if (showDebugInfo)
                WriteDebugInfo("Look for Article with articleId = '" + articleId.ToString() + "'and viewmode ='" + printerview);

            var article = _articleService.GetArticleById(articleId);
            // A missing or deleted article redirects to the articles home route, while unpublished
            // or unauthorized articles get 404 below.
            if (article == null || article.Deleted )
                return RedirectToRoute("ArticlesHome");

            //Published
            if (!article.Published && !_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return InvokeHttp404();

            //ACL
            if (!_aclService.Authorize(article))
                return InvokeHttp404();
            //Store mapping
            if (!_storeMappingService.Authorize(article))
                return InvokeHttp404();

            // The edit link is added only for users with both admin panel access and the
            // article-management permission.
            if (_permissionService.Authorize(StandardPermissionProvider.AccessAdminPanel) && _permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                DisplayEditLink(Url.Action("Edit", "ArticleAdmin", new { id = article.Id, area = "Admin" }));
            }

            var model = new ArticleDetailsModel();
            // The factory fills the model that was created just above, rather than returning a new
            // one.
            _articleModelFactory.PrepareArticleDetailsModel(model, article, true);

            if (string.Equals(printerview, "print", StringComparison.InvariantCultureIgnoreCase))
                return View(ResolveViewPathHelper.GetThemesPath("ArticleReadDetailsPrintView"), model);
            else
            {
                // The factory returns a suffix that is appended to "ArticleReadDetails" to pick
                // the template-specific view.
                string ViewName = _articleModelFactory.PrepareArticleTemplateViewPath(article);

                return View(ResolveViewPathHelper.GetThemesPath("ArticleReadDetails" + ViewName), model);
            }
        }

        /// <summary>
        /// Builds the search page. The group dropdown is always filled, but a search only runs when
        /// "q" is present in the query string.
        /// </summary>
        [HttpsRequirement(SslRequirement.No)]
        public IActionResult Search(SearchArticleModel model, ArticlePagingFilteringModel command)
        {
            var isSearchTerm = HttpContext.Request.Query.TryGetValue("q", out var q);

            // With no "q" in the query (first page load), the search-in-body checkbox starts from
            // the default setting.
            if (!isSearchTerm)
            {
                model.sid = _articleSettings.SearchInArticleBodyByDefault;
            }

            // Page size comes from the request, then the setting, then 10. For example, size 0
            // with the setting 0 becomes 10.
            if (command.PageSize <= 0) command.PageSize = _articleSettings.SearchPageArticlesPerPage;
            if (command.PageSize <= 0) command.PageSize = 10;

            if (command.PageNumber <= 0) command.PageNumber = 1;

            // Null becomes empty, so the Trim and length check below never see null.
            if (model.q == null)
                model.q = "";

            model.q = model.q.Trim();

            // Loads every group in one call. The same list feeds both the dropdown and the
            // subgroup lookup, so no further group queries are needed for subgroups.
            var allArticleGroups = _articleService.GetAllArticleGroups("", 0, int.MaxValue - 1, false);
            if (allArticleGroups.Count > 0)
            {
                // The "All" entry with value 0 is added only when at least one group exists.
                model.AvailableArticleGroups.Add(new SelectListItem { Value = "0", Text = _localizationService.GetResource("ArticleGroups.All") });

                foreach (var s in allArticleGroups)
                {
                    var sName = "";
                    // Each entry's label is its breadcrumb joined with " >> "; for a group under a
                    // parent this gives "Parent >> Child", using localized names.
                    var crumb = s.GetArticleGroupBreadCrumb(_articleService, _aclService, _storeMappingService, false);
                    for (int i = 0; i <= crumb.Count - 1; i++)
                    {
                        sName += _localizationService.GetLocalized(crumb[i], x => x.Name);
                        if (i != crumb.Count - 1)
                            sName += " >> ";
                    }

                    model.AvailableArticleGroups.Add(new SelectListItem
                    {
                        Value = s.Id.ToString(),
                        Text = sName,
                        Selected = model.cid == s.Id
                    });
                }
            }

            // An empty paged list with page size 1 stands in when no search runs, so LoadPagedList
            // below always has a list to read.
            IPagedList<MelveVo.Plugin.Misc.Articles.Domain.Article> articles = new PagedList<MelveVo.Plugin.Misc.Articles.Domain.Article>(new List<MelveVo.Plugin.Misc.Articles.Domain.Article>(), 0, 1);

            //only search if query string search keyword is set (used to avoid searching or displaying search term min length error message on /search page load)
            if (HttpContext.Request.Query.TryGetValue("q", out q))
            {
                var minLength = _articleSettings.ArticleSearchTermMinimumLength;

                // Terms shorter than the minimum, measured after trimming, produce a warning and
                // no search. With a minimum of 3, "ab" is rejected.
                if (model.q.Length < minLength)
                    model.Warning = string.Format(_localizationService.GetResource("Plugins.Misc.ZENDATRAArticles.Search.MinTermLengthRequiered"), minLength);
                else
                {
                    var articleGroupIds = new List<int>();
                    bool searchInDescriptionsMoreOption = false;
                    // The body-search choice from the request only counts in advanced mode;
                    // otherwise the setting decides.
                    if (model.adv)
                    {
                        searchInDescriptionsMoreOption = model.sid;
                    }
                    else
                    {
                        searchInDescriptionsMoreOption = _articleSettings.SearchInArticleBodyByDefault;
                    }

                    // A group filter is used only in advanced mode with a real group id; otherwise
                    // an empty id list is passed.
                    if (model.adv && model.cid > 0)
                    {
                        articleGroupIds.Add(model.cid);

                        //include subcategories
                        if (model.isc)
                            articleGroupIds.AddRange(GetChildArticleGroupIds(model.cid, allArticleGroups.ToList()));
                    }

                    //let the search begin
                    articles = _articleService.SearchArticles(
                        command.PageNumber - 1,
                        command.PageSize,
                        articleGroupIds,
                        _storeContext.CurrentStore.Id,
                        model.q,
                        searchInDescriptionsMoreOption,
                        _workContext.WorkingLanguage.Id);

                    model.Articles = _articleModelFactory.PrepareArticleOverviewModels(articles, true).ToList();

                    // NoResults lets the view tell an empty result apart from a search that did
                    // not run.
                    model.NoResults = !model.Articles.Any();
                }
            }

            // Runs for both the searched and the empty placeholder list, so the pager is always
            // set.
            model.PagingFilteringContext.LoadPagedList(articles);

            return View(ResolveViewPathHelper.GetThemesPath("ArticleReadSearch"), model);
        }

        /// <summary>
        /// Depth-first walk of the flat group list, returning ids of children and all their
        /// descendants but not the parent itself. For groups 1 (root), 2 (parent 1) and 3 (parent
        /// 2), asking for 1 returns [2, 3].
        /// </summary>
        protected List<int> GetChildArticleGroupIds(int parentCategoryId, List<ArticleGroup> articleGroups)
        {
            var result = new List<int>();

            foreach (var category in articleGroups.Where(g => g.ParentGroupId == parentCategoryId))
            {
                result.Add(category.Id);
                result.AddRange(GetChildArticleGroupIds(category.Id, articleGroups));
            }

            return result;
        }

        /// <summary>
        /// Returns an RSS feed of articles. When articles are disabled or the header RSS setting is
        /// off, the feed is returned with no items.
        /// </summary>
        public ActionResult ListRss(int languageId)
        {
            var feed = new RssFeed(
                _localizationService.GetLocalized(_storeContext.CurrentStore, x => x.Name) + ": Arcticles",
                "Information",
                new Uri(_webHelper.GetStoreLocation()),
                DateTime.UtcNow);

            if (!_articleSettings.Enabled)
                return new RssActionResult(feed, _webHelper.GetThisPageUrl(false));

            if (!_articleSettings.ShowHeaderRssUrl)
                return new RssActionResult(feed, _webHelper.GetThisPageUrl(false));

            //page
            const int maxResult = int.MaxValue - 1;
            var items = new List<RssItem>();
            // Articles are fetched with the largest page size so they arrive as one page.
            var articles = _articleService.GetAllArticleRead(0, 0, maxResult, ArticleSortingEnum.Default);
            foreach (var article in articles)
            {
                // Builds an absolute slug URL in the given language, using the same scheme as the
                // current request.
                var productUrl = Url.RouteUrl("ArticlePostSlug", new { SeName = _urlRecordService.GetSeName(article, languageId, true, false) }, _webHelper.IsCurrentConnectionSecured() ? "https" : "http");

                // The overview model is built only to get the article's ShortBody for the item
                // description.
                var model = _articleModelFactory.PrepareArticleOverviewModels(new List<Article> { article }, true).FirstOrDefault();

                // The item id is "urn:store:{storeId}:article:{articleId}", e.g.
                // "urn:store:1:article:42" for store 1 and article 42.
                items.Add(new RssItem(article.Title, model.ShortBody, new Uri(productUrl), String.Format("urn:store:{0}:article:{1}", _storeContext.CurrentStore.Id, article.Id), article.CreatedOnUtc));
            }
            feed.Items = items;
            return new RssActionResult(feed, _webHelper.GetThisPageUrl(false));
        }

        #region Comments

        /// <summary>
        /// Handles a POST to the ArticlePost action name only when the form has an "add-comment"
        /// field. captchaValid is supplied by the ValidateCaptcha filter.
        /// </summary>
        [HttpPost, ActionName("ArticlePost")]
        [PublicAntiForgery]
        [FormValueRequired("add-comment")]
        [ValidateCaptcha]
        public IActionResult ArticleCommentAdd(int articleId, ArticleDetailsModel model, bool captchaValid)
        {
            // Disabled articles, missing or deleted articles, or articles that do not allow
            // comments go to the home page instead of showing an error.
            if (!_articleSettings.Enabled)
                return RedirectToRoute("HomePage");

            var article = _articleService.GetArticleById(articleId);
            if (article == null || article.Deleted || !article.AllowComments)
                return RedirectToRoute("HomePage");

            //Published
            if (!article.Published && !_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return InvokeHttp404();

            //ACL
            if (!_aclService.Authorize(article))
                return InvokeHttp404();
            //Store mapping
            if (!_storeMappingService.Authorize(article))
                return InvokeHttp404();

            // Guests add a model error instead of returning early, so all validation messages
            // collect in ModelState.
            if (_workContext.CurrentCustomer.IsGuest() && !_articleSettings.AllowNotRegisteredUsersToLeaveComments)
            {
                ModelState.AddModelError("", _localizationService.GetResource("Plugins.Misc.ZENDATRAArticles.Comments.OnlyRegisteredUsersLeaveComments"));
            }

            //validate CAPTCHA
            if (_captchaSettings.Enabled && _captchaSettings.ShowOnBlogCommentPage && !captchaValid)
            {
                ModelState.AddModelError("", _localizationService.GetResource("Common.WrongCaptchaMessage"));
            }

            if (ModelState.IsValid)
            {
                //save comment
                var comment = new ArticleComment
                {
                    ArticleId = article.Id,
                    CustomerId = _workContext.CurrentCustomer.Id,
                    CommentText = model.AddNewComment.CommentText,
                    CreatedOnUtc = DateTime.UtcNow
                };
                // The comment is saved by adding it to the article's collection and updating the
                // article. CommentCount is taken from that collection right after the add.
                article.ArticleCommentRecords.Add(comment);
                article.CommentCount = article.ArticleCommentRecords.Count;
                _articleService.UpdateArticle(article);

                //notify a store owner;
                if (_articleSettings.NotifyAboutNewBlogComments)
                    _workflowMessageService.SendArticleCommentNotificationMessage(comment, _localizationSettings.DefaultAdminLanguageId);

                //activity log
                _customerActivityService.InsertActivity("PublicStore.AddArticleComment", _localizationService.GetResource("ActivityLog.PublicStore.AddArticleComment"));

                // The success message is stored in TempData so it survives the redirect that
                // follows.
                TempData["nop.news.addcomment.result"] = _localizationService.GetResource("Plugins.Misc.ZENDATRAArticles.Comments.SuccessfullyAdded");
                // Redirects after a successful post, so refreshing the page does not submit the
                // comment again.
                return RedirectToRoute("ArticlePostSlug", new { SeName = _urlRecordService.GetSeName(article) });
            }

            //If we got this far, something failed, redisplay form
            _articleModelFactory.PrepareArticleDetailsModel(model, article, true);

            return View(ResolveViewPathHelper.GetThemesPath("ArticleReadDetails" + _articleModelFactory.PrepareArticleTemplateViewPath(article)), model);
        }
        #endregion


        /// <summary>
        /// Reuses the group details view with no group; which articles appear depends on the
        /// factory and the paging command.
        /// </summary>
        public IActionResult ArticleByTag(ArticlePagingFilteringModel command)
        {
            if (!_articleSettings.Enabled)
                return RedirectToRoute("HomePage");

            var model = _articleModelFactory.PrepareArticleGroupDetailsModel(null, command);

            return View(ResolveViewPathHelper.GetThemesPath("ArticleReadGroupDetails"), model);
        }

        #region Redirect
        public IActionResult RedirectArticle(string SeName)
        {
            // Sends a permanent (301) redirect to the article slug route with the same SeName.
            return RedirectToRoutePermanent("ArticlePostSlug", new { SeName });
        }

        public IActionResult RedirectArticleGroup(string SeName)
        {
            // Sends a permanent (301) redirect to the group slug route with the same SeName.
            return RedirectToRoutePermanent("ArticleGroupPostSlug", new { SeName });
        }

        #endregion



        #endregion
    }
}
