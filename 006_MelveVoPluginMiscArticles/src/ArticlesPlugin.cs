/*
 * Wires the articles plugin into the shop as a misc, admin-menu and widget plugin. GetWidgetZones
 * builds a per-store list of zones from the settings and an optional XML file, and caches it.
 * GetWidgetViewComponentName then sends the four admin detail zones to the ArticleAdmin component
 * and every other zone to Article. ManageSiteMap adds the admin menu tree only for users with the
 * article permission. Install seeds permissions, settings, tables, locale strings, widget
 * activation, a page template, activity log types, an e-mail template and a privacy topic.
 * Uninstall removes permissions, widget activation, settings, tables, the e-mail templates and
 * that topic when it is unedited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelveVo.Plugin.Misc.Articles.Data;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Topics;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using MelveVo.Plugin.Misc.Articles.Logger;
using Nop.Core.Caching;
using Nop.Services.Security;
using Nop.Core.Domain.Topics;


namespace MelveVo.Plugin.Misc.Articles
{
    /// <summary>
    /// Articles plugin
    /// </summary>
    public class ArticlesPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Constants

        /// <summary>
        /// The {0} placeholder takes the current store id, so each store caches its own zone list;
        /// for store 1 the key ends in "storeid-1".
        /// </summary>
        private const string WIDGET_ZONES_CACHE_KEY = "MelveVo.Articles.ArticleRead.Widget.storeid-{0}";
        //the body of the privacy topic the plugin creates, so uninstalling deletes that topic only
        private const string PrivacyTopicBody = "You should configure you private policy here or at <a href=\"/Admin/Topic/List\">Admin / Content management / Topics</a> topic with \"SystemName\" = \"PrivacyInfo\"";

        #endregion

        #region Fields

        /// <summary>
        /// Read on every GetWidgetZones call; the flags inside the cache factory only matter when
        /// the list is rebuilt.
        /// </summary>
        private readonly ArticlesSettings _articlesSettings;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Holds the computed zone list under WIDGET_ZONES_CACHE_KEY.
        /// </summary>
        private readonly IStaticCacheManager _cacheManager;

        #endregion

        #region Ctor

        /// <summary>
        /// All four dependencies come from the container; the other services this class uses are
        /// resolved on demand through EngineContext.
        /// </summary>
        public ArticlesPlugin(ArticlesSettings articlesSettings,
            IStoreContext storeContext,
            IWebHelper webHelper,
            IStaticCacheManager cacheManager)
        {
            this._articlesSettings = articlesSettings;
            this._storeContext = storeContext;
            this._webHelper = webHelper;
            this._cacheManager = cacheManager;
        }

        #endregion

        #region Metods

        public override string GetConfigurationPageUrl()
        {
            // The appended path has no leading slash, so the result relies on the store location
            // already ending with one.
            return _webHelper.GetStoreLocation() + "Admin/ArticlesSettings/Configure";
        }

        #region IWidgetPlugin methods

        /// <summary>
        ///Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public IList<string> GetWidgetZones()
        {
            // The disabled check runs before the cache lookup, so a disabled plugin returns no
            // zones even while a cached list still exists.
            if (!_articlesSettings.Enabled)
            {
                return new List<string>();
            }

            // A different store id gives a different key, so stores never share a cached list.
            string cacheKey = string.Format(WIDGET_ZONES_CACHE_KEY, _storeContext.CurrentStore.Id);
            // The factory runs only on a cache miss. Changes to ShowArticleOnHomePage,
            // ShowHeaderRssUrl or the newsline settings have no effect until this key is evicted.
            return _cacheManager.Get<IList<string>>(cacheKey, () =>
            {
                var res = new List<string>();
                
                // These four admin zones are exactly the ones GetWidgetViewComponentName maps to
                // the ArticleAdmin component.
                res.Add(AdminWidgetZones.ProductDetailsBlock);
                res.Add(AdminWidgetZones.CategoryDetailsBlock);
                res.Add(AdminWidgetZones.ManufacturerDetailsBlock);
                res.Add(AdminWidgetZones.CustomerDetailsBlock);
                // Zones given as literals, like the ones below, fall through to the Article
                // component.
                res.Add("admin_order_overview_top");
                res.Add("footer");
                if (_articlesSettings.ShowArticleOnHomePage)
                {
                    res.Add("body_start_html_tag_before");
                }
                if (_articlesSettings.ShowHeaderRssUrl)
                {
                    res.Add("head_html_tag");
                }
                // The newsline zones are a comma-separated list. "a,,b" yields "a" and "b", but
                // the parts are not trimmed, so "a, b" yields "a" and " b", and the second one
                // matches no real zone.
                if (_articlesSettings.Newsline_Enable && !string.IsNullOrWhiteSpace(_articlesSettings.Newsline_WidgetZone))
                {
                    // RemoveEmptyEntries drops the empty pieces from doubled or trailing commas;
                    // entries made only of spaces are kept.
                    string[] newslineWidgetZones = _articlesSettings.Newsline_WidgetZone.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string zone in newslineWidgetZones)
                    {
                        res.Add(zone);
                    }
                }

                //check config settings for the plugin for ADDITIONAL widget zones
                var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                // The extra zones file lives in the plugin's own folder; MapPath turns the virtual
                // path into a physical one.
                var configFile = _fileProvider.MapPath("~/Plugins/MelveVo.Plugin.Misc.Articles/articles.widgetzones.config");
                try
                {
                    // Opening the reader throws if the file is absent, which the catch below
                    // absorbs.
                    using (XmlTextReader reader = new XmlTextReader(configFile))
                    {
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // that the file references.
                        reader.XmlResolver = null;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                // Every text node is added as a zone whatever element holds it, so
                                // in <zones><zone>x</zone></zones> the zone "x" is added. No
                                // duplicate check is made against the zones already listed.
                                case XmlNodeType.Text:
                                    res.Add((string)reader.Value);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing or malformed file only logs its error. Zones read before the
                    // failure are kept, and the partial list is still returned and cached.
                    var logger = EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>();
                    if (logger != null)
                        logger.Error(ex.Message, ex);
                }
                
                // The list returned here becomes the cached value for this store until it is
                // evicted.
                return res;
            });
        }

        /// <summary>
        /// Gets a name of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // A null or blank zone gets the public component instead of throwing on Equals.
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return "Article";
            }
            // The comparison ignores case, so "PRODUCT" spellings of an admin zone still pick the
            // admin component.
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, StringComparison.InvariantCultureIgnoreCase) ||
                widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
            {
                return "ArticleAdmin";
            }
            else
            {
                return "Article";
            }
        }


        #endregion


        /// <summary>
        /// Returning false keeps the plugin visible in the admin list of widgets.
        /// </summary>
        public bool HideInWidgetList { get => false; }

        /// <summary>
        /// Manage sitemap. You can use "RootNode.ChildNodes.Add" method to add a new node or
        /// "RootNode.ChildNodes.Remove" to delete some existing node
        /// </summary>
        /// <param name="rootNode">Root node of the sitemap.</param>
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            // Users without the manage-article permission leave the menu unchanged.
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                return;
            }
            var _localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // An existing node with the plugin's system name is reused, so a repeated call adds no
            // second top-level group.
            var pluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "MelveVo.Plugin.Misc.Articles");
            if (pluginNode == null)
            {
                pluginNode = new SiteMapNode()
                {
                    Title = _localizationService.GetResource("Plugins.Misc.Articles"),
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "MelveVo.Plugin.Misc.Articles",
                    IconClass = "fa-dot-circle-o"
                };
                rootNode.ChildNodes.Add(pluginNode);
            }
            // This node has no Url and serves as the container for the five links added below it.
            var manageArticleNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.Article"),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles",
                IconClass = "fa-dot-circle-o"
        };
            pluginNode.ChildNodes.Add(manageArticleNode);
            // Sorting replaces the child list with a new list ordered by localized title, so where
            // the node lands depends on the current language.
            pluginNode.ChildNodes = pluginNode.ChildNodes.OrderBy(p => p.Title).ToList();

            // This Url is the same admin path that GetConfigurationPageUrl builds.
            var articleSettingsNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.ArticleSettings"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/ArticlesSettings/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles.Settings",
                IconClass = "fa-dot-circle-o"
            };
            // The children of manageArticleNode are not sorted, so they show in insertion order:
            // settings, groups, articles, comments, reports.
            manageArticleNode.ChildNodes.Add(articleSettingsNode);

            var articleGroupNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.ArticleGroup"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/ArticleGroup/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles.Groups.List",
                IconClass = "fa-dot-circle-o"
            };
            // Lists the article groups.
            manageArticleNode.ChildNodes.Add(articleGroupNode);

            var articlesNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.Articles"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/ArticleAdmin/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles.List",
                IconClass = "fa-dot-circle-o"
            };
            // Lists the articles themselves.
            manageArticleNode.ChildNodes.Add(articlesNode);

            var articleCommentsNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.ArticleComments"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/ArticleAdmin/Comments",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles.Comments",
                IconClass = "fa-dot-circle-o"
            };
            // Opens the comment moderation page.
            manageArticleNode.ChildNodes.Add(articleCommentsNode);

            var reportsNode = new SiteMapNode()
            {
                Title = _localizationService.GetResource("Plugins.Misc.Articles.Menu.Reports"),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/ArticleReport/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Articles.Reports",
                IconClass = "fa-dot-circle-o"
            };
            // Last item of the submenu.
            manageArticleNode.ChildNodes.Add(reportsNode);
        }


        /// <summary>
        /// Install plugin
        /// </summary>
        public override void Install()
        {
            //permissions
            EngineContext.Current.Resolve<IPermissionService>().InstallPermissions(new ArticlePermissionProvider());

            //settings
            var settings = new ArticlesSettings()
            {
                Enabled = true,
                SerialNumber = "",
                showDebugInfo = false,
                PageSize = 10,
                SearchPageArticlesPerPage = 10,
                ArticleThumbPictureSize = 187,
                CharsInSmallDescription = 240,
                ShowArticleGroupArticleNumber = true,
                ShowGroupArticleNumberIncludingSubgroups = true,
                ArticleMenuEnabled = true,
                ArticlePageProductsPerPage = 4,
                ProductPageArticlesPerPage = 4,
                ArticleSearchTermMinimumLength = 3,
                AllowArticleSorting = false,
                SearchInArticleBodyByDefault = false,
                ShowArticleOnHomePage = false,
                HomePageArticlesPerPage = 4,
                EnablePagerOfArticlesOnHomePage = false,
                OpenGraphMetaTags = true,
                OpenGraphMetaTags_Facebook_appId = "",
                OpenGraphMetaTags_Facebook_admins = "",
                OpenGraphMetaTags_Vk_appId = "",
                TwitterMetaTags = true,
                BreadcrumbEnabled = true,
                ShowArticlesInArticleGroupNavigation = false,
                Newsline_Enable = false,
                Newsline_WidgetZone = "carousel_level2_item_after",
                Newsline_PageSize = 4,
                Newsline_CharsInSmallDescription = 50,
                Newsline_ArticleThumbPictureSize = 60,
                EachRootCategoryHasPersonalTree = false,
                ShowHeaderRssUrl = false,
                NumberOfTags = 15,
                UseRootGroupAsAHeader = true,
                Version = 302
            };
            // SaveSetting stores each property of the settings object, and these become the
            // defaults read by the rest of the plugin.
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            settingService.SaveSetting(settings);

            // Plugin tables
            var articleObjectContext = EngineContext.Current.Resolve<ArticleObjectContext>();

            // Tables
            if (articleObjectContext != null)
                articleObjectContext.Install();

            // English locale resource
            var installLocaleResources = new InstallLocaleResources("MelveVo.Articles.Misc", false);
            // The second argument is passed as false to the locale installer.
            installLocaleResources.Install();

            //updating predefined widget setting
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (widgetSettings != null)
            {
                // Adding the system name activates the widget, which makes the platform call
                // GetWidgetZones; the change is kept only after WidgetSettings is saved.
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                settingService.SaveSetting(widgetSettings);
            }

            //install sample template
            var articleTemplateRepository = EngineContext.Current.Resolve<IRepository<ArticleTemplate>>();
            if (articleTemplateRepository != null)
            {

                // Exactly one template is seeded, with display order 1.
                var sampleTemplates = new List<ArticleTemplate>
                {

                    new ArticleTemplate
                    {
                        Name = "Simple article page",
                        ViewPath = "ArticlePage",
                        DisplayOrder = 1,
                    }
                };
                sampleTemplates.ForEach(ct => articleTemplateRepository.Insert(ct));
            }

            //activity log types of the keywords the part logs
            var activityLogTypeRepository = EngineContext.Current.Resolve<IRepository<Nop.Core.Domain.Logging.ActivityLogType>>();
            // Each keyword is checked before insertion, so a reinstall does not create duplicate
            // activity log types; the name is set to the keyword itself.
            foreach (var keyword in new[] { "AddNewArticle", "EditArticle", "DeleteArticle", "AddNewArticleGroup", "EditArticleGroup", "DeleteArticleGroup", "PublicStore.AddArticleComment" })
                if (!activityLogTypeRepository.Table.Any(t => t.SystemKeyword == keyword))
                    activityLogTypeRepository.Insert(new Nop.Core.Domain.Logging.ActivityLogType { SystemKeyword = keyword, Name = keyword, Enabled = true });

            //Email templates
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            var eas = EngineContext.Current.Resolve<EmailAccountSettings>();
            // The %...% tokens are replaced when a comment notification is sent. The template uses
            // the store's default e-mail account.
            var mt = new MessageTemplate()
            {
                Name = MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION,
                IsActive = true,
                LimitedToStores = false,
                Subject = "%Store.Name% Article Comment notification",
                Body = "<p><br />%Store.Name%&nbsp;Article Comment notification. <br /> <br /> Article ID: %Article.ArticleID%<br /> Article name: %Article.Title%<br /><br />%Customer.FullName% (%Customer.Email%) has just added a new Article comment. The comment is below: <br />Comment Title:%ArticleComment.CommentTitle%<br />Comment text:%ArticleComment.CommentText%</p>",
                EmailAccountId = eas.DefaultEmailAccountId
            };
            // Inserted without a check for an existing template of that name; Uninstall deletes
            // every template with that name.
            messageTemplateService.InsertMessageTemplate(mt);

            // Getting the topic template
            var topicTemplates = EngineContext.Current.Resolve<ITopicTemplateService>().GetAllTopicTemplates();
            // A template named "Articles_page" is preferred; failing that, the first template
            // found is used.
            var topicTemplate = topicTemplates.FirstOrDefault(tt => tt.Name == "Articles_page");
            if (topicTemplate == null)
            {
                topicTemplate = topicTemplates.FirstOrDefault();
            }
            // When no topic template exists at all, id 1 is used.
            int topicTemplateID = 1;
            if (topicTemplate != null)
            {
                topicTemplateID = topicTemplate.Id;
            }

            // Creating the privacy policy topic if it is missing
            var topicService = EngineContext.Current.Resolve<ITopicService>();
            // An existing PrivacyInfo topic is left untouched; only a missing one is created.
            var topic = topicService.GetTopicBySystemName("PrivacyInfo");
            if (topic == null)
            {
                topic = new Topic()
                {
                    SystemName = "PrivacyInfo",
                    Published = true,
                    Title = "",
                    TopicTemplateId = topicTemplateID,
                    Body = PrivacyTopicBody
                };
                // Its Body equals PrivacyTopicBody, and Uninstall relies on that to recognize the
                // topic as one this plugin created.
                topicService.InsertTopic(topic);
            }

            // Runs after all the seeding steps above.
            base.Install();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override void Uninstall()
        {
            // Uses a new provider instance, which names the same permissions that Install added.
            EngineContext.Current.Resolve<IPermissionService>().UninstallPermissions(new ArticlePermissionProvider());

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (widgetSettings != null)
            {
                // Deactivating the widget stops GetWidgetZones from being used; the change lasts
                // only after WidgetSettings is saved.
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                settingService.SaveSetting(widgetSettings);
            }

            //settings
            settingService.DeleteSetting<ArticlesSettings>();


            // Tables
            var articleObjectContext = EngineContext.Current.Resolve<ArticleObjectContext>();
            // Removes the plugin's tables, so all article data is lost on uninstall.
            if (articleObjectContext != null)
                articleObjectContext.Uninstall();

            // Email templates
            var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
            // Every template with this name is removed, including copies made since install.
            var messageTemplates = messageTemplateService.GetMessageTemplatesByName(MessageTemplateSystemNames.ARTICLES_ARTICLECOMMENTNOTIFICATION);
            foreach (MessageTemplate mt in messageTemplates)
            {
                messageTemplateService.DeleteMessageTemplate(mt);
            }

            // Topic
            var topicService = EngineContext.Current.Resolve<ITopicService>();
            var topic = topicService.GetTopicBySystemName("PrivacyInfo");
            // The topic is deleted only while its body still equals the install text, so a privacy
            // policy an admin has edited survives uninstall.
            if (topic != null && topic.Body == PrivacyTopicBody)
            {
                topicService.DeleteTopic(topic);
            }


            // Called after the plugin's own cleanup steps.
            base.Uninstall();
        }
        

        #endregion
    }
}
