/*
 * Admin-area controller for the articles plugin's settings, limited to administrators by
 * AuthorizeAdmin. The constructor receives repositories for articles, article groups,
 * article-to-group links, URL records and article templates, plus catalog, localization,
 * notification, permission, SEO, store and context services. It also loads ArticlesSettings once
 * to decide whether debug logging is on, and builds the AllaVex logger with that flag. Private
 * helpers route output: debug text goes to the logger only while debugging, errors and successes
 * go to the admin notification service, and view names become paths under the plugin's view
 * folder. CheckTrialStatus reads vsn's expiry and registration flags and raises at most one
 * localized error.
 */
using MelveVo.Plugin.Misc.Articles.Components;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Factories;
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    [Area(AreaNames.Admin)]
    [AuthorizeAdmin]
    public partial class ArticlesSettingsController : BasePluginController
    {
        #region Variables

        private readonly ISettingService settingService;

        private readonly IRepository<Article> articleRepository;

        private readonly IRepository<ArticleGroup> articleGroupRepository;

        /// <summary>
        /// Holds the link rows between articles and groups, taken from the
        /// articleTogroupmaprepository parameter.
        /// </summary>
        private readonly IRepository<ArticleToGroup> articlesToGroupRepository;

        private readonly IRepository<UrlRecord> urlRecordRepository;


        private readonly IRepository<ArticleTemplate> articleTemplateRepository;

        /// <summary>
        /// The product service provides access to product functions.
        /// </summary>
        private readonly IProductService productService;
        private readonly ICategoryService categoryService;
        private readonly ILocalizationService localizationService;
        private readonly INotificationService notificationService;
        private readonly IPermissionService permissionService;
        private readonly IUrlRecordService urlRecordService;
        private readonly IStoreService storeService;
        private readonly IWorkContext workContext;
        private readonly IStoreContext storeContext;
        /// <summary>
        /// Source of the IsExpired and IsRegisted flags that CheckTrialStatus reads.
        /// </summary>
        private readonly TestDataPlugin vsn;
        /// <summary>
        /// We're debugging if this is true.
        /// </summary>
        private bool debugOn;
        /// <summary>
        /// Where we're logging debug information if we're debugging.
        /// </summary>
        private readonly AllaVex loginfo;
        #endregion
        /// <summary>
        /// Constructs an instance of the controller.
        /// </summary>
        /// <param name="settingService">The setting service provides access to application settings.</param>
        /// <param name="productService">The productService gives access to product functions.</param>

        public ArticlesSettingsController(ISettingService settingService,
            IRepository<Article> articlemaprepository,
            IRepository<ArticleGroup> articlegroupmaprepository,
            IRepository<ArticleToGroup> articleTogroupmaprepository,
            IRepository<UrlRecord> urlRecordRepository,
            IRepository<ArticleTemplate> articleTemplateRepository,
            IProductService productService,
            ICategoryService categoryService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            IUrlRecordService urlRecordService,
            IStoreService storeService,
            IWorkContext workContext,
            IStoreContext storeContext,
            TestDataPlugin vsn)
        {
            this.settingService = settingService;
            // Constructor parameter names differ from the field names, so each assignment pairs a
            // "...maprepository" parameter with its repository field.
            this.articleRepository = articlemaprepository;
            this.articleGroupRepository = articlegroupmaprepository;
            this.articlesToGroupRepository = articleTogroupmaprepository;
            this.urlRecordRepository = urlRecordRepository;
            this.articleTemplateRepository = articleTemplateRepository;
            this.productService = productService;
            this.categoryService = categoryService;
            this.localizationService = localizationService;
            this.notificationService = notificationService;
            this.permissionService = permissionService;
            this.urlRecordService = urlRecordService;
            this.storeService = storeService;
            this.workContext = workContext;
            this.storeContext = storeContext;
            this.vsn = vsn;
            //do debugging stuff
            ArticlesSettings articlesSettings = settingService.LoadSetting<ArticlesSettings>(0);
            // The flag is read only here, so a later change to showDebugInfo reaches only
            // controllers constructed after it.
            debugOn = articlesSettings.showDebugInfo;
            //create a new Logger
            loginfo = new AllaVex(debugOn);
        }

        /// <summary>
        /// Log a message if we're debugging.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        private void LogMessageIfDebugging(string message)
        {
            // Messages are dropped outright when debugging is off. The logger receives the same
            // flag, so this check also saves the call.
            if (debugOn)
            {
                loginfo.LogMessage(message);
            }
        }

        private void ShowErrorMessage(string message, bool encode = true)
        {
            // The encode flag is passed straight through, and both helpers default it to true.
            this.notificationService.ErrorNotification(message, encode);
        }

        private void ShowSuccessMessage(string message, bool encode = true)
        {
            this.notificationService.SuccessNotification(message, encode);
        }

        private string GetViewFilePath(string viewname)
        {
            // The parts are joined with no separator, so "Configure" yields VIEWSFOLDER, then
            // "Configure", then EXTENSIONFORVIEWS. The folder constant therefore has to carry any
            // trailing separator itself.
            return Defaults.VIEWSFOLDER + viewname + Defaults.EXTENSIONFORVIEWS;
        }

        private void CheckTrialStatus()
        {
            // Expiry is checked first and takes precedence. An expired instance shows only the
            // trial-over message, even if it is also unregistered.
            if (vsn.IsExpired)
            {
                ShowErrorMessage(localizationService.GetResource(Defaults.RESOURCESTRIALISOVER));
            }
            else
            {
                // Registration is checked only when the trial has not expired. A registered,
                // unexpired instance raises no notification at all.
                if (!vsn.IsRegisted)
                {
                    // The text comes from the localization resource named by the constant, so it
                    // follows the current admin language.
                    ShowErrorMessage(localizationService.GetResource(Defaults.RESOURCESNOTREGISTED));
                }
            }
        }
    }
}
