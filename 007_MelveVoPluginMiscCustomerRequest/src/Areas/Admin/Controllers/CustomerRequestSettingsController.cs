/*
 * Admin-only MVC controller for the customer request plugin's settings page, plus actions that
 * seed sample request types and that clear or download the plugin's log file. Every public action
 * first checks the ManageSettings permission and returns the access-denied view when it fails. The
 * GET Configure builds the settings model from stored settings and the TDL object's fields, then
 * adds registration notices through TestRegistration. The POST Configure saves the model and then
 * calls the GET action, so both paths render the same view. CreateSampleData and the two log
 * actions redirect back to Configure.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Media;
using Nop.Services.Common;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Core.Domain.Catalog;
using System.IO;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Controllers
{
    /// <summary>
    /// AuthorizeAdmin limits the controller to admin users, and the per-action permission checks
    /// add the finer ManageSettings requirement on top of it.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class CustomerRequestSettingsController
        : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly IWebHelper _webHelper;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly MediaSettings _mediaSettings;
        /// <summary>
        /// This instance is created directly for each controller instance rather than injected, so
        /// the registration state it reports is read fresh on every request.
        /// </summary>
        private readonly TestDataPlugin TDL = new TestDataPlugin();
        /// <summary>
        /// The flag starts at false, and the field initializer runs before the constructor body, so
        /// _logger is always built with the value false.
        /// </summary>
        private bool logEvents = false;
        private readonly AllaVex _logger;

        #region Ctor

        public CustomerRequestSettingsController(ISettingService settingService,
            ICustomerRequestService customerRequestService,
            IWebHelper webHelper,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            MediaSettings mediaSettings)
        {
            _settingService = settingService;
            _customerRequestService = customerRequestService;
            _webHelper = webHelper;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _mediaSettings = mediaSettings;
            // The logger is constructed here rather than injected, and it receives the logEvents
            // value as it stands at construction time.
            _logger = new AllaVex(logEvents);
        }

        #endregion

        #region Logs

        /// <summary>
        /// Forwards to the logger only when logEvents is true; otherwise the message is dropped
        /// without touching the logger.
        /// </summary>
        private async Task Log(string message)
        {
            if (logEvents)
                await _logger.LogMessageAsync(message);
        }
        #endregion

        #region Notification

        /// <summary>
        /// Thin wrapper that passes the persist flag through, defaulting to true, so callers
        /// normally ask for the message to be kept for the following request.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }
        /// <summary>
        /// Builds an application-relative view path inside the plugin folder, for example
        /// "Configure" becomes
        /// "~/Plugins/{ProviderSystemName}/Areas/Admin/Views/CustomerRequestSettings/Configure.cshtml".
        /// </summary>
        private string GetView(string Name)
        {
            return $"~/Plugins/{CustomerRequestDefaults.ProviderSystemName}/Areas/Admin/Views/CustomerRequestSettings/" + Name + ".cshtml";
        }

        #endregion
        #region Methods

        #region Configure

        public async Task<IActionResult> Configure()
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                    return AccessDeniedView();
                // Runs on every page load, after the permission check and before settings are
                // read.
                await InstallLocaleResources.UpdateAsync();
            //these settings are stored across all stores
            var customerRequestSettings = await _settingService.LoadSettingAsync<CustomerRequestsSettings>();
            // The model's settings fields come from the stored settings, while the registration
            // fields come from TDL on the next two lines.
            var model = customerRequestSettings.ToSettingsModel<CustomerRequestSettingsModel>();
            model.IsRegisted = TDL.IsRegisted;
                model.StoreUrl = TDL.StoreUrl;
                // Called after the model is built so any error notification is queued before the
                // view renders; the model itself is not changed by it.
                await TestRegistration();
                return View(GetView("Configure"), model);
            }

            [HttpPost]
            public async Task<IActionResult> Configure(CustomerRequestSettingsModel model)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                    return AccessDeniedView();

                // On validation failure the page is rebuilt by the GET action from the stored
                // settings, so the posted values are not re-displayed through the model.
                if (!ModelState.IsValid)
                    return await Configure();

                var customerRequestSettings = await _settingService.LoadSettingAsync<CustomerRequestsSettings>();
                // Loading first and then mapping onto the loaded object keeps any settings
                // properties that the model does not carry.
                customerRequestSettings = model.ToSettings(customerRequestSettings);
                // A zero or negative size falls back to the media thumbnail size, for example a
                // posted 0 is saved as _mediaSettings.ProductThumbPictureSize.
                if (customerRequestSettings.ProductDetailsPictureSize <= 0) customerRequestSettings.ProductDetailsPictureSize = _mediaSettings.ProductThumbPictureSize;
                await _settingService.SaveSettingAsync(customerRequestSettings);

                // Runs only after the save succeeds, so the registration refresh sees the new
                // settings.
                await TDL.RefreshRegisterAsync();
                SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
                // Re-renders through the GET action instead of redirecting, so the success notice
                // and any registration notices appear on the same response.
                return await Configure();
            }
        #endregion
        #region Create sample data
        /// <summary>
        /// Each call inserts three new request types with their links, so calling it twice creates
        /// a second identical set.
        /// </summary>
        public async Task<IActionResult> CreateSampleData()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            int Product1Id = 0;
            int Product2Id = 0;
            int Product3Id = 0;
            int Product4Id = 0;
            // All four ids start at 0, so this first search over homepage products always runs.
            if (Product1Id == 0 || Product2Id == 0 || Product3Id == 0 || Product4Id == 0)
            {
                //find homepage products
                var products = await _productService.GetAllProductsDisplayedOnHomepageAsync();
                foreach (var product in products)
                {
                    // Only published, non-deleted products fill a slot, and the slots fill in
                    // order 1 to 4, one per matching product.
                    if (product != null && !product.Deleted && product.Published)
                    {
                        if (Product1Id == 0)
                        {
                            Product1Id = product.Id;
                            continue;
                        }
                        if (Product2Id == 0)
                        {
                            Product2Id = product.Id;
                            continue;
                        }
                        if (Product3Id == 0)
                        {
                            Product3Id = product.Id;
                            continue;
                        }
                        if (Product4Id == 0)
                        {
                            Product4Id = product.Id;
                            continue;
                        }
                    }

                    // The check is skipped on the iteration that fills a slot because of the
                    // continue, so the loop stops on the next item after the fourth id is set or
                    // when the list runs out.
                    if (Product1Id != 0 && Product2Id != 0 && Product3Id != 0 && Product4Id != 0) break;
                }
            }

            // Fallback pass over the general product search when the homepage gave fewer than
            // four. Ids already taken are not excluded, so with homepage products A, B and C a
            // search starting with A fills slot 4 with A again.
            if (Product1Id == 0 || Product2Id == 0 || Product3Id == 0 || Product4Id == 0)
            {
                //if not found products, just take the first ones
                var products = await _productService.SearchProductsAsync();
                foreach (var product in products)
                {
                    if (product != null && !product.Deleted && product.Published)
                    {
                        if (Product1Id == 0)
                        {
                            Product1Id = product.Id;
                            continue;
                        }
                        if (Product2Id == 0)
                        {
                            Product2Id = product.Id;
                            continue;
                        }
                        if (Product3Id == 0)
                        {
                            Product3Id = product.Id;
                            continue;
                        }
                        if (Product4Id == 0)
                        {
                            Product4Id = product.Id;
                            continue;
                        }
                    }
                    if (Product1Id != 0 && Product2Id != 0 && Product3Id != 0 && Product4Id != 0) break;
                }
            }

            int Category1Id = 0;
            int Category2Id = 0;
            var categories = await _categoryService.GetAllCategoriesAsync();
            // Takes the first two published, non-deleted categories in the order the service
            // returns them, using the same fill-then-break pattern as the product loops.
            foreach (var category in categories)
            {
                if (category != null && !category.Deleted && category.Published)
                {
                    if (Category1Id == 0)
                    {
                        Category1Id = category.Id;
                        continue;
                    }
                    if (Category2Id == 0)
                    {
                        Category2Id = category.Id;
                        continue;
                    }
                }
                if (Category1Id != 0 && Category2Id != 0) break;
            }

            int Manufacturer1Id = 0;
            int Manufacturer2Id = 0;
            var manufacturers = await _manufacturerService.GetAllManufacturersAsync();
            // Collects the first two published, non-deleted manufacturers in the same way.
            foreach (var manufacturer in manufacturers)
            {
                if (manufacturer != null && !manufacturer.Deleted && manufacturer.Published)
                {
                    if (Manufacturer1Id == 0)
                    {
                        Manufacturer1Id = manufacturer.Id;
                        continue;
                    }
                    if (Manufacturer2Id == 0)
                    {
                        Manufacturer2Id = manufacturer.Id;
                        continue;
                    }
                }
                if (Manufacturer1Id != 0 && Manufacturer2Id != 0) break;
            }

            // Add sample data
            var requestType1 = new RequestType()
            {
                Widget = CustomerRequestDefaults.Widget_BeforeContent,
                ButtonCaption = "Product Inquiry Request",
                PageTitle = "Product Inquiry Request",
                Description = "",
                ButtonSendCaption = "Inquire now",
                IsPopupWindow = false,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                DatenStartUtc = null,
                DatenEndUtc = null,
                Name = "Product Inquiry Request",
                PhoneEnabled = true,
                PhoneRequired = true,
                EmailAddressEnabled = true,
                EmailAddressRequired = true,
                NameEnabled = true,
                NameRequired = true,
                CssClass = "k-i-inbox"
            };
            // The link inserts that follow read requestType1.Id, so they depend on this insert
            // having assigned the id first.
            await _customerRequestService.InsertRequestTypeAsync(requestType1);

            // Request type 1 is linked to products 1 and 2 and to category 1.
            await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestType1.Id, ProductId = Product1Id });
            await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestType1.Id, ProductId = Product2Id });

            await _customerRequestService.InsertRequestTypeCategoryAsync(new RequestTypeCategory { RequestTypeId = requestType1.Id, CategoryId = Category1Id });

            // Each sample type gets one multiline text attribute whose name comes from a localized
            // resource, with a high DisplayOrder of 9999.
            await _customerRequestService.InsertRequestTypeAttributeAsync(new RequestTypeAttribute()
            {
                RequestTypeId = requestType1.Id,
                AttributeControlType = AttributeControlType.MultilineTextbox,
                DisplayOrder = 9999,
                Name = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Admin.RequestType.CMETemplate.ID")
            });

            // Set 2
            var requestType2 = new RequestType()
            {
                Widget = CustomerRequestDefaults.Widget_BeforeContent,
                ButtonCaption = "General Product Request",
                PageTitle = "General Product Request",
                Description = "",
                ButtonSendCaption = "Request now",
                IsPopupWindow = false,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                DatenStartUtc = null,
                DatenEndUtc = null,
                Name = "General Product Request",
                PhoneEnabled = true,
                PhoneRequired = true,
                EmailAddressEnabled = true,
                EmailAddressRequired = true,
                NameEnabled = true,
                NameRequired = true,
                CssClass = "k-i-inbox"
            };
            await _customerRequestService.InsertRequestTypeAsync(requestType2);

            // Request type 2 shares product 2 with type 1, adds product 3, and is linked to
            // category 2.
            await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestType2.Id, ProductId = Product2Id });
            await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestType2.Id, ProductId = Product3Id });

            await _customerRequestService.InsertRequestTypeCategoryAsync(new RequestTypeCategory { RequestTypeId = requestType2.Id, CategoryId = Category2Id });

            await _customerRequestService.InsertRequestTypeAttributeAsync(new RequestTypeAttribute()
            {
                RequestTypeId = requestType2.Id,
                AttributeControlType = AttributeControlType.MultilineTextbox,
                DisplayOrder = 9999,
                Name = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Admin.RequestType.CMETemplate.ID")
            });

            // Set 3
            var requestType3 = new RequestType()
            {
                Widget = CustomerRequestDefaults.Widget_BeforeContent,
                ButtonCaption = "Product Price Request",
                PageTitle = "Product Price Request",
                Description = "",
                ButtonSendCaption = "Request now",
                IsPopupWindow = false,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                DatenStartUtc = null,
                DatenEndUtc = null,
                Name = "Product Price Request",
                PhoneEnabled = true,
                PhoneRequired = true,
                EmailAddressEnabled = true,
                EmailAddressRequired = true,
                NameEnabled = true,
                NameRequired = true,
                CssClass = "k-i-dollar"
            };
            await _customerRequestService.InsertRequestTypeAsync(requestType3);

            // Request type 3 is linked only to product 4 and gets no category link.
            await _customerRequestService.InsertRequestTypeProductAsync(new RequestTypeProduct { RequestTypeId = requestType3.Id, ProductId = Product4Id });

            await _customerRequestService.InsertRequestTypeAttributeAsync(new RequestTypeAttribute()
            {
                RequestTypeId = requestType3.Id,
                AttributeControlType = AttributeControlType.MultilineTextbox,
                DisplayOrder = 9999,
                Name = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Admin.RequestType.CMETemplate.ID")
            });


            // The redirect sends the browser back to the settings page through a fresh GET
            // request.
            return RedirectToAction("Configure", "CustomerRequestSettings", new { area = AreaNames.Admin });
        }
        #endregion
        #region Log files
        /// <summary>
        /// The posted model is accepted but not read; only the permission check and the logger call
        /// run.
        /// </summary>
        public async Task<IActionResult> ClearLogFile(CustomerRequestSettingsModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            _logger.ClearLogFile();
            return RedirectToAction("Configure", "CustomerRequestSettings", new { area = AreaNames.Admin });
        }
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // A null result means there is nothing to download, and the action falls through to
            // the redirect below.
            var logContent = await _logger.ReadAllBytesAsync();
            // Returns the bytes as a plain-text download named after the last segment of the log
            // path, for example a path ending in "logs/x.txt" downloads as "x.txt".
            if (logContent != null) return File(logContent, "text/plain", Path.GetFileName(_logger.GetLogFilePath()));

            //no data
            return RedirectToAction("Configure", "CustomerRequestSettings", new { area = AreaNames.Admin });
        }
            #endregion
        #region Registration

        private async Task TestRegistration()
        {
            // Expiry is checked first and returns early, so at most one of the two error notices
            // is queued per call.
            if(TDL.IsExpired)
            {
                var resultMsg = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Log.Sample");
                ErrorNotification(resultMsg, true);
                return;
            }
            // Reached only when not expired, and it shows the not-registered notice when TDL
            // reports no registration.
            if(!TDL.IsRegisted)
                {
                    var resultMsg = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.Log.NotRegisted");
                    ErrorNotification(resultMsg, true);
                }
        }
        #endregion
        #endregion
    }
}
