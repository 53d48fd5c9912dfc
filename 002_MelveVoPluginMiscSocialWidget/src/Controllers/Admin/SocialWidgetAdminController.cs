/*
 * Admin back end for social widget records: it lists them in a paged grid, creates, edits and
 * deletes them, and keeps each record's store mappings in step with the stores the form selected.
 * Each action first checks the ManageSettings permission and then goes through
 * ISocialWidgetService for storage. Form models are rebuilt by PrepareStoresMappingModel and then
 * PrepareSocialListAndRoutePaths, so the view gets its store list, button choices and widget zones
 * on first display and again when a post fails. The state of TestDataPlugin decides which notice
 * the list page shows and caps how many records Create will insert.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Xml;
using System.Collections.Generic;

using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Messages;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Areas.Admin.Controllers;

using MelveVo.Plugin.Misc.SocialWidget.Models.Admin;
using MelveVo.Plugin.Misc.SocialWidget.Services;
using MelveVo.Plugin.Misc.SocialWidget.Domain;


namespace MelveVo.Plugin.Misc.SocialWidget.Controllers.Admin
{
    public class SocialWidgetAdminController : BaseAdminController
    {
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreService _storeService;
        private readonly ISocialWidgetService _socialWidgetService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly ILogger _logger;
        /// <summary>
        /// Injected object whose IsExpired and IsRegisted flags drive RegistrationMessage and the
        /// record cap in Create.
        /// </summary>
        private readonly Logger.TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Built in the constructor from the logging setting rather than injected; only LogMessage
        /// calls it.
        /// </summary>
        private readonly Logger.AllaVex _allaVex;
        /// <summary>
        /// Read once per controller instance, so a change to the setting takes effect on the next
        /// request that builds a controller.
        /// </summary>
        private readonly bool _isloggered;

        public SocialWidgetAdminController(ISettingService settingService,
            IPermissionService permissionService,
            IStoreService storeService,
            ISocialWidgetService socialWidgetService,
            IStoreMappingService storeMappingService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ICustomerActivityService customerActivityService,
            ILogger logger,
            Logger.TestDataPlugin testDataPlugin)
        {
            _settingService = settingService;
            _permissionService = permissionService;
            _storeService = storeService;
            _socialWidgetService = socialWidgetService;
            _storeMappingService = storeMappingService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _customerActivityService = customerActivityService;
            _logger = logger;
            _testDataPlugin = testDataPlugin;

            // A missing setting falls back to false, which turns LogMessage off.
            _isloggered = settingService.GetSettingByKey<bool>("MelveVo.Plugin.Misc.SocialWidget.Settings.IsLogged.Value", false);
            _allaVex = new Logger.AllaVex(_isloggered);
        }

        #region "Properties & Methods"

        private void LogMessage(string message)
        {
            if (_isloggered)
                _allaVex.LogMessage(message);
        }

        /// <summary>
        /// Raises an admin notification shown on the next rendered page; nothing is written to the
        /// system log.
        /// </summary>
        private void LogError(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        private void LogSuccess(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// When excludeProperties is true, as on a failed post, SelectedStoreIds keeps the posted
        /// values instead of being reloaded from the record. The Selected flag of each store item
        /// is then taken from that list.
        /// </summary>
        private void PrepareStoresMappingModel(SocialWidgetRecModel model, SocialWidgetRec socialWidgetRec, bool excludeProperties)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // On Create no record exists yet, so only the model's own SelectedStoreIds are used.
            if (!excludeProperties && socialWidgetRec != null)
            {
                model.SelectedStoreIds = _storeMappingService.GetStoresIdsWithAccess(socialWidgetRec).ToList();
            }

            foreach (var store in _storeService.GetAllStores())
            {
                model.AvailableStores.Add(new SelectListItem
                {
                    Text = store.Name,
                    Value = store.Id.ToString(),
                    Selected = model.SelectedStoreIds.Contains(store.Id)
                });
            }
        }

        /// <summary>
        /// Turns the posted store choice into mapping rows. LimitedToStores is true only when at
        /// least one store was picked. Each existing store gets a mapping if selected and unmapped,
        /// or loses its mapping if unselected and mapped. The caller must persist the record
        /// afterwards, because LimitedToStores is changed only on the entity.
        /// </summary>
        private void SaveStoreMappings(SocialWidgetRec socialWidgetRec, SocialWidgetRecModel model)
        {
            socialWidgetRec.LimitedToStores = model.SelectedStoreIds.Any();

            var existingStoreMappings = _storeMappingService.GetStoreMappings(socialWidgetRec);

            foreach (var store in _storeService.GetAllStores())
            {
                if (model.SelectedStoreIds.Contains(store.Id))
                {
                    // Inserting only when no mapping exists keeps a repeated save from adding
                    // duplicate rows.
                    if (existingStoreMappings.Count(sm => sm.StoreId == store.Id) == 0)
                        _storeMappingService.InsertStoreMapping(socialWidgetRec, store.Id);
                }
                else
                {
                    var storeMappingToDelete = existingStoreMappings.FirstOrDefault(sm => sm.StoreId == store.Id);
                    if (storeMappingToDelete != null)
                        _storeMappingService.DeleteStoreMapping(storeMappingToDelete);
                }
            }
        }

        /// <summary>
        /// Each option value is the button and pattern joined by a slash and lowercased, so a
        /// button Ab under pattern Cd becomes "ab/cd". The same button under two patterns therefore
        /// yields two distinct options.
        /// </summary>
        private void AddPatternSocialButtons(SocialWidgetRecModel model, string pattern, string[] buttons)
        {
            foreach (var button in buttons)
            {
                model.AvailableSocialButtons.Add(new SelectListItem
                {
                    Value = (button + "/" + pattern).ToLower(),
                    Text = button,
                    Selected = false
                });
            }
        }

        /// <summary>
        /// Fills the button choices, marks the stored ones as selected and lists the widget zones.
        /// It runs after PrepareStoresMappingModel in every action that shows a form.
        /// </summary>
        private void PrepareSocialListAndRoutePaths(SocialWidgetRecModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            AddPatternSocialButtons(model, SocialWidgetPatterns.VideoSocialTrem,
                new string[] { SocialWidgetsButtons.Facebook, SocialWidgetsButtons.GooglePlus, SocialWidgetsButtons.Twitter, SocialWidgetsButtons.YouTube, SocialWidgetsButtons.Tumblr, SocialWidgetsButtons.Share });

            AddPatternSocialButtons(model, SocialWidgetPatterns.PhotoSocialTrem,
                new string[] { SocialWidgetsButtons.Facebook, SocialWidgetsButtons.Twitter, SocialWidgetsButtons.Tumblr, SocialWidgetsButtons.Share });

            AddPatternSocialButtons(model, SocialWidgetPatterns.AudioSocialTrem,
                new string[] { SocialWidgetsButtons.GooglePlus, SocialWidgetsButtons.YouTube });

            AddPatternSocialButtons(model, SocialWidgetPatterns.LinkSocialTrem,
                new string[] { SocialWidgetsButtons.GooglePlus });

            AddPatternSocialButtons(model, SocialWidgetPatterns.PageSocialTrem,
                new string[] { SocialWidgetsButtons.LinkedIn, SocialWidgetsButtons.YouTube, SocialWidgetsButtons.Pocket, SocialWidgetsButtons.Email, SocialWidgetsButtons.Print });

            AddPatternSocialButtons(model, SocialWidgetPatterns.Other,
                new string[] { SocialWidgetsButtons.Like });

            // Posted checkbox values replace the stored setting, so a redisplayed form shows what
            // the user just ticked rather than what was saved.
            if (model.CheckedSocialButtons != null)
                model.SocialSetting = String.Join("&", model.CheckedSocialButtons);

            // The setting is an ampersand-joined list of option values. Each trimmed part selects
            // the first option that matches it ignoring case, and parts with no matching option
            // are skipped.
            if (!String.IsNullOrEmpty(model.SocialSetting))
            {
                var lines = model.SocialSetting.Split('&');
                foreach (var line in lines)
                {
                    var s = line.Trim();
                    var exists = model.AvailableSocialButtons.FirstOrDefault(x => x.Value.Equals(s, StringComparison.InvariantCultureIgnoreCase));
                    if (exists != null)
                        exists.Selected = true;
                }
            }

            model.PathView = @"(/plugins/melvevo.plugin.misc.socialwidget/photos)";

            // Returns an empty list when the zone file cannot be read, which leaves the zone
            // dropdown empty.
            foreach (var widget in GetWidgetZones())
            {
                model.AvailableWidgets.Add(new SelectListItem
                {
                    Text = widget,
                    Value = widget
                });
            }
        }

        /// <summary>
        /// Collects the text content of every element in the plugin's WidgetZones.xml, one zone per
        /// text node, in document order. Any read or parse error is logged, and the zones gathered
        /// so far are returned.
        /// </summary>
        protected IList<string> GetWidgetZones()
        {
            IList<string> zones = new List<string>();

            try
            {
                using (var reader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/MelveVo.Plugin.Misc.SocialWidget/Data/WidgetZones.xml")))
                {
                    // A null resolver stops the reader from fetching external resources, such as a
                    // DTD, that the file refers to.
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        var item = reader.NodeType;

                        // Start and end tags carry no zone name and are passed over. Node types
                        // not listed here, such as whitespace or comments, match no case and add
                        // nothing.
                        switch (item)
                        {
                            case XmlNodeType.Element:
                                continue;
                            case XmlNodeType.Text:
                                zones.Add(reader.Value);
                                break;
                            case XmlNodeType.EndElement:
                                continue;

                        }

                    }
                    reader.Close();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc.Message, exc);
            }

            return zones;
        }

        /// <summary>
        /// Used by the grid data endpoint, which expects JSON, so a denied request gets a grid
        /// error instead of an HTML page.
        /// </summary>
        protected JsonResult AccessDeniedKendoGridJson()
        {
            var localization = _localizationService;
            var errorMessage = localization.GetResource("Admin.AccessDenied.Description");
            return ErrorForKendoGridJson(errorMessage);
        }

        /// <summary>
        /// Puts the message in the Errors property of a DataSourceResult, which the grid reads as
        /// an error rather than as data.
        /// </summary>
        protected JsonResult ErrorForKendoGridJson(string errorMessage)
        {
            //display the error
            var dataSourceResult = new DataSourceResult
            {
                Errors = errorMessage
            };

            return Json(dataSourceResult);
        }

        /// <summary>
        /// Builds the full view path, for example "Edit" becomes
        /// ".../Views/SocialWidget/Edit.cshtml".
        /// </summary>
        private string DoViewName(string viewname)
        {
            return "~/Plugins/MelveVo.Plugin.Misc.SocialWidget/Views/SocialWidget/" + viewname + ".cshtml";
        }

        /// <summary>
        /// An expired state takes precedence and shows only the expiry notice. A registered state
        /// shows nothing, and any other state shows the not-registered notice.
        /// </summary>
        private void RegistrationMessage()
        {
            if (_testDataPlugin.IsExpired)
            {
                LogError(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Testing.Expired.Description"), true);
                return;
            }

            if (_testDataPlugin.IsRegisted)
                return;
            else
                LogError(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Testing.NotRegistered.Description"), true);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Renders an empty list model. Rows are loaded by the grid through the POST overload.
        /// </summary>
        public IActionResult List()
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return AccessDeniedView();

            var model = new SocialWidgetListModel();

            RegistrationMessage();

            return View(DoViewName("List"), model);
        }

        [HttpPost]
        public IActionResult List(DataSourceRequest command)
        {
            var userCanManagePlugin = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userCanManagePlugin)
                return AccessDeniedKendoGridJson();

            // The grid counts pages from 1 and the service from 0, so page 3 becomes pageIndex 2.
            var model = _socialWidgetService.GetAllSocialWidgetRecs(pageIndex: command.Page - 1, pageSize: command.PageSize);

            // Only the columns the grid shows are copied. Total carries the full count so the grid
            // can draw its pager.
            var gridModel = new DataSourceResult
            {
                Data = model.Select(x =>
                {
                    return new SocialWidgetRecModel
                    {
                        Id = x.Id,
                        Widget = x.Widget,
                        AdminComment = x.AdminComment,
                        Published = x.Published
                    };
                }),
                Total = model.TotalCount
            };

            return Json(gridModel);
        }

        /// <summary>
        /// WidgetFile starts as an empty string, and the store list and button choices are prepared
        /// before the view is rendered.
        /// </summary>
        public IActionResult Create()
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return Content("Access denied");

            var model = new SocialWidgetRecModel();
            model.WidgetFile = "";
            PrepareStoresMappingModel(model, null, false);
            PrepareSocialListAndRoutePaths(model);

            return View(DoViewName("Create"), model);
        }

        /// <summary>
        /// The save-continue button sets continueEditing, which redirects to Edit for the new
        /// record instead of back to the list.
        /// </summary>
        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Create(SocialWidgetRecModel model, bool continueEditing)
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return Content("Access denied");

            if (ModelState.IsValid)
            {

                // The count is taken only when not registered. It loads every record through a
                // page size of int.MaxValue.
                var count_records = 0;
                if (!_testDataPlugin.IsRegisted)
                {
                    count_records = _socialWidgetService.GetAllSocialWidgetRecs(pageIndex: 0, pageSize: int.MaxValue).Count();
                }

                // When not registered, inserts are allowed while fewer than 25 records exist. With
                // 24 records one more can be added, and with 25 the restriction notice is shown
                // and the form is redisplayed.
                if ((_testDataPlugin.IsRegisted) || (count_records < 25))
                {
                    var socialWidgetRec = model.ToEntity<SocialWidgetRec>();

                    // Without posted checkboxes the setting is whatever the model mapping
                    // produced.
                    if (model.CheckedSocialButtons != null)
                        socialWidgetRec.SocialSetting = String.Join("&", model.CheckedSocialButtons);

                    // The insert comes first so the record has its Id before SaveStoreMappings
                    // creates mappings for it. The update that follows stores the LimitedToStores
                    // value set during mapping.
                    _socialWidgetService.InsertSocialWidgetRec(socialWidgetRec);

                    SaveStoreMappings(socialWidgetRec, model);

                    _socialWidgetService.UpdateSocialWidgetRec(socialWidgetRec);

                    _customerActivityService.InsertActivity("AddNewSocialWidget",
                        string.Format(_localizationService.GetResource("ActivityLog.AddNewSocialWidget"), socialWidgetRec.Widget), socialWidgetRec);

                    LogSuccess(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Supported.Update.Succeeded"), true);

                    if (continueEditing)
                    {
                        return RedirectToAction("Edit", new { id = socialWidgetRec.Id });
                    }

                    return RedirectToAction("List");
                }
                else
                {
                    LogError(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Testing.Restriction.Description"), true);
                }
            }

            //If we got this far, something failed, redisplay form
            PrepareStoresMappingModel(model, null, true);

            // Reached when validation fails or the record cap is hit. The posted store and button
            // choices are kept for the redisplayed form.
            PrepareSocialListAndRoutePaths(model);

            return View(DoViewName("Create"), model);
        }

        /// <summary>
        /// An unknown id sends the user back to the list instead of showing an error.
        /// </summary>
        public IActionResult Edit(int id)
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return Content("Access denied");

            var socialWidgetRec = _socialWidgetService.GetSocialWidgetRecById(id);

            if (socialWidgetRec == null)
                return RedirectToAction("List");

            // Stored store mappings and the stored button setting are loaded into the model so the
            // form opens with the saved choices.
            var model = socialWidgetRec.ToModel<SocialWidgetRecModel>();

            PrepareStoresMappingModel(model, socialWidgetRec, false);
            PrepareSocialListAndRoutePaths(model);

            return View(DoViewName("Edit"), model);
        }

        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Edit(SocialWidgetRecModel model, bool continueEditing)
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return Content("Access denied");

            // The record is loaded before validation so that a missing id redirects even when the
            // post is invalid.
            var socialWidgetRec = _socialWidgetService.GetSocialWidgetRecById(model.Id);

            if (socialWidgetRec == null)
                return RedirectToAction("List");

            if (ModelState.IsValid)
            {
                // Posted values are mapped onto the loaded entity, so fields the model does not
                // carry keep their stored values.
                socialWidgetRec = model.ToEntity(socialWidgetRec);

                if (model.CheckedSocialButtons != null)
                    socialWidgetRec.SocialSetting = String.Join("&", model.CheckedSocialButtons);

                // The record already exists, so mappings can be synced before the single update
                // that saves both the fields and LimitedToStores.
                SaveStoreMappings(socialWidgetRec, model);

                _socialWidgetService.UpdateSocialWidgetRec(socialWidgetRec);

                _customerActivityService.InsertActivity("EditSocialWidget",
                    string.Format(_localizationService.GetResource("ActivityLog.EditSocialWidget"), socialWidgetRec.Widget), socialWidgetRec);

                LogSuccess(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Supported.Update.Succeeded"), true);

                if (continueEditing)
                    return RedirectToAction("Edit", new { id = socialWidgetRec.Id });

                return RedirectToAction("List");
            }

            // With excludeProperties true, the posted SelectedStoreIds are kept even though the
            // record is passed in.
            PrepareStoresMappingModel(model, socialWidgetRec, true);

            PrepareSocialListAndRoutePaths(model);

            return View(DoViewName("Edit"), model);
        }

        [HttpPost]
        public IActionResult Delete(int id)
        {
            var userHasPermision = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!userHasPermision)
                return Content("Access denied");

            // A missing record redirects to the list without any notification.
            var socialWidgetRec = _socialWidgetService.GetSocialWidgetRecById(id);

            if (socialWidgetRec == null)
                return RedirectToAction("List");

            _socialWidgetService.DeleteSocialWidgetRec(socialWidgetRec);

            // The activity entry reads Widget from the object already in memory, which still holds
            // its values after the delete.
            _customerActivityService.InsertActivity("DeleteSocialWidget",
                            string.Format(_localizationService.GetResource("ActivityLog.DeleteSocialWidget"), socialWidgetRec.Widget), socialWidgetRec);

            LogSuccess(_localizationService.GetResource("MelveVo.Plugin.Misc.SocialWidget.Supported.Deleted.Description"), true);

            return RedirectToAction("List");
        }

        #endregion
    }
}
