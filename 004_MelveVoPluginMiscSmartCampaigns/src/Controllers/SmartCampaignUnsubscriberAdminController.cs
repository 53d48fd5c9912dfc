/*
 * Admin screen for keeping the list of unsubscribed email addresses per store. The grid page loads
 * through the model factory, and the grid's inline insert, update and delete calls answer with
 * JSON. CSV import and export, plus a wipe of the whole table, come back to the list page.
 * ExportCsv and ClearAll both post to the action name "List" and are told apart by which form
 * button was submitted. The debug flag is read from settings once per controller instance and
 * gates every debug log call.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Code;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Factories;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Controllers;

public class SmartCampaignUnsubscriberAdminController : BaseAdminController
{
    /// <summary>
    /// Only ClearAll uses the repository directly; every other read or write goes through the
    /// unsubscriber service.
    /// </summary>
    private readonly IRepository<SmartCampaignUnsubscriber> _smartCampaignUnsubscriberRepository;
    private readonly ISmartCampaignModelFactory _smartCampaignModelFactory;
    private readonly ISmartCampaignUnsubscriberService _smartCampaignUnsubscriberService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;

    private readonly SmartCampaignSettings _settings;
    private readonly TestDataPlugin _testDataplugin;
    private readonly AllaVex _allaVex;
    /// <summary>
    /// Copied from settings in the constructor, so a settings change made during this controller's
    /// lifetime is not picked up.
    /// </summary>
    private bool _allowToDebug;

    public SmartCampaignUnsubscriberAdminController(IRepository<SmartCampaignUnsubscriber> smartCampaignUnsubscriberRepository,
            ISmartCampaignModelFactory smartCampaignModelFactory, 
            ISmartCampaignUnsubscriberService smartCampaignUnsubscriberService,
            ILocalizationService localizationService,
            INotificationService notificationService, 
            SmartCampaignSettings smartCampaignssettings,
            TestDataPlugin vsn, AllaVex allaVex)
    {
        _smartCampaignUnsubscriberRepository = smartCampaignUnsubscriberRepository;
        _smartCampaignModelFactory = smartCampaignModelFactory;
        _smartCampaignUnsubscriberService = smartCampaignUnsubscriberService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _settings = smartCampaignssettings;
        _allowToDebug = _settings.showDebugInfo;
        _testDataplugin = vsn;
        _allaVex = allaVex;
    }

    private async Task DebugLog(string message)
    {
        // Nothing is logged unless the settings flag was on when the controller was built.
        if (_allowToDebug)
        {
            await _allaVex.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// The flag is passed through unchanged as the notification call's second argument; ShowMessage
    /// does the same for success notices.
    /// </summary>
    private void ShowErrorMessage(string message, bool durselfDestoy = true)
    {
        _notificationService.ErrorNotification(message, durselfDestoy);
    }

    private void ShowMessage(string message, bool durselfDestoy = true)
    {
        _notificationService.SuccessNotification(message, durselfDestoy);
    }

    private string MyView(string viewName)
    {
        // For example, MyView("UnsubscriberList") gives "~/Plugins/" + the plugin system name +
        // "/Views/Admin/UnsubscriberList.cshtml".
        return "~/Plugins/" + SmartCampaignDefaults.SystemName + "/Views/Admin/" + viewName + ".cshtml";
    }

    private async Task CheckLicense()
    {
        string message = await _testDataplugin.GetMessageAboutLicenceAsync();
        // A non-empty message only adds an error notice; it never stops the page from rendering.
        if (!string.IsNullOrEmpty(message))
        {
            ShowErrorMessage(message, durselfDestoy: true);
        }
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> List()
    {
        // Starts from an empty search model, so the first page load has no filters set.
        var model = await _smartCampaignModelFactory.PrepareUnsubscriberSearchModelAsync(new UnsubscriberSearchModel());
        await CheckLicense();
        return View(MyView("UnsubscriberList"), model);
    }


    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> List(UnsubscriberSearchModel searchModel)
    {
        var model = await _smartCampaignModelFactory.PrepareUnsubscriberListModelAsync(searchModel);
        // Grid data is returned as JSON, with paging taken from the posted search model.
        return Json(model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> UnsubscriberDelete(int id)
    {
        var unsubscriber = await _smartCampaignUnsubscriberService.GetUnsubscriberByIdAsync(id);

        if (unsubscriber == null)
            throw new ArgumentException("No unsubscriber found with the specified id");

        await _smartCampaignUnsubscriberService.DeleteUnsubscriberAsync(unsubscriber);

        return new NullJsonResult();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> UnsubscriberUpdate(UnsubscriberModel model)
    {
        if (!ModelState.IsValid)
            return ErrorJson(ModelState.SerializeErrors());

        var unsubscriber = await _smartCampaignUnsubscriberService.GetUnsubscriberByIdAsync(model.Id);

        if (unsubscriber == null)
        {
            ModelState.AddModelError("", "No unsubscriber found with this id");
            return ErrorJson(ModelState.SerializeErrors());
        }

        // Only Email is copied; StoreId stays as stored. No check is made against another row
        // already holding the same email and store.
        unsubscriber.Email = model.Email;

        await _smartCampaignUnsubscriberService.UpdateUnsubscriberAsync(unsubscriber);

        return new NullJsonResult();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> UnsubscriberInsert(UnsubscriberModel model)
    {
        if (!ModelState.IsValid)
            return ErrorJson(ModelState.SerializeErrors());

        // This rejects null, empty and whitespace-only emails even when model validation passed.
        if (String.IsNullOrWhiteSpace(model.Email))
        {
            return ErrorJson("Bad email");
        }

        // The lookup uses the email exactly as typed. CSV import lowercases first, so a mixed-case
        // manual entry may sit next to an imported lowercase one.
        var unsubscriber = await _smartCampaignUnsubscriberService.GetUnsubscriberByEmailandStoreIdAsync(model.Email, model.StoreId);

        // An existing entry is left as it is, and the call still reports Result = true, so
        // repeating an insert does no harm.
        if (unsubscriber == null)
        {
            unsubscriber = new SmartCampaignUnsubscriber
            {
                StoreId = model.StoreId,
                Email = model.Email
            };

            await _smartCampaignUnsubscriberService.InsertUnsubscriberAsync(unsubscriber);
        }


        return Json(new
        {
            Result = true
        });
    }

    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ImportCsv(IFormFile importcsvfile)
    {
        if (_allowToDebug) await DebugLog("Import CSV called");


        try
        {
            // A null or zero-length upload skips the loop and falls through to the FileEmpty error
            // notice.
            if (importcsvfile != null && importcsvfile.Length > 0)
            {
                var count = 0;
                var importedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                using (var reader = new CsvFileReader(importcsvfile.OpenReadStream()))
                {
                    var csvRow = new CsvRow();
                    // One CsvRow instance is refilled on every read instead of a new one being
                    // made per line.
                    while (await reader.ReadRowAsync(csvRow))
                    {
                        if (csvRow.Count < 1) continue; //wrong data

                        var email = (csvRow[0] ?? "").Trim();
                        if (string.IsNullOrWhiteSpace(email)) continue; //empty email

                        // Read storeId from CSV, default to 0 (all stores) if not present or invalid
                        var storeId = 0;
                        if (csvRow.Count >= 2 && !string.IsNullOrWhiteSpace(csvRow[1]))
                        {
                            if (!int.TryParse(csvRow[1].Trim(), out storeId))
                            {
                                storeId = 0; // invalid value defaults to all stores
                            }
                        }

                        // Create unique key from storeId + email to prevent duplicates within same file
                        var normalizedEmail = email.ToLower();
                        var key = $"{storeId}|{normalizedEmail}";
                        if (importedKeys.Contains(key)) continue;

                        // count here is the number of rows inserted so far, not the position of
                        // the row in the file.
                        if (_allowToDebug) await DebugLog($"row = {count}, email = {normalizedEmail}, storeId = {storeId}");

                        if (await _smartCampaignUnsubscriberService.GetUnsubscriberByEmailandStoreIdAsync(normalizedEmail, storeId) != null)
                        {
                            // The key is recorded even when the database already holds the entry,
                            // so later repeats in the file skip the database lookup. The row does
                            // not add to count.
                            importedKeys.Add(key);
                            continue;
                        }

                        var unsubscriber = new SmartCampaignUnsubscriber
                        {
                            StoreId = storeId,
                            Email = normalizedEmail
                        };

                        // Each row is saved on its own. If a later row throws, the rows already
                        // inserted stay, and the exception text is shown by the catch below.
                        await _smartCampaignUnsubscriberService.InsertUnsubscriberAsync(unsubscriber);

                        importedKeys.Add(key);
                        count += 1;
                    }
                }

                if (_allowToDebug) await DebugLog($"All imported rows = {count}");

                // The localized template receives count, which is the number of newly inserted
                // rows, not the number of rows read.
                _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.FNSmartCampaigns.Unsubscriber.Imported"), count));
                return RedirectToAction("List");
            }

            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.FNSmartCampaigns.Unsubscriber.ImportcsvFile.FileEmpty"));
        }
        catch (Exception ex)
        {
            _notificationService.ErrorNotification(ex.Message);
        }

        return RedirectToAction("List");
    }

    [HttpPost, ActionName("List")]
    [FormValueRequired("exporttocsv")]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ExportCsv()
    {
        // The fetch sits outside the try, so a failure here is not turned into an error notice and
        // redirect.
        var subscribers = await _smartCampaignUnsubscriberService.GetUnsubscribersAsync(0, null, 0, int.MaxValue - 1);
        try
        {
            // The name uses the server's local time in yyyyMMddHHmmss form.
            var fileName = string.Format("SmartCampaignUnsubscribers_{0}.csv", DateTime.Now.ToString("yyyyMMddHHmmss"));
            var memoryStream = new MemoryStream();

            // Rows are written as email, then store id, the same column order that ImportCsv
            // reads, so an export can be imported again.
            using (var writer = new MelveVo.Plugin.Misc.SmartCampaigns.Code.CsvFileWriter(memoryStream))
            {
                foreach (var subscriber in subscribers)
                {
                    var row = new CsvRow();
                    row.Add(subscriber.Email);
                    row.Add(subscriber.StoreId.ToString());
                    await writer.WriteRowAsync(row);
                }
            }

            // ToArray runs after the writer block has ended, so every row has been written;
            // MemoryStream.ToArray still returns the data after the stream is closed.
            return File(memoryStream.ToArray(), MimeTypes.TextCsv, fileName);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);
            return RedirectToAction("List");
        }
    }

    [HttpPost, ActionName("List")]
    [FormValueRequired("clearall")]
    [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
    public async Task<IActionResult> ClearAll()
    {
        // Truncation removes the entries of every store at once and skips the service layer.
        await _smartCampaignUnsubscriberRepository.TruncateAsync();

        ShowMessage(await _localizationService.GetResourceAsync("Plugins.Misc.FNSmartCampaigns.Unsubscriber.All.Deleted"));
        return RedirectToAction("List");
    }

}
