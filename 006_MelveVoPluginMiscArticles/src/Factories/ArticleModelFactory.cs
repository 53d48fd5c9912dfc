/*
 * Builds the view models for the article pages of this plugin: article lists, article details,
 * article-group pages with paging and sorting, breadcrumbs, template view paths and a schema.org
 * JSON-LD script. PrepareArticleGroupDetailsModel loads one page of articles from the article
 * service and hands it to PrepareArticleOverviewModels, which strips markup from each body with
 * WipeCodeFromText to build a shortened summary. PrepareArticleDetailsModel fills a model the
 * caller supplies, then calls GetArticleStructuredDataScript and GetArticleBreadCrumbModel, which
 * read fields the method has already set, so their order matters. Breadcrumbs, template view paths
 * and picture models are kept in the static cache under keys built from the plugin's cache-key
 * format strings, so cached results are shared across requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Services.Customers;
using Nop.Services.Media;
using Nop.Services.Localization;
using Nop.Core.Domain.Media;
using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Services.Common;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Helpers;
using Nop.Web.Factories;
using Nop.Web.Models.Common;
using Nop.Web.Models.Media;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Seo;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Seo;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Logger;
using System.Text;
using MelveVo.Plugin.Misc.Articles;

namespace MelveVo.Plugin.Misc.Articles.Factories
{
    /// <summary>
    /// All services and settings come in through the constructor; the only values the class derives
    /// itself are the debug flag and the logger built from it.
    /// </summary>
    public class ArticleModelFactory :
        IArticleModelFactory
    {
        private readonly IActionContextAccessor _actionContextAccessor;
        private readonly IUrlHelperFactory _urlHelperFactory;
        private readonly IArticleService _articleService;
        private readonly ICustomerService _customerService;
        private readonly IPictureService _pictureService;
        private readonly ILocalizationService _localizationService;        
        private readonly IArticleTemplateService _articleTemplateService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IWorkContext _workContext;
        private readonly IWebHelper _webHelper;
        private readonly IStoreContext _storeContext;
        private readonly IStaticCacheManager _cacheManager;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly MediaSettings _mediaSettings;
        private readonly CaptchaSettings _captchaSettings;
        private readonly CustomerSettings _customerSettings;
        private readonly SeoSettings _seoSettings;
        private readonly ICommonModelFactory _commonModelFactory;
        private readonly ArticlesSettings _articleSettings;
        private AllaVex logger;
        /// <summary>
        /// Copied from ArticlesSettings once, at construction, so LogDebug reads this snapshot
        /// rather than the settings object.
        /// </summary>
        private bool showDebugInfo;

        public ArticleModelFactory(IActionContextAccessor actionContextAccessor,
            IUrlHelperFactory urlHelperFactory,
            ICommonModelFactory commonModelFactory,
            IArticleService articleService,
            ICustomerService customerService,
            IPictureService pictureService,
            ILocalizationService localizationService,
            IArticleTemplateService articleTemplateService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            IUrlRecordService urlRecordService,
            IGenericAttributeService genericAttributeService,
            IWorkContext workContext,
            IWebHelper webHelper,
            IStoreContext storeContext,
            IStaticCacheManager cacheManager,
            IDateTimeHelper dateTimeHelper,
            MediaSettings mediaSettings,
            CaptchaSettings captchaSettings,
            CustomerSettings customerSettings,
            SeoSettings seoSettings,
            ArticlesSettings articleSettings)
        {
            this._actionContextAccessor = actionContextAccessor;
            this._urlHelperFactory = urlHelperFactory;
            this._commonModelFactory = commonModelFactory;
            this._articleService = articleService;
            this._customerService = customerService;
            this._pictureService = pictureService;
            this._localizationService = localizationService;
            this._articleTemplateService = articleTemplateService;
            this._aclService = aclService;
            this._storeMappingService = storeMappingService;
            this._urlRecordService = urlRecordService;
            this._genericAttributeService = genericAttributeService;
            this._workContext = workContext;
            this._webHelper = webHelper;
            this._storeContext = storeContext;
            this._cacheManager = cacheManager;
            this._dateTimeHelper = dateTimeHelper;
            this._mediaSettings = mediaSettings;
            this._captchaSettings = captchaSettings;
            this._customerSettings = customerSettings;
            this._seoSettings = seoSettings;
            this._articleSettings = articleSettings;

            // The flag has to be read before the logger is created, because the logger is
            // constructed with it.
            showDebugInfo = _articleSettings.showDebugInfo;
            logger = new AllaVex(showDebugInfo);
        }

        /// <summary>
        /// Writes the message only when the debug flag was on at construction; when it is off, the
        /// logger is not called at all.
        /// </summary>
        private void LogDebug(string message)
        {
            if (showDebugInfo)
            {
                logger.LogMessage(message);
            }
        }

        /// <summary>
        /// Method for deleting all HTML/css tags
        /// </summary>
        /// <param name="HTMLCode"></param>
        /// <returns></returns>
        private string WipeCodeFromText(string HTMLCode)
        {
            //clean ul - dangling comma
            var replacementString = HTMLCode.Replace(",<ul", "<ul");

            // clean ol  lingering left over text
            replacementString = replacementString.Replace("</ol>", "</ol>");

            // clean or improperly nested ul and ol
            replacementString = System.Text.RegularExpressions.Regex.Replace(replacementString, "</[ou]l>(\\s*)</[ou]l>", "</ul>");
            // The list cleanup result feeds the two regexes below, which delete the whole opening
            // tag that carries a style or class attribute, not just the attribute: <p
            // class="x">Hi</p> becomes Hi</p>, and closing tags stay in place.
            HTMLCode = replacementString;

            // remove all css definition
            HTMLCode = System.Text.RegularExpressions.Regex.Replace(HTMLCode, @"<(?<tag_name>\w+)[^>]*(\s(?>style\s*=\s*(?:""(?:.*?)""|'(?:.*?)'|[^'"">]+?)))+[^>]*>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

            // remove all class attributes
            HTMLCode = System.Text.RegularExpressions.Regex.Replace(HTMLCode, @"<(?<tag_name>\w+)[^>]*(\s(?>class\s*=\s*(?:""(?:.*?)""|'(?:.*?)'|[^'"">]+?)))+[^>]*>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

            // The literal replacements that follow all edit this one buffer in place, and only the
            // final regex turns it back into a string.
            StringBuilder sb = new StringBuilder(HTMLCode);

            // Turn whitespace into plain spaces
            string[] oldList = { " ", "\t", "\n", "\r", "\f", "\v" };
            // Each entry pairs by index with oldList, so both arrays must keep the same length,
            // because the loop bounds newList by oldList.Length.
            string[] newList = { " ", " ", " ", " ", " ", " " };

            // Using StringBuilder and the replacement method
            for (int i = 0; i < oldList.Length; i++)
            {
                // Each replacement is one character for one character, so a CR LF pair becomes two
                // spaces rather than one.
                sb.Replace(oldList[i], newList[i]);
            }

            // Remove all span tags
            sb.Replace("<span>", "");

            // remove &nbsp; entity
            sb.Replace("&nbsp;", " ");

            // lastly remove any left over <p> tags
            sb.Replace("<p>", "");

            // Matches from a tag's opening angle bracket through a double-quoted style attribute
            // and removes that span, leaving the rest of that tag's text.
            HTMLCode = System.Text.RegularExpressions.Regex.Replace(sb.ToString(), "(<[^>]+) style=\"[^\"]*\"", "");

            // Tags not handled above, such as closing tags and plain <ul>, stay in the returned
            // text, and the caller's length check counts them.
            return HTMLCode;
        }

        /// <summary>
        /// Replaces every occurrence of wrongchar with a space and returns null or empty input
        /// unchanged; for example, Say "hi" becomes Say  hi  with spaces where the quotes were, so
        /// the value cannot end a JSON string literal early.
        /// </summary>
        private string XClean(string text, char wrongchar = '"')
        {
            if (string.IsNullOrEmpty(text))
                return text;
            else
                text = (text.Replace(wrongchar, ' '));
            return text;
        }

        /// <summary>
        /// Writes a schema.org Article object inside a script element as plain text. It reads
        /// Title, Author, SeName and PictureModel from the model, so the caller must have set them
        /// first.
        /// </summary>
        private string GetArticleStructuredDataScript(ArticleDetailsModel model, Article article)
        {
            var sb = new StringBuilder();
            // The URL helper comes from the current action context, so this method works only
            // while a request with an action context is being handled.
            var urlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);

            sb.AppendLine("<script type=\"application/ld+json\">");
            sb.AppendLine("{");
            sb.AppendLine("\"@context\": \"http://schema.org\",");
            sb.AppendLine("\"@type\": \"Article\",");
            sb.AppendLine(string.Format("\"headline\": \"{0}\",", XClean(model.Title, '"')));
            var author = model.Author;
            // An empty or whitespace author falls back to the current store's name.
            if (string.IsNullOrWhiteSpace(author))
                author = _storeContext.CurrentStore.Name;
            // Passing a protocol to RouteUrl produces an absolute URL, with https or http chosen
            // from the current connection.
            var url = urlHelper.RouteUrl("ArticlePostSlug", new { SeName = model.SeName }, _webHelper.IsCurrentConnectionSecured() ? "https" : "http");
            sb.AppendLine(string.Format("\"author\": \"{0}\",", XClean(author, '"')));
            // Both dates keep only the calendar day of the UTC values, for example 2020-03-05, and
            // drop the time of day.
            sb.AppendLine(string.Format("\"datePublished\": \"{0}\",", XClean(article.CreatedOnUtc.ToString("yyyy-MM-dd"), '"')));
            sb.AppendLine(string.Format("\"dateModified\": \"{0}\",", XClean(article.UpdatedOnUtc.ToString("yyyy-MM-dd"), '"')));
            // Unlike the text fields, the route URL is written without passing through XClean.
            sb.AppendLine(string.Format("\"url\": \"{0}\",", url));
            sb.AppendLine("\"mainEntityOfPage\": {");
            // No comma follows @type, and the optional url line starts with its own comma, so the
            // object stays valid JSON whether or not the image URL is added.
            sb.AppendLine("\"@type\": \"ImageObject\"");

            // PictureModel is set by PrepareArticleDetailsModel only when the SEO Open Graph or
            // Twitter settings are on; otherwise it holds whatever the model already had.
            if (model.PictureModel != null && !string.IsNullOrWhiteSpace(model.PictureModel.FullSizeImageUrl))
                sb.AppendLine(string.Format(",\"url\": \"{0}\"", model.PictureModel.FullSizeImageUrl));
            sb.AppendLine("},");
            // publisher
            sb.AppendLine("\"publisher\": {");
            sb.AppendLine("\"@type\": \"Organization\",");
            sb.AppendLine(string.Format("\"name\": \"{0}\",", XClean(_storeContext.CurrentStore.Name, '"')));
            sb.AppendLine("\"logo\": {");
            sb.AppendLine("\"@type\": \"ImageObject\"");
            // The store logo follows the same leading-comma pattern, and its url is left out when
            // the logo model or its path is empty.
            var nopLogoModel = _commonModelFactory.PrepareLogoModel();
            if (nopLogoModel != null && !string.IsNullOrWhiteSpace(nopLogoModel.LogoPath))
                sb.AppendLine(string.Format(",\"url\": \"{0}\"", nopLogoModel.LogoPath));
            sb.AppendLine("}");
            sb.AppendLine("}");

            // Closes the top-level Article object that was opened before the headline.
            sb.AppendLine("}");
            sb.AppendLine("</script>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a fresh disabled model, without touching the cache, when both ids are zero or
        /// breadcrumbs are turned off. Otherwise the result is cached per article id, group id,
        /// working language, active customer roles and store.
        /// </summary>
        protected ArticleBreadCrumbModel GetArticleBreadCrumbModel(int articleId, int articleGroupId)
        {
            if ((articleId == 0 && articleGroupId == 0) || !_articleSettings.BreadcrumbEnabled)
            {
                return new ArticleBreadCrumbModel
                {
                    Enabled = false
                };
            }

            // Only active roles go into the key, joined in the order CustomerRoles returns them,
            // so customers with the same active roles share one cached breadcrumb.
            var customerRolesIds = _workContext.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active).Select(cr => cr.Id).ToList();
            var cacheKey = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_BREADCRUMB_MODEL_KEY,
                articleId, articleGroupId,
                _workContext.WorkingLanguage.Id,
                string.Join(",", customerRolesIds),
                _storeContext.CurrentStore.Id);
            // The factory below runs only on a cache miss, and its result, including a disabled
            // one, is stored under this key.
            return _cacheManager.Get(cacheKey, () =>
            {
                var model = new ArticleBreadCrumbModel();
                model.Enabled = _articleSettings.BreadcrumbEnabled;
                ArticleGroup thisArticleGroup = null;
                if (articleGroupId != 0)
                {
                    thisArticleGroup = _articleService.GetArticleGroupById(articleGroupId);
                }
                // When an article id is given, the article's first group mapping replaces any
                // group loaded from articleGroupId. All mappings are requested, but only the first
                // is used.
                if (articleId != 0)
                {
                    var articleToGroups = _articleService.GetArticleToGroupByArticleId(articleId, 0, int.MaxValue - 1, false);
                    if (articleToGroups.Count > 0)
                        thisArticleGroup = articleToGroups[0].ArticleGroup;
                }

                if (thisArticleGroup != null)
                {
                    // Each group in the returned chain becomes one crumb, in the chain's order.
                    var articleGroupBreadCrumb = thisArticleGroup
                            .GetArticleGroupBreadCrumb(_articleService, _aclService, _storeMappingService, false);
                    for (var i = 0; i < articleGroupBreadCrumb.Count; i++)
                    {
                        var articleGroup = articleGroupBreadCrumb[i];
                        var breadcrumbItem = new ArticleBreadCrumbModel.BreadCrumbItem
                        {
                            Id = articleGroup.Id,
                            Name = _localizationService.GetLocalized(articleGroup, x => x.Name),
                            SeName = _urlRecordService.GetSeName(articleGroup)
                        };
                        // On a group page the last crumb is the group being shown, so its SeName
                        // is blanked and it renders without a link. On article pages every group
                        // crumb keeps its SeName.
                        if (articleId == 0 && i == articleGroupBreadCrumb.Count - 1)
                            breadcrumbItem.SeName = "";
                        model.Items.Add(breadcrumbItem);
                    }
                }

                //Article
                if (articleId != 0)
                {
                    // The article itself is always the last crumb and never has a link. An id that
                    // resolves to no article adds nothing.
                    var thisArticle = _articleService.GetArticleById(articleId);
                    if (thisArticle != null)
                    {
                        model.Items.Add(new ArticleBreadCrumbModel.BreadCrumbItem
                        {
                            Id = thisArticle.Id,
                            Name = _localizationService.GetLocalized(thisArticle, x => x.Title),
                            SeName = ""
                        });
                    }
                }

                // For example, an unknown article with no group mapping leaves zero items, so the
                // breadcrumb is disabled, and that disabled model is what gets cached.
                if (model.Items.Count == 0)
                    model.Enabled = false;
                return model;
            });
        }

        /// <summary>
        /// Prepare article template view path
        /// </summary>
        /// <param name="article">Article</param>
        /// <returns>Path to a view file</returns>
        public virtual string PrepareArticleTemplateViewPath(Article article)
        {
            // A null article is rejected before the cache key is built from its template id.
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            
            // The key depends only on the template id, so every article that uses the same
            // template shares one cached path.
            var cacheKey = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLE_TEMPLATE_MODEL_KEY, article.ArticleTemplateId);
            return _cacheManager.Get(cacheKey, () =>
            {
                // An id that does not resolve falls back to the first template returned by
                // GetAllArticleTemplates, and an exception is thrown when there are none. The
                // fallback path is then cached under the unresolved id's key.
                var template = _articleTemplateService.GetArticleTemplateById(article.ArticleTemplateId)
                    ?? _articleTemplateService.GetAllArticleTemplates().FirstOrDefault()
                    ?? throw new Exception("No default template could be loaded");

                return template.ViewPath;
            });
        }

        /// <summary>
        /// Prepare the article overview models
        /// </summary>
        /// <param name="articles">Article list</param>
        /// <param name="preparePictureModel">Whether to prepare the picture model</param>
        /// <param name="productThumbPictureSize">Picture size; pass null to use the default image size for overview articles</param>
        /// <param name="descriptionCharSize">Number of characters in the short description; pass null to use the default</param>
        /// <returns>Collection of article overview model</returns>
        public virtual IEnumerable<ArticleOverviewModel> PrepareArticleOverviewModels(IEnumerable<Article> articles,
            bool preparePictureModel = true,
            int? productThumbPictureSize = null, int? descriptionCharSize = null)
        {
            // A null sequence throws; an empty one returns an empty list.
            if (articles == null)
                throw new ArgumentNullException(nameof(articles));

            var models = new List<ArticleOverviewModel>();
            // Each article needs its own localization, URL-record and date lookups, so the cost
            // grows with the page size.
            foreach (var article in articles)
            {
                var model = new ArticleOverviewModel
                {
                    Id = article.Id,
                    Title = _localizationService.GetLocalized(article, x => x.Title),
                    Author = _localizationService.GetLocalized(article, x => x.Author),
                    SeName = _urlRecordService.GetSeName(article),
                    DateUserTimeZone = _dateTimeHelper.ConvertToUserTime(article.DateUtc, DateTimeKind.Utc),
                    AllowComments = article.AllowComments,
                    Tags = article.ParseTags().ToList(),
                    NumberOfComments = article.CommentCount
                };

                // A missing localized body becomes an empty string, because WipeCodeFromText calls
                // Replace on its input right away.
                var body = _localizationService.GetLocalized(article, x => x.Body);
                if (string.IsNullOrEmpty(body))
                {
                    body = "";
                }
                string plainCode = this.WipeCodeFromText(body);

                // The descriptionCharSize argument takes priority over the setting, and a zero or
                // negative value from either source becomes 240.
                var maxCharacters = descriptionCharSize ?? _articleSettings.CharsInSmallDescription;

                if (maxCharacters <= 0)
                {
                    maxCharacters = 240;
                }

                var fullText = plainCode;
                var endIndex = 0;
                // A cut happens only when the text is at least maxCharacters long, and it ends at
                // the first space at or after that index. With max 10, "The quick brown fox" finds
                // the space at 15 and gives "The quick brown...". If no space follows, IndexOf
                // returns -1 and the full text is kept.
                if (fullText.Length >= maxCharacters)
                    endIndex = fullText.IndexOf(' ', maxCharacters); //will put you at the end of that word
                if (endIndex > 0)
                {                    
                    model.ShortBody = (fullText.Substring(0, endIndex)) + "...";
                }
                else
                {
                    model.ShortBody = fullText;
                }

                //prepare picture model
                var pictureSize = productThumbPictureSize ?? _articleSettings.ArticleThumbPictureSize;
                // The same fallback pattern applies to the picture: the argument comes first, then
                // the setting, then 187 when the value is zero or less.
                if (pictureSize <= 0)
                {
                    pictureSize = 187;
                }

                // The key is made of the article id and the size only, so the details page shares
                // these entries whenever the size is also 200.
                var cacheKey = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PICTURE_BY_ID_KEY, article.Id, pictureSize);
                // Every caller with the same id and size gets the same cached model, including the
                // Title and AlternateText built from the title on the first miss.
                model.PictureModel = _cacheManager.Get(cacheKey, () =>
                {
                    var picture = _pictureService.GetPictureById(article.PictureId);

                    return new PictureModel
                    {
                        FullSizeImageUrl =  _pictureService.GetPictureUrl(picture, 0, true, null, PictureType.Entity),
                        ImageUrl =  _pictureService.GetPictureUrl(picture, pictureSize, true, null, PictureType.Entity),
                        Title = string.Format(_localizationService.GetResource("ArticlesImageLinkTitleFormat"), model.Title),
                        AlternateText = string.Format(_localizationService.GetResource("ArticlesImageAlternateTextFormat"), model.Title)
                    };
                });

                models.Add(model);
            }

            // The list is fully built before it is returned, so callers can enumerate it more than
            // once without repeating the lookups.
            return models;
        }

        /// <summary>
        /// Prepare the article details model
        /// </summary>
        /// <param name="model">Article details model</param>
        /// <param name="article">Article</param>
        /// <param name="prepareComments">Whether to prepare comments</param>
        public virtual void PrepareArticleDetailsModel(ArticleDetailsModel model, Article article, bool prepareComments = false)
        {
            // The model is filled in place rather than created here, so the caller owns it and any
            // values this method does not set keep their earlier contents.
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (article == null)
                throw new ArgumentNullException(nameof(article));

            model.Id = article.Id;
            model.Title = _localizationService.GetLocalized(article, x => x.Title);
            model.Author = _localizationService.GetLocalized(article, x => x.Author);
            model.MetaTitle = _localizationService.GetLocalized(article, x => x.MetaTitle);
            model.MetaDescription = _localizationService.GetLocalized(article, x => x.MetaDescription);
            model.MetaKeywords = _localizationService.GetLocalized(article, x => x.MetaKeywords);
            model.SeName = _urlRecordService.GetSeName(article);
            model.StoreName = _localizationService.GetLocalized(_storeContext.CurrentStore, x => x.Name);

            model.DateUserTimeZone = _dateTimeHelper.ConvertToUserTime(article.DateUtc, DateTimeKind.Utc);
            model.AllowComments = article.AllowComments;
            model.Tags = article.ParseTags().ToList();
            model.NumberOfComments = article.CommentCount;
            // The body keeps its markup here, unlike the overview summary, which is stripped.
            model.Body = _localizationService.GetLocalized(article, x => x.Body);

            //set open graph model data
            model.OpenGraphMetaTags = _articleSettings.OpenGraphMetaTags;
            model.OpenGraphMetaTags_Facebook_appId = _articleSettings.OpenGraphMetaTags_Facebook_appId;
            model.OpenGraphMetaTags_Facebook_admins = _articleSettings.OpenGraphMetaTags_Facebook_admins;
            model.OpenGraphMetaTags_Vk_appId = _articleSettings.OpenGraphMetaTags_Vk_appId;
            
            //set twitter model data
            model.TwitterMetaTags = _articleSettings.TwitterMetaTags;

            // This has to run before the structured-data script is built, because that script
            // reads model.PictureModel.
            if (_seoSettings.OpenGraphMetaTags || _seoSettings.TwitterMetaTags)
            {
                // Uses a fixed size of 200 and the same key format as the overview, so it shares
                // an overview entry of the same size.
                const int pictureSize = 200;
                var cacheKey = string.Format(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PICTURE_BY_ID_KEY, article.Id, pictureSize);
                model.PictureModel = _cacheManager.Get(cacheKey, () =>
                {
                    var picture = _pictureService.GetPictureById(article.PictureId);
                    return new PictureModel
                    {
                        FullSizeImageUrl = _pictureService.GetPictureUrl(picture, 0, true, null, PictureType.Entity),
                        ImageUrl = _pictureService.GetPictureUrl(picture, pictureSize, true, null, PictureType.Entity),
                        Title = string.Format(_localizationService.GetResource("ArticlesImageLinkTitleFormat"), model.Title),
                        AlternateText = string.Format(_localizationService.GetResource("ArticlesImageAlternateTextFormat"), model.Title)
                    };
                });
            }


            //Add the JsonLD representation
            model.LdJsonScript = GetArticleStructuredDataScript(model, article);

            //breadcrumb
            model.DisplayBreadcrumb = _articleSettings.BreadcrumbEnabled;
            // The breadcrumb is built only when enabled, so Breadcrumb is otherwise left as the
            // caller set it.
            if (_articleSettings.BreadcrumbEnabled)
            {
                // Group id 0 makes the breadcrumb take its group from the article's first group
                // mapping.
                model.Breadcrumb = GetArticleBreadCrumbModel(article.Id, 0);
            }

            // Whether the captcha shows depends on the global captcha switch and the blog comment
            // page setting.
            model.AddNewComment.DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnBlogCommentPage;
            
            //comments
            if (prepareComments)
            {
                // Comments are listed oldest first, and each one costs a customer lookup.
                foreach (var articleComment in article.ArticleCommentRecords.OrderBy(pr => pr.CreatedOnUtc))
                {
                    //has a registered user
                    var customer = _customerService.GetCustomerById(articleComment.CustomerId);

                    var commentModel = new ArticleDetailsModel.CommentModel
                    {
                        Id = articleComment.Id,                        
                        CustomerId = articleComment.CustomerId,
                        CustomerName = customer != null ? _customerService.FormatUsername(customer) : _localizationService.GetResource("Customer.Guest"),
                        CommentText = articleComment.CommentText,
                        CreatedOn = _dateTimeHelper.ConvertToUserTime(articleComment.CreatedOnUtc, DateTimeKind.Utc),
                        AllowViewingProfiles = _customerSettings.AllowViewingProfiles && customer != null && !customer.IsGuest()
                    };

                    // An avatar URL is made only when avatar uploads are allowed and the customer
                    // exists. The picture id comes from the customer's avatar attribute, and
                    // DefaultAvatarEnabled decides whether a default image may be used.
                    if (_customerSettings.AllowCustomersToUploadAvatars && customer != null)
                    {
                        commentModel.CustomerAvatarUrl = _pictureService.GetPictureUrl(
                            _genericAttributeService.GetAttribute<int>(customer, NopCustomerDefaults.AvatarPictureIdAttribute),
                            _mediaSettings.AvatarPictureSize, _customerSettings.DefaultAvatarEnabled, defaultPictureType: PictureType.Avatar);
                    }


                    // Comments are appended to the model's existing list, so preparing the same
                    // model twice lists each comment twice.
                    model.Comments.Add(commentModel);
                }
            }
        }

        /// <summary>
        /// Prepare the article group details model
        /// </summary>
        /// <param name="articlegroup">Article group</param>
        /// <param name="command">Article filtering and paging model</param>
        /// <returns>Article binding model</returns>
        public virtual ArticleGroupDetailsModel PrepareArticleGroupDetailsModel(ArticleGroup articlegroup, ArticlePagingFilteringModel command)
        {
            // Only the command is required; a null group is allowed and leads to the placeholder
            // branch below.
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            var model = new ArticleGroupDetailsModel();
            //get ArticleGroup ID
            int value1 = 0;
            // The group id, or 0 when there is no group, is used for the model id and the
            // breadcrumb.
            if (articlegroup != null)
            {
                value1 = articlegroup.Id;
            }
            model.Id = value1;
            model.PagingFilteringContext.Tag = command.Tag;
            model.PagingFilteringContext.AllowAjaxPager = true;

            // With no group, the text fields are left empty, SeName is set to "404" and the
            // breadcrumb is hidden. Articles are still loaded below, using group id 0.
            if (articlegroup == null)
            {
                model.Name = "";
                model.Description = "";
                model.MetaKeywords = "";
                model.MetaDescription = "";
                model.MetaTitle = "";
                model.DisplayBreadcrumb = false;
                model.SeName = "404";
            }
            else
            {
                model.Name = _localizationService.GetLocalized(articlegroup, x => x.Name);
                model.Description = _localizationService.GetLocalized(articlegroup, x => x.Description);
                model.MetaKeywords = _localizationService.GetLocalized(articlegroup, x => x.MetaKeywords);
                model.MetaDescription = _localizationService.GetLocalized(articlegroup, x => x.MetaDescription);
                model.MetaTitle = _localizationService.GetLocalized(articlegroup, x => x.MetaTitle);
                model.SeName = _urlRecordService.GetSeName(articlegroup);

                // A missing localized meta title becomes an empty string, so views never receive
                // null.
                if (String.IsNullOrEmpty(model.MetaTitle))
                {
                    model.MetaTitle = "";
                }
                //breadcrumb
                model.DisplayBreadcrumb = _articleSettings.BreadcrumbEnabled;
                if (_articleSettings.BreadcrumbEnabled)
                {
                    // Only the group id is passed, so the breadcrumb's last crumb, the current
                    // group, has no link.
                    model.Breadcrumb = GetArticleBreadCrumbModel(0, value1);
                }
            }

            // The page size falls back from the command to the settings and then to 10; with both
            // at 0, the result is 10.
            if (command.PageSize <= 0)
            {
                command.PageSize = _articleSettings.PageSize;
            }
            if (command.PageSize <= 0)
            {
                command.PageSize = 10; 
            }

            // Page numbers here start at 1. The value is changed to the service's zero-based index
            // when the query is made.
            if (command.PageNumber <= 0)
            {
                command.PageNumber = 1;
            }

            model.PagingFilteringContext.AllowArticleSorting = _articleSettings.AllowArticleSorting;
            if (model.PagingFilteringContext.AllowArticleSorting)
            {
                // Each ArticleSortingEnum value becomes one option whose value is the current page
                // URL with orderby set to the value's number. An option is selected when that
                // number equals command.OrderBy.
                foreach (ArticleSortingEnum enumValue in Enum.GetValues(typeof(ArticleSortingEnum)))
                {
                    var currentPageUrl = _webHelper.GetThisPageUrl(true);
                    var sortUrl = _webHelper.ModifyQueryString(currentPageUrl, "orderby=" + ((int)enumValue).ToString(), null);

                    var sortValue = _localizationService.GetLocalizedEnum(enumValue);
                    model.PagingFilteringContext.AvailableSortOptions.Add(new SelectListItem
                    {
                        Text = sortValue,
                        Value = sortUrl,
                        Selected = (int)enumValue == command.OrderBy
                    });
                }
            }

            //default value
            int value2 = 0;
            // Holds the same group id as value1, or 0 when there is no group, for use in the
            // query.
            if (articlegroup != null)
            {
                value2 = articlegroup.Id;
            }
            IPagedList<Article> MainListsByArticleGroup;
            // With a tag, the query filters by the current store and the tag and ignores both the
            // group and the sort order. Without a tag, it filters by the group and sorts by
            // command.OrderBy.
            if (string.IsNullOrEmpty(command.Tag))
            {
                // PageNumber minus one gives the zero-based page index, and OrderBy is cast
                // straight to ArticleSortingEnum.
                MainListsByArticleGroup = _articleService.GetAllArticleRead(value2, command.PageNumber - 1, command.PageSize, (ArticleSortingEnum)command.OrderBy);
            }
            else
            {
                MainListsByArticleGroup = _articleService.GetAllArticlesByTag(_storeContext.CurrentStore.Id, command.Tag, command.PageNumber - 1, command.PageSize, false);
            }

            // The paging context takes its page counts and position from the paged list before the
            // overview models are built.
            model.PagingFilteringContext.LoadPagedList(MainListsByArticleGroup);
            
            // Overview models use the default picture size and summary length, because no
            // overrides are passed here.
            model.Articles = PrepareArticleOverviewModels(MainListsByArticleGroup).ToList();

            return model;
        }

    }

    
}
