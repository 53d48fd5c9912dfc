/*
 * Serves the admin pages that configure the sticker plugin, create sample stickers and handle its
 * log file, each action first requiring the ManageSettings permission. The GET Configure action
 * builds a ConfigureModel from the injected StickerManagerSettings and WidgetSettings, fills the
 * top-menu zone list from an XML file in the plugin folder, and adds warnings from PluginCheck.
 * The POST action writes the form back into those same settings objects, saves them, clears the
 * widget cache, and then calls the GET action to render the page again. CreateSampleData picks up
 * to four published products and attaches four sample stickers to them. ClearLogFile and
 * GetLogFile pass through to the _Log helper and return to Configure.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Extensions;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Xml;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.StickerManager.Controllers.Admin;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public partial class StickerManagerSettingsController : BasePluginController
{
    #region Ctor

    /// <summary>
    /// The services and settings are supplied by the container. The helpers _TestData and _Log are
    /// created here, and _Log gets the debug flag as it stood when this controller was built.
    /// </summary>
    public StickerManagerSettingsController(ISettingService settingService,
        IStickerManagerService stickerService,
        IProductService productService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IPermissionService permissionService,
        INopFileProvider nopFileProvider,
        ILogger logger,
        WidgetSettings widgetSettings,
        StickerManagerSettings stickersSettings
        )
    {
        _settingService = settingService;
        _stickerService = stickerService;
        _productService = productService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _nopFileProvider = nopFileProvider;
        _logger = logger;
        _widgetSettings = widgetSettings;
        _settings = stickersSettings;
        _TestData = new TestDataPlugin();
        // This is read once, so a debug flag changed in the POST action reaches _Log only on a
        // later request, when a new controller is built.
        _debug = _settings.showDebugInfo;
        _Log = new AllaVex(_debug);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Builds the choices for the top-menu dropdown from every text node in the plugin's XML file,
    /// in document order. Element and end-element nodes are skipped, so nesting has no effect.
    /// </summary>
    private async Task<IList<string>> GetWidgetZonesAsync()
    {
        List<string> widgetZones = new();
        // If the file is missing or malformed, the error is logged and the zones read before the
        // failure are still returned, so the page renders with a shorter or empty list.
        try
        {
            using XmlTextReader xmlReader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath(PluginLog.Folder + PluginLog.FileNameUpdate));
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        break;
                    case XmlNodeType.Text:
                        widgetZones.Add(xmlReader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync(ex.Message, ex);
        }
        return widgetZones;
    }

    private void ErrorNotification(string message, bool persistForTheNextRequest = true)
    {
        _notificationService.ErrorNotification(message, persistForTheNextRequest);
    }

    private void SuccessNotification(string message, bool persistForTheNextRequest = true)
    {
        _notificationService.SuccessNotification(message, persistForTheNextRequest);
    }

    /// <summary>
    /// Views are addressed by full path under the plugin folder, for example "Configure" becomes
    /// PluginLog.Folder + "Views/Configure.cshtml".
    /// </summary>
    private string GetViewPath(string viewName)
    {
        return $"{PluginLog.Folder}Views/{viewName}.cshtml";
    }

    /// <summary>
    /// Shows at most one error. The expired check comes first, so an expired install never also
    /// shows the serial message.
    /// </summary>
    private async Task PluginCheck()
    {
        if (_TestData.IsExpired)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("ZENDATRA.Plugin.Misc.StickerManager.ErrorExpired"));
        }
        else if(!_TestData.IsRegisted)
        {
            ErrorNotification(await _localizationService.GetResourceAsync("ZENDATRA.Plugin.Misc.StickerManager.Serial.IncorrectSerial"));
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Renders the settings page, and is also the shared exit of the POST action. Because of that,
    /// the model always reflects the stored settings rather than the submitted form.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
		if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
			return AccessDeniedView();

        // Locale resources are updated before any resource strings are read further down in this
        // request.
        await InstallLocaleResources.UpdateAsync();

        ConfigureModel model = new ConfigureModel
        {
            Enabled = _widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName) ? true : false,
            SerialNumber = _settings.SerialNumber,
            showDebugInfo = _settings.showDebugInfo,
            AllowCustomersToSelectPageSize = _settings.AllowCustomersToSelectPageSize,
            PageSizeOptions = _settings.PageSizeOptions,
            PageSize = _settings.PageSize,
            TopMenuWidgetZone = _settings.TopMenuWidgetZone,
            IsRegisted = _TestData.IsRegisted,
            StoreUrl = _TestData.StoreUrl,
        };

        foreach (string zone in await GetWidgetZonesAsync())
        {
            model.AvailableWidgetsTopMenu.Add(new SelectListItem { Text = zone, Value = zone});
        }

        // Runs on every render, including the one after a save, so a bad serial shows next to the
        // success message.
        await PluginCheck();

        return View(GetViewPath("Configure"), model);
    }

    /// <summary>
    /// Saves the form. The settings objects are the injected instances, so the changes below are
    /// what the following call to Configure() reads.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(ConfigureModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        // Invalid input skips every save and re-renders from the stored settings.
        if (!ModelState.IsValid)
            return await Configure();

        // Null or empty becomes "", and anything else is trimmed, so "  ABC  " is stored as "ABC".
        _settings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
        _settings.showDebugInfo = model.showDebugInfo;
        _settings.AllowCustomersToSelectPageSize = model.AllowCustomersToSelectPageSize;
        _settings.PageSizeOptions = model.PageSizeOptions;
        _settings.PageSize = model.PageSize;
        _settings.TopMenuWidgetZone = model.TopMenuWidgetZone;
        await _settingService.SaveSettingAsync(_settings);
        //the plugin's widget zones include the top-menu zone
        await EngineContext.Current.Resolve<Nop.Core.Caching.IStaticCacheManager>().RemoveByPrefixAsync(Nop.Web.Framework.Models.Cms.WidgetModelDefaults.WidgetPrefixCacheKey);

        // This runs after the serial number has been saved.
        await _TestData.RefreshRegisterAsync();

        // WidgetSettings is saved only when membership actually changes. The Contains checks keep
        // the system name from being added twice.
        if (model.Enabled)
        {
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(PluginLog.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
        }
        else
        {
            if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginLog.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Remove(PluginLog.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
        }

        SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        return await Configure();

    }

    /// <summary>
    /// Adds four sample stickers with pictures and links them to products. Nothing checks for
    /// earlier samples, so each call inserts four more stickers and links.
    /// </summary>
    public async Task<IActionResult> CreateSampleData()
    {
		if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
			return AccessDeniedView();


		// The four slots are filled in order, each product taking the first empty slot. First come
		// homepage products, then, if any slot is still 0, all products. Only published,
		// non-deleted products count.
		int productId1 = 0, productId2 = 0, productId3 = 0, productId4 = 0;
        if (productId1 == 0 || productId2 == 0 || productId3 == 0 || productId4 == 0)
        {
            foreach (var product in await _productService.GetAllProductsDisplayedOnHomepageAsync())
            {
                if (product != null && !product.Deleted && product.Published)
                {
                    if (productId1 == 0)
                        productId1 = product.Id;
                    else if (productId2 == 0)
                        productId2 = product.Id;
                    else if (productId3 == 0)
                        productId3 = product.Id;
                    else if (productId4 == 0)
                        productId4 = product.Id;
                }

                // Stops once all four slots hold an id. If fewer qualifying products exist, the
                // remaining slots stay 0 and their links are skipped below.
                if (productId1 != 0 && productId2 != 0 && productId3 != 0 && productId4 != 0)
                    break;
            }
        }
        // Example: with two qualifying homepage products A and B, productId1 = A and productId2 =
        // B, and this search fills slots 3 and 4 from the general product list.
        if (productId1 == 0 || productId2 == 0 || productId3 == 0 || productId4 == 0)
        {
            // Page index 0 with int.MaxValue as page size asks for the whole catalogue in one
            // page.
            foreach (var product in (await _productService.SearchProductsAsync(0, int.MaxValue, null, null, 0, 0)))
            {
                if (product != null && !product.Deleted && product.Published)
                {
                    if (productId1 == 0)
                        productId1 = product.Id;
                    else if (productId2 == 0)
                        productId2 = product.Id;
                    else if (productId3 == 0)
                        productId3 = product.Id;
                    else if (productId4 == 0)
                        productId4 = product.Id;
                }

                if (productId1 != 0 && productId2 != 0 && productId3 != 0 && productId4 != 0)
                    break;
            }
        }

        //Stickers
        var _pictureService = EngineContext.Current.Resolve<IPictureService>();

        INopFileProvider fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        // The four PNG files are read from the plugin's SampleImages folder.
        string sampleImagesPath = fileProvider.MapPath(PluginLog.Folder + "SampleImages/");

        int pictureId = 0;
        // A missing file or a failed insert is swallowed and leaves PictureId at 0, so the sticker
        // is still created, just without a picture.
        try
        {
            pictureId = (await _pictureService.InsertPictureAsync(
                await _nopFileProvider.ReadAllBytesAsync(sampleImagesPath + "sticker_sale.png"),
                MimeTypes.ImagePng,
                await _pictureService.GetPictureSeNameAsync("sticker_sale"))).Id;
        }
        catch { pictureId = 0; }
        // Every sample sticker is active from 10 days before now until 4 years after now, taken
        // from DateTime.Now.
        StickerRecord sticker1 = new StickerRecord
        {
            Published = true,
            SystemName = "sticker_sale",
            PictureId = pictureId,
            Description = "Produkt mit Sonderangebot",
            DatenStartUtc = DateTime.Now.AddDays(-10),
            DatenEndUtc = DateTime.Now.AddYears(4),
        };
        // Called before the insert so the stored record includes whatever sizes this sets from the
        // picture.
        sticker1.UpdatePictureSizes();
        await _stickerService.InsertStickerRecordAsync(sticker1);
        // Links use the sticker's Id after the insert. The pattern below gives sticker k to
        // products 1..k, so product 1 gets all four stickers and product 4 only the last one.
        if (productId1 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker1.Id,
                ProductId = productId1
            });


        // pictureId is reused from the previous block, so it must be reset on failure, as the
        // catch does, or the earlier picture would be attached.
        try
        {
            pictureId = (await _pictureService.InsertPictureAsync(
                await _nopFileProvider.ReadAllBytesAsync(sampleImagesPath + "sticker_new.png"),
                MimeTypes.ImagePng,
                await _pictureService.GetPictureSeNameAsync("sticker_new"))).Id;
        }
        catch { pictureId = 0; }
        StickerRecord sticker2 = new StickerRecord
        {
            Published = true,
            SystemName = "sticker_new",
            PictureId = pictureId,
            Description = "Produkt mit 30% Rabatt",
            DatenStartUtc = DateTime.Now.AddDays(-10),
            DatenEndUtc = DateTime.Now.AddYears(4),
        };
        sticker2.UpdatePictureSizes();
        await _stickerService.InsertStickerRecordAsync(sticker2);
        if (productId1 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker2.Id,
                ProductId = productId1
            });
        if (productId2 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker2.Id,
                ProductId = productId2
            });

        try
        {
            pictureId = (await _pictureService.InsertPictureAsync(
                await _nopFileProvider.ReadAllBytesAsync(sampleImagesPath + "sticker_discount.png"),
                MimeTypes.ImagePng,
                await _pictureService.GetPictureSeNameAsync("sticker_discount"))).Id;
        }
        catch { pictureId = 0; }
        StickerRecord sticker3 = new StickerRecord
        {
            Published = true,
            SystemName = "sticker_discount",
            PictureId = pictureId,
            Description = "Verkaufsschlager",
            DatenStartUtc = DateTime.Now.AddDays(-10),
            DatenEndUtc = DateTime.Now.AddYears(4),
        };
        sticker3.UpdatePictureSizes();
        await _stickerService.InsertStickerRecordAsync(sticker3);
        if (productId1 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker3.Id,
                ProductId = productId1
            });
        if (productId2 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker3.Id,
                ProductId = productId2
            });
        if (productId3 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker3.Id,
                ProductId = productId3
            });

        try
        {
            pictureId = (await _pictureService.InsertPictureAsync(
                await _nopFileProvider.ReadAllBytesAsync(sampleImagesPath + "sticker_custom.png"),
                MimeTypes.ImagePng,
                await _pictureService.GetPictureSeNameAsync("sticker_custom"))).Id;
        }
        catch { pictureId = 0; }
        // The last sticker is linked to every product found, up to four.
        StickerRecord sticker4 = new StickerRecord
        {
            Published = true,
            SystemName = "sticker_custom",
            PictureId = pictureId,
            Description = "Produktethik bevorzugt",
            DatenStartUtc = DateTime.Now.AddDays(-10),
            DatenEndUtc = DateTime.Now.AddYears(4),
        };
        sticker4.UpdatePictureSizes();
        await _stickerService.InsertStickerRecordAsync(sticker4);
        if (productId1 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker4.Id,
                ProductId = productId1
            });
        if (productId2 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker4.Id,
                ProductId = productId2
            });
        if (productId3 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker4.Id,
                ProductId = productId3
            });
        if (productId4 != 0)
            await _stickerService.InsertStickerProductAsync(new StickerProduct
            {
                StickerId = sticker4.Id,
                ProductId = productId4
            });

        // Redirects instead of rendering, so a browser refresh repeats the GET Configure, not the
        // sample insert.
        return RedirectToAction("Configure", "StickerManagerSettings", new { area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Clears the plugin's own log through _Log, then returns to the settings page.
    /// </summary>
    public async Task<IActionResult> ClearLogFile()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        _Log.ClearLogFile();

        return RedirectToAction("Configure", "StickerManagerSettings", new { area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Sends the plugin log as a plain-text download named after the log file. When _Log returns
    /// null bytes, the user goes back to the settings page instead.
    /// </summary>
    public async Task<IActionResult> GetLogFile()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
            return AccessDeniedView();

        byte[] fileBytes = await _Log.ReadAllBytesAsync();
        if (fileBytes != null)
            return File(fileBytes, MimeTypes.TextPlain, _nopFileProvider.GetFileName(_Log.GetLogFilePath()));
        else
            return RedirectToAction("Configure", "StickerManagerSettings", new { area = AreaNames.ADMIN });
    }

    #endregion

    #region Fields

    private readonly ISettingService _settingService;
    private readonly IStickerManagerService _stickerService;
    private readonly IProductService _productService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly INopFileProvider _nopFileProvider;
    private readonly ILogger _logger;
    /// <summary>
    /// Shared with the rest of the site's widget handling. The POST action edits
    /// ActiveWidgetSystemNames on this instance before saving it.
    /// </summary>
    private readonly WidgetSettings _widgetSettings;
    /// <summary>
    /// Read by the GET action and changed then saved by the POST action, which is why the POST must
    /// finish updating it before calling Configure().
    /// </summary>
    private readonly StickerManagerSettings _settings;
    private readonly TestDataPlugin _TestData;
    private readonly AllaVex _Log;
    /// <summary>
    /// Copied from showDebugInfo in the constructor and used only to set up _Log.
    /// </summary>
    private bool _debug;

    #endregion
}
