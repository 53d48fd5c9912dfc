/*
 * Renders social-network markup into storefront widget zones as a nopCommerce view component.
 * Invoke is the entry point. It returns empty content when the plugin is off or the zone name is
 * blank, and it sends three fixed zones to dedicated methods: page body start, page body end and
 * the head tag. Every other zone loads the widget records stored for that zone name and builds one
 * details model per record. The Open Graph path reads controller and action from route data, loads
 * the matching category, manufacturer, news item or blog post, and fills title, description and
 * image. Each rendered result goes through the same BlankPage.cshtml view path with a different
 * model type.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Web.Framework.Components;
using System.Collections.Generic;
using Nop.Services.Localization;
using System;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Blogs;
using Nop.Services.News;
using Nop.Web.Models.Media;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using MelveVo.Plugin.Misc.SocialWidget.Models;
using MelveVo.Plugin.Misc.SocialWidget.Helpers;
using MelveVo.Plugin.Misc.SocialWidget.Services;
using Nop.Web.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.SocialWidget.Components
{
    /// <summary>
    /// Registered under the name "SocialWidget", so widget zone calls that use that name reach
    /// Invoke with the zone name and the zone's additional data.
    /// </summary>
    [ViewComponent(Name = "SocialWidget")]
    public class SocialWidgetViewComponent : NopViewComponent
    {
        private readonly IWebHelper _webHelper;
        private readonly IWorkContext _workContext;
        private readonly ISocialWidgetService _socialWidgetService;
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
        private readonly IPictureService _pictureService;
        private readonly IProductService _productService;
        private readonly IStaticCacheManager _cacheManager;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly INewsService _newsService;
        private readonly IBlogService _blogService;
        private readonly SocialWidgetSettings _socialwidgetsettings;
        /// <summary>
        /// Built once in the constructor from the debug flag and used only through logMsg.
        /// </summary>
        private readonly AllaVex allavex;
        /// <summary>
        /// Copied from the settings at construction, so this instance keeps the value it started
        /// with even if the stored setting changes later.
        /// </summary>
        private bool showdebug;
        #region Ctor
        /// <summary>
        /// All services arrive through dependency injection; the only work beyond storing them is
        /// reading the debug flag and creating the logger with it.
        /// </summary>
        public SocialWidgetViewComponent(IWebHelper webHelper, IWorkContext workContext, ISocialWidgetService socialWidgetService,
            ILocalizationService localizationService, IStoreContext storeContext, IPictureService pictureService,
            IProductService productService,
            IStaticCacheManager cacheManager, ICategoryService categoryService, IManufacturerService manufacturerService,
            INewsService newsService, IBlogService blogService,
            SocialWidgetSettings socialwidgetsettings)
        {
            _webHelper = webHelper; this._workContext = workContext; _socialWidgetService = socialWidgetService;
            _localizationService = localizationService; _storeContext = storeContext; _pictureService = pictureService;
            _productService = productService;
            _cacheManager = cacheManager; _categoryService = categoryService; _manufacturerService = manufacturerService;
            _newsService = newsService; _blogService = blogService;
            _socialwidgetsettings = socialwidgetsettings;
            showdebug = _socialwidgetsettings.showDebugInfo;
            allavex = new AllaVex(showdebug);
        }
        private void logMsg(string message)
        {
            // The check sits here as well as at the call sites, so calling logMsg directly never
            // writes anything when debugging is off.
            if (showdebug) allavex.LogMessage(message);
        }
        #endregion
        #region Widget Invoker
        public IViewComponentResult InvokeBodyTop()
        {
            // Only the Facebook fields are filled; the view reads these two values to decide what
            // to emit at the start of the body.
            var model = new SocialNetworkSettingModel();
            model.Facebook_Enable = _socialwidgetsettings.Facebook_Enable;
            model.Facebook_appId = _socialwidgetsettings.Facebook_appId;

            return View(ResolveViewPathHelper.GetThemesPath("BlankPage.cshtml"), model);
        }
        public IViewComponentResult InvokeBodyEnd()
        {
            // Filled only with the Twitter and LinkedIn values; Invoke calls this only when at
            // least one of those two networks is enabled.
            var model = new SocialNetworkSettingModel();
            model.Twitter_Enable = _socialwidgetsettings.Twitter_Enable;
            model.Twitter_Id = _socialwidgetsettings.Twitter_Id;
            model.LinkedIn_Enable = _socialwidgetsettings.LinkedIn_Enable;
            return View(ResolveViewPathHelper.GetThemesPath("BlankPage.cshtml"), model);
        }

        public IViewComponentResult InvokeOpenGraphMetaTags(object additionalData)
        {
            var actiongVal = "";
            var controllerVal = "";
            var routeData = this.RouteData;
            // A route value that is present but not a string makes the cast throw, and the
            // component then renders nothing.
            try
            {
                controllerVal = (string)routeData.Values["controller"];
                actiongVal = (string)routeData.Values["action"];
            }
            catch
            {
                return Content("");
            }
            if (string.IsNullOrEmpty(controllerVal) || string.IsNullOrEmpty(actiongVal))
            {
                return Content("");
            }
            var model = new OpenGraphMetaTagModel();
            model.showtag = false;
            model.fb_app_id = _socialwidgetsettings.Facebook_appId;
            model.fb_admins = _socialwidgetsettings.Facebook_admins;
            // Holds only the request path, with no scheme, host or query string.
            model.url = (string)this.Request.Path;
            model.site_name = _storeContext.CurrentStore.Name;
            model.image = "";
            model.description = "";
            model.title = "";
            model.vk_enable = _socialwidgetsettings.Vk_Enable;
            model.vk_app_id = _socialwidgetsettings.Vk_appId;
            model.twitter_enable = _socialwidgetsettings.Twitter_Enable;
            model.linkedin_enable = _socialwidgetsettings.LinkedIn_Enable;
            model.pinterest_enable = _socialwidgetsettings.Pinterest_Enable;
            model.instagram_enable = _socialwidgetsettings.Instagram_Enable;

             // This flag is set here but cleared again just before rendering, so on the home page
             // its only effect is to allow the default-picture lookup below.
             if (controllerVal == "Home" && actiongVal == "Index")
            {
                model.showtag = true;
            }

            if (controllerVal == "Catalog" && actiongVal == "Category")
            {
                var catid = 0;
                try
                {
                    // A missing key, or a value that is not a boxed int (for example a string),
                    // throws and leaves the id at 0, which ends the method with empty content.
                    catid = (int)routeData.Values["categoryId"];
                }
                catch
                {
                    catid = 0;
                }

                if (catid == 0)
                {
                    return Content("");
                }
                model.type = "product";
                var category = _categoryService.GetCategoryById(catid);
                if (category == null)
                {
                    return Content("");
                }
                model.description = _localizationService.GetLocalized(category, x => x.MetaDescription);
                model.title = _localizationService.GetLocalized(category, x => x.MetaTitle);
                var name = _localizationService.GetLocalized(category, x => x.Name);
                var pictureSize = 200;

                // Uses the storefront's category picture key format with the same argument order.
                // For example, category 7 at size 200 in language 1, store 1 over HTTPS yields a
                // key built from 7, 200, True, 1, True, 1, so a picture model already cached under
                // those values is reused instead of rebuilt.
                var cacheKey = string.Format(NopModelCacheDefaults.CategoryPictureModelKey, category.Id, pictureSize, true, _workContext.WorkingLanguage.Id, _webHelper.IsCurrentConnectionSecured(), _storeContext.CurrentStore.Id);
                var categoryPictureModel = _cacheManager.Get(cacheKey, () =>
                    new PictureModel
                    {
                        FullSizeImageUrl = _pictureService.GetPictureUrl(category.PictureId),
                        ImageUrl = _pictureService.GetPictureUrl(category.PictureId, pictureSize),
                        Title = string.Format(_localizationService.GetResource("Media.Category.ImageLinkTitleFormat"), name),
                        AlternateText = string.Format(_localizationService.GetResource("Media.Category.ImageAlternateTextFormat"), name)
                    });

                // Only the 200-pixel URL goes into the tag; the full-size URL, title and alternate
                // text are built just so the cached entry has the complete picture model.
                model.image = categoryPictureModel.ImageUrl;

                model.showtag = true;
            }

            if (controllerVal == "Catalog" && actiongVal == "Manufacturer")
            {
                var manid = 0;
                try
                {
                    // Same rule as for categories: a missing or non-int route value becomes 0, and
                    // the method returns empty content.
                    manid = (int)routeData.Values["manufacturerId"];
                }
                catch
                {
                    manid = 0;
                }

                if (manid == 0)
                {
                    return Content("");
                }
                model.type = "product";
                var manufacturer = _manufacturerService.GetManufacturerById(manid);
                if (manufacturer == null)
                {
                    return Content("");
                }
                model.description = _localizationService.GetLocalized(manufacturer, x => x.MetaDescription);
                model.title = _localizationService.GetLocalized(manufacturer, x => x.MetaTitle);
                var name = _localizationService.GetLocalized(manufacturer, x => x.Name);

                var pictureSize = 200;

                // Follows the category case with the manufacturer picture key. A manufacturer and
                // a category with the same id get different entries because the format strings
                // differ.
                var cacheKey = string.Format(NopModelCacheDefaults.ManufacturerPictureModelKey
                    , manufacturer.Id,
                    pictureSize, true, _workContext.WorkingLanguage.Id,
                    _webHelper.IsCurrentConnectionSecured(),
                    _storeContext.CurrentStore.Id);
                var manufacturerPictureModel = _cacheManager.Get(cacheKey, () =>
                    new PictureModel
                    {
                        FullSizeImageUrl = _pictureService.GetPictureUrl(manufacturer.PictureId),
                        ImageUrl = _pictureService.GetPictureUrl(manufacturer.PictureId, pictureSize),
                        Title = string.Format(_localizationService.GetResource("Media.Manufacturer.ImageLinkTitleFormat"), name),
                        AlternateText = string.Format(_localizationService.GetResource("Media.Manufacturer.ImageAlternateTextFormat"), name)
                    });

                model.image = manufacturerPictureModel.ImageUrl;

                model.showtag = true;
            }

            if (controllerVal == "News" && actiongVal == "NewsItem")
            {
                var newsid = 0;
                try
                {
                    // A missing or non-int route value becomes 0 and leads to empty content.
                    newsid = (int)routeData.Values["newsItemId"];
                }
                catch
                {
                    newsid = 0;
                }

                if (newsid == 0)
                {
                    return Content("");
                }
                model.type = "product";
                var news = _newsService.GetNewsById(newsid);
                if (news == null)
                {
                    return Content("");
                }

                // News items supply no picture here, so the image stays empty and may be filled
                // later from the configured default picture.
                model.description = news.MetaDescription;
                model.title = news.MetaTitle;
                model.showtag = true;
            }

            if (controllerVal == "Blog" && actiongVal == "BlogPost")
            {
                var blogPostId = 0;
                try
                {
                    // A missing or non-int route value becomes 0 and leads to empty content.
                    blogPostId = (int)routeData.Values["blogPostId"];
                }
                catch
                {
                    blogPostId = 0;
                }

                if (blogPostId == 0)
                {
                    return Content("");
                }
                // Blog posts are the only page typed "article"; category, manufacturer and news
                // pages use "product".
                model.type = "article";
                var blog = _blogService.GetBlogPostById(blogPostId);
                if (blog == null)
                {
                    return Content("");
                }

                model.description = blog.MetaDescription;
                model.title = blog.MetaTitle;
                model.showtag = true;
            }

            // Logs the flag before the home page reset below, so the home page is logged as shown
            // even though it renders nothing.
            if (showdebug) logMsg(string.Format("Opengraph show: {0}", model.showtag));

            if (string.IsNullOrEmpty(model.type))
            {
                // Reached on the home page and on routes that none of the branches above handle;
                // both end up hidden, so this mainly ensures the type is never left empty.
                model.type = "product";
            }
            if (model.showtag && string.IsNullOrEmpty(model.image))
            {
                // A configured id of 0 means there is no default picture, and the image stays an
                // empty string.
                if (_socialwidgetsettings.OpenGraphMetaTagsPictureId != 0)
                {
                    model.image = _pictureService.GetPictureUrl(_socialwidgetsettings.OpenGraphMetaTagsPictureId);
                }

            }
            if (controllerVal == "Home" && actiongVal == "Index")
            {
                // Clears the flag set for the home page above, so the home page always returns
                // empty content here.
                model.showtag = false;
            }

            // Any route that none of the branches recognised still has the flag false from
            // initialisation and renders nothing.
            if (!model.showtag)
            {
                return Content("");
            }
            return View(ResolveViewPathHelper.GetThemesPath("BlankPage.cshtml"), model);
        }

        public IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            // The global switch is checked first, so no zone produces output while the plugin is
            // disabled, including the fixed zones below.
            if (!_socialwidgetsettings.Enabled)
            {
                return Content("");
            }

            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return Content("");
            }
            if (showdebug) logMsg(string.Format("Invoking widget zone: {0}", widgetZone));
            #region Check - Requested Widget Zones
            if (widgetZone == "body_start_html_tag_before")
            {
                return InvokeBodyTop();
            }

            // When neither Twitter nor LinkedIn is enabled, this zone is not handled here and
            // falls through to the stored widget lookup below like any other zone name.
            if (widgetZone == "body_end_html_tag_before")
            {
                //process here only you are configured for loading widget in passively
                if (_socialwidgetsettings.Twitter_Enable || _socialwidgetsettings.LinkedIn_Enable)
                {
                    return InvokeBodyEnd();
                }
            }

            if (widgetZone == "head_html_tag")
            {
                // With Open Graph tags disabled, the head zone also falls through to the stored
                // widget lookup.
                if (_socialwidgetsettings.EnableOpenGraphMetaTags)
                {
                    return InvokeOpenGraphMetaTags(additionalData);
                }
            }
            #endregion


            // Widgets are matched on the zone name itself; a zone with no stored widgets renders
            // nothing.
            var addWidgets = _socialWidgetService.GetSocialWidgetByWidgetName(widgetZone);
            if (!addWidgets.Any())
            {
                return Content("");
            }

            var model = new List<SocialNetworkDetailsModel>();
            foreach (var item in addWidgets)
            {
                var addModel = new SocialNetworkDetailsModel();
                addModel.WidgetFile = item.WidgetFile;
                // Null settings become empty strings, so the view receives a value for every
                // network field.
                addModel.Twitter_Id = _socialwidgetsettings.Twitter_Id ?? "";
                addModel.Facebook_Name = _socialwidgetsettings.Facebook_Name ?? "";
                addModel.Instagram_Name = _socialwidgetsettings.Instagram_Name ?? "";
                addModel.Pinterest_Name = _socialwidgetsettings.Pinterest_Name ?? "";
                addModel.Pinterest_User_URL = _socialwidgetsettings.Pinterest_User_URL ?? "";
                addModel.Pinterest_Pin_URL = _socialwidgetsettings.Pinterest_Pin_URL ?? "";
                addModel.Pinterest_Board_URL = _socialwidgetsettings.Pinterest_Board_URL ?? "";

                // A null setting becomes a single empty token, which no check below accepts. For
                // "fb_like & tw_follow & xx_share" with Facebook on and Twitter off, trimming and
                // the case-insensitive prefix checks keep fb_like and xx_share and drop tw_follow.
                var allows = (item.SocialSetting ?? "").Split('&');
                foreach (var allow in allows)
                {
                    var temp = allow.Trim();
                    if (_socialwidgetsettings.Facebook_Enable && temp.StartsWith("fb_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The token is used as both key and value; the view is expected to test
                        // for the key's presence.
                        addModel.CustomProperties.Add(temp, temp);
                    }

                    if (_socialwidgetsettings.Vk_Enable && temp.StartsWith("vk_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addModel.CustomProperties.Add(temp, temp);
                    }
                    if (_socialwidgetsettings.Twitter_Enable && temp.StartsWith("tw_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addModel.CustomProperties.Add(temp, temp);
                    }
                    if (_socialwidgetsettings.LinkedIn_Enable && temp.StartsWith("ln_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addModel.CustomProperties.Add(temp, temp);
                    }
                    if (_socialwidgetsettings.Pinterest_Enable && temp.StartsWith("pi_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addModel.CustomProperties.Add(temp, temp);
                    }
                    if (_socialwidgetsettings.Instagram_Enable && temp.StartsWith("ig_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addModel.CustomProperties.Add(temp, temp);
                    }
                    //buttons of networks that have no setting of their own
                    if (temp.Length > 0 && !new[] { "fb_", "vk_", "tw_", "ln_", "pi_", "ig_" }.Any(n => temp.StartsWith(n, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // Tokens without any of the six known prefixes are kept whatever the
                        // enable flags say. The length check drops the empty tokens that come from
                        // a blank setting or from "a&&b".
                        addModel.CustomProperties.Add(temp, temp);
                    }
                }
                model.Add(addModel);
            }
            // Unlike the fixed zones, this path passes a list model holding one entry per stored
            // widget, in the order the service returned them.
            return View(ResolveViewPathHelper.GetThemesPath("BlankPage.cshtml"), model);

        }
        #endregion
    }
}
