/*
 * Serves the admin pages and grid endpoints for article groups: listing, creating, editing and
 * deleting groups, and managing which articles belong to a group and in what order. Most actions
 * first check the article-management permission (the GET List and Index actions do not), then read
 * or write through the article service. The create and edit posts save the group, its default
 * slug, its localized values, its customer-role ACL and its store mappings in that order, then
 * update the group once more. GET views and failed posts rebuild the dropdown and checkbox lists
 * through the Prepare helpers. Grid actions return DataSourceResult JSON and turn the grid's
 * 1-based page number into the 0-based index the service takes.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Logger;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    public partial class ArticleGroupController : BaseAdminController
    {
        #region Fields

        private readonly IArticleService _articleService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizationService _localizationService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly AdminAreaSettings _adminAreaSettings;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IAclService _aclService;
        private readonly IStoreService _storeService;
        private readonly ICustomerService _customerService;
        private readonly TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Copied once from the settings in the constructor, so a later change to the setting is
        /// not seen by an existing controller instance.
        /// </summary>
        private readonly bool _showDebugInfo;

        /// <summary>
        /// Built in the constructor with the same debug flag, so it and _showDebugInfo always
        /// agree.
        /// </summary>
        private readonly AllaVex allaVex;

        #endregion

        #region Ctor

        public ArticleGroupController(IArticleService articleService,
            ILanguageService languageService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ILocalizedEntityService localizedEntityService,
            IPermissionService permissionService,
            ICustomerActivityService customerActivityService,
            IUrlRecordService urlRecordService,
            AdminAreaSettings adminAreaSettings,
            IStoreMappingService storeMappingService,
            IAclService aclService,
            IStoreService storeService,
            ICustomerService customerService,
            ArticlesSettings articlesSettings,
            TestDataPlugin testDataPlugin)
        {
            _articleService = articleService;
            _languageService = languageService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _localizedEntityService = localizedEntityService;
            _permissionService = permissionService;
            _customerActivityService = customerActivityService;
            _urlRecordService = urlRecordService;
            _adminAreaSettings = adminAreaSettings;
            _storeMappingService = storeMappingService;
            _aclService = aclService;
            _storeService = storeService;
            _customerService = customerService;
            _testDataPlugin = testDataPlugin;
            // The settings object is read only here and is not kept as a field.
            _showDebugInfo = articlesSettings.showDebugInfo;
            allaVex = new AllaVex(_showDebugInfo);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Forwards the message only while the debug flag is on, so calls cost nothing otherwise.
        /// </summary>
        private void LogDebugMessage(string message)
        {
            if (_showDebugInfo)
            {
                allaVex.LogMessage(message);
            }
        }

        private void ErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        private void SuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// For each locale entry on the model, saves the five localizable properties and a
        /// per-language slug under that entry's LanguageId. The group must already be inserted,
        /// because these values are attached to its Id. Entries whose fields are empty are still
        /// passed to SaveLocalizedValue.
        /// </summary>
        protected void UpdateLocales(ArticleGroup articlegroup, ArticleGroupModel model)
        {
            foreach (var local in model.Locales)
            {
                _localizedEntityService.SaveLocalizedValue(articlegroup, x => x.Name, local.Name, local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(articlegroup, x => x.MetaKeywords, local.MetaKeywords, local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(articlegroup, x => x.MetaDescription, local.MetaDescription, local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(articlegroup, x => x.MetaTitle, local.MetaTitle, local.LanguageId);
                _localizedEntityService.SaveLocalizedValue(articlegroup, x => x.Description, local.Description, local.LanguageId);

                //search engine name
                var seName = _urlRecordService.ValidateSeName(articlegroup, local.SeName, local.Name, false);
                _urlRecordService.SaveSlug(articlegroup, seName, local.LanguageId);
            }
        }

        /// <summary>
        /// Fills the parent-group dropdown with a root entry whose value is "0", then one entry per
        /// group, labelled by its breadcrumb. Items are appended without clearing the list, so the
        /// model must be fresh or freshly posted each time this runs. It also sets the view path
        /// the views use.
        /// </summary>
        private void PrepareAllGroupsModel(ArticleGroupModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            model.AvailableGroups.Add(new SelectListItem
            {
                Text = "Plugins.Misc.ZENDATRA.Articles.Group.Fields.Parent.Root",
                Value = "0"
            });

            // Page index 0 with a page size of int.MaxValue - 1 fetches every group, hidden ones
            // included, in one page.
            var groups = _articleService.GetAllArticleGroups("", 0, int.MaxValue - 1, true);
            foreach (var group in groups)
                model.AvailableGroups.Add(new SelectListItem
                {
                    Text = group.GetFormattedBreadCrumb(groups),
                    Value = group.Id.ToString()
                });

            model.PathView = "~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/ArticleGroup";

        }

        /// <summary>
        /// Prepare selected (already added) and available (not added yet) customer roles
        /// </summary>
        /// <param name="model">Article group model</param>
        /// <param name="acticleGroup">Article group</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        private void PrepareAvailableCustomerRoles(ArticleGroupModel model, ArticleGroup acticleGroup, bool excludeProperties)
        {
            // Which roles start checked depends on the arguments. With excludeProperties false and
            // a group, the saved ACL roles are loaded. With a null group, as in Create, or with
            // excludeProperties true, as on a failed post, the model's current
            // SelectedCustomerRoleIds are kept.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            if (!excludeProperties && acticleGroup != null)
                model.SelectedCustomerRoleIds = _aclService.GetCustomerRoleIdsWithAccess(acticleGroup).ToList();

            //roles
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


        /// <summary>
        /// Makes the stored ACL records match the selected role ids. It walks every role, inserts a
        /// record for each selected role that has none and deletes the record of each unselected
        /// role that has one. For example, with records {1,2} and selection {2,3}, role 3 is
        /// inserted, role 1 is deleted and role 2 is left alone.
        /// </summary>
        protected void SaveRecordAcl(ArticleGroup acticleGroup, ArticleGroupModel model)
        {
            // Only sets the flag on the entity. The caller's later UpdateArticleGroup is what
            // saves it.
            acticleGroup.SubjectToAcl = model.SelectedCustomerRoleIds.Any();

            var existingAclRecords = _aclService.GetAclRecords(acticleGroup);
            var allCustomerRoles = _customerService.GetAllCustomerRoles(true);
            foreach (var customerRole in allCustomerRoles)
            {
                if (model.SelectedCustomerRoleIds.Contains(customerRole.Id))
                {
                    //new role
                    if (existingAclRecords.Count(acl => acl.CustomerRoleId == customerRole.Id) == 0)
                        _aclService.InsertAclRecord(acticleGroup, customerRole.Id);
                }
                else
                {
                    //remove role
                    var aclRecordToDelete = existingAclRecords.FirstOrDefault(acl => acl.CustomerRoleId == customerRole.Id);
                    if (aclRecordToDelete != null)
                        _aclService.DeleteAclRecord(aclRecordToDelete);
                }
            }
        }

        /// <summary>
        /// Prepare selected (already added) and available (not added yet) stores
        /// </summary>
        /// <param name="model">Article group model</param>
        /// <param name="acticleGroup">Article group</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        private void PrepareAvailableStores(ArticleGroupModel model, ArticleGroup acticleGroup, bool excludeProperties)
        {
            // Chooses the checked stores by the same rules as PrepareAvailableCustomerRoles: they
            // come from saved mappings only when a group is given and excludeProperties is false,
            // otherwise the posted SelectedStoreIds are kept.
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            if (!excludeProperties && acticleGroup != null)
                model.SelectedStoreIds = _storeMappingService.GetStoresIdsWithAccess(acticleGroup).ToList();

            //stores
            foreach (var role in _storeService.GetAllStores(true))
            {
                model.AvailableStores.Add(new SelectListItem
                {
                    Text = role.Name,
                    Value = role.Id.ToString(),
                    Selected = model.SelectedStoreIds.Contains(role.Id)
                });
            }
        }


        /// <summary>
        /// Save store mappings
        /// </summary>
        /// <param name="articleGroup">Article group</param>
        /// <param name="model">Article group model</param>
        protected void SaveStoreMappings(ArticleGroup articleGroup, ArticleGroupModel model)
        {
            // LimitedToStores becomes true as soon as one store is selected. An empty selection
            // clears it, and the loop below then removes every existing mapping. Like the ACL
            // flag, it is saved by the caller's later update.
            articleGroup.LimitedToStores = model.SelectedStoreIds.Any();

            var storeMappings = _storeMappingService.GetStoreMappings(articleGroup);
            var allStores = _storeService.GetAllStores(true);
            foreach (var store in allStores)
            {
                if (model.SelectedStoreIds.Contains(store.Id))
                {
                    //new store
                    if (storeMappings.Count(sm => sm.StoreId == store.Id) == 0)
                        _storeMappingService.InsertStoreMapping(articleGroup, store.Id);
                }
                else
                {
                    //remove store
                    var storeMappingToDelete = storeMappings.FirstOrDefault(sm => sm.StoreId == store.Id);
                    if (storeMappingToDelete != null)
                        _storeMappingService.DeleteStoreMapping(storeMappingToDelete);
                }
            }
        }

        /// <summary>
        /// Builds a full virtual path, so "ArticleGroupEditContent" becomes
        /// ".../Views/ArticleGroup/ArticleGroupEditContent.cshtml". A full path makes View() use
        /// that file instead of searching the default view locations.
        /// </summary>
        protected string GetViewName(string viewname)
        {
            string _viewLocation = "~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/ArticleGroup/" + viewname + ".cshtml";
            return _viewLocation;
        }

        /// <summary>
        /// Adds at most one error notification: the IsExpired message takes precedence, and the
        /// IsRegisted message appears only when not expired. It never stops the action; the calling
        /// view still renders.
        /// </summary>
        private void Test()
        {
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.Admin.License.Expired"), true);
            }
            else
            {
                if (!_testDataPlugin.IsRegisted)
                {
                    ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.Admin.License.Fail"), true);
                }
            }

        }

        protected JsonResult AccessDeniedKendoGridJson()
        {
            // Resolved from the engine container into a local that shadows the injected field of
            // the same name.
            var _localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            return ErrorForKendoGridJson(_localizationService.GetResource("Admin.AccessDenied.Description"));
        }

        /// <summary>
        /// Wraps the message in a DataSourceResult's Errors so a grid request receives JSON it can
        /// report, rather than an HTML access-denied page.
        /// </summary>
        protected JsonResult ErrorForKendoGridJson(string errorMessage)
        {
            var gridModel = new DataSourceResult
            {
                Errors = errorMessage
            };

            return Json(gridModel);
        }

        #endregion

        #region Methods

        public IActionResult Index()
        {
            // Sends the bare controller URL to the list page.
            return RedirectToAction("List");
        }

        /// <summary>
        /// Renders only the empty search model. Rows are fetched afterwards through the POST List
        /// action.
        /// </summary>
        public IActionResult List()
        {
            var model = new ArticleGroupListModel();
            Test();
            return View(GetViewName("ArticleGroupListContent"), model);
        }

        /// <summary>
        /// Grid data source. It pages groups filtered by the search name, and Total is the full
        /// count, which lets the grid page through results.
        /// </summary>
        [HttpPost]
        public IActionResult List(DataSourceRequest command, ArticleGroupListModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            // The grid sends 1-based pages, so page 1 becomes index 0 here.
            var data = _articleService.GetAllArticleGroups(model.SearchArticleGroupName, command.Page - 1, command.PageSize, true);
            var gridModel = new DataSourceResult
            {
                Data = data.Select(x =>
                {
                    var agm = x.ToModel<ArticleGroupModel>();
                    // Each row's breadcrumb is built through the service, once per returned row.
                    agm.Breadcrumb = x.GetArticleGroupBreadCrumb(_articleService);
                    return agm;
                }),
                Total = data.TotalCount
            };

            return Json(gridModel);
        }

        /// <summary>
        /// Builds a blank form: the parent list, one locale entry per language and the role and
        /// store lists. Published starts true.
        /// </summary>
        public IActionResult Create()
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            var model = new ArticleGroupModel();
            PrepareAllGroupsModel(model);
            //languages
            AddLocales(_languageService, model.Locales);
            model.Published = true;

            //customer roles
            PrepareAvailableCustomerRoles(model, null, false);
            //stores
            PrepareAvailableStores(model, null, false);
            Test();
            return View(GetViewName("ArticleGroupAddContent"), model);
        }

        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Create(ArticleGroupModel model, bool continueEditing)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // Failed validation skips all saving and falls through to redisplay the form.
            if (ModelState.IsValid)
            {
                var articlegroup = model.ToEntity<ArticleGroup>();
                articlegroup.CreatedOnUtc = DateTime.UtcNow;
                articlegroup.UpdatedOnUtc = DateTime.UtcNow;
                // Inserting first gives the group the Id that the slug, locale, ACL and
                // store-mapping records below attach to.
                _articleService.InsertArticleGroup(articlegroup);

                //search engine name
                model.SeName =  _urlRecordService.ValidateSeName(articlegroup, model.SeName, articlegroup.Name, true);
                _urlRecordService.SaveSlug(articlegroup, model.SeName, 0);

                //locales
                UpdateLocales(articlegroup, model);

                //ACL (customer roles)
                SaveRecordAcl(articlegroup, model);

                //maps
                SaveStoreMappings(articlegroup, model);

                // Second write, needed to save the SubjectToAcl and LimitedToStores flags that the
                // two helpers just set on the entity.
                _articleService.UpdateArticleGroup(articlegroup);

                //activity log
                _customerActivityService.InsertActivity("AddNewArticleGroup", string.Format(_localizationService.GetResource("ActivityLog.AddNewArticleGroup"), articlegroup.Name), articlegroup);

                SuccessNotification(_localizationService.GetResource("Admin.Catalog.Categories.Added"));
                
                // continueEditing is true when the form was posted by the save-continue button; it
                // then returns to the new group's edit page.
                return continueEditing ? RedirectToAction("Edit", new { id = articlegroup.Id }) : RedirectToAction("List");
            }

            // Lists are rebuilt with excludeProperties true, so the roles and stores the user had
            // checked stay checked.
            PrepareAllGroupsModel(model);
            PrepareAvailableCustomerRoles(model, null, true);
            PrepareAvailableStores(model, null, true);
            Test();
            return View(GetViewName("ArticleGroupAddContent"), model);
        }

        public IActionResult Edit(int id)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // A missing group and one flagged Deleted are treated alike: both go back to the list.
            var articlegroup = _articleService.GetArticleGroupById(id);
            if (articlegroup == null || articlegroup.Deleted)
                return RedirectToAction("List");

            var model = articlegroup.ToModel<ArticleGroupModel>();
            PrepareAllGroupsModel(model);
            // The callback fills each language's entry from stored localized values. The false
            // arguments leave a language with no value of its own empty rather than showing the
            // default text.
            AddLocales(_languageService, model.Locales, (locale, languageId) =>
            {
                locale.Name = _localizationService.GetLocalized(articlegroup, x => x.Name, languageId, false, false);
                locale.Description = _localizationService.GetLocalized(articlegroup, x => x.Description, languageId, false, false);
                locale.MetaKeywords = _localizationService.GetLocalized(articlegroup, x => x.MetaKeywords, languageId, false, false);
                locale.MetaDescription = _localizationService.GetLocalized(articlegroup, x => x.MetaDescription, languageId, false, false);
                locale.MetaTitle = _localizationService.GetLocalized(articlegroup, x => x.MetaTitle, languageId, false, false);
                locale.SeName = _urlRecordService.GetSeName(articlegroup, languageId, false, false);
            });

            //customer roles
            PrepareAvailableCustomerRoles(model, articlegroup, false);
            //stores
            PrepareAvailableStores(model, articlegroup, false);
            Test();
            return View(GetViewName("ArticleGroupEditContent"), model);
        }

        /// <summary>
        /// The anti-forgery attribute is applied explicitly to this post.
        /// </summary>
        [HttpPost, AdminAntiForgery(ignore: false)]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Edit(ArticleGroupModel model, bool continueEditing)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // Reloaded by the posted Id so the update applies to the stored entity and a deleted
            // group cannot be edited.
            var articlegroup = _articleService.GetArticleGroupById(model.Id);
            if (articlegroup == null || articlegroup.Deleted)
                return RedirectToAction("List");

            if (ModelState.IsValid)
            {
                // Copies the posted fields onto the loaded entity rather than creating a new one.
                articlegroup = model.ToEntity(articlegroup);
                articlegroup.UpdatedOnUtc = DateTime.UtcNow;
                // First write saves the edited fields. The one after the helpers saves the ACL and
                // store flags.
                _articleService.UpdateArticleGroup(articlegroup);

                //search engine name
                model.SeName = _urlRecordService.ValidateSeName(articlegroup, model.SeName, articlegroup.Name, true);
                _urlRecordService.SaveSlug(articlegroup, model.SeName, 0);

                //locales
                UpdateLocales(articlegroup, model);

                //ACL (customer roles)
                SaveRecordAcl(articlegroup, model);

                //maps
                SaveStoreMappings(articlegroup, model);

                _articleService.UpdateArticleGroup(articlegroup);

                //activity log
                _customerActivityService.InsertActivity("EditArticleGroup", string.Format(_localizationService.GetResource("ActivityLog.EditArticleGroup"), articlegroup.Name), articlegroup);

                SuccessNotification(_localizationService.GetResource("Admin.Catalog.Categories.Updated"));

                return continueEditing ? RedirectToAction("Edit", new { id = articlegroup.Id }) : RedirectToAction("List");
            }

            //If we got this far, something failed, redisplay form
            PrepareAllGroupsModel(model);
            // The group is passed, but excludeProperties true keeps the posted selections instead
            // of reloading the saved ones.
            PrepareAvailableCustomerRoles(model, articlegroup, true);
            PrepareAvailableStores(model, articlegroup, true);
            Test();
            return View(GetViewName("ArticleGroupEditContent"), model);
        }

        [HttpPost]
        public IActionResult Delete(int id)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // Unlike Edit, this does not check the Deleted flag before deleting.
            var articlegroup = _articleService.GetArticleGroupById(id);
            if (articlegroup == null)
                return RedirectToAction("List");

            _articleService.DeleteArticleGroup(articlegroup);

            //activity log
            _customerActivityService.InsertActivity("DeleteArticleGroup", string.Format(_localizationService.GetResource("ActivityLog.DeleteArticleGroup"), articlegroup.Name), articlegroup);

            SuccessNotification(_localizationService.GetResource("Admin.Content.Topics.Deleted"));

            return RedirectToAction("List");
        }


        /// <summary>
        /// Grid of the articles linked to one group. Each row's Id is the link record's Id, not the
        /// article's. ArticleUpdate and ArticleDelete expect that link Id.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleList(DataSourceRequest command, int articlegroupId)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articlestogroup = _articleService.GetArticleToGroupsByArticleGroupId(articlegroupId,
                command.Page - 1, command.PageSize, true);

            DataSourceResult data = new DataSourceResult
            {
                Data = articlestogroup.Select(x =>
                {
                    // One article lookup per returned link row.
                    var article = _articleService.GetArticleById(x.ArticleId);
                    return new ArticleGroupModel.GroupArticleModel
                    {
                        Id = x.Id,
                        GroupId = x.GroupId,
                        ArticleId = article.Id,
                        ArticleTitle = article.Title,
                        Published = article.Published,
                        DisplayOrder1 = x.DisplayOrder
                    };
                }),
                Total = articlestogroup.TotalCount
            };
            return Json(data);
        }

        /// <summary>
        /// Changes only the link's display order. The group and article of the link are not
        /// changed.
        /// </summary>
        public IActionResult ArticleUpdate(ArticleGroupModel.GroupArticleModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articletogroup = _articleService.GetArticleToGroupById(model.Id);
            if (articletogroup == null)
                throw new ArgumentException("No artilce group articles found with the specified id");

            articletogroup.DisplayOrder = model.DisplayOrder1;
            _articleService.UpdateArticleToGroup(articletogroup);
            // Returns an empty JSON result, which is all the grid needs after a successful change.
            return new NullJsonResult();
        }

        /// <summary>
        /// Removes the link record found by its link Id, which takes the article out of this group.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleDelete(int id)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();

            var articletogroup = _articleService.GetArticleToGroupById(id);
            if (articletogroup == null)
                throw new ArgumentException("No article group articles found with the specified id");

            _articleService.DeleteArticleToGroup(articletogroup);
            return new NullJsonResult();
        }

        #region Articles selector

        /// <summary>
        /// Opens the article picker for one group, carrying the group Id in the model for the later
        /// save post.
        /// </summary>
        public IActionResult ArticleAddPopup(int groupId)
        {
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            var model = new ArticleGroupModel.AddGroupArticleModel { GroupId = groupId };
            return View(GetViewName("ArticleAddPopup"), model);
        }

        /// <summary>
        /// Article search for the picker grid. The zero arguments are passed unchanged for the
        /// service's other filters, and the page number is again shifted to a 0-based index.
        /// </summary>
        [HttpPost]
        public IActionResult ArticleAddPopupList(DataSourceRequest command, ArticleGroupModel.AddGroupArticleModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedKendoGridJson();
            DataSourceResult data = new DataSourceResult();
            var articles = _articleService.GetAllArticles(model.SearchArticleTitle, 0, 0, 0,
                command.Page - 1, command.PageSize, 0, true);

            data.Data = articles.Select(x =>
            {
                var articleModel = x.ToModel<ArticleModel>();
                return articleModel;
            });
            data.Total = articles.TotalCount;
            return Json(data);
        }

        /// <summary>
        /// Chosen only when the posted form contains the "save" value, which separates it from the
        /// GET popup that shares its name.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult ArticleAddPopup(string btnId, string formId, ArticleGroupModel.AddGroupArticleModel model)
        {
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // A post with nothing selected saves nothing but still returns the refresh flags
            // below.
            if (model.SelectedArticleIds != null)
            {
                foreach (int id in model.SelectedArticleIds)
                {
                    var article = _articleService.GetArticleById(id);
                    // Ids with no article, or already linked to this group, are skipped. The
                    // group's links are read again for every id, so a link inserted earlier in
                    // this loop is part of the check.
                    if (article != null && _articleService.GetArticleToGroupsByArticleGroupId(model.GroupId, 0, int.MaxValue, true).FindArticleToGroup(model.GroupId, id) == null)
                    {
                        // New links always start with DisplayOrder 1; the order can be changed
                        // later through ArticleUpdate.
                        _articleService.InsertArticleToGroup(new ArticleToGroup { GroupId = model.GroupId, ArticleId = id, DisplayOrder = 1 });
                    }
                }
            }

            // These values are handed back to the popup view, along with the button and form ids
            // the request carried.
            ViewBag.RefreshPage = true;
            ViewBag.btnId = btnId;
            ViewBag.formId = formId;


            return View(GetViewName("ArticleAddPopup"), model);
        }

        #endregion
        #endregion
    }
}
