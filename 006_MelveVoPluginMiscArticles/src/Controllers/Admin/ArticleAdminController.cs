/*
 * Serves the admin pages and grid data for articles: creating, editing and deleting them, and
 * linking them to products, categories, manufacturers, article groups, customer roles and stores,
 * plus listing and deleting their comments. GET actions fill a model through the Prepare helpers
 * and render a view found by GetViewPath. Grid actions return DataSourceResult JSON and turn the
 * grid's one-based page into a zero-based page index. Create and Edit posts save the entity, then
 * its slugs, per-language values, picture name, ACL and store mappings, then update it again so
 * the flags set by those helpers are saved. The AdminTabStrip actions show the same links from the
 * product, category, manufacturer or customer side.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using AutoMapper;

using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Helpers;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Customers;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Mvc;
using Nop.Web.Controllers;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Extensions;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Extensions;
using MelveVo.Plugin.Misc.Articles.Logger;
using Nop.Core.Html;
using Nop.Services.Logging;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    public partial class ArticleAdminController : BaseAdminController
    {
        /// <summary>
        /// Every service and setting below is injected once through the constructor and read by the
        /// actions. None of them is reassigned after construction.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly ArticlesSettings _articlesSettings;
        private readonly IArticleService _articleService;
        private readonly AdminAreaSettings _adminAreaSettings;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IVendorService _vendorService;
        private readonly ICustomerService _customerService;
        private readonly IPictureService _pictureService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreService _storeService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly ILanguageService _languageService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IArticleTemplateService _articleTemplateService;
        private readonly IDateTimeHelper _dateTimeHelper;
        /// <summary>
        /// Supplies the IsExpired and IsRegisted flags. CheckValidadeModule turns them into
        /// warnings, and Create's POST uses IsRegisted to decide whether a cap on the article count
        /// applies.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;

        /// <summary>
        /// Copied from ArticlesSettings.showDebugInfo in the constructor, so a change to that
        /// setting is only seen by a controller instance created after the change.
        /// </summary>
        private readonly bool _showDebugInfo;
        /// <summary>
        /// Built in the constructor with the same debug flag. DebugInfo is the only code here that
        /// writes to it.
        /// </summary>
        private readonly AllaVex _logger;

        #region Constructors

        /// <summary>
        /// The container supplies every argument. The last one, named vsn, is kept as
        /// _testDataPlugin. The order of the assignments matters only at the end: the debug flag is
        /// read from the settings field that was assigned above it.
        /// </summary>
        public ArticleAdminController(
            ISettingService settingService,
            ArticlesSettings articlesSettings,
            IArticleService articleService,
            AdminAreaSettings adminAreaSettings,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ICustomerActivityService customerActivityService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IVendorService vendorService,
            ICustomerService customerService,
            IPictureService pictureService,
            IPermissionService permissionService,
            IStoreService storeService,
            ILocalizedEntityService localizedEntityService,
            ILanguageService languageService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            IUrlRecordService urlRecordService,
            IArticleTemplateService articleTemplateService,
            IDateTimeHelper dateTimeHelper,
            TestDataPlugin vsn)
        {
            this._settingService = settingService;
            this._articlesSettings = articlesSettings;
            this._articleService = articleService;
            this._adminAreaSettings = adminAreaSettings;
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._customerActivityService = customerActivityService;
            this._productService = productService;
            this._categoryService = categoryService;
            this._manufacturerService = manufacturerService;
            this._vendorService = vendorService;
            this._customerService = customerService;
            this._pictureService = pictureService;
            this._permissionService = permissionService;
            this._storeService = storeService;
            this._localizedEntityService = localizedEntityService;
            this._languageService = languageService;
            this._aclService = aclService;
            this._storeMappingService = storeMappingService;
            this._urlRecordService = urlRecordService;
            this._articleTemplateService = articleTemplateService;
            this._dateTimeHelper = dateTimeHelper;
            this._testDataPlugin = vsn;

            // This dereferences _articlesSettings, so the constructor throws if the container
            // supplies null settings.
            this._showDebugInfo = _articlesSettings.showDebugInfo;
            this._logger = new AllaVex(this._showDebugInfo);
        }
        #endregion

        #region debug log

        /// <summary>
        /// Writes the message only when the debug flag is on. The callers in the tab list actions
        /// also test the flag before they call, so string.Format runs only when output is wanted.
        /// </summary>
        private void DebugInfo(string message)
        {
            if (_showDebugInfo)
            {
                _logger.LogMessage(message);
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Used by the grid endpoints in place of AccessDeniedView, because a grid expects JSON
        /// rather than a page. The localization service is resolved from the engine container into
        /// a local variable that hides the injected field of the same name.
        /// </summary>
        protected JsonResult AccessDeniedKendoGridJson()
        {
            var _localizationService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<ILocalizationService>();
            return ErrorForKendoGridJson(_localizationService.GetResource("Admin.AccessDenied.Description"));
        }

        /// <summary>
        /// Sets only Errors on the result and leaves Data and Total unset, so the grid receives the
        /// error text and no rows.
        /// </summary>
        protected JsonResult ErrorForKendoGridJson(string errorMessage)
        {
            var gridModel = new DataSourceResult
            {
                Errors = errorMessage
            };

            return Json(gridModel);
        }

        /// <summary>
        /// Thin wrapper around the notification service. encode defaults to true and is passed
        /// through unchanged.
        /// </summary>
        private void ErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// Same wrapper for success messages. Create, Edit, Delete and the licence checks depend on
        /// these two to put feedback on the next page shown.
        /// </summary>
        private void SuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Save locales of the article
        /// </summary>
        /// <param name="article">Article</param>
        /// <param name="model">Article model</param>
        private void UpdateArticleLocales(Article article, ArticleModel model)
        {
            // Runs once for each language entry in model.Locales, and each entry is saved for its
            // own LanguageId. With two languages, six localized values and one slug are written
            // per language. With no entries, nothing is written.
            foreach (var local in model.Locales)
            {
                // Each property is saved as a separate localized value on the article entity. The
                // article must already have an Id, which is why Create calls this only after
                // InsertArticle.
                _localizedEntityService.SaveLocalizedValue(article,
                                                               x => x.Title,
                                                               local.Title,
                                                               local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(article,
                                                                x => x.Author,
                                                                local.Author,
                                                                local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(article,
                                                                    x => x.Body,
                                                                    local.Body,
                                                                    local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(article,
                                                                x => x.MetaKeywords,
                                                                local.MetaKeywords,
                                                                local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(article,
                                                                x => x.MetaDescription,
                                                                local.MetaDescription,
                                                                local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(article,
                                                                x => x.MetaTitle,
                                                                local.MetaTitle,
                                                                local.LanguageId);

                //search engine name
                var seName = _urlRecordService.ValidateSeName(article, local.SeName, local.Title, false);
                // The language's slug is checked against the localized title with false as the
                // last argument, whereas Create and Edit pass true for the slug saved under
                // language id 0. It is then stored under this entry's LanguageId.
                _urlRecordService.SaveSlug(article, seName, local.LanguageId);
            }
        }

        /// <summary>
        /// Shared by the GET actions and by the invalid-post paths of Create and Edit. It sets the
        /// view folder and the three lookup counts, and it adds the template options. Adding the
        /// options here means calling it twice on the same model would list the templates twice.
        /// </summary>
        private void PrepareArticleModel(ArticleModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // The same folder prefix that GetViewPath uses, kept on the model for the views.
            model.PathView = "~/Plugins/MelveVo.Plugin.Misc.Articles/Views/";

            PrepareNumberOfCategoryModel(model);
            PrepareNumberOfManufacturerModel(model);
            PrepareNumberOfArticleGroupsModel(model);
            PrepareTemplatesModel(model);
        }

        /// <summary>
        /// When excludeProperties is false and an article is given, the selected role ids are
        /// reloaded from its ACL records. When excludeProperties is true, the ids posted by the
        /// form are kept, so a form shown again after a validation error keeps what the user
        /// ticked. The option list is then built from all roles, hidden ones included.
        /// </summary>
        private void PrepareAclModel(ArticleModel model, Article acticle, bool excludeProperties)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (!excludeProperties)
            {
                // For Create's GET, the article is null, so SelectedCustomerRoleIds keeps whatever
                // the new model started with.
                if (acticle != null)
                    model.SelectedCustomerRoleIds = _aclService.GetCustomerRoleIdsWithAccess(acticle).ToList();
            }

            // Example: roles 1, 2 and 3 with selected ids {2} give three options, and only role 2
            // is marked Selected.
            foreach (var role in _customerService.GetAllCustomerRoles(true))
            {
                model.AvailableCustomerRoles.Add(new SelectListItem
                {
                    Text = role.Name,
                    Value = role.Id.ToString(),
                    Selected = model.SelectedCustomerRoleIds.Contains(role.Id)
                });
            }
        }

        #endregion

        /// <summary>
        /// Brings the article's ACL records in line with the selected ids for each role returned by
        /// GetAllCustomerRoles(true). Example: existing {1, 3} and selected {2, 3} insert a record
        /// for 2, delete the one for 1 and leave 3 alone.
        /// </summary>
        private void SaveAclMappings(Article acticle, ArticleModel model)
        {
            // SubjectToAcl is set on the entity only. Callers persist it with the UpdateArticle
            // call that follows.
            acticle.SubjectToAcl = model.SelectedCustomerRoleIds.Any();
            // The existing records are read once before the loop, so inserts and deletes made
            // inside the loop do not change this list.
            var existingAclRecords = _aclService.GetAclRecords(acticle);
            foreach (var customerRole in _customerService.GetAllCustomerRoles(true))
            {
                // An insert happens only when no record exists for the role, so saving the same
                // selection twice adds no duplicate.
                if (model.SelectedCustomerRoleIds.Contains(customerRole.Id))
                {
                    //new role
                    if (existingAclRecords.Count(acl => acl.CustomerRoleId == customerRole.Id) == 0)
                        _aclService.InsertAclRecord(acticle, customerRole.Id);
                }
                else
                {
                    //remove role
                    var aclRecordToDelete = existingAclRecords.FirstOrDefault(acl => acl.CustomerRoleId == customerRole.Id);
                    // A role that is unselected and has no record needs no action.
                    if (aclRecordToDelete != null)
                        _aclService.DeleteAclRecord(aclRecordToDelete);
                }
            }
        }

        /// <summary>
        /// Works like PrepareAclModel, but for stores. excludeProperties true keeps the posted
        /// SelectedStoreIds, false reloads them from the article's store mappings, and each store
        /// including hidden ones becomes an option.
        /// </summary>
        private void PrepareStoreMappingsModel(ArticleModel model, Article acticle, bool excludeProperties)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (!excludeProperties)
            {
                if (acticle != null)
                    model.SelectedStoreIds = _storeMappingService.GetStoresIdsWithAccess(acticle).ToList();
            }

            foreach (var s in _storeService.GetAllStores(true))
                model.AvailableStores.Add(new SelectListItem
                {
                    Text = s.Name,
                    Value = s.Id.ToString(),
                    Selected = model.SelectedStoreIds.Contains(s.Id)
                });
        }

        /// <summary>
        /// Syncs store mappings against the selection in the same way SaveAclMappings does for
        /// roles. Example: mapped {1} and selected {1, 2} adds store 2. Selecting nothing removes
        /// every mapping and sets LimitedToStores to false.
        /// </summary>
        protected void SaveStoreMappings(Article article, ArticleModel model)
        {
            // Like SubjectToAcl, this flag lives on the entity until the caller's later
            // UpdateArticle saves it.
            article.LimitedToStores = model.SelectedStoreIds.Any();
            // The existing mappings are read once before the loop, so changes made inside the loop
            // do not alter this list.
            var existingStoreMappings = _storeMappingService.GetStoreMappings(article);
            foreach (var store in _storeService.GetAllStores(true))
            {
                if (model.SelectedStoreIds.Contains(store.Id))
                {
                    //new store
                    if (existingStoreMappings.Count(sm => sm.StoreId == store.Id) == 0)
                        _storeMappingService.InsertStoreMapping(article, store.Id);
                }
                else
                {
                    //remove store
                    var storeMappingToDelete = existingStoreMappings.FirstOrDefault(sm => sm.StoreId == store.Id);
                    if (storeMappingToDelete != null)
                        _storeMappingService.DeleteStoreMapping(storeMappingToDelete);
                }
            }
        }

        /// <summary>
        /// Gives the article's picture a file name derived from the article title, so the picture
        /// name follows title changes on each save. If no picture is found for PictureId, nothing
        /// is changed.
        /// </summary>
        private void UpdatePictureSeoNames(Article article)
        {
            var picture = _pictureService.GetPictureById(article.PictureId);
            if (picture != null)
                _pictureService.SetSeoFilename(picture.Id, _pictureService.GetPictureSeName(article.Title));
        }

        private void PrepareNumberOfCategoryModel(ArticleModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Only the number of categories is kept. The view gets a count, not the list itself.
            var categories = _categoryService.GetAllCategories(0, true, true);
            model.NumberOfAvailableCategories = categories.Count;
        }

        private void PrepareNumberOfManufacturerModel(ArticleModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // A page size of int.MaxValue makes the single page hold every manufacturer, so Count
            // is the full total.
            var manufacturers = _manufacturerService.GetAllManufacturers(pageIndex: 0, pageSize: int.MaxValue, showHidden: true);
            model.NumberOfAvailableManufacturers = manufacturers.Count;
        }

        private void PrepareNumberOfArticleGroupsModel(ArticleModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // An empty name filter and a very large page size make Count cover all article groups.
            var articleGroup = _articleService.GetAllArticleGroups("", 0, int.MaxValue - 1, true);
            model.NumberOfAvailableGroups = articleGroup.Count;
        }

        /// <summary>
        /// Prepare available templates for listing
        /// </summary>
        /// <param name="model">Article model</param>
        protected virtual void PrepareTemplatesModel(ArticleModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Each template becomes an option with its Id as the value. No option is marked
            // Selected here.
            foreach (var template in _articleTemplateService.GetAllArticleTemplates())
            {
                model.AvailableArticleTemplates.Add(new SelectListItem
                {
                    Text = template.Name,
                    Value = template.Id.ToString()
                });
            }
        }

        /// <summary>
        /// Get path to view
        /// </summary>
        /// <param name="viewname">view name</param>
        /// <returns>
        /// </returns>
        private string GetViewPath(string viewname)
        {
            // Example: "List" becomes the plugin's Views folder path followed by "List.cshtml".
            // Every view this controller renders goes through this method.
            return "~/Plugins/MelveVo.Plugin.Misc.Articles/Views/" + viewname + ".cshtml";
        }

        /// <summary>
        /// Only adds warnings and never blocks the request. An expired module shows the expiry
        /// message alone. A module that is not expired but not registered shows the unregistered
        /// message. Otherwise nothing is shown.
        /// </summary>
        private void CheckValidadeModule()
        {
            if (_testDataPlugin.IsExpired)
            {
                this.ErrorNotification(_localizationService.GetResource("ZENDATRA.Articles.ModuleExpired"));
            }
            else
            {
                if (!_testDataPlugin.IsRegisted)
                {
                    this.ErrorNotification(_localizationService.GetResource("ZENDATRA.Articles.UnRegistedVersion"));
                }
            }
        }

        #region Methods

        /// <summary>
        /// The bare controller route goes straight to the article list.
        /// </summary>
        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        /// <summary>
        /// Builds only the store filter here. The rows come from the POST overload below, which the
        /// grid calls.
        /// </summary>
        public IActionResult List()
        {
            //prepare model
            var model = new ArticleListModel();

            //stores
            model.AvailableStores.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.Store.All"), Value = "0" });
            // The first option is "All" with value 0. Each store, hidden ones included, follows
            // with its Id as the value.
            foreach (var s in _storeService.GetAllStores(true))
                model.AvailableStores.Add(new SelectListItem { Text = s.Name, Value = s.Id.ToString() });

            // Runs before the view is returned, so the licence warnings appear on the list page.
            CheckValidadeModule();

            return View(GetViewPath("List"), model);
        }

        /// <summary>
        /// Grid data source for the list. It filters by title and store, and passes 0 for the three
        /// positions that AdminTabStripContentList fills with product, category and manufacturer
        /// ids. Total is the service's TotalCount, so the grid can page across all matches.
        /// </summary>
        [HttpPost]
        public IActionResult List(DataSourceRequest command, ArticleListModel model)
        {
            var articles = _articleService.GetAllArticles(model.SearchArticleTitle, 0, 0, 0,
                command.Page - 1, command.PageSize, model.SearchStoreId, true);

            var result = new DataSourceResult
            {
                Data = articles.Select(x =>
                {
                    var articleModel = x.ToModel<ArticleModel>();

                    // Builds the Stores column. An article not limited to stores gets an empty
                    // string here, which the fallback below replaces with the localized "None"
                    // text.
                    if (!x.LimitedToStores)
                    {
                        articleModel.Stores = string.Empty;
                    }
                    else
                    {
                        articleModel.Stores = string.Empty;
                        // Store names are joined with ", " in mapping order. Example: mappings to
                        // stores named A and B give "A, B". A limited article with no mappings
                        // stays empty and also falls back to "None".
                        var storeMappings = _storeMappingService.GetStoreMappings(x);
                        if (storeMappings.Count > 0)
                        {
                            for (var i = 0; i < storeMappings.Count; i++)
                            {
                                articleModel.Stores += _storeService.GetStoreById(storeMappings[i].StoreId).Name;
                                if (i != storeMappings.Count - 1)
                                    articleModel.Stores += ", ";
                            }
                        }
                    }
                    // Covers both the not-limited case and the empty-mapping case.
                    if (string.IsNullOrWhiteSpace(articleModel.Stores))
                        articleModel.Stores = _localizationService.GetResource("Admin.Catalog.Products.Fields.LimitedToStores.None");

                    return articleModel;
                }),
                Total = articles.TotalCount
            };
            return Json(result);
        }

        /// <summary>
        /// Requires the manage-article permission. It fills a blank model with lookups, one locale
        /// entry per language, and all roles and stores with nothing selected. It defaults to being
        /// in the sitemap with the current UTC date.
        /// </summary>
        public IActionResult Create()
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            //prepare model
            var model = new ArticleModel();
            PrepareArticleModel(model);

            //locales
            AddLocales(_languageService, model.Locales);
            // Passing a null article with excludeProperties false leaves the selections empty.
            PrepareAclModel(model, null, false);
            PrepareStoreMappingsModel(model, null, false);
            model.IncludeInSitemap = true;
            model.DateUtc = DateTime.UtcNow;

            CheckValidadeModule();

            return View(GetViewPath("Create"), model);
        }



        /// <summary>
        /// ParameterBasedOnFormName sets continueEditing to true when the "save-continue" button
        /// submitted the form, which sends the user back to Edit instead of the list.
        /// </summary>
        [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Create(ArticleModel model, bool continueEditing)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // An invalid model skips saving entirely and goes to the redisplay code at the end of
            // the method.
            if (ModelState.IsValid)
            {
                // The count query runs only for an unregistered module, so registered installs
                // skip loading every article.
                int count = 0;

                if (!_testDataPlugin.IsRegisted)
                {
                    count = _articleService.GetAllArticles(null, 0, 0, 0, 0, int.MaxValue, 0, true).Count();
                }
                // Example: unregistered with 24 articles passes, while 25 or more fall through to
                // the limit error. A registered module always passes.
                if (_testDataPlugin.IsRegisted || count < 25)
                {

                    // The entity is mapped from the posted model and stamped with identical
                    // created and updated UTC times.
                    var article = model.ToEntity<Article>();

                    article.CreatedOnUtc = DateTime.UtcNow;
                    article.UpdatedOnUtc = DateTime.UtcNow;

                    // The insert comes first because the slug, localized values, ACL records and
                    // store mappings all need the new article's Id.
                    _articleService.InsertArticle(article);

                    // The validated slug is written back to the model and saved under language id
                    // 0, apart from the per-language slugs that UpdateArticleLocales stores.
                    model.SeName = _urlRecordService.ValidateSeName(article, model.SeName, article.Title, true);
                    _urlRecordService.SaveSlug(article, model.SeName, 0);

                    UpdateArticleLocales(article, model);

                    // Runs after the insert so the picture is named from the saved title.
                    UpdatePictureSeoNames(article);

                    SaveAclMappings(article, model);

                    SaveStoreMappings(article, model);

                    // The second update saves SubjectToAcl and LimitedToStores, which
                    // SaveAclMappings and SaveStoreMappings set on the entity after the first
                    // insert.
                    _articleService.UpdateArticle(article);

                    // The activity entry's text is the localized format string filled with the
                    // article title, and the entry is tied to the article.
                    _customerActivityService.InsertActivity("AddNewArticle", string.Format(_localizationService.GetResource("ZENDATRA.Articles.ActivityLog.AddNewArticle"), article.Title), article);

                    SuccessNotification(_localizationService.GetResource("ZENDATRA.Articles.Fields.Added"));

                    if (!continueEditing)
                    {
                        return RedirectToAction("List");
                    }
                    // "Save and continue" reopens the new article by its freshly assigned Id.
                    return RedirectToAction("Edit", new { id = article.Id });
                }

                // Reached only when the count limit is hit. The model-level error keeps the
                // request invalid, and the notification shows the localized text.
                ModelState.AddModelError(string.Empty, "ZENDATRA.Articles.Fields.OutEvaluateLimit.Exception");
                ErrorNotification(_localizationService.GetResource("ZENDATRA.Articles.Fields.OutEvaluateLimit"));

            }
            // On redisplay the lookups and option lists are rebuilt. With excludeProperties true,
            // the roles and stores the user ticked stay selected.
            PrepareArticleModel(model);

            PrepareAclModel(model, null, true);
            PrepareStoreMappingsModel(model, null, true);

            return View(GetViewPath("Create"), model);
        }

        /// <summary>
        /// Requires permission. A missing article or one flagged Deleted sends the user back to the
        /// list instead of showing an error.
        /// </summary>
        public IActionResult Edit(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            var article = _articleService.GetArticleById(id);
            if (article == null || article.Deleted)
                return RedirectToAction("List");

            //prepare model
            var model = article.ToModel<ArticleModel>();
            // For each language, the callback loads that language's stored title, author, body,
            // meta fields and slug into the locale entry.
            AddLocales(_languageService, model.Locales, (locale, languageId) =>
            {
                locale.Title = _localizationService.GetLocalized(article, x => x.Title, languageId, false, false);
                locale.Author = _localizationService.GetLocalized(article, x => x.Author, languageId, false, false);
                locale.Body = _localizationService.GetLocalized(article, x => x.Body, languageId, false, false);
                locale.MetaKeywords = _localizationService.GetLocalized(article, x => x.MetaKeywords, languageId, false, false);
                locale.MetaDescription = _localizationService.GetLocalized(article, x => x.MetaDescription, languageId, false, false);
                locale.MetaTitle = _localizationService.GetLocalized(article, x => x.MetaTitle, languageId, false, false);
                locale.SeName = _urlRecordService.GetSeName(article, languageId, false, false);
            });

            PrepareArticleModel(model);

            // excludeProperties false with a real article loads the saved role and store
            // selections.
            PrepareAclModel(model, article, false);
            PrepareStoreMappingsModel(model, article, false);

            CheckValidadeModule();

            return View(GetViewPath("Edit"), model);
        }

        /// <summary>
        /// Shares the continue-editing button mapping with Create. The article is reloaded by the
        /// posted Id, and missing or deleted articles redirect to the list before validation.
        /// </summary>
        [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Edit(ArticleModel model, bool continueEditing)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            //try to get an article with the specified id
            var article = _articleService.GetArticleById(model.Id);
            if (article == null || article.Deleted)
                return RedirectToAction("List");

            if (ModelState.IsValid)
            {
                // Captured before mapping, because ToEntity overwrites PictureId with the posted
                // value.
                int oldArticlePictureId = article.PictureId;

                // Maps the posted values onto the tracked entity loaded above instead of creating
                // a new one, so fields absent from the model keep their stored values.
                article = model.ToEntity(article);

                article.UpdatedOnUtc = DateTime.UtcNow;
                // Saved first so that the slug and localized values are written for an article
                // whose title is already up to date.
                _articleService.UpdateArticle(article);

                //search engine name
                model.SeName = _urlRecordService.ValidateSeName(article, model.SeName, article.Title, true);
                _urlRecordService.SaveSlug(article, model.SeName, 0);

                // The old picture is deleted when a picture existed and the id changed. Example:
                // old 5 and new 7 delete picture 5. Old 5 and new 0 also delete picture 5. Old 0,
                // or the same id, deletes nothing.
                UpdateArticleLocales(article, model);

                //If the article picture is changed, the old picture need to be deleted.
                if (oldArticlePictureId > 0 && oldArticlePictureId != article.PictureId)
                {
                    var oldPicture = _pictureService.GetPictureById(oldArticlePictureId);
                    if (oldPicture != null)
                        _pictureService.DeletePicture(oldPicture);
                }
                UpdatePictureSeoNames(article);

                SaveAclMappings(article, model);

                SaveStoreMappings(article, model);

                // As in Create, the second update saves the ACL and store flags set by the two
                // Save helpers.
                _articleService.UpdateArticle(article);

                _customerActivityService.InsertActivity("EditArticle", string.Format(_localizationService.GetResource("ZENDATRA.Articles.ActivityLog.EditArticle"), article.Title), article);

                SuccessNotification(_localizationService.GetResource("ZENDATRA.Articles.Fields.Updated"));

                if (!continueEditing)
                {
                    return RedirectToAction("List");
                }
                return RedirectToAction("Edit", new { id = article.Id });
            }

            // Passing the loaded article with excludeProperties true keeps the posted selections
            // rather than reloading the saved ones.
            PrepareArticleModel(model);

            PrepareAclModel(model, article, true);
            PrepareStoreMappingsModel(model, article, true);

            return View(GetViewPath("Edit"), model);
        }

        /// <summary>
        /// Requires permission. The article's picture is deleted before the article itself. Unlike
        /// Edit, an article already flagged Deleted is still processed.
        /// </summary>
        [HttpPost]
        public IActionResult Delete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            //try to get an article with the specified id
            var article = _articleService.GetArticleById(id);
            if (article == null)
                return RedirectToAction("List");

            var oldPicture = _pictureService.GetPictureById(article.PictureId);
            if (oldPicture != null)
                _pictureService.DeletePicture(oldPicture);

            // The article object stays in memory, so its title is still available for the activity
            // log that follows.
            _articleService.DeleteArticle(article);

            //activity log
            _customerActivityService.InsertActivity("DeleteArticle", string.Format(_localizationService.GetResource("ZENDATRA.Articles.ActivityLog.DeleteArticle"), article.Title), article);

            SuccessNotification(_localizationService.GetResource("ZENDATRA.Articles.Fields.Deleted"));
            return RedirectToAction("List");
        }

        #region Product

        /// <summary>
        /// Prepare the products of article list
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="articleId">The id of the article</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult ProductList(DataSourceRequest command, int articleId)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            // Reads one zero-based page of the article's product links. Total uses the service's
            // TotalCount, so the grid pages across all links.
            var articleProduct = _articleService.GetProductsByArticleId(articleId, command.Page - 1, command.PageSize, true);
            var result = new DataSourceResult
            {
                Data = articleProduct.Select(x =>
                {

                    // If the product behind a link cannot be found, the row shows "Unknown", not
                    // published and deleted, so stale links remain visible and can be removed.
                    var product = _productService.GetProductById(x.ProductId);
                    var name = product != null ? product.Name : "Unknown";
                    var published = product != null ? product.Published : false;
                    var deleted = product != null ? product.Deleted : true;
                    //fill in model values from the entity
                    return new ArticleModel.ArticleProductModel
                    {
                        Id = x.Id,
                        ArticleId = x.ArticleId,
                        ProductId = x.ProductId,
                        ProductName = name,
                        Published = published,
                        DisplayOrder1 = x.DisplayOrder,
                        Deleted = deleted
                    };
                }),
                Total = articleProduct.TotalCount
            };

            return Json(result);
        }

        /// <summary>
        /// Delete the product which related to the article
        /// </summary>
        /// <param name="id">ID of the article product</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult ProductDelete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            // An unknown id throws instead of returning a grid error. On success, the empty JSON
            // result tells the grid the delete finished.
            var articleProduct = _articleService.GetArticleProductById(id);
            if (articleProduct == null)
                throw new ArgumentException("No articleProduct found with the specified id");
            _articleService.DeleteArticleProduct(articleProduct);

            return new NullJsonResult();
        }

        /// <summary>
        /// Update the product related to article
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IActionResult ProductUpdate(ArticleModel.ArticleProductModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            //try to get an article product with the specified id
            var articleProduct = _articleService.GetArticleProductById(model.Id);
            // Only the display order is editable here. The product and the article of the link are
            // left as they were.
            if (articleProduct == null)
                throw new ArgumentException("No articleProduct found with the specified id");

            //update
            articleProduct.DisplayOrder = model.DisplayOrder1;
            _articleService.UpdateArticleProduct(articleProduct);

            return new NullJsonResult();
        }

        /// <summary>
        /// Get the artilce product add dialog
        /// </summary>
        /// <param name="articleid">Artilce id</param>
        /// <returns></returns>
        public IActionResult ProductAddPopup(int articleid)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            //prepare model
            var model = new ArticleModel.AddArticleProductModel();
            // The article id is carried in the model so the POST overload knows which article to
            // link the chosen products to.
            model.ArticleId = articleid;
            //categories
            model.AvailableCategories.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            // Each filter list starts with "All" and value 0, then lists its entries, hidden ones
            // included. Categories are shown as breadcrumbs rather than plain names.
            var categories = _categoryService.GetAllCategories(0, true, true);
            foreach (Category c in categories)
                model.AvailableCategories.Add(new SelectListItem { Text = _categoryService.GetFormattedBreadCrumb(c), Value = c.Id.ToString() });

            //manufacturer
            model.AvailableManufacturers.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var m in _manufacturerService.GetAllManufacturers(pageIndex: 0, pageSize: int.MaxValue, showHidden: true))
                model.AvailableManufacturers.Add(new SelectListItem { Text = m.Name, Value = m.Id.ToString() });

            //stores
            model.AvailableStores.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var s in _storeService.GetAllStores(true))
                model.AvailableStores.Add(new SelectListItem { Text = s.Name, Value = s.Id.ToString() });

            //vendors
            model.AvailableVendors.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var v in _vendorService.GetAllVendors(showHidden: true))
                model.AvailableVendors.Add(new SelectListItem { Text = v.Name, Value = v.Id.ToString() });

            //product types
            model.AvailableProductTypes = ProductType.SimpleProduct.ToSelectList(false).ToList();
            // The enum options come first and "All" with value 0 is inserted at the top. The list
            // action below treats 0 as no type filter.
            model.AvailableProductTypes.Insert(0, new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            
            return View(GetViewPath("ProductAddPopup"), model);
        }

        /// <summary>
        /// Datasoure for product add dialog
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="model">Model</param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult ProductAddPopupList(DataSourceRequest command, ArticleModel.AddArticleProductModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            // Searches products with the popup's filters and returns one zero-based page as
            // product models, with TotalCount as the total.
            var gridModel = new DataSourceResult();

            // A product type id above 0 is cast to ProductType, and 0 ("All") becomes null. The
            // category id is always sent as a one-item list.
            var products = _productService.SearchProducts(
                categoryIds: new List<int> { model.SearchCategoryId },
                manufacturerId: model.SearchManufacturerId,
                storeId: model.SearchStoreId,
                vendorId: model.SearchVendorId,
                productType: model.SearchProductTypeId > 0 ? (ProductType?)model.SearchProductTypeId : null,
                keywords: model.SearchProductName,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize,
                showHidden: true
            );
            gridModel.Data = products.Select(x => x.ToModel<ProductModel>());
            gridModel.Total = products.TotalCount;

            return Json(gridModel);
        }

        /// <summary>
        /// Add the products of article from article add dialog
        /// </summary>
        /// <param name="btnId">The identifier of the dialog submit buuton</param>
        /// <param name="formId">The identifier of the dialog form</param>
        /// <param name="model">Article product model</param>
        /// <returns></returns>
        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult ProductAddPopup(string btnId, string formId, ArticleModel.AddArticleProductModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // A null selection skips linking, but the view is still returned with the refresh
            // flags.
            if (model.SelectedProductIds != null)
            {
                foreach (var productId in model.SelectedProductIds)
                {
                    // A link is added only if the product exists and is not already linked to this
                    // article. The existing links are read again for each selected id.
                    if (_productService.GetProductById(productId) != null && _articleService.GetProductsByArticleId(model.ArticleId, 0, int.MaxValue, true).FindProductArticle(productId, model.ArticleId) == null)
                    {
                        _articleService.InsertArticleProduct(new ArticleProduct
                        {
                            ArticleId = model.ArticleId,
                            ProductId = productId
                        });

                    }
                }
            }

            // The refresh flag and the posted button and form ids are handed to the popup view.
            ViewBag.RefreshPage = true;
            ViewBag.btnId = btnId;
            ViewBag.formId = formId;
            return View(GetViewPath("ProductAddPopup"), model);
        }

        #endregion

        #region Catagory and Manufacturer

        /// <summary>
        /// Not paged: every category link of the article is loaded, and Total is the count of that
        /// full list. A missing category shows as "Unknown" and unpublished.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleCategoryList(DataSourceRequest command, int articleId)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();
            var tmp = _articleService.GetCategoriesByArticleId(articleId, true);
            var articleCategory = tmp.Select(x =>
            {
                // _product holds the category looked up by CategoryId. The breadcrumb is built
                // only when that category exists.
                var _product = _categoryService.GetCategoryById(x.CategoryId);
                return new ArticleModel.ArticleCategoryModel
                {
                    Id = x.Id,
                    ArticleId = x.ArticleId,
                    CategoryId = x.CategoryId,
                    Category = _product != null ? _categoryService.GetFormattedBreadCrumb(_categoryService.GetCategoryById(x.CategoryId)) : "Unknown",
                    Published = _product != null ? _product.Published : false,
                    DisplayOrder2 = x.DisplayOrder
                };
            }).ToList();

            var gridModel = new DataSourceResult();
            gridModel.Data = articleCategory;
            gridModel.Total = articleCategory.Count;
            return Json(gridModel);
        }

        /// <summary>
        /// An unknown link id throws. Otherwise the link is deleted and the grid receives an empty
        /// JSON result.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleCategoryDelete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleCategory = _articleService.GetArticleCategoryById(id);
            if (articleCategory == null)
                throw new ArgumentException("No articleCategory found with the specified id");

            _articleService.DeleteArticleCategory(articleCategory);
            return new NullJsonResult();
        }

        /// <summary>
        /// Both the target category and the display order can be changed on an existing link.
        /// </summary>
        public IActionResult ArticleCategoryUpdate(ArticleModel.ArticleCategoryModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleCategory = _articleService.GetArticleCategoryById(model.Id);
            if (articleCategory == null)
                throw new ArgumentException("No productCategory found with the specified id");

            articleCategory.CategoryId = model.CategoryId;
            articleCategory.DisplayOrder = model.DisplayOrder2;
            _articleService.UpdateArticleCategory(articleCategory);
            return new NullJsonResult();
        }

        /// <summary>
        /// Adds the link only when the article is not already linked to that category. A duplicate
        /// is silently skipped, and both cases return the same empty JSON result.
        /// </summary>
        public IActionResult ArticleCategoryInsert(ArticleModel.ArticleCategoryModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleId = model.ArticleId;
            var categoryId = model.CategoryId;

            if (_articleService.GetCategoriesByArticleId(articleId, true).FindCategoryArticle(categoryId, model.ArticleId) == null)
            {
                var articleCategory = new ArticleCategory
                {
                    ArticleId = articleId,
                    CategoryId = categoryId,
                    DisplayOrder = model.DisplayOrder2,
                };
                _articleService.InsertArticleCategory(articleCategory);
            }


            return new NullJsonResult();
        }

        /// <summary>
        /// Same shape as the category grid: unpaged, and missing manufacturers show as "Unknown"
        /// and unpublished.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleManufacturerList(DataSourceRequest command, int articleId)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleManufacturer = _articleService.GetManufacturersByArticleId(articleId, true).Select(x =>
            {
                var _manufacturer = _manufacturerService.GetManufacturerById(x.ManufacturerId);

                return new ArticleModel.ArticleManufacturerModel
                {
                    Id = x.Id,
                    ArticleId = x.ArticleId,
                    ManufacturerId = x.ManufacturerId,
                    Manufacturer = _manufacturer != null ? _manufacturer.Name : "Unknown",
                    Published = _manufacturer != null ? _manufacturer.Published : false,
                    DisplayOrder = x.DisplayOrder
                };
            }).ToList();

            var gridModel = new DataSourceResult();
            gridModel.Data = articleManufacturer;
            gridModel.Total = articleManufacturer.Count;
            return Json(gridModel);
        }

        /// <summary>
        /// Deletes one manufacturer link by its own id and throws for an unknown id.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleManufacturerDelete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleManufacturer = _articleService.GetArticleManufacturerById(id);
            if (articleManufacturer == null)
                throw new ArgumentException("No articleManufacturer found with the specified id");

            _articleService.DeleteArticleManufacturer(articleManufacturer);
            return new NullJsonResult();

        }

        /// <summary>
        /// The manufacturer and the display order of the link are both updated from the grid row.
        /// </summary>
        public IActionResult ArticleManufacturerUpdate(ArticleModel.ArticleManufacturerModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();


            var articleManufacturer = _articleService.GetArticleManufacturerById(model.Id);
            if (articleManufacturer == null)
                throw new ArgumentException("No productCategory found with the specified id");
            articleManufacturer.ManufacturerId = model.ManufacturerId;
            articleManufacturer.DisplayOrder = model.DisplayOrder;
            _articleService.UpdateArticleManufacturer(articleManufacturer);

            return new NullJsonResult();
        }

        /// <summary>
        /// Duplicate links are skipped without any error, as in the category insert.
        /// </summary>
        public IActionResult ArticleManufacturerInsert(ArticleModel.ArticleManufacturerModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();
            var articleId = model.ArticleId;
            var articleManufacturerId = model.ManufacturerId;
            if (_articleService.GetManufacturersByArticleId(articleId, true).FindManufacturerArticle(articleManufacturerId, model.ArticleId) == null)
            {
                var productManufacturer = new ArticleManufacturer
                {
                    ArticleId = articleId,
                    ManufacturerId = articleManufacturerId,
                    DisplayOrder = model.DisplayOrder,
                };
                _articleService.InsertArticleManufacturer(productManufacturer);
            }

            return new NullJsonResult();
        }

        #endregion

        #region ArticleGroup

        /// <summary>
        /// Loads all group links of the article in one page. Each row shows the group's breadcrumb
        /// from GetArticleGroupBreadCrumb, or "Unknown" and unpublished when the group is missing.
        /// </summary>
        public IActionResult ArticleGroupList(DataSourceRequest command, int articleId)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleGroup = _articleService.GetArticleToGroupByArticleId(articleId, 0, int.MaxValue, true).Select(x =>
            {
                var _group = _articleService.GetArticleGroupById(x.GroupId);
                return new ArticleModel.ArticleGroupModel
                {
                    Id = x.Id,
                    ArticleId = x.ArticleId,
                    GroupId = x.GroupId,
                    Group = _group != null ? _group.GetArticleGroupBreadCrumb(_articleService) : "Unknown",
                    Published = _group != null ? _group.Published : false,
                    DisplayOrder = x.DisplayOrder
                };
            }).ToList();

            var gridModel = new DataSourceResult();
            gridModel.Data = articleGroup;
            gridModel.Total = articleGroup.Count;
            return Json(gridModel);
        }

        /// <summary>
        /// Deletes one article-to-group link by its id and throws if it does not exist.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleGroupDelete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var ArticleToGroup = _articleService.GetArticleToGroupById(id);
            if (ArticleToGroup == null)
                throw new ArgumentException("No articleCategory found with the specified id");

            _articleService.DeleteArticleToGroup(ArticleToGroup);
            return new NullJsonResult();
        }

        /// <summary>
        /// The group and the display order of the link can both be changed.
        /// </summary>
        public IActionResult ArticleGroupUpdate(ArticleModel.ArticleGroupModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var ArticleToGroup = _articleService.GetArticleToGroupById(model.Id);
            if (ArticleToGroup == null)
                throw new ArgumentException("No _manufacturer found with the specified id");

            ArticleToGroup.GroupId = model.GroupId;
            ArticleToGroup.DisplayOrder = model.DisplayOrder;
            _articleService.UpdateArticleToGroup(ArticleToGroup);
            return new NullJsonResult();
        }

        /// <summary>
        /// A link is inserted only when the article is not yet in that group, so repeated inserts
        /// leave a single link.
        /// </summary>
        public IActionResult ArticleGroupInsert(ArticleModel.ArticleGroupModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleId = model.ArticleId;
            var groupId = model.GroupId;

            if (_articleService.GetArticleToGroupByArticleId(articleId, 0, int.MaxValue, true).FindArticleToGroup(groupId, articleId) == null)
            {
                var articleToProductGroup = new ArticleToGroup
                {
                    ArticleId = articleId,
                    GroupId = groupId,
                    DisplayOrder = model.DisplayOrder,
                };
                _articleService.InsertArticleToGroup(articleToProductGroup);
            }
            return new NullJsonResult();
        }

        #endregion

        #region Comment

        /// <summary>
        /// Passes the optional article filter to the view through ViewBag. The comment rows come
        /// from the POST overload.
        /// </summary>
        public IActionResult Comments(int? filterByArticleId)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            //prepare model
            ViewBag.FilterByArticleId = filterByArticleId;

            return View(GetViewPath("Comments"));
        }

        /// <summary>
        /// With a filter, the comments come from that article's collection, oldest first. Without
        /// one, GetAllComments(0) is used. Paging happens in memory through PagedForCommand, so
        /// Total is the full count, not the page size.
        /// </summary>
        [HttpPost]
        public IActionResult Comments(int? filterByArticleId, DataSourceRequest command)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            IList<ArticleComment> comments;
            if (filterByArticleId.HasValue)
            {
                //filter comments by article
                var newsArticle = _articleService.GetArticleById(filterByArticleId.Value);
                comments = newsArticle.ArticleCommentRecords.OrderBy(bc => bc.CreatedOnUtc).ToList();
            }
            else
            {
                //load all comments
                comments = _articleService.GetAllComments(0);
            }

            var gridModel = new DataSourceResult
            {
                Data = comments.PagedForCommand(command).Select(articleComment =>
                {
                    var commentModel = new ArticleModel.ArticleCommentModel
                    {
                        Id = articleComment.Id,
                        ArticleId = articleComment.ArticleId,
                        ArticleTitle = articleComment.Article.Title,
                        CustomerId = articleComment.CustomerId
                    };
                    // A registered customer is shown by email. A guest, or a customer that cannot
                    // be found, is shown with the localized "Guest" text.
                    var customer = _customerService.GetCustomerById(articleComment.CustomerId);
                    commentModel.CustomerInfo = customer != null && customer.IsRegistered() ? customer.Email : _localizationService.GetResource("Admin.Customers.Guest");
                    // The stored UTC time is converted to the current user's time zone before
                    // display.
                    commentModel.CreatedOn = _dateTimeHelper.ConvertToUserTime(articleComment.CreatedOnUtc, DateTimeKind.Utc);
                    commentModel.Comment = HtmlHelper.FormatText(articleComment.CommentText, false, true, false, false, false, false);
                    return commentModel;
                }),
                Total = comments.Count
            };

            return Json(gridModel);
        }

        /// <summary>
        /// The parent article is captured before the comment is removed, so its CommentCount can be
        /// recomputed from its comment collection afterwards and saved.
        /// </summary>
        [HttpPost]
        public IActionResult CommentDelete(int id)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articleComment = _articleService.GetArticleCommentById(id);
            if (articleComment == null)
                throw new ArgumentException("No article comment found with the specified id");

            var article = articleComment.Article;
            _articleService.DeleteArticleComment(articleComment);

            // Let us update the comment count in article record
            article.CommentCount = article.ArticleCommentRecords.Count;
            _articleService.UpdateArticle(article);

            return new NullJsonResult();
        }

        /// <summary>
        /// Each selected comment is deleted on its own, and its article's CommentCount is
        /// recomputed and saved after each delete. A null selection does nothing and still reports
        /// success.
        /// </summary>
        [HttpPost]
        public IActionResult DeleteSelectedComments(ICollection<int> selectedIds)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            if (selectedIds != null)
            {
                var comments = _articleService.GetArticleCommentsByIds(selectedIds.ToArray());
                foreach (var comment in comments)
                {
                    var article = comment.Article;
                    _articleService.DeleteArticleComment(comment);
                    // Let us update the comment count in article record
                    article.CommentCount = article.ArticleCommentRecords.Count;
                    _articleService.UpdateArticle(article);
                }
            }

            return Json(new { Result = true });
        }

        #endregion

        #region products project content

        /// <summary>
        /// Renders the article grid inside another entity's edit page. Missing permission, an empty
        /// entity group or an entity id of 0 each return an empty result, so the host page shows
        /// nothing.
        /// </summary>
        public IActionResult AdminTabStripContent(string entitygroup = "", int entityid = 0)
        {
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                return new EmptyResult();
            }

            if (string.IsNullOrWhiteSpace(entitygroup))
            {
                return new EmptyResult();
            }

            if (entityid == 0)
            {
                return new EmptyResult();
            }

            var model = new TabContentModel();
            model.EntityGroup = entitygroup;
            model.EntityId = entityid;
            if (!string.IsNullOrWhiteSpace(model.EntityGroup))
            {
                // The form id is the lowercased group plus a suffix. Example: "P.ProductId" gives
                // "p.productid-article-grid".
                model.FormId = model.EntityGroup.ToLower() + "-article-grid";
            }
            return View(GetViewPath("Tab4Products"), model);
        }

        /// <summary>
        /// Turns entitygroup into exactly one filter id, matching case-insensitively. Example:
        /// "c.categoryid" with entityid 12 sets categoryID to 12 and leaves the others at 0. An
        /// unrecognized group leaves all three at 0, the same call shape the main list uses.
        /// </summary>
        [HttpPost]
        public ActionResult AdminTabStripContentList(DataSourceRequest command, string entitygroup = "", int entityid = 0)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            // The flag is checked here as well, so the message is formatted only when debug output
            // is on.
            if (_showDebugInfo) { DebugInfo(string.Format("AdminTabStripContentList 1: entitygroup={0}, entityid={1}", entitygroup, entityid)); }

            var productID = 0;
            var categoryID = 0;
            var manufacturerID = 0;

            if (entitygroup.Equals("p.productid", StringComparison.InvariantCultureIgnoreCase)) productID = entityid;
            if (entitygroup.Equals("c.categoryid", StringComparison.InvariantCultureIgnoreCase)) categoryID = entityid;
            if (entitygroup.Equals("p.manufacturerid", StringComparison.InvariantCultureIgnoreCase)) manufacturerID = entityid;

            var articles = _articleService.GetAllArticles("", productID, categoryID, manufacturerID,
                command.Page - 1, command.PageSize, 0, true);

            var result = new DataSourceResult
            {
                Data = articles.Select(x =>
                {
                    var articleModel = x.ToModel<ArticleModel>();

                    // Builds the Stores column the same way as the main list, falling back to the
                    // localized "None" text when the result is empty.
                    if (!x.LimitedToStores)
                    {
                        articleModel.Stores = string.Empty;
                    }
                    else
                    {
                        articleModel.Stores = string.Empty;
                        var storeMappings = _storeMappingService.GetStoreMappings(x);
                        if (storeMappings.Count > 0)
                        {
                            for (var i = 0; i < storeMappings.Count; i++)
                            {
                                articleModel.Stores += _storeService.GetStoreById(storeMappings[i].StoreId).Name;
                                if (i != storeMappings.Count - 1)
                                    articleModel.Stores += ", ";
                            }
                        }
                    }
                    if (string.IsNullOrWhiteSpace(articleModel.Stores))
                        articleModel.Stores = _localizationService.GetResource("Admin.Catalog.Products.Fields.LimitedToStores.None");

                    return articleModel;
                }),
                Total = articles.TotalCount
            };
            return Json(result);
        }

        /// <summary>
        /// Removes only the link between this article and the host entity, never the article
        /// itself. Only the first matching link of the selected kind is deleted. An unknown article
        /// or group changes nothing.
        /// </summary>
        [HttpPost]
        public ActionResult AdminTabStripContentDelete(int id, string entitygroup = "", int entityid = 0)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var article = _articleService.GetArticleById(id);
            if (article != null)
            {
                int productID = 0;
                int categoryID = 0;
                int manufacturerID = 0;

                if (entitygroup.Equals("p.productid", StringComparison.InvariantCultureIgnoreCase)) productID = entityid;
                if (entitygroup.Equals("c.categoryid", StringComparison.InvariantCultureIgnoreCase)) categoryID = entityid;
                if (entitygroup.Equals("p.manufacturerid", StringComparison.InvariantCultureIgnoreCase)) manufacturerID = entityid;

                if (productID > 0)
                {
                    var tmp = _articleService.GetProductsByArticleId(article.Id, 0, int.MaxValue, true)
                        .FirstOrDefault(p => p.ProductId == productID);
                    if (tmp != null)
                    {
                        _articleService.DeleteArticleProduct(tmp);
                    }
                }

                if (categoryID > 0)
                {
                    var tmp = _articleService.GetCategoriesByArticleId(article.Id, true)
                        .FirstOrDefault(p => p.CategoryId == categoryID);
                    if (tmp != null)
                    {
                        _articleService.DeleteArticleCategory(tmp);
                    }
                }

                if (manufacturerID > 0)
                {
                    var tmp = _articleService.GetManufacturersByArticleId(article.Id, true)
                        .FirstOrDefault(p => p.ManufacturerId == manufacturerID);
                    if (tmp != null)
                    {
                        _articleService.DeleteArticleManufacturer(tmp);
                    }
                }
            }
            return new NullJsonResult();
        }

        /// <summary>
        /// Needs two permissions. Missing customer management returns the access-denied view, while
        /// missing article management returns an empty result. Unlike the product tab, the form id
        /// is not lowercased here.
        /// </summary>
        public IActionResult AdminTabStripContentCustomer(string entitygroup = "", int entityid = 0)
        {
            //validate permission
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
            {
                return new EmptyResult();
            }

            if (entityid == 0)
            {
                return new EmptyResult();
            }


            var model = new TabContentModel();
            model.EntityGroup = entitygroup;
            model.EntityId = entityid;
            model.FormId = entitygroup + "-article-grid";

            return View(GetViewPath("Tab4Customer"), model);
        }

        /// <summary>
        /// Pages the comments on the server with GetAllComments, passing entityid as its first
        /// argument and the zero-based page. Total is the service's TotalCount. Each row is built
        /// the same way as in the Comments grid.
        /// </summary>
        [HttpPost]
        public IActionResult AdminTabStripContentCustomerList(DataSourceRequest command, string entitygroup = "", int entityid = 0)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();
            if (_showDebugInfo) { DebugInfo(string.Format("AdminTabStripContentCustomerList 1: entitygroup={0}, entityid={1}", entitygroup, entityid)); }

            //get selected IDs
            var articleComments = _articleService.GetAllComments(entityid,pageIndex: command.Page - 1, pageSize: command.PageSize);

            var gridModel = new DataSourceResult
            {
                Data = articleComments.Select(articleComment =>
                {
                    var commentModel = new ArticleModel.ArticleCommentModel
                    {
                        Id = articleComment.Id,
                        ArticleId = articleComment.ArticleId,
                        ArticleTitle = articleComment.Article.Title,
                        CustomerId = articleComment.CustomerId
                    };
                    var customer = _customerService.GetCustomerById(articleComment.CustomerId);
                    commentModel.CustomerInfo = customer != null && customer.IsRegistered() ? customer.Email : _localizationService.GetResource("Admin.Customers.Guest");
                    commentModel.CreatedOn = _dateTimeHelper.ConvertToUserTime(articleComment.CreatedOnUtc, DateTimeKind.Utc);
                    commentModel.Comment = HtmlHelper.FormatText(articleComment.CommentText, false, true, false, false, false, false);
                    return commentModel;
                }),
                Total = articleComments.TotalCount
            };

            return Json(gridModel);
        }

        /// <summary>
        /// Builds the popup for linking existing articles to the host entity. The group and id are
        /// carried in the model for the POST, with an "All" store filter first.
        /// </summary>
        public IActionResult ArticleAddPopup(string entitygroup = "", int entityid = 0)
        {
            var model = new ArticleModel.AddArticleModel();
            model.EntityGroup = entitygroup;
            model.EntityId = entityid;

            model.AvailableStores.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var s in _storeService.GetAllStores(true))
                model.AvailableStores.Add(new SelectListItem { Text = s.Name, Value = s.Id.ToString() });

            return View(GetViewPath("ArticleAddPopup"), model);
        }

        /// <summary>
        /// Lists one zero-based page of articles filtered by title and store. Passing 0 in the
        /// three entity positions means no product, category or manufacturer filter is applied.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleAddPopupList(DataSourceRequest command, ArticleModel.AddArticleModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var gridModel = new DataSourceResult();
            var articles = _articleService.GetAllArticles(model.SearchArticleTitle,0,0,0,
                command.Page - 1, command.PageSize, model.SearchStoreId, true);
            gridModel.Data = articles.Select(x => x.ToModel<ArticleModel>());
            gridModel.Total = articles.TotalCount;

            return Json(gridModel);
        }

        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult ArticleAddPopup(string btnId, string formId, ArticleModel.AddArticleModel model)
        {
            //validate permission
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // As in the tab list, the entity group picks exactly one kind of link, and the other
            // two ids stay 0.
            if (model.SelectedArticleIds != null)
            {
                int productID = 0;
                int categoryID = 0;
                int manufacturerID = 0;

                if (model.EntityGroup.Equals("p.productid", StringComparison.InvariantCultureIgnoreCase)) productID = model.EntityId;
                if (model.EntityGroup.Equals("c.categoryid", StringComparison.InvariantCultureIgnoreCase)) categoryID = model.EntityId;
                if (model.EntityGroup.Equals("p.manufacturerid", StringComparison.InvariantCultureIgnoreCase)) manufacturerID=model.EntityId;

                // Example: group "p.manufacturerid", entity 4 and selected articles [10, 11] add
                // links (10, 4) and (11, 4), skipping any that already exist or whose article
                // cannot be found. No DisplayOrder is set on the new links.
                foreach (var articleId in model.SelectedArticleIds)
                {
                    var article1 = _articleService.GetArticleById(articleId);
                    if (article1 != null)
                    {
                        if (productID > 0
                            && _articleService.GetProductsByArticleId(article1.Id, 0, int.MaxValue, true).FindProductArticle(productID, articleId) == null)
                        {
                            _articleService.InsertArticleProduct(new ArticleProduct
                            {
                                ArticleId = article1.Id,
                                ProductId = productID
                            });
                        }

                        if (categoryID > 0
                          && _articleService.GetCategoriesByArticleId(article1.Id, true).FindCategoryArticle(categoryID, articleId) == null)
                        {
                            _articleService.InsertArticleCategory(new ArticleCategory
                            {
                                ArticleId = article1.Id,
                                CategoryId = categoryID
                            });
                        }

                        if (manufacturerID > 0
                            && _articleService.GetManufacturersByArticleId(article1.Id, true).FindManufacturerArticle(manufacturerID, articleId) == null)
                        {
                            _articleService.InsertArticleManufacturer(new ArticleManufacturer
                            {
                                ArticleId = article1.Id,
                                ManufacturerId = manufacturerID
                            });
                        }
                    }
                }
            }

            ViewBag.RefreshPage = true;
            ViewBag.btnId = btnId;
            // The form id is rebuilt from the group, as in the customer tab, rather than taken
            // from the posted formId.
            ViewBag.formId = model.EntityGroup + "-article-grid";
            return View(GetViewPath("ArticleAddPopup"), model);
        }

        #endregion

        #endregion



    }
}
