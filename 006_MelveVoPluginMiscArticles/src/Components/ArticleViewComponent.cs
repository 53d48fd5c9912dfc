/*
 * Renders this plugin's article widgets into storefront widget zones. Invoke is the entry point:
 * it checks the plugin's enabled setting and the zone name, then hands off to the RSS header link,
 * the article menu, the home page article list, the newsline or the related articles on a product
 * page. The order of those checks decides which branch wins. Each branch returns empty content
 * when its setting is off or it finds no data; otherwise it returns a themed view whose path comes
 * from ResolveViewPathHelper. Only the menu model is cached, once per store and language; the
 * other lists are fetched on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Factories;
using MelveVo.Plugin.Misc.Articles.Helpers;
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

// ReSharper disable once CheckNamespace
namespace MelveVo.Plugin.Misc.Articles.Components
{
    /// <summary>
    /// The attribute registers the component under the name Article, so widget lookups and views
    /// must use that name rather than the class name.
    /// </summary>
    [ViewComponent(Name = "Article")]//Don't remove "Name=Article", if want to use help viewcomponent
    public class ArticleViewComponent : NopViewComponent
    {
        private readonly IArticleModelFactory _ArticleModelFactory;
        private readonly IArticleService _ArticleService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IWebHelper _webHelper;
        private readonly IStaticCacheManager _cacheManager;
        private readonly ArticlesSettings _articleSettings;
        private readonly AllaVex _allaVex;
        /// <summary>
        /// Read from showDebugInfo once per instance, and read again by both DebugLog and Invoke.
        /// </summary>
        private bool _isDebug;

        public ArticleViewComponent
        (
            IArticleModelFactory articleModelFactory,
            IArticleService articleService,
            IWorkContext workContext,
            IStoreContext storeContext,
            ILocalizationService localizationService,
            IUrlRecordService urlRecordService,
            IWebHelper webHelper,
            IStaticCacheManager cacheManager,
            ArticlesSettings articleSettings
        )
        {
            _ArticleModelFactory = articleModelFactory;
            _ArticleService = articleService;
            _workContext = workContext;
            _storeContext = storeContext;
            _localizationService = localizationService;
            _urlRecordService = urlRecordService;
            _webHelper = webHelper;
            _cacheManager = cacheManager;
            _articleSettings = articleSettings;
            _isDebug = _articleSettings.showDebugInfo;
            // The logger is built here from the debug flag rather than being injected, so it
            // follows the same setting.
            _allaVex = new AllaVex(_isDebug);
        }

        /// <summary>
        /// Writes only when debug info is enabled, so callers can log without checking the flag
        /// first.
        /// </summary>
        private void DebugLog(string message)
        {
            if (_isDebug)
            {
                _allaVex.LogMessage(message);
            }
        }

        /// <summary>
        /// Prepare RSS header links
        /// </summary>
        /// <returns>Result</returns>
        private IViewComponentResult HeaderRssLinks()
        {
            // Returning empty content rather than null means the widget zone renders nothing.
            if (!_articleSettings.ShowHeaderRssUrl)
                return Content("");

            //little hack here:
            //always set culture id
            //it's required for correct URL generation
            //when a store is load balanced
            var addLinkTemplate = "<link href=\"{0}\" rel=\"alternate\" type=\"application/rss+xml\" title=\"{1}: News\" />";

            // Passing a protocol makes RouteUrl produce an absolute URL, using https when the
            // current connection is secured; the working language id makes the feed link
            // language-specific.
            var url = Url.RouteUrl
                (
                    routeName: "ArticleRSS",
                    values: new { languageId = _workContext.WorkingLanguage.Id },
                    protocol: _webHelper.IsCurrentConnectionSecured() ? "https" : "http"
                );

            // The localized store name fills the {1} placeholder, so the title reads "StoreName:
            // News".
            var link = string.Format(addLinkTemplate, url, _localizationService.GetLocalized(_storeContext.CurrentStore, x => x.Name));

            // HtmlString marks the markup as already encoded, so Razor outputs the link tag
            // unescaped.
            return new HtmlContentViewComponentResult(new HtmlString(link));
        }

        public IViewComponentResult MainMenu()
        {
            if (!_articleSettings.ArticleMenuEnabled) return Content("");
            // The key is built from the store id and the working language id, so store 1 with
            // language 2 gets a cache entry separate from store 1 with language 1.
            var cacheKey = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_MAIN_MENU, _storeContext.CurrentStore.Id, _workContext.WorkingLanguage.Id);

            // The factory runs only on a cache miss, so the URLs it builds through Url are stored
            // and reused for later requests.
            var cachedModel = _cacheManager.Get(cacheKey, () =>
            {

                var listArticleGroup = new List<ArticleGroupSimpleModel>();

                // One menu entry per root group (parent id 0) when each root has its own tree;
                // otherwise a single entry with Id 0 that links to ArticlesHome.
                if (_articleSettings.EachRootCategoryHasPersonalTree)
                {
                    var lisRootArticleGroups = _ArticleService.GetAllArticleGroupsByParentArticleGroupId(0, false);

                    foreach (var rag in lisRootArticleGroups)
                    {
                        listArticleGroup.Add(new ArticleGroupSimpleModel
                        {
                            Id = rag.Id,
                            Name = _localizationService.GetLocalized(rag, y => y.Name),
                            SeName = Url.RouteUrl("ArticleGroupPostSlug", new { SeName = _urlRecordService.GetSeName(rag) })
                        });
                    }
                }
                else
                {
                    listArticleGroup.Add(new ArticleGroupSimpleModel() { Id = 0, Name = _localizationService.GetResource("ArticleGroupPageTitle"), SeName = Url.RouteUrl("ArticlesHome") });
                }
                return listArticleGroup;
            });

            // With per-root trees enabled and no root groups, the list is empty and nothing is
            // rendered; that empty list is still what the cache holds.
            if (!cachedModel.Any())
                return Content("");

            return View(ResolveViewPathHelper.GetThemesPath("ArticleMenu.cshtml"), cachedModel);
        }

        public IViewComponentResult HomePage()
        {
            if (!_articleSettings.ShowArticleOnHomePage) return Content("");
            // The page is fixed at 1, and the service is passed page - 1, which is 0.
            var page = 1;

            // A page-size setting of zero or less falls back to 4, so a setting of 0 returns at
            // most 4 articles.
            var listArticles = _ArticleService.GetAllArticlesDisplayedOnHomePage(page - 1, _articleSettings.HomePageArticlesPerPage <= 0 ? 4 : _articleSettings.HomePageArticlesPerPage, ArticleSortingEnum.CreatedOn);
            if (!listArticles.Any())
                return Content("");
            var model = _ArticleModelFactory.PrepareArticleOverviewModels(listArticles);

            //Модель пейджерства
            var pagerModel = new ArticlePagingFilteringModel
            {
                AllowAjaxPager = _articleSettings.EnablePagerOfArticlesOnHomePage
            };
            // The same fallback of 4 applies here, so the pager's size matches the size of the
            // query above.
            if (pagerModel.PageSize <= 0)
                pagerModel.PageSize = _articleSettings.HomePageArticlesPerPage <= 0 ? 4 : _articleSettings.HomePageArticlesPerPage;
            if (pagerModel.PageNumber <= 0)
                pagerModel.PageNumber = 1;

            // The pager takes its paging data from the fetched list and reaches the view through
            // ViewBag, alongside the article model.
            pagerModel.LoadPagedList(listArticles);
            ViewBag.pagerModel = pagerModel;

            return View(ResolveViewPathHelper.GetThemesPath("Articles.cshtml"), model);
        }

        public IViewComponentResult Newsline()
        {
            // Fetched with the newsline page size, which falls back to 4 when the setting is zero
            // or less.
            var listArticles = _ArticleService.GetAllArticleRead(0, 0, _articleSettings.Newsline_PageSize <= 0 ? 4 : _articleSettings.Newsline_PageSize, ArticleSortingEnum.Default);
            if (!listArticles.Any())
                return Content("");

            // The newsline uses its own thumbnail size and its own short-description length,
            // rather than the defaults used by the other lists.
            var lisModel = _ArticleModelFactory.PrepareArticleOverviewModels(listArticles, true, _articleSettings.Newsline_ArticleThumbPictureSize, _articleSettings.Newsline_CharsInSmallDescription);

            return View(ResolveViewPathHelper.GetThemesPath("Newsline.cshtml"), lisModel.ToList());
        }

        /// <summary>
        /// Invoke component
        /// </summary>
        /// <param name="additionalData">Additional data</param>
        /// <returns>View component result</returns>
        public IViewComponentResult ProductPage(object additionalData = null)
        {
            DebugLog("method ProductPage");

            if (additionalData == null)
            {
                return Content("");
            }

            if (!(additionalData is ProductDetailsModel))
            {
                return Content("");
            }

            // The cast cannot fail here because of the type check above.
            var productId = ((ProductDetailsModel)additionalData).Id;

            if(productId == 0)
            {
                return Content("");
            }

            // A setting of zero or less turns the related-articles block off entirely.
            if (_articleSettings.ProductPageArticlesPerPage <= 0)
            {
                return Content("");
            }

            //lisArticle
            IList<Article> lisArticle = _ArticleService.GetRelatedAriclesByProductId(productId);

            // A product with no related articles renders nothing.
            if (!lisArticle.Any())
            {
                return Content("");
            }

            var model = _ArticleModelFactory.PrepareArticleOverviewModels(lisArticle);

            return View(ResolveViewPathHelper.GetThemesPath("RelatedArticles.cshtml"), model.ToList());
        }

        /// <summary>
        /// Invoke component
        /// </summary>
        /// <param name="widgetZone">Widget zone name where it rendered</param>
        /// <param name="additionalData">Additional data</param>
        /// <returns>View component result</returns>
        public IViewComponentResult Invoke(string widgetZone, object additionalData = null)
        {
            // The plugin-wide switch is checked before any zone, so disabling it hides every
            // widget.
            if (!_articleSettings.Enabled)
                return Content("");

            if (string.IsNullOrWhiteSpace(widgetZone))
                return Content("");

            if (_isDebug)
            {
                DebugLog(string.Format("widgetZone==\"{0}\"", widgetZone));
            }

            // Zones are tested in order: head, menu zones, body start, newsline, and then the
            // product page as the fallback.
            if (widgetZone == "head_html_tag")
            {
                return HeaderRssLinks();
            }
            if (widgetZone == "left_side_column_after_category_navigation" || widgetZone == "left_side_column_article_rss")
            {
                return MainMenu();
            }
            if (widgetZone == "body_start_html_tag_before")
            {
                // Request.Path excludes the query string, so "/?q=1" still matches a home route of
                // "/" and shows the home page articles.
                return Request.Path == Url.RouteUrl("HomePage") ? HomePage() : Content("");
            }

            // The setting is a comma-separated list compared without trimming, so "zoneA,zoneB"
            // matches zoneB but "zoneA, zoneB" does not.
            if (_articleSettings.Newsline_Enable
                && !string.IsNullOrWhiteSpace(_articleSettings.Newsline_WidgetZone)
                && _articleSettings.Newsline_WidgetZone.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries).Contains(widgetZone))
                return Newsline();

            // Every other zone reaches ProductPage, which renders only when additionalData is a
            // ProductDetailsModel with a nonzero id.
            return ProductPage(additionalData);
        }
    }
}
