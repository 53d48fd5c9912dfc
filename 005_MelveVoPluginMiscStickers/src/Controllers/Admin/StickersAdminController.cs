/*
 * Admin-area MVC controller for managing stickers: it lists, creates, edits and deletes sticker
 * records and links them to products, categories, manufacturers, display conditions and gallery
 * pictures. Nearly every action first checks the ManageSettings permission. It then hands data
 * access to IStickerService and view-model building to IStickerModelFactory, and returns either a
 * plugin view located through GetViewPath or JSON for grid and AJAX calls. Saving a sticker
 * follows a fixed order: the record is written first so it has an Id, then store mappings, ACL
 * rows and localized values are saved against it, and a final update persists the flags those
 * helpers set. Popups tell their parent page to reload through ViewBag.RefreshPage. When _vsn
 * reports IsRegisted as false, Create and ProductAddPopup cap how many records can be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.Stickers.Services;
using MelveVo.Plugin.Misc.Stickers.Extensions;
using MelveVo.Plugin.Misc.Stickers.Models.Admin;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models;
using MelveVo.Plugin.Misc.Stickers.Logger;
using System.IO;


namespace MelveVo.Plugin.Misc.Stickers.Controllers.Admin
{
    /// <summary>
    /// Derives from BaseAdminController, which supplies the admin-area behaviour and the
    /// AccessDeniedView and AccessDeniedDataTablesJson helpers used by the actions below; every
    /// dependency arrives through the constructor.
    /// </summary>
    public class StickersAdminController : BaseAdminController
    {
        #region Fields

        /// <summary>
        /// Builds every list, search and edit model used here, and also supplies the gallery folder
        /// path that GetPictureGaleryFilePath resolves against.
        /// </summary>
        private readonly IStickerModelFactory _stickerModelFactory;
        private readonly ICategoryModelFactory _categoryModelFactory;
        /// <summary>
        /// Read in the constructor for its showDebugInfo value.
        /// </summary>
        private readonly StickersSettings _stickersSettings;
        private readonly IStickerService _stickerService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ICustomerService _customerService;
        private readonly ICustomerActivityService _customerActivityService;
        /// <summary>
        /// Used only in ProductAddPopup, so that selected product ids with no matching product are
        /// skipped.
        /// </summary>
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Together with _customerService, keeps the per-role ACL rows of a sticker in step with
        /// the roles selected on the form (see SaveSlaveys).
        /// </summary>
        private readonly IAclService _aclService;
        private readonly IStoreService _storeService;
        /// <summary>
        /// Together with _storeService, keeps the sticker's store mappings in step with the
        /// selected stores (see SaveStoreMappings).
        /// </summary>
        private readonly IStoreMappingService _storeMappingService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        /// <summary>
        /// Used to delete a sticker's previous picture when it is replaced or the sticker is
        /// deleted, and to insert pictures taken from the gallery folder.
        /// </summary>
        private readonly IPictureService _pictureService;
        /// <summary>
        /// Writes the per-language values posted in the model's Locales collection.
        /// </summary>
        private readonly ILocalizedEntityService _localizedEntityService;

        /// <summary>
        /// Looked up only to copy a discount's start and end dates onto a sticker record.
        /// </summary>
        private readonly IDiscountService _discountService;
        private readonly ILogger _logger;
        /// <summary>
        /// Its IsExpired and IsRegisted flags drive the notices in CheckLicense and the record caps
        /// in Create and ProductAddPopup.
        /// </summary>
        private readonly TestDataPlugin _vsn;
        /// <summary>
        /// Created in the constructor with the debug flag and receives the messages passed to
        /// WriteDebugRecord.
        /// </summary>
        private readonly AllaVex _allaVex;
        /// <summary>
        /// Snapshot of the settings flag taken at construction; it gates WriteDebugRecord and the
        /// building of the debug line in the ConditionEditPopup POST.
        /// </summary>
        private bool _showDebugInfo;
        #endregion

        #region Ctor

        /// <summary>
        /// Stores each injected service in its field; only the last two statements depend on order.
        /// </summary>
        public StickersAdminController(IStickerModelFactory stickerModelFactory, ICategoryModelFactory categoryModelFactory,
            StickersSettings stickersSettings, IStickerService stickerService, ILocalizationService localizationService,
            INotificationService notificationService, ICustomerService customerService,
            ICustomerActivityService customerActivityService, IProductService productService, IPermissionService permissionService,
            IAclService aclService, IStoreService storeService, IStoreMappingService storeMappingService,
            ISpecificationAttributeService specificationAttributeService, IPictureService pictureService,
            ILocalizedEntityService localizedEntityService, 
            IDiscountService discountService, ILogger logger, TestDataPlugin vsn)
        {
            this._stickerModelFactory = stickerModelFactory;
            this._categoryModelFactory = categoryModelFactory;
            this._stickersSettings = stickersSettings;
            this._stickerService = stickerService;
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._customerService = customerService;
            this._customerActivityService = customerActivityService;
            this._productService = productService;
            this._aclService = aclService;
            this._permissionService = permissionService;
            this._storeService = storeService;
            this._storeMappingService = storeMappingService;
            this._specificationAttributeService = specificationAttributeService;
            this._pictureService = pictureService;
            this._localizedEntityService = localizedEntityService;
            this._discountService = discountService;
            this._logger = logger;
            this._vsn = vsn;
            // Must be assigned before the next statement, which passes this flag into the AllaVex
            // constructor.
            this._showDebugInfo = _stickersSettings.showDebugInfo;
            this._allaVex = new AllaVex(_showDebugInfo);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Для вывода отладочной записи
        /// </summary>
        /// <param name="message">Сообщение которое выводить</param>
        private void WriteDebugRecord(string message)
        {
            // When debug output is off the message is dropped, so callers can call this
            // unconditionally.
            if (_showDebugInfo)
            {
                _allaVex.LogMessage(message);
            }
        }

        /// <summary>
        /// Ошибки
        /// </summary>
        /// <param name="message"></param>
        /// <param name="encode"></param>
        private void ErrorNotification(string message, bool encode = true)
        {
            // Passes the message straight to the notification service; encode defaults to true.
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// Вывод информации
        /// </summary>
        /// <param name="message"></param>
        /// <param name="encode"></param>
        private void SuccessNotification(string message, bool encode = true)
        {
            // Same pass-through as ErrorNotification, but for success messages.
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Преобразует ID скидки в даты скидки
        /// </summary>
        /// <param name="stickerRecord"></param>
        private void ConvertDiscountIdToDiscountDate(StickerRecord stickerRecord)
        {
            // A DiscountId of zero or less means no linked discount, and the posted dates stay as
            // they are. For example, a DiscountId of 7 whose discount has a StartDateUtc and a
            // null EndDateUtc makes the sticker's DatenEndUtc null as well, because both values
            // are copied as they stand.
            if (stickerRecord.DiscountId > 0)
            {
                var discount = _discountService.GetDiscountById(stickerRecord.DiscountId);
                // If the discount id points to no discount, the sticker keeps its posted dates
                // rather than failing.
                if (discount != null)
                {
                    stickerRecord.DatenStartUtc = discount.StartDateUtc;
                    stickerRecord.DatenEndUtc = discount.EndDateUtc;
                }
            }
        }

        /// <summary>
        /// Сохранение локализованных значений
        /// </summary>
        /// <param name="stickerRecord"></param>
        /// <param name="model"></param>
        private void SaveLocalized(StickerRecord stickerRecord, StickerRecordModel model)
        {
            // One pass per entry in model.Locales, each saving six properties for that entry's
            // LanguageId. The entity must already be stored, which is why Create calls this only
            // after InsertStickerRecord. An empty Locales collection saves nothing.
            foreach (var localized in model.Locales)
            {
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.Name, localized.Name, localized.LanguageId);
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.Description, localized.Description, localized.LanguageId);
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.MetaKeywords, localized.MetaKeywords, localized.LanguageId);
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.MetaDescription, localized.MetaDescription, localized.LanguageId);
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.MetaTitle, localized.MetaTitle, localized.LanguageId);
                _localizedEntityService.SaveLocalizedValue(stickerRecord, x => x.TextMessage, localized.TextMessage, localized.LanguageId);
            }
        }

        /// <summary>
        /// Сохранение привязки к ролям покупателей (ACL)
        /// </summary>
        /// <param name="stickerRecord"></param>
        /// <param name="model"></param>
        private void SaveSlaveys(StickerRecord stickerRecord, StickerRecordModel model)
        {
            // SubjectToAcl becomes true only when at least one role is selected. The flag is set
            // on the entity here and persisted by the caller's later UpdateStickerRecord.
            stickerRecord.SubjectToAcl = model.SelectedCustomerRoleIds.Any();
            var existingAclRecords = _aclService.GetAclRecords(stickerRecord);
            // showHidden is true, so the sync loop covers every role, not only the visible ones.
            var allCustomerRoles = _customerService.GetAllCustomerRoles(true);

            // Brings the stored ACL rows in line with the selection, role by role. For example,
            // with rows for roles 1 and 3 and a selection of {1, 2}: role 1 is left alone, role 2
            // gets a row inserted and role 3's row is deleted.
            foreach (var customerRole in allCustomerRoles)
            {
                if (model.SelectedCustomerRoleIds.Contains(customerRole.Id))
                {
                    //Добавляем запись, если запись ещё не существует
                    if (existingAclRecords.Count(acl => acl.CustomerRoleId == customerRole.Id) == 0)
                        _aclService.InsertAclRecord(stickerRecord, customerRole.Id);
                }
                else
                {
                    //Удаляем запись, если роль не выбрана
                    var aclRecordToDelete = existingAclRecords.FirstOrDefault(acl => acl.CustomerRoleId == customerRole.Id);
                    // A role that is not selected and has no row needs no change.
                    if (aclRecordToDelete == null)
                        continue;
                    _aclService.DeleteAclRecord(aclRecordToDelete);
                }
            }
        }

        /// <summary>
        /// Сохранение привязки к магазину
        /// </summary>
        /// <param name="stickerRecord"></param>
        /// <param name="model"></param>
        private void SaveStoreMappings(StickerRecord stickerRecord, StickerRecordModel model)
        {
            // LimitedToStores becomes true only when at least one store is selected; like
            // SubjectToAcl, it is persisted by the caller's next update.
            stickerRecord.LimitedToStores = model.SelectedStoreIds.Any();
            var existingStoreMappings = _storeMappingService.GetStoreMappings(stickerRecord);
            var allStores = _storeService.GetAllStores(true);
            // Same insert-or-delete sync as SaveSlaveys, per store. With mappings for stores 1 and
            // 2 and no store selected, both mappings are deleted and LimitedToStores is false.
            foreach (var store in allStores)
            {
                if (model.SelectedStoreIds.Contains(store.Id))
                {
                    //Добавляем запись, если запись ещё не существует
                    if (existingStoreMappings.Count(sm => sm.StoreId == store.Id) == 0)
                        _storeMappingService.InsertStoreMapping(stickerRecord, store.Id);
                }
                else
                {
                    //Удаляем запись, если магазин не выбран
                    var storeMappingToDelete = existingStoreMappings.FirstOrDefault(sm => sm.StoreId == store.Id);
                    if (storeMappingToDelete == null)
                        continue;
                    _storeMappingService.DeleteStoreMapping(storeMappingToDelete);
                }
            }
        }

        /// <summary>
        /// Полный путь к файлу галереи; null, если путь выходит за пределы папки галереи
        /// </summary>
        /// <param name="fileProvider"></param>
        /// <param name="pictureFileName"></param>
        private string GetPictureGaleryFilePath(INopFileProvider fileProvider, string pictureFileName)
        {
            // The gallery folder is mapped to a physical path and normalised. A trailing separator
            // is added so that the prefix test below matches only this folder: without it, a
            // sibling folder whose name starts with the same letters would also pass StartsWith.
            var galeryPath = Path.GetFullPath(fileProvider.MapPath(_stickerModelFactory.GetPictureGalery()));
            if (!galeryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                galeryPath += Path.DirectorySeparatorChar;

            // The file name is appended to the gallery path and then resolved, so any ".."
            // segments are collapsed first. A name such as "../other.png" resolves outside the
            // gallery folder and yields null. The prefix comparison ignores case.
            var filePath = Path.GetFullPath(fileProvider.MapPath(_stickerModelFactory.GetPictureGalery() + pictureFileName));
            return filePath.StartsWith(galeryPath, StringComparison.OrdinalIgnoreCase) ? filePath : null;
        }

        /// <summary>
        /// Builds a virtual path to a view inside the plugin folder: "~/Plugins/" +
        /// PluginSystemName + "/" + viewname + ".cshtml".
        /// </summary>
        private string GetViewPath(string viewname)
        {
            return "~/Plugins/" + MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.PluginSystemName + "/" + viewname + ".cshtml";
        }

        /// <summary>
        /// IsExpired is checked first, so an expired instance shows only that message even if it is
        /// also not registered. The check never blocks the action; it only queues an error
        /// notification. It is called by the GET List, Create and Edit actions.
        /// </summary>
        private void CheckLicense()
        {
            if (_vsn.IsExpired)
            {
                this.ErrorNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminExpiredQ), true);
            }
            else if (_vsn.IsRegisted == false)
            {
                this.ErrorNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminOveriteQ), true);
            }
        }

        #endregion
        #region Sticker

        /// <summary>
        /// Index has no permission check of its own; the check happens in List after the redirect.
        /// </summary>
        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        public IActionResult List()
        {
            // A failed permission check returns the full access-denied page, because this action
            // renders a page.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Only an empty search model is prepared here; the grid rows are fetched afterwards by
            // the POST List action.
            var model = _stickerModelFactory.PrepareStickerSearchModel(new StickerSearchModel());
            CheckLicense();
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsListQ), model);
        }

        [HttpPost]
        public IActionResult List(StickerSearchModel searchModel)
        {
            // A grid request gets the DataTables-shaped access-denied JSON instead of a page.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            var stickerModel = _stickerModelFactory.PrepareStickerListModel(searchModel);
            return Json(stickerModel);
        }

        public IActionResult Create()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // A fresh model with no entity and the flag set to false; the redisplay paths pass
            // true for the same argument.
            var model = _stickerModelFactory.PrepareStickerRecordModel(new StickerRecordModel(), null, false);
            CheckLicense();
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsCreateQ), model);
        }

        /// <summary>
        /// ParameterBasedOnFormName sets continueEditing to true when the form was posted with the
        /// "save-continue" button, which decides between going back to List and going on to Edit.
        /// </summary>
        [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Create(StickerRecordModel model, bool continueEditing)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            if (ModelState.IsValid)
            {
                // The count stays at 0 and is never queried when _vsn reports IsRegisted.
                int _count = 0;
                if (!_vsn.IsRegisted)
                {
                    // The number of sticker records returned by this call is what the cap on the
                    // next line compares against.
                    _count = _stickerService.GetAllStickerRecords(0, 0, 0, 0, 0, int.MaxValue - 1, true).Count();
                }
                // A registered instance always passes. An unregistered one passes only while fewer
                // than five records exist: with 4 existing the fifth is created, with 5 existing
                // the else branch adds an error and the form is shown again.
                if (_vsn.IsRegisted || _count < 5)
                {
                    //Задать размер шрифта по умолчанию
                    var stickerRecord = model.ToEntity<StickerRecord>();
                    // A size of zero or less, including an omitted value, is replaced with 18 here
                    // on create.
                    if (stickerRecord.FontSize <= 0)
                    {
                        stickerRecord.FontSize = 18;
                    }
                    //Преобразование даты
                    ConvertDiscountIdToDiscountDate(stickerRecord);

                    // Inserting first gives the record the Id that the store mappings, ACL rows
                    // and localized values below are keyed to.
                    _stickerService.InsertStickerRecord(stickerRecord);
                    SaveStoreMappings(stickerRecord, model);
                    SaveSlaveys(stickerRecord, model);
                    SaveLocalized(stickerRecord, model);

                    //Размеры изображения
                    if (stickerRecord.PictureId > 0)
                        stickerRecord.UpdatePictureSizes();

                    // This second write is required: SaveStoreMappings and SaveSlaveys set
                    // LimitedToStores and SubjectToAcl on the entity after the insert, and without
                    // this update those flags would not be stored.
                    _stickerService.UpdateStickerRecord(stickerRecord);

                    // The activity log message is a localized format string filled with the new
                    // record's Id, and the record itself is attached as the entity.
                    _customerActivityService.InsertActivity(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.StandardEventCreate, 
                        string.Format(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ActivityLogCreateQ), stickerRecord.Id), stickerRecord);

                    SuccessNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminDetailsQ));

                    if (!continueEditing)
                        return RedirectToAction("List");

                    return RedirectToAction("Edit", new { id = stickerRecord.Id });
                }
                else
                {
                    // An empty key attaches the error to the model as a whole rather than to a
                    // field, in addition to the error notification.
                    ModelState.AddModelError(string.Empty, MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminQ);
                    ErrorNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminErrorQ));
                }
            }

            //Если мы дошли до этого места, значит что-то пошло не так
            //Повторно выводим форму
            model = _stickerModelFactory.PrepareStickerRecordModel(model, null, true);
            // Reached on invalid model state or when the cap refused the insert. The posted model
            // is prepared again with the flag set to true and the create view is shown with its
            // errors.
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsCreateQ), model);
        }

        public IActionResult Edit(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerRecord = _stickerService.GetStickerRecordById(id);
            // A record flagged Deleted is treated as missing and sends the user back to the list.
            if (stickerRecord == null || stickerRecord.Deleted)
                return RedirectToAction("List");

            // Here the model argument is null and the entity is passed, so the factory builds the
            // model from the stored record.
            var model = _stickerModelFactory.PrepareStickerRecordModel(null, stickerRecord, false);
            CheckLicense();
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsEditQ), model);
        }

        [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
        public IActionResult Edit(StickerRecordModel model, bool continueEditing)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // The record is loaded before validation, so a missing or deleted record redirects
            // even when the posted form is invalid.
            var stickerRecord = _stickerService.GetStickerRecordById(model.Id);

            if (stickerRecord == null || stickerRecord.Deleted)
                return RedirectToAction("List");

            if (ModelState.IsValid)
            {
                // Captured before mapping overwrites PictureId; it is used below to detect a
                // changed picture and to delete the old one.
                var existingPictureId = stickerRecord.PictureId;

                // Maps the posted values onto the loaded entity rather than creating a new one.
                stickerRecord = model.ToEntity(stickerRecord);

                //Задать размер шрифта по умолчанию
                if (stickerRecord.FontSize <= 0)
                {
                    // On edit a size of zero or less is replaced with 12.
                    stickerRecord.FontSize = 12;
                }

                //Преобразование даты
                ConvertDiscountIdToDiscountDate(stickerRecord);
                // First write: saves the mapped fields and discount dates before the mapping and
                // localization helpers run.
                _stickerService.UpdateStickerRecord(stickerRecord);

                SaveStoreMappings(stickerRecord, model);
                SaveSlaveys(stickerRecord, model);
                SaveLocalized(stickerRecord, model);
                //IMG
                if (existingPictureId != stickerRecord.PictureId)
                {
                    // Runs only when the picture changed. Changing picture 10 to 15 updates the
                    // sizes and deletes picture 10; clearing 10 to 0 also runs this and deletes
                    // picture 10.
                    stickerRecord.UpdatePictureSizes();
                    //Удаляем старое изображение
                    if (existingPictureId > 0)
                    {
                        // The old picture is deleted only if it still exists.
                        var previousPicture = _pictureService.GetPictureById(existingPictureId);
                        if (previousPicture != null)
                            _pictureService.DeletePicture(previousPicture);
                    }
                }

                // Second write: saves the LimitedToStores and SubjectToAcl flags set by the
                // helpers and any picture-size changes.
                _stickerService.UpdateStickerRecord(stickerRecord);

                _customerActivityService.InsertActivity(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.StandardEventEdit, 
                    string.Format(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ActivityLogEditQ), stickerRecord.Id), stickerRecord);

                SuccessNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminEditQ));

                if (!continueEditing)
                    return RedirectToAction("List");

                return RedirectToAction("Edit", new { id = stickerRecord.Id });
            }

            //Если мы дошли до этого места, значит что-то пошло не так
            //Повторно выводим форму
            model = _stickerModelFactory.PrepareStickerRecordModel(model, stickerRecord, true);
            // Invalid form: the entity is passed with the posted model so the factory can fill in
            // what the form did not post, and the edit view is shown again.
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsEditQ), model);
        }

        /// <summary>
        /// ActionName pins the route name to "Delete"; only POST requests reach it.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public IActionResult Delete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerRecord = _stickerService.GetStickerRecordById(id);
            if (stickerRecord != null)
            {

                // The sticker's picture is deleted before the record itself, while its PictureId
                // is still readable.
                if (stickerRecord.PictureId != 0)
                {
                    var previousPicture = _pictureService.GetPictureById(stickerRecord.PictureId);
                    if (previousPicture != null)
                        _pictureService.DeletePicture(previousPicture);
                }

                // Other actions in this controller treat a record with Deleted set as missing.
                _stickerService.DeleteStickerRecord(stickerRecord);

                _customerActivityService.InsertActivity(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.StandardEventDelete, 
                    string.Format(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ActivityLogDeleteQ), stickerRecord.Id), stickerRecord);
            }
            else
            {
                // An unknown id returns to the list without a success notice.
                return RedirectToAction("List");
            }

            SuccessNotification(_localizationService.GetResource(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminDeleteQ));
            return RedirectToAction("List");
        }
        #endregion

        #region Products
        [HttpPost]
        public IActionResult ProductList(DataSourceRequest tempSearchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            // Converts page-based paging to an offset. For example, Page 3 with PageSize 10 gives
            // Start 20 and Length 10, for the sticker given by StickerId.
            var searchModel = new StickerProductSearchModel
            {
                Length = tempSearchModel.PageSize,
                Start = (tempSearchModel.Page - 1) * tempSearchModel.PageSize,
                StickerId = tempSearchModel.StickerId
            };

            var stickerapplyprod = _stickerModelFactory.PrepareStickerProductListModel(searchModel);
            return Json(stickerapplyprod);
        }

        /// <summary>
        /// Deletes one sticker-to-product mapping by its own Id, not by product id.
        /// </summary>
        public IActionResult ProductDelete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //try to get a  mapping with the specified id
            var stickerProduct = _stickerService.GetStickerProductById(id);
            // An unknown mapping id throws instead of returning an error result.
            if (stickerProduct == null)
                throw new ArgumentException("Нет привязки товара с таким идентификатором");

            _stickerService.DeleteStickerProduct(stickerProduct);

            return new NullJsonResult();
        }

        public IActionResult ProductAddPopup(int stickerId)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //prepare model
            var model = _categoryModelFactory.PrepareAddProductToCategorySearchModel(new AddProductToCategorySearchModel());
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsAddProductToStickerQ), model);
        }

        [HttpPost]
        public IActionResult ProductAddPopupList(AddProductToCategorySearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            // The picker's list comes from the same category factory as the page above.
            var model = _categoryModelFactory.PrepareAddProductToCategoryListModel(searchModel);
            return Json(model);
        }

        /// <summary>
        /// FormValueRequired("save") lets only posts that carry the "save" button reach this
        /// overload.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult ProductAddPopup(AddProductToCategoryModel model, int stickerId)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // With no selection nothing is inserted, but the popup is still told to refresh.
            if (model.SelectedProductIds != null)
            {
                foreach (var id in model.SelectedProductIds)
                {
                    var product = _productService.GetProductById(id);
                    // Ids with no matching product are skipped without an error.
                    if (product == null)
                        //Такого товара нет   
                        continue;

                    //Запрет повтороных привязок товаров
                    var existingStickerProductMappings = _stickerService.GetStickerProductsByStickerId(stickerId, 0, int.MaxValue);
                    var unsafeCount = existingStickerProductMappings.Count();
                    // Skips a product already mapped to this sticker, or any product once an
                    // unregistered instance has more than five mappings. Example: with 5 existing,
                    // one more is inserted; at the next product the count is 6, so the rest are
                    // skipped.
                    if (existingStickerProductMappings.FindStickerProduct(id, stickerId) != null ||
                        (_vsn.IsRegisted == false && unsafeCount > 5))
                        continue;

                    _stickerService.InsertStickerProduct(
                           new StickerProduct
                           {
                               StickerId = stickerId,
                               ProductId = id
                           });
                }
            }

            // Tells the popup view to refresh its parent page.
            ViewBag.RefreshPage = true;

            // An empty search model is rendered with the refresh flag.
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsAddProductToStickerQ), new AddProductToCategorySearchModel());
        }

        #endregion

        #region Categories

        /// <summary>
        /// Grid data for the categories linked to a sticker.
        /// </summary>
        [HttpPost]
        public IActionResult CategoryList(StickerCategorySearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            var model = _stickerModelFactory.PrepareStickerCategoryListModel(searchModel);
            return Json(model);
        }

        [HttpPost]
        public IActionResult CategoryDelete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerCategory = _stickerService.GetStickerCategoryById(id);
            // An unknown mapping id throws instead of returning an error result.
            if (stickerCategory == null)
                throw new ArgumentException("Нет предварительного присвоения с таким идентификатором");


            _stickerService.DeleteStickerCategory(stickerCategory);

            return new NullJsonResult();
        }

        /// <summary>
        /// Changes the category of an existing mapping, taking care not to create a duplicate.
        /// Example: mapping Id 4 moves from category 9 to 12. If no mapping for 12 exists, Id 4 is
        /// updated. If mapping Id 6 already holds 12, Id 4 is deleted instead. If the mapping found
        /// is Id 4 itself, nothing changes.
        /// </summary>
        [HttpPost]
        public IActionResult CategoryUpdate(StickerCategoryModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerCategory = _stickerService.GetStickerCategoryById(model.Id);
            if (stickerCategory == null)
                throw new ArgumentException("Нет предварительного присвоения с таким идентификатором");

            var stickerId = model.StickerId;
            var categoryId = model.CategoryId;

            // The duplicate search uses the sticker and category posted in the model.
            var existingStickerCategoryMappings = _stickerService.GetStickerCategoriesByStickerId(stickerId, true);
            var x = existingStickerCategoryMappings.FindStickerCategory(categoryId, model.StickerId);
            if (x == null)
            {
                stickerCategory.CategoryId = model.CategoryId;
                _stickerService.UpdateStickerCategory(stickerCategory);

            }
            else if (model.Id != x.Id)
            {
                _stickerService.DeleteStickerCategory(stickerCategory);
            }

            return new NullJsonResult();
        }

        /// <summary>
        /// Adds a category mapping only if this sticker has none for that category; a duplicate is
        /// ignored without error, and both cases return NullJsonResult.
        /// </summary>
        [HttpPost]
        public IActionResult CategoryInsert(StickerCategoryModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerId = model.StickerId;
            var categoryId = model.CategoryId;
            var existingStickerCategoryMappings = _stickerService.GetStickerCategoriesByStickerId(stickerId, true);
            if (existingStickerCategoryMappings.FindStickerCategory(categoryId, model.StickerId) == null)
            {
                var stickerCategory = new StickerCategory
                {
                    StickerId = stickerId,
                    CategoryId = categoryId
                };
                _stickerService.InsertStickerCategory(stickerCategory);
            }


            return new NullJsonResult();
        }

        #endregion

        #region Manufacturers

        /// <summary>
        /// Grid data for the manufacturers linked to a sticker.
        /// </summary>
        [HttpPost]
        public IActionResult ManufacturerList(StickerManufacturerSearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            var model = _stickerModelFactory.PrepareStickerManufacturerListModel(searchModel);
            return Json(model);
        }

        [HttpPost]
        public IActionResult ManufacturerDelete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerManufacturer = _stickerService.GetStickerManufacturerById(id);
            // An unknown mapping id throws, as in CategoryDelete.
            if (stickerManufacturer == null)
                throw new ArgumentException("Нет подписки на производителя с таким идентификатором");


            _stickerService.DeleteStickerManufacturer(stickerManufacturer);

            return new NullJsonResult();
        }

        [HttpPost]
        public IActionResult ManufacturerUpdate(StickerManufacturerModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerManufacturer = _stickerService.GetStickerManufacturerById(model.Id);
            if (stickerManufacturer == null)
                throw new ArgumentException("Нет подписки на производителя с таким идентификатором");

            // Unlike CategoryUpdate, the new ManufacturerId is written and saved here before the
            // duplicate search below runs.
            stickerManufacturer.ManufacturerId = model.ManufacturerId;
            _stickerService.UpdateStickerManufacturer(stickerManufacturer);

            var stickerId = model.StickerId;
            var manufacturerId = model.ManufacturerId;

            var existingStickerManufacturerMappings = _stickerService.GetStickerManufacturersByStickerId(stickerId, true);
            var x = existingStickerManufacturerMappings.FindStickerManufacturer(manufacturerId, model.StickerId);
            // Same outcomes as in CategoryUpdate: no match updates the row, a match on another row
            // deletes this one, and a match on this row changes nothing.
            if (x == null)
            {
                stickerManufacturer.ManufacturerId = model.ManufacturerId;
                _stickerService.UpdateStickerManufacturer(stickerManufacturer);
            }
            else if (model.Id != x.Id)
            {
                _stickerService.DeleteStickerManufacturer(stickerManufacturer);
            }

            return new NullJsonResult();
        }

        /// <summary>
        /// Adds a manufacturer mapping only when none exists for this sticker and manufacturer; a
        /// duplicate is ignored.
        /// </summary>
        [HttpPost]
        public IActionResult ManufacturerInsert(StickerManufacturerModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerId = model.StickerId;
            var manufacturerId = model.ManufacturerId;
            var existingStickerManufacturerMappings = _stickerService.GetStickerManufacturersByStickerId(stickerId, true);
            if (existingStickerManufacturerMappings.FindStickerManufacturer(manufacturerId, model.StickerId) == null)
            {
                var stickerManufacturer = new StickerManufacturer
                {
                    StickerId = stickerId,
                    ManufacturerId = manufacturerId
                };
                _stickerService.InsertStickerManufacturer(stickerManufacturer);
            }


            return new NullJsonResult();
        }

        #endregion

        #region Stickers conditions

        /// <summary>
        /// Grid data for the display conditions of a sticker.
        /// </summary>
        [HttpPost]
        public IActionResult StickerConditionList(StickerConditionSearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            var model = _stickerModelFactory.PrepareStickerConditionListModel(searchModel);
            return Json(model);
        }

        [HttpPost]
        public IActionResult StickerConditionDelete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerCondition = _stickerService.GetStickerConditionById(id);
            // Unlike the category and manufacturer deletes, an unknown id is ignored and still
            // returns NullJsonResult.
            if (stickerCondition != null)
            {
                _stickerService.DeleteStickerCondition(stickerCondition);
            }

            return new NullJsonResult();
        }

        /// <summary>
        /// Opens the condition editor for a new or existing condition of the given sticker; the
        /// group starts as ProductConditionsCGroup.
        /// </summary>
        public IActionResult ConditionEditPopup(int stickerConditionId, int stickerId)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //Проверяем существует ли стикер, к которому привязано условие
            var stickerRecord = _stickerService.GetStickerRecordById(stickerId);
            if (stickerRecord == null)
                return RedirectToAction("List");

            //Предварительная модель
            var model = new StickerConditionPopUpModel()
            {
                Id = stickerConditionId,
                StickerId = stickerId,
                ConditionGroupId = (int)ConditionGroup.ProductConditionsCGroup,
            };
            // The condition found here, or null, is handed to the factory as it stands.
            var stickerCondition = _stickerService.GetStickerConditionById(stickerConditionId);

            model = _stickerModelFactory.PrepareStickerConditionPopUpModel(model, stickerCondition);
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsConditionEditPopupQ), model);
        }

        /// <summary>
        /// ParameterBasedOnFormName sets cancelEditing when the "cancel" button posted the form.
        /// All values are read from the raw form by the keys held in LibGlobalData.
        /// </summary>
        [HttpPost, ParameterBasedOnFormName("cancel", "cancelEditing")]
        public IActionResult ConditionEditPopup(string btnId, string formId, bool cancelEditing, IFormCollection form)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerId = 0;
            // TryParse leaves 0 when the key is missing or not a number. A condition id of 0
            // therefore leads to the insert path below.
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultStickerQ], out stickerId);

            //Предварительная модель
            int stickerConditionId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionQ], out stickerConditionId);
            var model = new StickerConditionPopUpModel()
            {
                Id = stickerConditionId,
                StickerId = stickerId,
                ConditionGroupId = (int)ConditionGroup.ProductConditionsCGroup,
            };

            int conditionGroupId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionGroupQ], out conditionGroupId);


            int conditionTypeId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionTypeQ], out conditionTypeId);
            int conditionPropertyId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionPropertyQ], out conditionPropertyId);
            int conditionOperatorId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionOperatorQ], out conditionOperatorId);
            int conditionValueId = 0;
            int.TryParse(form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionValueIdQ], out conditionValueId);
            // A missing key gives null; repeated values are joined with commas by the StringValues
            // conversion.
            var conditionValue = (string)form[MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionValueQ];
            // Checked here as well so that the format string is not built when debug output is
            // off.
            if (_showDebugInfo)
            {
                WriteDebugRecord(string.Format("conditionId:{0} stickerId:{1} conditionGroup:{2} conditionType:{3} conditionProperty:{4} conditionOperator:{5} conditionValue:{6} conditionValueId:{7}", stickerConditionId, stickerId, conditionGroupId, conditionTypeId, conditionPropertyId, conditionOperatorId, conditionValue, conditionValueId));
            }
            //Отмена
            if (cancelEditing)
            {
                //Сброс ID при выходе без сохраннения данных
                //В этом случае страница будет перезагружена
                stickerId = 0;
            }

            //Проверим существует ли стикер к которому присоединяем условие
            var sticker = _stickerService.GetStickerRecordById(stickerId);
            // Closing branch for a cancel or an unknown sticker: nothing is saved, and the posted
            // button and form ids are handed back to the view with the refresh flag.
            if (sticker == null)
            {
                //Стикер не найден или отмена - закрываем окно
                ViewBag.RefreshPage = true;
                ViewBag.ButtonId = btnId;
                ViewBag.FormId = formId;
                return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsConditionEditPopupQ), model);
            }

            //Редактируем или создаем новое условие
            var existStickerCondition = _stickerService.GetStickerConditionById(stickerConditionId);

            model.ConditionGroupId = conditionGroupId;
            model.ConditionTypeId = conditionTypeId;
            model.ConditionPropertyId = conditionPropertyId;
            model.ConditionOperatorId = conditionOperatorId;
            model.ConditionValue = conditionValue;
            model.ConditionValueId = conditionValueId;

            //Проверяем заполнено ли все что нужно
            if (model.ConditionGroupId == 0)
                ModelState.AddModelError(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionGroupQ, MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminEmpty);

            if (model.ConditionTypeId == 0)
                ModelState.AddModelError(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionTypeQ, MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminUnknow);

            if (model.ConditionPropertyId == 0)
                ModelState.AddModelError(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.FormVaultConditionPropertyQ, MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.AdminNotSet);

            if (ModelState.IsValid)
            {
                //Нет ошибок
                if (existStickerCondition != null)
                {
                    // Updating keeps the condition's original StickerId; only the six condition
                    // fields are overwritten.
                    existStickerCondition.ConditionGroupId = model.ConditionGroupId;
                    existStickerCondition.ConditionTypeId = model.ConditionTypeId;
                    existStickerCondition.ConditionPropertyId = model.ConditionPropertyId;
                    existStickerCondition.ConditionOperatorId = model.ConditionOperatorId;
                    existStickerCondition.ConditionValue = model.ConditionValue;
                    existStickerCondition.ConditionValueId = model.ConditionValueId;

                    _stickerService.UpdateStickerCondition(existStickerCondition);
                }
                else
                {
                    // A new condition takes its StickerId from the form, which was confirmed above
                    // to belong to an existing sticker.
                    existStickerCondition = new StickerCondition();
                    existStickerCondition.StickerId = model.StickerId;
                    existStickerCondition.ConditionGroupId = model.ConditionGroupId;
                    existStickerCondition.ConditionTypeId = model.ConditionTypeId;
                    existStickerCondition.ConditionPropertyId = model.ConditionPropertyId;
                    existStickerCondition.ConditionOperatorId = model.ConditionOperatorId;
                    existStickerCondition.ConditionValue = model.ConditionValue;
                    existStickerCondition.ConditionValueId = model.ConditionValueId;

                    _stickerService.InsertStickerCondition(existStickerCondition);
                }

                //Сохранено - закрываем окно и обновляем страницу
                ViewBag.RefreshPage = true;
                ViewBag.ButtonId = btnId;
                ViewBag.FormId = formId;
                return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsConditionEditPopupQ), model);

            }
            else
            {
                // On validation errors the popup stays open: the model goes through the factory
                // again, with the found condition or null, and is rendered with its errors.
                model = _stickerModelFactory.PrepareStickerConditionPopUpModel(model, existStickerCondition);
                return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsConditionEditPopupQ), model);
            }
        }

        [HttpPost]
        public IActionResult GetConditionProperties(int conditionTypeId)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Returns id and name pairs for the property drop-down. Product type gives one entry
            // per ConditionProductAdjustment value with its localized name, ProductSpecification
            // gives every specification attribute, and any other type id gives an empty list.
            var model = new List<JueryAnswer>();

            if (conditionTypeId == (int)ConditionTypeAdjustment.Product)
            {
                foreach (var x in Enum.GetValues(typeof(ConditionProductAdjustment)))
                {
                    model.Add(new JueryAnswer() { id = (int)x, name = _localizationService.GetLocalizedEnum((ConditionProductAdjustment)x) });
                }
            }

            if (conditionTypeId == (int)ConditionTypeAdjustment.ProductSpecification)
            {
                //Атрибут
                var speattr = _specificationAttributeService.GetSpecificationAttributes(0, int.MaxValue);
                foreach (var x in speattr)
                {
                    model.Add(new JueryAnswer() { id = x.Id, name = x.Name });
                }
            }

            return Json(model);
        }

        [HttpPost]
        public IActionResult GetConditionOperators(int conditionTypeId = 0, int conditionPropertyId = 0)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // A throwaway model with Id 0 and no entity, built only so the factory can work out
            // the operators for this type and property.
            var model = new StickerConditionPopUpModel()
            {
                Id = 0,
                StickerId = 0,
                ConditionGroupId = (int)ConditionGroup.ProductConditionsCGroup,
                ConditionTypeId = conditionTypeId,
                ConditionPropertyId = conditionPropertyId,
            };
            model = _stickerModelFactory.PrepareStickerConditionPopUpModel(model, null);
            // The same model is rendered to HTML with the condition-edit partial view, so the
            // client gets both the markup and the operator list.
            var returnHtml = this.RenderPartialViewToString(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsConditionEditQ), model);

            var answers = new List<JueryAnswer>();
            foreach (var x in model.AvailableConditionOperators)
            {
                // Each operator Value must be an integer string; int.Parse throws FormatException
                // otherwise.
                answers.Add(new JueryAnswer { id = int.Parse(x.Value), name = x.Text });
            }

            return Json(new { answers, dataHtml = returnHtml });
        }

        #endregion
        #region GaleryPicture

        public IActionResult PictureGaleryPopup(int stickerId)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var stickerRecord = _stickerService.GetStickerRecordById(stickerId);
            StickerRecordModel stickerRecordModel;
            // A found, non-deleted sticker is mapped to its model for the gallery popup. Otherwise
            // an empty model carrying the requested Id is rendered with the refresh flag.
            if (stickerRecord != null && !stickerRecord.Deleted)
                stickerRecordModel = stickerRecord.ToModel<StickerRecordModel>();
            else
            {
                stickerRecordModel = new StickerRecordModel();
                stickerRecordModel.Id = stickerId;
                //Стикер не найден
                //Закрываем панель
                ViewBag.RefreshPage = true;
            }

            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsGalerypopupQ), stickerRecordModel);
        }

        [HttpPost]
        public IActionResult PictureGaleryList(PictureGaleryFileSearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            // The gallery file list is built entirely by the model factory.
            var model = _stickerModelFactory.PreparePictureGaleryFileListModel(searchModel);
            return Json(model);
        }

        public IActionResult PictureGaleryDelete(string pictureFileName)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // An empty or whitespace name deletes nothing.
            if (string.IsNullOrWhiteSpace(pictureFileName))
                return new NullJsonResult();

            // The file provider is resolved from the engine container rather than injected.
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            // Null when the name resolves outside the gallery folder, in which case no file is
            // touched.
            var filePath = GetPictureGaleryFilePath(fileProvider, pictureFileName);

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // Any exception from the file system is caught, so the response is the same
                // NullJsonResult whether or not the file was removed.
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                }
                catch
                {

                }
            }

            return new NullJsonResult();
        }

        public IActionResult AddPictureFromGalery(int stickerId, string pictureFileName)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //Проверяем, указано ли имя файла изображения
            if (string.IsNullOrWhiteSpace(pictureFileName))
                return RedirectToAction("PictureGaleryPopup", new { stickerId = stickerId });

            //Проверяем существует ли стикер
            var stickerrecord= _stickerService.GetStickerRecordById(stickerId);
            StickerRecordModel model;
            // A missing or deleted sticker closes the popup without reading any file.
            if (stickerrecord == null || stickerrecord.Deleted)
            {
                model = new StickerRecordModel();
                //Стикер не найден, закрываем панель
                ViewBag.RefreshPage = true;
                return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsGalerypopupQ), model);
            }

            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            string newFilePath = GetPictureGaleryFilePath(fileProvider, pictureFileName);
            // A name that resolves outside the gallery folder reopens the popup without importing
            // anything.
            if (string.IsNullOrWhiteSpace(newFilePath))
                return RedirectToAction("PictureGaleryPopup", new { stickerId = stickerId });

            try
            {
                // Captured before PictureId is reassigned so that the old picture can be deleted
                // afterwards.
                int existingPictureId = stickerrecord.PictureId;

                // The file's bytes are stored as a new picture with the MimeTypes.ImagePng type
                // and a SEO name built from the file name; alt and title are left null.
                var picture = _pictureService.InsertPicture(System.IO.File.ReadAllBytes(newFilePath),
                    MimeTypes.ImagePng, _pictureService.GetPictureSeName(pictureFileName), altAttribute: null,
                    titleAttribute: null, isNew: true, validateBinary: true);

                if (picture != null)
                {
                    stickerrecord.PictureId = picture.Id;
                    //Размеры изображений
                    if (existingPictureId != stickerrecord.PictureId)
                    {
                        stickerrecord.UpdatePictureSizes();

                        //Удаляем старое изображение
                        if (existingPictureId > 0)
                        {
                            var previousPicture = _pictureService.GetPictureById(existingPictureId);
                            if (previousPicture != null)
                                _pictureService.DeletePicture(previousPicture);
                        }
                    }

                    // Saves the new PictureId and sizes on the sticker.
                    _stickerService.UpdateStickerRecord(stickerrecord);
                }
            }
            catch (Exception exc)
            {
                //Загрузка не удалась
                _logger.Error(string.Format("Не удалось загрузить фото с именем\"{0}\": ", pictureFileName), exc);
            }

            //Обновляем страницу, закрываем панель
            model = new StickerRecordModel();
            // Success and failure end the same way: an empty model with the refresh flag.
            ViewBag.RefreshPage = true;

            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsGalerypopupQ), model);
        }

        #endregion

        #region Tableentities - AdminTabs

        /// <summary>
        /// Содержимое вкладки стикеров для сущности
        /// </summary>
        /// <param name="entitygroup"></param>
        /// <param name="entityid"></param>
        /// <returns></returns>
        public IActionResult AdminTabStripContent(string entitygroup = "", int entityid = 0)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // A missing group or a zero id renders nothing, so the host page's tab stays empty.
            if (string.IsNullOrWhiteSpace(entitygroup))
                return new EmptyResult();
            if (entityid == 0)
                return new EmptyResult();

            var tabcontentModel = new TabContentModel()
            {
                EntityGroup = entitygroup,
                EntityId = entityid
            };

            if (!string.IsNullOrWhiteSpace(tabcontentModel.EntityGroup))
            {
                // The form id is the lowercased entity group followed by the
                // PageDefaultSearchModeForm constant, which gives each entity group's tab its own
                // form id.
                tabcontentModel.FormId = tabcontentModel.EntityGroup.ToLower() + MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.PageDefaultSearchModeForm;
            }

            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsTabcontentQ), tabcontentModel);
        }

        /// <summary>
        /// Список стикеров для сущности
        /// </summary>
        /// <param name="searchModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IActionResult AdminTabStripContentList(TabContentModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            // Without both a group and an id, an empty JSON result is returned instead of a list.
            if (string.IsNullOrWhiteSpace(searchModel.EntityGroup) || searchModel.EntityId == 0)
                return new NullJsonResult();

            // The tab's group and id are passed to the same factory method the main list uses.
            var stickerModel = _stickerModelFactory.PrepareStickerListModel(searchModel);
            return Json(stickerModel);
        }

        #endregion

        #region Add popup

        public IActionResult StickerAddPopup(string entitygroup, int entityid)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //prepare model
            var model = new StickerRecordModel.AddStickerModel();
            model.EntityGroup = entitygroup;
            model.EntityId = entityid;

            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsManagestickerspopupQ), model);
        }

        [HttpPost]
        public IActionResult StickerAddPopupList(StickerSearchModel searchModel)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedDataTablesJson();

            //Список стикеров для отображения в popup
            var model = _stickerModelFactory.PrepareStickerListModel(searchModel);
            return Json(model);
        }

        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult StickerAddPopup(string btnId, string formId, StickerRecordModel.AddStickerModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var tabcontentstore = string.IsNullOrWhiteSpace(model.EntityGroup);
            // A missing group or id returns plain text showing the received values instead of a
            // view.
            if (tabcontentstore || model.EntityId == 0)
                return Content(string.Format("EntityGroup  - {0} , EntityId  -  {1}", model.EntityGroup, model.EntityId));

            //Tabs
            int productId = 0;
            int categoryId = 0;
            int manufacturerId = 0;
            // The group is matched against each of the three group constants, ignoring case. For
            // example, a group equal to EntityGroupCategoriesQ with EntityId 42 sets only
            // categoryId to 42.
            if (model.EntityGroup.Equals(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupProductsQ, StringComparison.InvariantCultureIgnoreCase))
            {
                productId = model.EntityId;
            }
            if (model.EntityGroup.Equals(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupCategoriesQ, StringComparison.InvariantCultureIgnoreCase))
            {
                categoryId = model.EntityId;
            }
            if (model.EntityGroup.Equals(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupManufacturersQ, StringComparison.InvariantCultureIgnoreCase))
            {
                manufacturerId = model.EntityId;
            }

            // A group that matches none of the constants leaves all three ids at 0 and returns
            // plain text.
            if (productId == 0 && categoryId == 0 && manufacturerId == 0)
            {
                return Content(string.Format("StickerEntityCategoriesId  - {0}, StickerEntityManufacturersId  -  {1}", productId, categoryId, manufacturerId));
            }

            //Привязываем выбранные стикеры
            if (model.SelectedStickerIds != null)
            {
                foreach (var id in model.SelectedStickerIds)
                {
                    var stickerRecord = _stickerService.GetStickerRecordById(id);
                    // Unknown sticker ids are skipped without an error.
                    if (stickerRecord != null)
                    {
                        if (productId > 0)
                        {
                            //try to get a Sticker product with the specified id
                            var existingStickerProductMappings = _stickerService.GetStickerProductsByStickerId(stickerRecord.Id, 0, int.MaxValue);
                            // Insert-if-absent keeps each sticker and product pair unique; the
                            // category and manufacturer branches below do the same.
                            if (existingStickerProductMappings.FindStickerProduct(productId, id) == null)
                            {
                                _stickerService.InsertStickerProduct(new StickerProduct
                                {
                                    StickerId = stickerRecord.Id,
                                    ProductId = productId
                                });
                            }
                        }
                        if (categoryId > 0)
                        {
                            //try to get a Sticker Category with the specified id
                            var existingStickerCategoryMappings = _stickerService.GetStickerCategoriesByStickerId(stickerRecord.Id, true);
                            if (existingStickerCategoryMappings.FindStickerCategory(categoryId, id) == null)
                            {
                                _stickerService.InsertStickerCategory(new StickerCategory
                                {
                                    StickerId = stickerRecord.Id,
                                    CategoryId = categoryId
                                });
                            }
                        }

                        if (manufacturerId > 0)
                        {
                            //try to get a Sticker Manufacturer with the specified id
                            var existingStickerManufacturerMappings = _stickerService.GetStickerManufacturersByStickerId(stickerRecord.Id, true);
                            if (existingStickerManufacturerMappings.FindStickerManufacturer(manufacturerId, id) == null)
                            {
                                _stickerService.InsertStickerManufacturer(new StickerManufacturer
                                {
                                    StickerId = stickerRecord.Id,
                                    ManufacturerId = manufacturerId
                                });
                            }
                        }
                    }
                }
            }

            //Close
            ViewBag.RefreshPage = true;
            // The popup view gets the refresh flag and the posted button id.
            ViewBag.ButtonId = btnId;

            //Передаем группу сущности для обновления вкладки
            if (productId > 0)
            {
                // Only the group that was linked is passed back, so the matching tab is the one
                // refreshed.
                ViewBag.EntityGroup = MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupProductsQ;
            }
            if (categoryId > 0)
            {
                ViewBag.EntityGroup = MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupCategoriesQ;
            }
            if (manufacturerId > 0)
            {
                ViewBag.EntityGroup = MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.EntityGroupManufacturersQ;
            }

            // The posted model is rendered again with the refresh flags.
            return View(GetViewPath(MelveVo.Plugin.Misc.Stickers.Core.LibGlobalData.ViewsManagestickerspopupQ), model);
        }
        #endregion

    }
}
