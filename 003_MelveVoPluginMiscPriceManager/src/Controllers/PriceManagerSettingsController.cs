/*
 * Runs the admin configuration page of a price-management plugin and the form posts behind it.
 * Configure builds a large view model from the saved PriceManagerSettings, store, role, category,
 * vendor and specification data, then shows licence notices. The POST actions save chosen options
 * back into that same settings object through ISettingService, so the next render preselects them.
 * They also clean up tier prices, export prices to an xlsx download, or pass CSV imports and mass
 * updates to IAsyncRunner, which they skip while IsRunning is true. Apart from Configure,
 * access-denied results and the file downloads, every action redirects back to Configure and
 * reports its outcome through admin notifications.
 */
using MelveVo.Plugin.Misc.PriceManager.Core;
using MelveVo.Plugin.Misc.PriceManager.Domain;
using MelveVo.Plugin.Misc.PriceManager.Logger;
using MelveVo.Plugin.Misc.PriceManager.Models;
using MelveVo.Plugin.Misc.PriceManager.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MelveVo.Plugin.Misc.PriceManager.Controllers
{
    /// <summary>
    /// AuthorizeAdmin limits every action to admin users. The Admin area is why each
    /// RedirectToAction passes area = AreaNames.Admin; without it the redirect would leave the
    /// admin area route.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class PriceManagerSettingsController : BasePluginController
    {
        #region Fields
        //Services
        private readonly IAsyncRunner _asyncRunner;
        /// <summary>
        /// Injected platform services. Apart from the data-provider checks, repositories, file
        /// provider and price service, which are resolved through EngineContext inside single
        /// actions, these are the only collaborators.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IVendorService _vendorService;
        private readonly IStoreService _storeService;
        private readonly IPermissionService _permissionService;
        private readonly ICurrencyService _currencyService;
        private readonly ICustomerService _customerService;
        private readonly ISpecificationAttributeService _specificationAttributeService;

        //Settings
        private readonly CurrencySettings _currencySettings;

        //Helper
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// CurrentVendor is non-null when the signed-in admin is a vendor. Maintenance, import and
        /// mass-update actions then return AccessDeniedView, while export instead forces the vendor
        /// filter.
        /// </summary>
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Converts the date filters an admin types, which are in the admin's current time zone,
        /// into UTC for the export and mass-update conditions.
        /// </summary>
        private readonly IDateTimeHelper _dateTimeHelper;

        //Others
        private readonly PriceManagerSettings _priceManagerSettings;
        /// <summary>
        /// Licence state object. The controller reads IsExpired, IsRegisted and StoreUrl from it
        /// and calls RefreshRegister after a serial number is saved.
        /// </summary>
        private readonly TestDataPlugin _vsn;
        /// <summary>
        /// Created here rather than injected, so it carries the debug flag as it stood when this
        /// controller instance was built.
        /// </summary>
        private readonly AllaVex _logger;

        //Private properties
        private bool debug;

        /// <summary>
        /// Receives dependencies from the container. Besides storing them, it takes the one derived
        /// step that matters later: the debug flag is read once here. A showDebugInfo change saved
        /// by ConfigurePOST therefore does not alter logging for the rest of the current request.
        /// </summary>
        public PriceManagerSettingsController(
            IAsyncRunner asyncRunner,
            ILocalizationService localizationService,
            INotificationService notificationService,
            ISettingService settingService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IVendorService vendorService,
            IStoreService storeService,
            IPermissionService permissionService,
            ICurrencyService currencyService,
            ICustomerService customerService,
            ISpecificationAttributeService specificationAttributeService,
            CurrencySettings currencySettings,
            IWebHelper webHelper,
            IWorkContext workContext,
            IDateTimeHelper dateTimeHelper,
            PriceManagerSettings priceManagerSettings,
            TestDataPlugin vsn)
        {
            _asyncRunner = asyncRunner;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _settingService = settingService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _vendorService = vendorService;
            _storeService = storeService;
            _permissionService = permissionService;
            _currencyService = currencyService;
            _customerService = customerService;
            _specificationAttributeService = specificationAttributeService;
            _currencySettings = currencySettings;
            _webHelper = webHelper;
            _workContext = workContext;
            _dateTimeHelper = dateTimeHelper;
            _priceManagerSettings = priceManagerSettings;
            _vsn = vsn;
            // Snapshot of the setting. LogMessage checks this copy, not the live settings object.
            debug = _priceManagerSettings.showDebugInfo;
            // The logger gets the same flag, so both the wrapper and the logger know whether debug
            // output is on.
            _logger = new AllaVex(debug);
        }
        #endregion Fields

        #region Utilities
        /// <summary>
        /// Forwards to the logger only while the debug snapshot is true; otherwise the message is
        /// dropped.
        /// </summary>
        private void LogMessage(string message)
        {
            // When debug is false the logger is never called, so nothing is written and no log
            // file is touched by this path.
            if (debug)
            {
                _logger.LogMessage(message);
            }
        }

        /// <summary>
        /// Thin wrapper around the notification service. encode defaults to true and is passed
        /// through unchanged, so callers that pass exception text get it encoded unless they opt
        /// out.
        /// </summary>
        private void ErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// Success notification
        /// </summary>
        private void SuccessNotification(string message, bool encode = true)
        {
            // Same pass-through as ErrorNotification, for the success notices shown after the
            // redirect back to Configure.
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Places the view name between the plugin's Views folder prefix and the .cshtml extension.
        /// For example, "_OptionsPriceManager" yields the same path that Configure passes to View
        /// as a literal.
        /// </summary>
        private string GetViewPath(string viewname)
        {
            return "~/Plugins/MelveVo.PriceManager/Views/" + viewname + ".cshtml";
        }

        /// <summary>
        /// Shows at most one licence warning. Expired is checked first, so an expired but
        /// registered copy gets the Unregistered text, while a not-expired, unregistered copy gets
        /// TrialVersion. A registered, not-expired copy shows nothing.
        /// </summary>
        private void CheckLicence()
        {
            if (_vsn.IsExpired)
            {
                // Error notifications queued here appear on the page Configure renders, which is
                // why Configure calls this after building the model.
                ErrorNotification(_localizationService.GetResource("Plugins.MelveVo.PM.Unregistered"));
            }
            else if (!_vsn.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.MelveVo.PM.TrialVersion"));
            }
        }

        /// <summary>
        /// Fills every list and value the configuration view needs. Selected flags mostly mirror
        /// the saved settings, so the form reopens with the last saved choices. The simple-import
        /// and export lists instead always preselect Id and Price. Passing null throws before any
        /// service is called.
        /// </summary>
        private void PreparePriceManagerSettingsModel(PriceManagerSettingsModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            //other settings
            model.SerialNumber = _priceManagerSettings.SerialNumber;
            // The debug flag shown in the form comes from the live settings object, not from the
            // constructor snapshot.
            model.showDebugInfo = _priceManagerSettings.showDebugInfo;
            // Registration state and store URL come from the licence object, so the form shows its
            // current state rather than a saved setting.
            model.IsRegisted = _vsn.IsRegisted;
            model.StoreUrl = _vsn.StoreUrl;
            model.PathView = GetViewPath("_OptionsPriceManager");

            #region Export Price
            // Tells the view whether a vendor is signed in; export later pins SearchVendorId to
            // that vendor.
            model.IsLoggedInAsVendor = _workContext.CurrentVendor != null;

            //import product keys
            foreach (ProductKey ikey in Enum.GetValues(typeof(ProductKey)))
            {
                // Enum.GetValues yields members in ascending value order, so the dropdown follows
                // the enum's declared values. The saved ImportProductKey decides which one starts
                // selected.
                model.AvailableImportProductKeys.Add(new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(ikey.ToString()),
                    Value = ikey.ToString(),
                    Selected = ikey == _priceManagerSettings.ImportProductKey
                });
            }
            // The update toggles for the advanced import are restored from the settings here.
            // ImportPriceFromFile does not write them back, so they keep whatever values were last
            // saved by other means.
            model.UpdatePrice = _priceManagerSettings.UpdatePrice;
            model.UpdateOldPrice = _priceManagerSettings.UpdateOldPrice;
            model.UpdateProductCost = _priceManagerSettings.UpdateProductCost;
            model.UpdateTiersPrice = _priceManagerSettings.UpdateTiersPrice;
            model.AdvancedUpdating = _priceManagerSettings.AdvancedUpdating;

            //import to price
            foreach (PriceKey toKey in Enum.GetValues(typeof(PriceKey)))
            {
                // ProductAttribute is left out of the import target list, so an import cannot be
                // aimed at it from this form.
                if (toKey != PriceKey.ProductAttribute)
                {
                    // Selected mirrors the saved ImportToPriceKey, which ImportPriceFromFile
                    // persists before starting a run.
                    model.AvailableToPriceKeys.Add(new SelectListItem
                    {
                        Text = CommonHelper.ConvertEnum(toKey.ToString()),
                        Value = toKey.ToString(),
                        Selected = toKey == _priceManagerSettings.ImportToPriceKey
                    });
                }
            }

            //import from price
            foreach (PriceKey fromKey in Enum.GetValues(typeof(PriceKey)))
            {
                // The import source list excludes the same member as the target list, keeping both
                // dropdowns identical apart from selection.
                if (fromKey != PriceKey.ProductAttribute)
                {
                    // Preselection follows the saved ImportFromPriceKey, which ImportPriceFromFile
                    // writes back on each accepted upload.
                    model.AvailableFromPriceKeys.Add(new SelectListItem
                    {
                        Text = CommonHelper.ConvertEnum(fromKey.ToString()),
                        Value = fromKey.ToString(),
                        Selected = fromKey == _priceManagerSettings.ImportFromPriceKey
                    });
                }
            }

            // Tier quantities for the import target and source are restored as saved numbers, not
            // chosen from a list.
            model.ImportToTierQuantity = _priceManagerSettings.ImportToTierQuantity;
            model.ImportFromTierQuantity = _priceManagerSettings.ImportFromTierQuantity;

            // Percentage, rounding digits and the 99-cents flag are the import-side counterparts
            // of the mass-update values filled near the end of this method.
            model.ImportUsePercentage = _priceManagerSettings.ImportUsePercentage;
            model.ImportPricePercentage = _priceManagerSettings.ImportPricePercentage;
            model.ImportRoundingXNumberOfDigits = _priceManagerSettings.ImportRoundingXNumberOfDigits;
            model.ImportAddInThe99Cents = _priceManagerSettings.ImportAddInThe99Cents;
            model.SkipHeaderLine = _priceManagerSettings.SkipHeaderLine;

            //import store, customer role
            model.ImportToTierStoreId = _priceManagerSettings.ImportToTierStoreId;
            // Id 0 stands for all stores and is listed first. It starts selected when the saved
            // ImportToTierStoreId is 0, and real store ids follow.
            model.AvailableImToTierStores.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Common.All"),
                Value = "0",
                Selected = _priceManagerSettings.ImportToTierStoreId == 0
            });
            // Stores are fetched again for each store dropdown below, once per list.
            var imToTierStores = _storeService.GetAllStores(true);
            foreach (var s in imToTierStores)
            {
                model.AvailableImToTierStores.Add(new SelectListItem
                {
                    Text = s.Name,
                    Value = s.Id.ToString(),
                    Selected = s.Id == _priceManagerSettings.ImportToTierStoreId
                });
            }
            model.ImportToTierCustomerRoleId = _priceManagerSettings.ImportToTierCustomerRoleId;
            // Role 0 is the first entry and is labelled with a discount-requirement resource text.
            // A saved role id of 0 selects it.
            model.AvailableImToTierCustomerRoles.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Promotions.Discounts.Requirements.DiscountRequirementType.Guest"),
                Value = "0",
                Selected = _priceManagerSettings.ImportToTierCustomerRoleId == 0
            });
            // Each real customer role follows, with the saved ImportToTierCustomerRoleId deciding
            // the selection.
            var imToTierCustomerRoles = _customerService.GetAllCustomerRoles(true);
            foreach (var cr in imToTierCustomerRoles)
            {
                model.AvailableImToTierCustomerRoles.Add(new SelectListItem
                {
                    Text = cr.Name,
                    Value = cr.Id.ToString(),
                    Selected = cr.Id == _priceManagerSettings.ImportToTierCustomerRoleId
                });
            }

            #endregion Export

            #region Simple Import/Export Options
            // The simple-import header flag is restored from settings. It is the only
            // simple-import option that SimpleImportPriceFromFile persists.
            model.SimpleImportSkipHeaderLine = _priceManagerSettings.SimpleImportSkipHeaderLine;
            // One loop fills two lists, simple-import keys and export keys, so both always have
            // the same members. Both preselect Id whatever was used last.
            foreach (ProductKey ikey in Enum.GetValues(typeof(ProductKey)))
            {
                // Simple import keys always start on Id, because the chosen key is never saved.
                model.AvailableSimpleImportProductKeys.Add(new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(ikey.ToString()),
                    Value = ikey.ToString(),
                    Selected = ikey == ProductKey.Id
                });

                // Export product keys
                model.AvailableExportProductKeys.Add(new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(ikey.ToString()),
                    Value = ikey.ToString(),
                    Selected = ikey == ProductKey.Id
                });
            }

            // Simple-import price keys skip the attribute-related members, and Price starts
            // selected on every render.
            foreach (PriceKey pkey in Enum.GetValues(typeof(PriceKey)))
            {
                // Both ProductAttribute and AttributeCombination fail this test, so neither
                // appears in the simple-import list.
                if (pkey != PriceKey.ProductAttribute && pkey != PriceKey.AttributeCombination && pkey != PriceKey.ProductAttribute)
                {
                    // These items are rebuilt on each Configure call, so the Price preselection
                    // does not depend on earlier posts.
                    model.AvailableSimpleImportPriceKeys.Add(new SelectListItem
                    {
                        Text = CommonHelper.ConvertEnum(pkey.ToString()),
                        Value = pkey.ToString(),
                        Selected = pkey == PriceKey.Price
                    });
                }
            }
            #endregion Pricing Options

            #region Category

            //categories
            model.AvailableCategories.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            // Hidden categories are included. Each entry shows its full breadcrumb joined with
            // "»", so identically named subcategories can be told apart.
            var categories = _categoryService.GetAllCategories(showHidden: true);
            foreach (var c in categories)
                model.AvailableCategories.Add(new SelectListItem { Text = _categoryService.GetFormattedBreadCrumb(c, separator: "»"), Value = c.Id.ToString() });

            #endregion Category

            #region Manufacturer

            //manufacturers
            model.AvailableManufacturers.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            // Hidden manufacturers are included as well, after the "All" entry with value 0.
            var manufacturers = _manufacturerService.GetAllManufacturers(showHidden: true);
            foreach (var m in manufacturers)
                model.AvailableManufacturers.Add(new SelectListItem { Text = m.Name, Value = m.Id.ToString() });

            #endregion Manufacturer

            #region Store

            //stores
            model.AvailableStores.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            // Store filter for export and mass update; 0 again means no store restriction.
            var stores = _storeService.GetAllStores(showHidden: true);
            foreach (var s in stores)
                model.AvailableStores.Add(new SelectListItem { Text = s.Name, Value = s.Id.ToString() });

            #endregion Store

            #region Vendor

            //vendors
            model.AvailableVendors.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            // Vendor filter list. A vendor login overrides whatever is chosen here during export.
            var vendors = _vendorService.GetAllVendors(showHidden: true);
            foreach (var v in vendors)
                model.AvailableVendors.Add(new SelectListItem { Text = v.Name, Value = v.Id.ToString() });

            #endregion Vendor

            #region Other
            // Builds the product-type list from the ProductType enum, then inserts "All" with
            // value 0 at index 0 so it appears first.
            model.AvailableProductTypes = ProductType.SimpleProduct.ToSelectList(false).ToList();
            model.AvailableProductTypes.Insert(0, new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });


            // Published filter codes: 0 for all products, 1 for published only, 2 for unpublished
            // only. These are passed on as SearchPublishedId.
            model.AvailablePublishedOptions.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            model.AvailablePublishedOptions.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Catalog.Products.List.SearchPublished.PublishedOnly"), Value = "1" });
            model.AvailablePublishedOptions.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Catalog.Products.List.SearchPublished.UnpublishedOnly"), Value = "2" });


            // Tier-price export format ids 0 and 1, later sent as ExportTierPricesFormatId.
            model.AvailableExportTierPricesFormats.Add(new SelectListItem { Text = _localizationService.GetResource("Plugins.MelveVo.PriceManager.ExportTierPrices.Format1"), Value = "0" });
            model.AvailableExportTierPricesFormats.Add(new SelectListItem { Text = _localizationService.GetResource("Plugins.MelveVo.PriceManager.ExportTierPrices.Format2"), Value = "1" });

            //specification attributes
            model.AvailableProductSpecifications.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });

            // For each specification attribute, adds one attribute entry plus a separate option
            // dictionary keyed by that attribute's id. The view can then show only the options of
            // the chosen attribute.
            var specificationAttributes = _specificationAttributeService.GetSpecificationAttributes();
            foreach (var sa in specificationAttributes)
            {
                model.AvailableProductSpecifications.Add(new SelectListItem
                {
                    Text = sa.Name,
                    Value = sa.Id.ToString()
                });

                // A fresh dictionary per attribute. Key 0 is "All", and real option ids map to
                // their names.
                var options = new Dictionary<int, string>();
                var attributeOptions = _specificationAttributeService.GetSpecificationAttributeOptionsBySpecificationAttribute(sa.Id);
                options.Add(0, _localizationService.GetResource("Admin.Common.All"));
                foreach (var o in attributeOptions)
                    options.Add(o.Id, WebUtility.HtmlEncode(o.Name));

                // Keyed by attribute id. With no specification attributes, only the "All" entry
                // exists and this dictionary stays empty.
                model.AvailableProductSpecificationOptions.Add(sa.Id, options);
            }

            #endregion Other

            #region Mass Update
            // Unlike the import lists, the mass-update target list includes every PriceKey member,
            // attribute-related ones too.
            foreach (PriceKey toKey in Enum.GetValues(typeof(PriceKey)))
            {
                model.AvailableMassUpdateToPriceKeys.Add(new SelectListItem
                {
                    Text = CommonHelper.ConvertEnum(toKey.ToString()),
                    Value = toKey.ToString(),
                    Selected = toKey == _priceManagerSettings.MassUpdateToPriceKey
                });
            }


            // The mass-update source list leaves out ProductAttribute and AttributeCombination, so
            // the source can only be a plain price-type key.
            foreach (PriceKey fromKey in Enum.GetValues(typeof(PriceKey)))
            {
                if (fromKey != PriceKey.ProductAttribute && fromKey != PriceKey.AttributeCombination)
                {
                    model.AvailableMassUpdateFromPriceKeys.Add(new SelectListItem
                    {
                        Text = CommonHelper.ConvertEnum(fromKey.ToString()),
                        Value = fromKey.ToString(),
                        Selected = fromKey == _priceManagerSettings.MassUpdateFromPriceKey
                    });
                }
            }

            // Store for the mass-update target tier. 0 is "All" and is selected when the saved
            // value is 0.
            model.MassUpdateToTierStoreId = _priceManagerSettings.MassUpdateToTierStoreId;
            model.AvailableStoresTierMU.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Common.All"),
                Value = "0",
                Selected = _priceManagerSettings.MassUpdateToTierStoreId == 0
            });
            var toTierStores = _storeService.GetAllStores(true);
            foreach (var s in toTierStores)
            {
                model.AvailableStoresTierMU.Add(new SelectListItem
                {
                    Text = s.Name,
                    Value = s.Id.ToString(),
                    Selected = s.Id == _priceManagerSettings.MassUpdateToTierStoreId
                });
            }
            // Role for the target tier, with 0 shown first using the same discount-requirement
            // label as the import lists.
            model.MassUpdateToTierCustomerRoleId = _priceManagerSettings.MassUpdateToTierCustomerRoleId;
            model.AvailableMUToTierCustomerRoles.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Promotions.Discounts.Requirements.DiscountRequirementType.Guest"),
                Value = "0",
                Selected = _priceManagerSettings.MassUpdateToTierCustomerRoleId == 0
            });
            var toTierCustomerRoles = _customerService.GetAllCustomerRoles(true);
            foreach (var cr in toTierCustomerRoles)
            {
                model.AvailableMUToTierCustomerRoles.Add(new SelectListItem
                {
                    Text = cr.Name,
                    Value = cr.Id.ToString(),
                    Selected = cr.Id == _priceManagerSettings.MassUpdateToTierCustomerRoleId
                });
            }


            // Store for the source tier when a mass update reads from tier prices, filled like the
            // target store list.
            model.MassUpdateFromTierStoreId = _priceManagerSettings.MassUpdateFromTierStoreId;
            model.AvailableStoresTierMUFrom.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Common.All"),
                Value = "0",
                Selected = _priceManagerSettings.MassUpdateFromTierStoreId == 0
            });
            var fromTierStores = _storeService.GetAllStores(true);
            foreach (var s in fromTierStores)
            {
                model.AvailableStoresTierMUFrom.Add(new SelectListItem
                {
                    Text = s.Name,
                    Value = s.Id.ToString(),
                    Selected = s.Id == _priceManagerSettings.MassUpdateFromTierStoreId
                });
            }
            // Role list for the source tier, preselected from the saved
            // MassUpdateFromTierCustomerRoleId.
            model.MassUpdateFromTierCustomerRoleId = _priceManagerSettings.MassUpdateFromTierCustomerRoleId;
            model.AvailableMUFromTierCustomerRoles.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("Admin.Promotions.Discounts.Requirements.DiscountRequirementType.Guest"),
                Value = "0",
                Selected = _priceManagerSettings.MassUpdateFromTierCustomerRoleId == 0
            });
            var fromTierCustomerRoles = _customerService.GetAllCustomerRoles(true);
            foreach (var cr in fromTierCustomerRoles)
            {
                model.AvailableMUFromTierCustomerRoles.Add(new SelectListItem
                {
                    Text = cr.Name,
                    Value = cr.Id.ToString(),
                    Selected = cr.Id == _priceManagerSettings.MassUpdateFromTierCustomerRoleId
                });
            }

            // Target and source tier quantities are plain saved numbers passed back unchanged.
            model.MassUpdateToTierQuantity = _priceManagerSettings.MassUpdateToTierQuantity;
            model.MassUpdateFromTierQuantity = _priceManagerSettings.MassUpdateFromTierQuantity;

            //settings
            model.MassUpdateTierCreateIfNoExists = _priceManagerSettings.MassUpdateTierCreateIfNoExists;
            model.AnotherSourcePricing = _priceManagerSettings.AnotherSourcePricing;

            // Shows the primary store currency code beside the amount fields. It is looked up by
            // the id held in CurrencySettings on each render.
            model.PrimaryStoreCurrencyCode = _currencyService.GetCurrencyById(_currencySettings.PrimaryStoreCurrencyId, true).CurrencyCode;

            // Rounding, 99-cents, header-line, percentage and amount values are the ones
            // MassUpdate and ExportPriceToFile persist.
            model.RoundingXNumberOfDigits = _priceManagerSettings.RoundingXNumberOfDigits;
            model.AddInThe99Cents = _priceManagerSettings.AddInThe99Cents;
            model.CreateHeaderLine = _priceManagerSettings.CreateHeaderLine;
            model.UsePercentage = _priceManagerSettings.UsePercentage;
            model.PricePercentage = _priceManagerSettings.PricePercentage;
            model.PriceAmount = _priceManagerSettings.PriceAmount;
            #endregion Mass Update

            #region BackgroudTask

            // Lets the view show that a background task is active.
            model.IsRunning = _asyncRunner.IsRunning();
            // The resource text's placeholders are filled in order with TaskReport.NameThread,
            // ItemUpdated and ItemTotal. These are read from TaskReport's static members, so every
            // request sees the same progress values.
            model.MessageThead = string.Format(_localizationService
                   .GetResource("Plugins.MelveVo.PriceManager.BgRunning"),
                   TaskReport.NameThread, TaskReport.ItemUpdated, TaskReport.ItemTotal);
            #endregion Background Task
        }
        #endregion Utilities


        #region Configure Frame
        /// <summary>
        /// The GET page. It first runs the locale resource update for "vi-VN" on every visit, then
        /// builds the model. CheckLicence runs last so its notification shows on this same render.
        /// </summary>
        public IActionResult Configure()
        {
            // Constructed with a culture code and false; Update runs before the model is built, on
            // every page load.
            var installLocale = new InstallLocaleResources("vi-VN", false);
            installLocale.Update();
            // A new model each time; all list contents come from PreparePriceManagerSettingsModel,
            // not from any earlier post.
            var model = new PriceManagerSettingsModel();
            PreparePriceManagerSettingsModel(model);
            CheckLicence();
            // Uses the literal view path, which matches GetViewPath("_OptionsPriceManager") stored
            // in model.PathView.
            return View("~/Plugins/MelveVo.PriceManager/Views/_OptionsPriceManager.cshtml", model);
        }

        /// <summary>
        /// Several POST actions share the Configure action name. FormValueRequired picks this one
        /// only when the form carries a value named "save", meaning the submit button pressed.
        /// </summary>
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("save")]
        public IActionResult ConfigurePOST(PriceManagerSettingsModel model)
        {
            #region Save Other Settings
            // Only the debug flag and serial number are saved here. Other fields posted with the
            // model are ignored by this action.
            _priceManagerSettings.showDebugInfo = model.showDebugInfo;
            // The serial is trimmed; null or empty becomes an empty string, so "  ABC " is stored
            // as "ABC".
            _priceManagerSettings.SerialNumber = !string.IsNullOrEmpty(model.SerialNumber) ? model.SerialNumber.Trim() : "";
            // SaveSetting stores the whole settings object, including values other actions changed
            // earlier in this controller's lifetime.
            _settingService.SaveSetting(_priceManagerSettings);
            // Runs only after the new serial has been saved.
            _vsn.RefreshRegister();
            #endregion
            SuccessNotification(_localizationService.GetResource("Plugins.MelveVo.PriceManager.SaveSuccess"));

            // Post-redirect-get: the browser reloads Configure, so a refresh does not resubmit the
            // form.
            return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
        }

        /// <summary>
        /// Chosen when the "updatehastierprices" button is pressed. It clears HasTierPrices on
        /// products that have the flag set but no TierPrice rows. For example, a product with flag
        /// 1 and zero rows becomes 0; a product with any row, or already 0, is left alone.
        /// </summary>
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("updatehastierprices")]
        public IActionResult UpdateHasTierPricesPOST(PriceManagerSettingsModel model)
        {
            // Check permissions.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();

            //a vendor has no permissions
            if (_workContext.CurrentVendor != null)
                return AccessDeniedView();


            // Update HasTierPrices to all product.
            var commandText = 
                "UPDATE [dbo].[Product]" +
                "SET[HasTierPrices] = 0 WHERE [Id] in (" +
                " SELECT p.Id FROM Product p WHERE p.Id IN (" +
                "  SELECT pr.Id AS [ProdId]" +
                "    FROM[dbo].[Product] Pr" +
                "    LEFT JOIN[dbo].[TierPrice] Pri ON Pr.Id = Pri.ProductId" +
                "    WHERE Pri.Id IS NULL) AND p.HasTierPrices = 1)";
            // Picks the path by provider type. Only on SQL Server is the bracketed SQL text run
            // directly; other providers use the repository loop below.
            if (EngineContext.Current.Resolve<INopDataProvider>() is Nop.Data.DataProviders.MsSqlNopDataProvider)
                EngineContext.Current.Resolve<IDbContext>().ExecuteSqlCommand(commandText);
            else
            {
                // Repositories are resolved per call from the engine rather than injected.
                var productRepository = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<Product>>();
                var tierPriceRepository = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<TierPrice>>();
                // The subquery finds flagged products with no matching tier price. ToList
                // materialises them before updating, so updates do not run while the query is
                // still being read.
                foreach (var product in productRepository.Table.Where(p => p.HasTierPrices && !tierPriceRepository.Table.Any(t => t.ProductId == p.Id)).ToList())
                {
                    // Each product is saved with its own Update call, so the number of database
                    // writes grows with the number of matched products.
                    product.HasTierPrices = false;
                    productRepository.Update(product);
                }
            }

            // No success notification is added, so the page reloads without a message.
            return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
        }

        /// <summary>
        /// Chosen by the "removeduplicatetierprices" button. For each ProductId, Quantity, StoreId
        /// and CustomerRoleId combination it keeps the row with the smallest Id and deletes the
        /// rest. Price is not part of the key, so rows with the same key but different prices still
        /// count as duplicates: ids 10, 12 and 15 sharing a key leave only 10.
        /// </summary>
        [HttpPost, ActionName("Configure")]
        [FormValueRequired("removeduplicatetierprices")]
        public IActionResult RemoveDuplicateTierPricesPOST(PriceManagerSettingsModel model)
        {
            // Check permissions.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();

            //a vendor has no permissions
            if (_workContext.CurrentVendor != null)
                return AccessDeniedView();


            // MIN(tp.Id) per group is the survivor; every row not in that set is deleted in one
            // statement.
            var commandText = 
                "DELETE FROM TierPrice " +
                "WHERE Id NOT IN (" +
                "SELECT MIN(tp.Id) FROM TierPrice AS tp " +
                "GROUP BY tp.ProductId, tp.Quantity, tp.StoreId, tp.CustomerRoleId" +
                ")";
            // Same provider switch as the HasTierPrices action: raw SQL only for SQL Server.
            if (EngineContext.Current.Resolve<INopDataProvider>() is Nop.Data.DataProviders.MsSqlNopDataProvider)
                EngineContext.Current.Resolve<IDbContext>().ExecuteSqlCommand(commandText);
            else
            {
                var tierPriceRepository = EngineContext.Current.Resolve<Nop.Core.Data.IRepository<TierPrice>>();
                // Loads the entire TierPrice table into memory, then groups there. In each group,
                // ordering by Id and skipping one keeps the lowest Id, matching the SQL path.
                foreach (var duplicates in tierPriceRepository.Table.ToList().GroupBy(t => new { t.ProductId, t.Quantity, t.StoreId, t.CustomerRoleId }))
                    foreach (var tierPrice in duplicates.OrderBy(t => t.Id).Skip(1))
                        tierPriceRepository.Delete(tierPrice);
            }

            return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Asks the logger to clear its file, then reloads the page without a notification.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            _logger.ClearLogFile();
            return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
        }

        /// <summary>
        /// Streams the log back as a text/plain download named after the file on disk. If the file
        /// does not exist, the admin is returned to Configure with no message.
        /// </summary>
        public IActionResult GetLogFile()
        {
            var pathlog = _logger.GetLogFilePath();
            // Existence is checked through the platform file provider, while the read below uses
            // System.IO.File directly on the same path.
            if (EngineContext.Current.Resolve<INopFileProvider>().FileExists(pathlog))
            {
                // The whole file is read into memory before it is returned.
                byte[] logFileContents = System.IO.File.ReadAllBytes(pathlog);
                string filename = Path.GetFileName(pathlog);
                return File(logFileContents, MimeTypes.TextPlain, filename);
            }
            else
            {
                return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
            }
        }
        #endregion Other Methods


        #region Export / Import
        /// <summary>
        /// Builds an ExportCondition from the posted filters and column choices, runs the export
        /// into memory and returns the bytes as an xlsx download. AdminAntiForgery requires a valid
        /// antiforgery token on the post.
        /// </summary>
        [AdminAntiForgery]
        [HttpPost]
        public IActionResult ExportPriceToFile(PriceManagerSettingsModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();

            //a vendor can see only own products
            if (_workContext.CurrentVendor != null)
            {
                // A vendor login replaces any submitted vendor filter, so vendors only export
                // their own products.
                model.SearchVendorId = _workContext.CurrentVendor.Id;
            }

            //save it
            _priceManagerSettings.CreateHeaderLine = model.CreateHeaderLine;
            // The header-line choice is persisted before the export runs, so it is kept even if
            // the export fails.
            _settingService.SaveSetting(_priceManagerSettings);
            

            // Defaults to Id when no export key is posted.
            ProductKey productKey = ProductKey.Id;
            if (!string.IsNullOrEmpty(model.ExportProductKey))
            {
                // An unrecognised name makes Enum.Parse throw here, before the try block below, so
                // this error is not turned into a notification.
                productKey = (ProductKey)Enum.Parse(typeof(ProductKey), model.ExportProductKey);
            }
            // The name uses the server's local time in yyyyMMdd_HHmmss form, so exports a second
            // or more apart get different names.
            var fileName = string.Format("pricemanager_{0}.xlsx",
                DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            // Collects search filters and export options in one object for the price service. Date
            // bounds are converted from the admin's time zone to UTC, and an empty bound stays
            // null.
            ExportCondition ExpConditions = new ExportCondition
            {
                SearchProductName = model.SearchProductName,
                SearchCategoryId = model.SearchCategoryId,
                SearchIncludeSubCategories = model.SearchIncludeSubCategories,
                SearchManufacturerId = model.SearchManufacturerId,
                SearchStoreId = model.SearchStoreId,
                SearchVendorId = model.SearchVendorId,
                SearchProductTypeId = model.SearchProductTypeId,
                SearchPublishedId = model.SearchPublishedId,
                AvailableForSale = model.AvailableForSale,
                SearchProductSpecificationId = model.SearchProductSpecificationId,
                SearchProductSpecificationOptionId = model.SearchProductSpecificationOptionId,
                CreatedOnFromUtc = model.ExportCreatedOnFrom == null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.ExportCreatedOnFrom.Value, _dateTimeHelper.CurrentTimeZone),
                CreatedOnToUtc = model.ExportCreatedOnTo == null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.ExportCreatedOnTo.Value, _dateTimeHelper.CurrentTimeZone),
                CreateHeaderLine = model.CreateHeaderLine,
                ExportExtraParameters = model.ExportExtraParameters,
                ExportProductKey = productKey,
                ExportPrice = model.ExportPrice,
                ExportOldPrice = model.ExportOldPrice,
                ExportPriceCost = model.ExportPriceCost,
                ExportTierPrices = model.ExportTierPrices,
                ExportTierPricesFormatId = model.ExportTierPricesFormatId,
                ExportProductCombinationPrice = model.ExportProductCombinationPrice
            };
            // Any exception from resolving or running the export becomes an error notification
            // carrying the exception message, followed by a redirect.
            try
            {
                // The export service is resolved from the engine at call time.
                var priceManager = EngineContext.Current.Resolve<IPriceManagerService>();
                byte[] bytes;
                // ToArray copies the written bytes out before the stream is disposed, so the File
                // result does not depend on the stream.
                using (var stream = new MemoryStream())
                {
                    priceManager.ExportPrice(stream, ExpConditions);
                    bytes = stream.ToArray();
                }
                // Sent with the xlsx content type and the timestamped name built above.
                return File(bytes, MimeTypes.TextXlsx, fileName);
            }
            catch (Exception exc)
            {
                ErrorNotification(exc.Message);
                return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
            }
        }

        /// <summary>
        /// Advanced CSV price import. It needs a non-empty upload and an idle background runner,
        /// saves the chosen key options, builds an ImportCondition, and hands the file text and
        /// conditions to the async runner.
        /// </summary>
        [AdminAntiForgery]
        [HttpPost]
        public IActionResult ImportPriceFromFile(PriceManagerSettingsModel model, IFormFile importcsvfile)
        {
            //permission validation
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();
            //a vendor has no permissions
            if (_workContext.CurrentVendor != null)
                return AccessDeniedView();
            // Here the enum parsing sits inside the try, so an unknown key name surfaces as an
            // error notification.
            try
            {
                // A missing or zero-length upload goes to the "UploadFile" error branch below.
                if (importcsvfile != null && importcsvfile.Length > 0)
                {
                    // When a task is already running, the upload is dropped and the page reloads
                    // with no notification.
                    if (!_asyncRunner.IsRunning())
                    {
                        string textfromcsv = "";
                        // The whole upload is decoded as UTF-8 into one string before the task
                        // starts.
                        using (StreamReader reader = new StreamReader(importcsvfile.OpenReadStream(), Encoding.UTF8))
                        {
                            textfromcsv = reader.ReadToEnd();
                        }

                        // Product key defaults to Id; the parsed or default value is saved for the
                        // next page render.
                        ProductKey productKey = ProductKey.Id;
                        if (!string.IsNullOrEmpty(model.ImportProductKey))
                        {
                            productKey = (ProductKey)Enum.Parse(typeof(ProductKey), model.ImportProductKey);
                        }
                        _priceManagerSettings.ImportProductKey = productKey;


                        // Both price keys default to Price when the posted value is empty, and
                        // each is written back to the settings.
                        PriceKey toKey = PriceKey.Price;
                        if (!string.IsNullOrEmpty(model.ImportToPriceKey))
                        {
                            toKey = (PriceKey)Enum.Parse(typeof(PriceKey), model.ImportToPriceKey);
                        }
                        _priceManagerSettings.ImportToPriceKey = toKey;
                        PriceKey fromKey = PriceKey.Price;
                        if (!string.IsNullOrEmpty(model.ImportFromPriceKey))
                        {
                            fromKey = (PriceKey)Enum.Parse(typeof(PriceKey), model.ImportFromPriceKey);
                        }
                        _priceManagerSettings.ImportFromPriceKey = fromKey;

                        // One save covers the three key choices. Other import options in the model
                        // are passed on but not persisted.
                        _settingService.SaveSetting(_priceManagerSettings);

                        // Key choices come from the settings just saved; every other option is
                        // taken straight from the posted model.
                        ImportCondition ImpConditions = new ImportCondition
                        {
                            ImportProductKey = _priceManagerSettings.ImportProductKey,
                            UpdatePrice = model.UpdatePrice,
                            UpdateOldPrice = model.UpdateOldPrice,
                            UpdateProductCost = model.UpdateProductCost,
                            UpdateTiersPrice = model.UpdateTiersPrice,
                            AdvancedUpdating = model.AdvancedUpdating,
                            ImportToPriceKey = _priceManagerSettings.ImportToPriceKey,
                            ImportToTierQuantity = model.ImportToTierQuantity,
                            ImportToTierStoreId = model.ImportToTierStoreId,
                            ImportToTierCustomerRoleId = model.ImportToTierCustomerRoleId,
                            ImportFromPriceKey = _priceManagerSettings.ImportFromPriceKey,
                            ImportFromTierQuantity = model.ImportFromTierQuantity,
                            UsePercentage = model.ImportUsePercentage,
                            PricePercentage = model.ImportPricePercentage,
                            RoundingXNumberOfDigits = model.ImportRoundingXNumberOfDigits,
                            AddInThe99Cents = model.ImportAddInThe99Cents,
                            SkipHeaderLine = model.SkipHeaderLine,
                            RemoveOldTierPrices = model.ImportRemoveOldTierPrices
                        };
                        // Receives the conditions and the whole CSV text.
                        _asyncRunner.RunTaskImportAsync(ImpConditions, textfromcsv);
                    }
                    else
                        return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });

                    // Picks the message from TaskReport.ItemUpdated as it stands when this line
                    // runs. A value of 25 yields Success1 formatted with 25; 0 yields Success2.
                    if (TaskReport.ItemUpdated > 0)
                    {
                        SuccessNotification(string.Format(
                            _localizationService.GetResource("Plugins.MelveVo.PriceManager.Import.Success1"),
                            TaskReport.ItemUpdated));
                    }
                    else
                    {
                        SuccessNotification(
                            _localizationService.GetResource("Plugins.MelveVo.PriceManager.Import.Success2"));
                    }
                    return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
                }
                else
                {
                    // Reached for a null or empty upload; nothing is saved or started.
                    ErrorNotification(_localizationService.GetResource("Admin.Common.UploadFile"));
                    return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
                }
            }
            catch (Exception exc)
            {
                ErrorNotification(exc.Message);
                return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
            }
        }

        /// <summary>
        /// Simple CSV import with only a product key, one price key, the header flag and the
        /// tier-removal flag. Like the advanced import, it runs only with a non-empty file and an
        /// idle runner.
        /// </summary>
        [AdminAntiForgery]
        [HttpPost]
        public IActionResult SimpleImportPriceFromFile(PriceManagerSettingsModel model, IFormFile simpleimportcsvfile)
        {
            //permission validation
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();
            //a vendor has no permissions
            if (_workContext.CurrentVendor != null)
                return AccessDeniedView();
            try
            {
                // An empty or missing file shows the "UploadFile" error and starts nothing.
                if (simpleimportcsvfile != null && simpleimportcsvfile.Length > 0)
                {
                    // A busy runner means a silent redirect.
                    if (!_asyncRunner.IsRunning())
                    {
                        string textfromcsv = "";
                        using (StreamReader reader = new StreamReader(simpleimportcsvfile.OpenReadStream(), Encoding.UTF8))
                        {
                            textfromcsv = reader.ReadToEnd();
                        }
                        // Only the header-skip flag is persisted; the key choices below are not
                        // saved.
                        _priceManagerSettings.SimpleImportSkipHeaderLine = model.SimpleImportSkipHeaderLine;
                        _settingService.SaveSetting(_priceManagerSettings);

                        // Keys default to Id and Price when the form sends nothing. An unknown
                        // name throws inside the try and becomes a notification.
                        ProductKey productKey = ProductKey.Id;
                        if (!string.IsNullOrEmpty(model.SimpleImportProductKey))
                        {
                            productKey = (ProductKey)Enum.Parse(typeof(ProductKey), model.SimpleImportProductKey);
                        }
                        PriceKey priceKey = PriceKey.Price;
                        if (!string.IsNullOrEmpty(model.SimpleImportPriceKey))
                        {
                            priceKey = (PriceKey)Enum.Parse(typeof(PriceKey), model.SimpleImportPriceKey);
                        }

                        // The condition is built from parsed keys and posted flags only.
                        SimpleImportCondition SimImpConditions = new SimpleImportCondition
                        {
                            ImportProductKey = productKey,
                            ImportPriceKey = priceKey,
                            SkipHeaderLine = model.SimpleImportSkipHeaderLine,
                            RemoveOldTierPrices = model.SimpleImportRemoveOldTierPrices
                        };
                        // Uses its own runner entry point, separate from the advanced import.
                        _asyncRunner.RunTaskSimpleImportAsync(SimImpConditions, textfromcsv);
                    }
                    else
                        return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });

                    // Same count check as the advanced import, but with the simple-import resource
                    // texts.
                    if (TaskReport.ItemUpdated > 0)
                    {
                        SuccessNotification(string.Format(
                            _localizationService.GetResource("Plugins.MelveVo.PriceManager.Simple.Import.Success1"),
                            TaskReport.ItemUpdated));
                    }
                    else
                    {
                        SuccessNotification(
                            _localizationService.GetResource("Plugins.MelveVo.PriceManager.Simple.Import.Success2"));
                    }
                    return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
                }
                else
                {
                    ErrorNotification(_localizationService.GetResource("Admin.Common.UploadFile"));
                    return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
                }
            }
            catch (Exception exc)
            {
                ErrorNotification(exc.Message);
                return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
            }
        }
        #endregion Export / Import

        #region Mass Update
        /// <summary>
        /// Validates access, refuses to start while a task runs, persists every mass-update option,
        /// then sends an UpdateCondition to the background runner. Progress shows up on later
        /// Configure renders through IsRunning and the thread message.
        /// </summary>
        [AdminAntiForgery]
        [HttpPost]
        public IActionResult MassUpdate(PriceManagerSettingsModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();
            //a vendor has no permissions
            if (_workContext.CurrentVendor != null)
                return AccessDeniedView();


            // Checked before anything is saved, so a busy runner leaves the settings unchanged.
            if (_asyncRunner.IsRunning())
            {
                return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
            }
            //save
            if (!string.IsNullOrEmpty(model.MassUpdateToPriceKey))
            {
                // Each price key is overwritten only when posted non-empty; an empty value keeps
                // the previously saved key.
                _priceManagerSettings.MassUpdateToPriceKey = (PriceKey)Enum.Parse(typeof(PriceKey), model.MassUpdateToPriceKey);
            }
            if (!string.IsNullOrEmpty(model.MassUpdateFromPriceKey))
            {
                _priceManagerSettings.MassUpdateFromPriceKey = (PriceKey)Enum.Parse(typeof(PriceKey), model.MassUpdateFromPriceKey);
            }
            // All remaining mass-update options are copied as posted, with no range checks here.
            _priceManagerSettings.MassUpdateToTierQuantity = model.MassUpdateToTierQuantity;
            _priceManagerSettings.MassUpdateToTierStoreId = model.MassUpdateToTierStoreId;
            _priceManagerSettings.MassUpdateToTierCustomerRoleId = model.MassUpdateToTierCustomerRoleId;
            _priceManagerSettings.MassUpdateTierCreateIfNoExists = model.MassUpdateTierCreateIfNoExists;
            _priceManagerSettings.MassUpdateFromTierStoreId = model.MassUpdateFromTierStoreId;
            _priceManagerSettings.MassUpdateFromTierCustomerRoleId = model.MassUpdateFromTierCustomerRoleId;
            _priceManagerSettings.MassUpdateFromTierQuantity = model.MassUpdateFromTierQuantity;
            _priceManagerSettings.AnotherSourcePricing = model.AnotherSourcePricing;
            _priceManagerSettings.UsePercentage = model.UsePercentage;
            _priceManagerSettings.PricePercentage = model.PricePercentage;
            _priceManagerSettings.PriceAmount = model.PriceAmount;
            _priceManagerSettings.RoundingXNumberOfDigits = model.RoundingXNumberOfDigits;
            _priceManagerSettings.AddInThe99Cents = model.AddInThe99Cents;
            // Saved before the condition is built, because the condition below reads these values
            // back from the settings object.
            _settingService.SaveSetting(_priceManagerSettings);

            //set model
            UpdateCondition UpConditions = new UpdateCondition
            {
                SearchProductName = model.SearchProductName,
                SearchCategoryId = model.SearchCategoryId,
                SearchIncludeSubCategories = model.SearchIncludeSubCategories,
                SearchManufacturerId = model.SearchManufacturerId,
                SearchStoreId = model.SearchStoreId,
                SearchVendorId = model.SearchVendorId,
                SearchProductTypeId = model.SearchProductTypeId,
                SearchPublishedId = model.SearchPublishedId,
                AvailableForSale = model.AvailableForSale,
                SearchProductSpecificationId = model.SearchProductSpecificationId,
                SearchProductSpecificationOptionId = model.SearchProductSpecificationOptionId,
                CreatedOnFromUtc = model.MassUpdateCreatedOnFrom == null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.MassUpdateCreatedOnFrom.Value, _dateTimeHelper.CurrentTimeZone),
                CreatedOnToUtc = model.MassUpdateCreatedOnTo == null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.MassUpdateCreatedOnTo.Value, _dateTimeHelper.CurrentTimeZone),
                MassUpdateToPriceKey = _priceManagerSettings.MassUpdateToPriceKey,
                MassUpdateFromPriceKey = _priceManagerSettings.MassUpdateFromPriceKey,
                MassUpdateToTierQuantity = _priceManagerSettings.MassUpdateToTierQuantity,
                MassUpdateToTierStoreId = _priceManagerSettings.MassUpdateToTierStoreId,
                MassUpdateToTierCustomerRoleId = _priceManagerSettings.MassUpdateToTierCustomerRoleId,
                MassUpdateTierCreateIfNoExists = _priceManagerSettings.MassUpdateTierCreateIfNoExists,
                AnotherSourcePricing = _priceManagerSettings.AnotherSourcePricing,
                MassUpdateFromTierStoreId = _priceManagerSettings.MassUpdateFromTierStoreId,
                MassUpdateFromTierCustomerRoleId = _priceManagerSettings.MassUpdateFromTierCustomerRoleId,
                MassUpdateFromTierQuantity = _priceManagerSettings.MassUpdateFromTierQuantity,
                RoundingXNumberOfDigits = _priceManagerSettings.RoundingXNumberOfDigits,
                AddInThe99Cents = _priceManagerSettings.AddInThe99Cents,
                UsePercentage = _priceManagerSettings.UsePercentage,
                PricePercentage = _priceManagerSettings.PricePercentage,
                PriceAmount = _priceManagerSettings.PriceAmount
            };
            // After starting the run, the action redirects with no notification.
            _asyncRunner.RunTaskUpdateAsync(UpConditions);
            return RedirectToAction("Configure", "PriceManagerSettings", new { area = AreaNames.Admin });
        }
        #endregion Mass Update
    }
}
