/*
 * Serves the admin configuration page of the stickers plugin. The GET action builds a settings
 * model from the stored StickersSettings, from whether the plugin's system name is in the active
 * widget list, and from the registration state. The POST action copies the posted values back,
 * saves them, refreshes the registration check, and adds or removes the plugin in the active
 * widget list. CreateSampleData picks up to four published products, homepage products first, then
 * inserts four demo stickers with bundled PNG pictures and links each one to a growing number of
 * those products. Two more actions clear or download the debug log file, and every public action
 * checks the ManageSettings permission first.
 */
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Extensions;
using MelveVo.Plugin.Misc.Stickers.Logger;
using MelveVo.Plugin.Misc.Stickers.Models.Admin;
using MelveVo.Plugin.Misc.Stickers.Services;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Cms;
using Nop.Services.Media;
using Nop.Core.Domain.Media;
using Nop.Core;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.Stickers.Controllers.Admin
{
    /// <summary>
    /// The admin area and AuthorizeAdmin attributes limit the controller to the admin side, and
    /// each action still checks ManageSettings on its own before doing any work.
    /// </summary>
    [Area(AreaNames.Admin)]
    [AuthorizeAdmin]
    public class StickersSettingsController : BasePluginController
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly IStickerService _stickerService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Its ActiveWidgetSystemNames list decides whether the plugin counts as enabled: the GET
        /// action reads it, and the POST action edits it and saves it.
        /// </summary>
        private readonly WidgetSettings _widgetSettings;
        /// <summary>
        /// The injected settings instance is read by the GET action, and the POST action changes
        /// and saves that same instance.
        /// </summary>
        private readonly StickersSettings _stickersSettings;
        /// <summary>
        /// Provides the registration state (IsExpired, IsRegisted, StoreUrl) that the page shows,
        /// and is refreshed after the settings are saved.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Built in the constructor instead of being injected; the log actions use it directly, so
        /// clearing and downloading do not depend on the debug flag.
        /// </summary>
        private readonly AllaVex _logger;

        /// <summary>
        /// A copy of showDebugInfo taken once at construction, so Log keeps the value the
        /// controller started with even if the setting changes during the request.
        /// </summary>
        private bool _debugging;

        #endregion Fields

        #region Ctor

        public StickersSettingsController(
            ISettingService settingService,
            IStickerService stickerService,
            IProductService productService,
            ICategoryService categoryService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            WidgetSettings widgetSettings,
            StickersSettings stickersSettings,
            TestDataPlugin testDataPlugin
            )
        {
            _settingService = settingService;
            _stickerService = stickerService;
            _productService = productService;
            _categoryService = categoryService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _widgetSettings = widgetSettings;
            _stickersSettings = stickersSettings;
            _testDataPlugin = testDataPlugin;

            // debugmode?
            _debugging = _stickersSettings.showDebugInfo;
            // The logger receives the same debug flag that gates Log.
            _logger = new AllaVex(_debugging);
        }

        #endregion

        #region Methods

        #region basic methods

        /// <summary>
        /// Messages are dropped unless debugging was on when the controller was built.
        /// </summary>
        private void Log(string message)
        {
            if (_debugging)
            {
                _logger.LogMessage(message);
            }
        }

        /// <summary>
        /// Queues an error notification for the admin page; by default the message is passed with
        /// encode set to true.
        /// </summary>
        private void ErrorMessage(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// Same as ErrorMessage but queues a success notification.
        /// </summary>
        private void SuccessMessage(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Appends the name to the Configure prefix, so "StickersSettings" becomes
        /// ~/Plugins/Misc.Stickers/Views/ConfigureStickersSettings.cshtml.
        /// </summary>
        private string ConfigViewName(string viewname)
        {
            return "~/Plugins/Misc.Stickers/Views/Configure" + viewname + ".cshtml";
        }

        /// <summary>
        /// Queues at most one license notification. Expiry is checked first, the not-registered
        /// message appears only when not expired, and nothing is shown when registered and not
        /// expired.
        /// </summary>
        private void CheckSerialKey()
        {
            if (_testDataPlugin.IsExpired)
            {
                ErrorMessage(_localizationService.GetResource("Stickers.Admin.License.Expired"));
            }
            else
            {
                if (!_testDataPlugin.IsRegisted)
                {
                    ErrorMessage(_localizationService.GetResource("Stickers.Admin.License.Empty"));
                }
            }
        }

        #endregion basic methods

        #region ConfigurationPage

        /// <summary>
        /// Builds the configuration view from the stored settings; the POST action also calls it to
        /// render its response.
        /// </summary>
        public IActionResult Configure()
        {
            var permissionsAllowed = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);
            if (!permissionsAllowed)
                return AccessDeniedView();

            // Runs a locale resource update on every load of the page, with updateresources passed
            // as false, before the model is built.
            var uiUpd = new InstallLocaleResources(ZENDATRAHelper.Banner, updateresources: false);
            uiUpd.Update();


            var model = new StickersSettingsModel()
            {
                AllowCustomersToSelectPageSize = _stickersSettings.AllowCustomersToSelectPageSize,
                PageSizeOptions = _stickersSettings.PageSizeOptions,
                PageSize = _stickersSettings.PageSize,

                SerialNumber = _stickersSettings.SerialNumber,
                showDebugInfo = _stickersSettings.showDebugInfo
            };

            // Enabled is set only when the plugin's system name is in the active widget list, and
            // otherwise keeps the model's default.
            if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName))
            {
                model.Enabled = true;
            }

            // Registration fields are copied for display only; the POST action never reads them
            // back.
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;

            // Called after the model is built so the license notification goes out with this same
            // view.
            CheckSerialKey();
            return View(ConfigViewName("StickersSettings"), model);
        }

        /// <summary>
        /// Saves the posted settings and widget activation, then renders the GET view.
        /// </summary>
        [HttpPost]
        public IActionResult Configure(StickersSettingsModel model)
        {
            var permissionsAllowed = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);

            if (!permissionsAllowed)
                return AccessDeniedView();

            // On invalid input nothing is saved, and the GET action rebuilds the model from the
            // stored settings, so the posted values are not echoed back.
            if (!ModelState.IsValid)
            {
                return Configure();
            }

            // save settings
            _stickersSettings.SerialNumber = !string.IsNullOrEmpty(model.SerialNumber) ? model.SerialNumber.Trim() : "";


            _stickersSettings.showDebugInfo = model.showDebugInfo;
            _stickersSettings.AllowCustomersToSelectPageSize = model.AllowCustomersToSelectPageSize;
            _stickersSettings.PageSizeOptions = model.PageSizeOptions;
            _stickersSettings.PageSize = model.PageSize;

            // Saved once, after every field is copied; the serial number has been trimmed, and a
            // null or empty one is stored as an empty string.
            _settingService.SaveSetting(_stickersSettings);
            // and refresh check
            _testDataPlugin.RefreshRegister();

            // Widget settings are written only when the list changes: the name is added when
            // enabling and it is absent, removed when disabling and it is present, and otherwise
            // no save happens.
            if (model.Enabled)
            {
                if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName))
                {
                    // if not active, so activate
                    _widgetSettings.ActiveWidgetSystemNames.Add(PluginLog.SystemName);
                    _settingService.SaveSetting(_widgetSettings);
                }
            }
            else if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName))
            {
                // if set to not active
                _widgetSettings.ActiveWidgetSystemNames.Remove(PluginLog.SystemName);
                _settingService.SaveSetting(_widgetSettings);
            }


            // Queued before the GET action runs CheckSerialKey, so one page can show both the save
            // confirmation and a license error.
            SuccessMessage(_localizationService.GetResource("Admin.Plugins.Saved"));

            // Calls the GET action directly instead of redirecting, so this POST responds with the
            // freshly built view.
            return Configure();
        }

        #endregion ConfigurationPage

        #region sample

        /// <summary>
        /// Each call inserts four new sticker records plus their product links; nothing here looks
        /// for existing sample stickers first.
        /// </summary>
        public IActionResult CreateSampleData()
        {
            var permissionsAllowed = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);
            if (!permissionsAllowed)
                return AccessDeniedView();

            // Four slots for product ids, with 0 meaning empty. Slots fill in order, so pID2 is
            // set only after pID1, and so on.
            int pID1 = 0, pID2 = 0, pID3 = 0, pID4 = 0;

            #region productIDs

            // featured products
            if (pID1 == 0 || pID2 == 0 || pID3 == 0 || pID4 == 0)
            {
                // Homepage products are tried first; a product counts only if it is not null, not
                // deleted and published.
                var pcoll = _productService.GetAllProductsDisplayedOnHomepage();
                if (pcoll != null)
                {
                    foreach (Product p in pcoll)
                    {
                        if (p != null && !p.Deleted && p.Published)
                        {
                            // Each matching product fills the first empty slot. For example,
                            // matches with ids 7, 3 and 9 give pID1=7, pID2=3, pID3=9, and pID4
                            // stays 0.
                            if (pID1 == 0)
                            {
                                pID1 = p.Id;
                            }
                            else if (pID2 == 0)
                            {
                                pID2 = p.Id;
                            }
                            else if (pID3 == 0)
                            {
                                pID3 = p.Id;
                            }
                            else if (pID4 == 0)
                            {
                                pID4 = p.Id;
                            }
                        }

                        // Leaves the loop as soon as all four slots hold an id.
                        if (pID1 != 0 && pID2 != 0 && pID3 != 0 && pID4 != 0)
                        {
                            break;
                        }
                    }
                }
            }

            // search all products
            if (pID1 == 0 || pID2 == 0 || pID3 == 0 || pID4 == 0)
            {
                // The fallback search runs only when fewer than four homepage products matched. It
                // uses pageSize int.MaxValue to get one page of all products and keeps filling the
                // slots that are still empty.
                var pcoll2 = _productService.SearchProducts(pageSize: int.MaxValue);
                if (pcoll2 != null)
                {
                    foreach (Product p in pcoll2)
                    {
                        if (p != null && !p.Deleted && p.Published)
                        {
                            if (pID1 == 0)
                            {
                                pID1 = p.Id;
                            }
                            else if (pID2 == 0)
                            {
                                pID2 = p.Id;
                            }
                            else if (pID3 == 0)
                            {
                                pID3 = p.Id;
                            }
                            else if (pID4 == 0)
                            {
                                pID4 = p.Id;
                            }
                        }

                        if (pID1 != 0 && pID2 != 0 && pID3 != 0 && pID4 != 0)
                        {
                            break;
                        }
                    }
                }
            }
            #endregion productIDs

            // Both services are resolved from the engine container at call time. root is the
            // site's physical root, and the sample images are read from Plugins/Misc.Stickers
            // under it.
            var pictureService = EngineContext.Current.Resolve<IPictureService>();
            var root = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>().MapPath("~/");

            // general sticker
            var pictureId = 0;
            // If reading the file or inserting the picture throws, the sticker is still created,
            // with PictureId 0.
            try
            {
                // The bytes are stored as a PNG under an SEO name built from the sticker name,
                // with null alt and title and both trailing flags set to true.
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, "Plugins", "Misc.Stickers", "Choose_best_quality.png")), MimeTypes.ImagePng,
                    pictureService.GetPictureSeName("Choose_best_quality"), null, null, true, true).Id;
            }
            catch
            {
                pictureId = 0;
            }

            // The active window runs from one year before to one year after the current time, so
            // the sticker is active right away.
            var sticker_record = new StickerRecord()
            {
                Published = true,
                SystemName = "Choose_best_quality",
                PictureId = pictureId,
                Description = "This sticker is a general demonstration.",
                DatenStartUtc = DateTime.Now.AddYears(-1),
                DatenEndUtc = DateTime.Now.AddYears(1)
            };
            // Called before InsertStickerRecord so whatever it sets on the record is stored with
            // it.
            sticker_record.UpdatePictureSizes();
            // The product links below read sticker_record.Id after this insert, so the insert has
            // to come first.
            _stickerService.InsertStickerRecord(sticker_record);
            // connect to products, if one stickers should be shown
            if (pID1 != 0)
            {
                // The first sticker is linked only to the first product found, and gets no link if
                // no product matched.
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record.Id,
                    ProductId = pID1
                });
            }

            // General Sticker 2
            #region sticker2
            try
            {
                // pictureId is reused from the previous sticker and reset to 0 on failure, so a
                // failed read never carries over the earlier picture id.
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, "Plugins", "Misc.Stickers", "Sale.png")), MimeTypes.ImagePng,
                    pictureService.GetPictureSeName("Sale"), null, null, true, true).Id;
            }
            catch
            {
                pictureId = 0;
            }

            // The links grow by one product per sticker: with four products found, stickers 1 to 4
            // get 1, 2, 3 and 4 links, which is ten in all.
            var sticker_record_2 = new StickerRecord()
            {
                Published = true,
                SystemName = "Sale",
                PictureId = pictureId,
                Description = "This sticker is a general demonstration.",
                DatenStartUtc = DateTime.Now.AddYears(-1),
                DatenEndUtc = DateTime.Now.AddYears(1)
            };
            sticker_record_2.UpdatePictureSizes();
            _stickerService.InsertStickerRecord(sticker_record_2);
            // connect to products, if one stickers should be shown
            if (pID1 != 0)
            {
                // Each link is skipped when its slot is 0, so with only one product found, sticker
                // 2 gets a single link.
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_2.Id,
                    ProductId = pID1
                });
            }
            if (pID2 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_2.Id,
                    ProductId = pID2
                });
            }
            #endregion sticker2

            // General Sticker 3
            #region sticker3
            try
            {
                // Same read-or-zero pattern as the earlier stickers, for the third image.
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, "Plugins", "Misc.Stickers", "New.png")), MimeTypes.ImagePng,
                    pictureService.GetPictureSeName("New"), null, null, true, true).Id;
            }
            catch
            {
                pictureId = 0;
            }

            // The third sticker goes to the first three products found.
            var sticker_record_3 = new StickerRecord()
            {
                Published = true,
                SystemName = "New",
                PictureId = pictureId,
                Description = "This sticker is a general demonstration.",
                DatenStartUtc = DateTime.Now.AddYears(-1),
                DatenEndUtc = DateTime.Now.AddYears(1)
            };
            sticker_record_3.UpdatePictureSizes();
            _stickerService.InsertStickerRecord(sticker_record_3);
            // connect to products, if one stickers should be shown
            if (pID1 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_3.Id,
                    ProductId = pID1
                });
            }
            if (pID2 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_3.Id,
                    ProductId = pID2
                });
            }
            // pID3 is non-zero only when at least three matching products were found.
            if (pID3 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_3.Id,
                    ProductId = pID3
                });
            }
            #endregion sticker3

            // General Sticker 4
            #region sticker4
            try
            {
                // Same read-or-zero pattern as before, for the fourth image.
                pictureId = pictureService.InsertPicture(System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, "Plugins", "Misc.Stickers", "The_best_news.png")), MimeTypes.ImagePng,
                    pictureService.GetPictureSeName("The_best_news"), null, null, true, true).Id;
            }
            catch
            {
                pictureId = 0;
            }

            // The fourth sticker goes to all four products, as far as they were found.
            var sticker_record_4 = new StickerRecord()
            {
                Published = true,
                SystemName = "The_best_news",
                PictureId = pictureId,
                Description = "This sticker is a general demonstration.",
                DatenStartUtc = DateTime.Now.AddYears(-1),
                DatenEndUtc = DateTime.Now.AddYears(1)
            };
            sticker_record_4.UpdatePictureSizes();
            _stickerService.InsertStickerRecord(sticker_record_4);
            // connect to products, if one stickers should be shown
            if (pID1 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_4.Id,
                    ProductId = pID1
                });
            }
            if (pID2 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_4.Id,
                    ProductId = pID2
                });
            }
            if (pID3 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_4.Id,
                    ProductId = pID3
                });
            }
            // pID4 is filled only when four matching products exist across both searches.
            if (pID4 != 0)
            {
                _stickerService.InsertStickerProduct(new StickerProduct()
                {
                    StickerId = sticker_record_4.Id,
                    ProductId = pID4
                });
            }

            #endregion sticker4
            // Goes back to the configuration page; no success or error notification is queued for
            // the sample data.
            return RedirectToAction("Configure", "StickersSettings", new { area = "Admin" });
        }

        #endregion sample

        #region logfile

        /// <summary>
        /// Clears the log through the logger whether or not debugging is on, then returns to the
        /// configuration page.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            var permissionsAllowed = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);
            if (!permissionsAllowed)
                return AccessDeniedView();

            // Called right after the permission check; nothing here checks whether a log file
            // exists first.
            _logger.ClearLogFile();

            // redirect
            return RedirectToAction("Configure", "StickersSettings", new { area = "Admin" });
        }

        /// <summary>
        /// Downloads the debug log when it exists; otherwise returns to the configuration page.
        /// </summary>
        public IActionResult GetLogFile()
        {
            var permissionsAllowed = _permissionService.Authorize(StandardPermissionProvider.ManageSettings);
            if (!permissionsAllowed)
                return AccessDeniedView();

            // The path comes from the logger, so it matches the file that Log and ClearLogFile
            // work on.
            var file = _logger.GetLogFilePath();

            // When no file exists, the admin gets the configuration page instead of a download,
            // with no notification.
            if (System.IO.File.Exists(file))
            {
                // The whole file is read into memory before it is sent.
                var fileBytes = System.IO.File.ReadAllBytes(file);
                // Sent as text/plain, with the log file's own name as the download name.
                return File(fileBytes, MimeTypes.TextPlain, System.IO.Path.GetFileName(file));
            }

            // redirect
            return RedirectToAction("Configure", "StickersSettings", new { area = "Admin" });
        }


        #endregion logfile

        #endregion Methods
    }
}
