/*
 * Serves the admin pages for email redirect records, each mapping an old email address to a new
 * one within a store id. The List GET action renders the grid view, and List POST returns grid
 * data as JSON; the insert, update and delete actions answer the grid with JSON results. ImportCsv
 * turns uploaded rows into records through the redirect service, ExportCsv writes every record the
 * service returns to a CSV download, and ClearAll empties the table through the repository
 * directly. The debug flag is copied from settings once per controller instance and gates the
 * extra log lines during import.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Code;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Factories;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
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
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.SmartCampaigns.Validators;
using System.Linq;
using System.IO;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Controllers
{
    /// <summary>
    /// Every action requires the CAMPAIGNS_CREATE_EDIT promotions permission through its
    /// CheckPermission attribute.
    /// </summary>
    public class SmartCampaignEmailRedirectAdminController : BaseAdminController
    {
        #region Fields

        /// <summary>
        /// Used only by ClearAll, which truncates the table without going through the redirect
        /// service.
        /// </summary>
        private readonly IRepository<SmartCampaignEmailRedirect> _smartCampaignEmailRedirectRepository;
        private readonly ISmartCampaignModelFactory _smartCampaignModelFactory;
        private readonly ISmartCampaignEmailRedirectService _smartCampaignEmailRedirectService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly SmartCampaignSettings _smartcampaignssettings;
        private readonly TestDataPlugin _testdataplugin;
        private readonly AllaVex _allavex;
        /// <summary>
        /// Holds the value read in the constructor; later changes to the settings object do not
        /// reach this field.
        /// </summary>
        bool showDebugInfo;

        #endregion

        #region Ctor

        public SmartCampaignEmailRedirectAdminController(
            IRepository<SmartCampaignEmailRedirect> smartCampaignEmailRedirectRepository,
            ISmartCampaignModelFactory smartCampaignModelFactory,
            ISmartCampaignEmailRedirectService smartCampaignEmailRedirectService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            SmartCampaignSettings smartCampaignssettings,
             TestDataPlugin vsn,
             AllaVex allaVex)
        {
            _smartCampaignEmailRedirectRepository = smartCampaignEmailRedirectRepository;
            _smartCampaignModelFactory = smartCampaignModelFactory;
            _smartCampaignEmailRedirectService = smartCampaignEmailRedirectService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _smartcampaignssettings = smartCampaignssettings;
            showDebugInfo = _smartcampaignssettings.showDebugInfo;
            _testdataplugin = vsn;
            _allavex = allaVex;
        }

        /// <summary>
        /// Logs through AllaVex only when debug output is on. The ImportCsv callers also test the
        /// flag first, so the interpolated message is not built when it would be dropped.
        /// </summary>
        private async Task printDebugInfo(string message)
        {
            if (showDebugInfo)
            {
                await _allavex.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Both notification wrappers persist the message for the next request by default. This
        /// matters because most actions here end with a redirect to List.
        /// </summary>
        private void displayErrorMessage(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void displaySuccessMessage(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }
  
        /// <summary>
        /// Builds the plugin's admin view path; for example, "SmartCampaignEmailRedirectList" gives
        /// "~/Plugins/MelveVoSmartCampaigns/Views/Admin/SmartCampaignEmailRedirectList.cshtml".
        /// </summary>
        private string getAdminTemplatesViewName(string view)
        {
            return "~/Plugins/MelveVoSmartCampaigns/Views/Admin/" + view + ".cshtml";
        }

        /// <summary>
        /// Changes no model. A non-empty message from GetMessageAboutLicenceAsync is queued as an
        /// error notification, and an empty or null one shows nothing.
        /// </summary>
        private async Task addCustomInfoToLayoutModel()
        {
            string message = await _testdataplugin.GetMessageAboutLicenceAsync();
            if (!string.IsNullOrEmpty(message))
            {
                displayErrorMessage(message);
            }
        }

        #endregion

        #region Actions

        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> List()
        {   
            //prepare model
            EmailRedirectSearchModel model;
            model = await _smartCampaignModelFactory.PrepareEmailRedirectSearchModelAsync(new EmailRedirectSearchModel());
            // Runs after the search model is built and before the view is returned, so the
            // notification it queues appears on the same page.
            await addCustomInfoToLayoutModel();
            return View(getAdminTemplatesViewName("SmartCampaignEmailRedirectList"), model);
        }


        [HttpPost]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> List(EmailRedirectSearchModel searchModel)
        {
            //prepare model
            var model = await _smartCampaignModelFactory.PrepareEmailRedirectListModelAsync(searchModel);

            // Returns the factory's list model serialized as JSON rather than a view.
            return Json(model);
        }

   
        [HttpPost]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> EmailRedirectDelete(int id)
        {
            var emailRedirect = await _smartCampaignEmailRedirectService.GetEmailRedirectByIdAsync(id);
            // An unknown id throws instead of returning ErrorJson, unlike the update action.
            if (emailRedirect == null)
                throw new ArgumentException("No row with the specified id");

            await _smartCampaignEmailRedirectService.DeleteEmailRedirectAsync(emailRedirect);

            return new NullJsonResult();
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> EmailRedirectUpdate(EmailRedirectModel model)
        {
            if (!ModelState.IsValid)
                return ErrorJson(ModelState.SerializeErrors());

            // The stored record is loaded first because its StoreId, not a posted one, is used for
            // the duplicate check, and this action never changes the store.
            var emailRedirect = await _smartCampaignEmailRedirectService.GetEmailRedirectByIdAsync(model.Id);

            if (emailRedirect == null)
            {
                ModelState.AddModelError("", "Editing - No row with the specified id");
                return ErrorJson(ModelState.SerializeErrors());
            }

            // A blank value in either field gives the OldEmail.Required message, even when only
            // NewEmail is missing.
            if (String.IsNullOrWhiteSpace(model.OldEmail) || String.IsNullOrWhiteSpace(model.NewEmail))
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.Fields.OldEmail.Required"));
                return ErrorJson(ModelState.SerializeErrors());
            }
            var existingRecord = await _smartCampaignEmailRedirectService.GetEmailRedirectByOldEmailAndStoreIdAsync(model.OldEmail,emailRedirect.StoreId);

            // A match on the record's own id is allowed, so saving a row with its old email
            // unchanged is not reported as a duplicate. Any other row with that old email in the
            // same store blocks the save.
            if (existingRecord != null && existingRecord.Id != emailRedirect.Id)
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.Duplicate"));
                return ErrorJson(ModelState.SerializeErrors());
            }

            emailRedirect.OldEmail = model.OldEmail;
            emailRedirect.NewEmail = model.NewEmail;

            await _smartCampaignEmailRedirectService.UpdateEmailRedirectAsync(emailRedirect);

            return new NullJsonResult();
        }


        [HttpPost]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> EmailRedirectInsert(EmailRedirectModel model)
        {   
            if (!ModelState.IsValid)
                return ErrorJson(ModelState.SerializeErrors());

            if (String.IsNullOrWhiteSpace(model.OldEmail) || String.IsNullOrWhiteSpace(model.NewEmail))
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.Fields.OldEmail.Required"));
                return ErrorJson(ModelState.SerializeErrors());
            }

            var existingRecord = await _smartCampaignEmailRedirectService.GetEmailRedirectByOldEmailAndStoreIdAsync(model.OldEmail, 
                    model.StoreId);

            // There is no id to exclude here, so any existing record with this old email and store
            // id counts as a duplicate.
            if (existingRecord != null)
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.Duplicate"));
                return ErrorJson(ModelState.SerializeErrors());
            }

            // Emails are saved as posted, without trimming or lower-casing, unlike the rows
            // written by ImportCsv.
            var emailRedirect = new SmartCampaignEmailRedirect()
            {
                StoreId = model.StoreId,
                OldEmail = model.OldEmail,
                NewEmail = model.NewEmail
            };

            await _smartCampaignEmailRedirectService.InsertEmailRedirectAsync(emailRedirect);

            return Json(new { Result = true });
        }

        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> ImportCsv(IFormFile importcsvfile)
        {   
            if (showDebugInfo) await (printDebugInfo("Start ImportCsv in controller"));
            try
            {
                // A missing upload or a zero-length file skips straight to the EmptyFile error
                // notification.
                if (importcsvfile != null && importcsvfile.Length > 0)
                {   
                    int count = 0;
                    // Keys of rows already applied in this import. A repeated row later in the
                    // file is skipped without another service lookup.
                    var importedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var csvFileReader = new CsvFileReader(importcsvfile.OpenReadStream()))
                    {   
                        // The same CsvRow instance is passed to every ReadRowAsync call, and the
                        // loop ends when that call returns false.
                        var csvRow = new CsvRow();
                        while (await csvFileReader.ReadRowAsync(csvRow))
                        {   
                            // Rows with fewer than two columns, or with a blank old or new email
                            // after trimming, are skipped and not counted.
                            if (csvRow.Count >= 2)
                            {
                                var oldEmail = (csvRow[0] ?? "").Trim();
                                if (string.IsNullOrWhiteSpace(oldEmail))
                                    continue;

                                var newEmail = (csvRow[1] ?? "").Trim();
                                if (string.IsNullOrWhiteSpace(newEmail))
                                    continue;

                                int storeId = 0;
                                // The third column is optional. When it is missing, blank or not
                                // an integer, the store id stays 0; for example, " 3 " gives 3 and
                                // "abc" gives 0.
                                if (csvRow.Count >= 3 && !String.IsNullOrWhiteSpace(csvRow[2]))
                                {
                                    if (!Int32.TryParse(csvRow[2].Trim(), out storeId))
                                        storeId = 0;
                                }

                                // dedupe within the file
                                var normalizedEmailold = oldEmail.ToLower();
                                var normalizedEmailnew = newEmail.ToLower() ;
                                var key = $"{storeId}|{normalizedEmailold}|{normalizedEmailnew}";
                                if (importedKeys.Contains(key))
                                    continue;
                                if (showDebugInfo) await (printDebugInfo($"Row : {count}| {normalizedEmailold}|{normalizedEmailnew}|{storeId}"));

                                // An existing record for this old email and store id is updated in
                                // place rather than inserted a second time.
                                var byOld = await _smartCampaignEmailRedirectService.GetEmailRedirectByOldEmailAndStoreIdAsync(normalizedEmailold, storeId);
                                if (byOld != null)
                                {   
                                    // Same old email, but new email differs -> update
                                    if (!byOld.NewEmail.Equals(normalizedEmailnew))
                                    {
                                        // The comparison above is ordinal and case-sensitive, so a
                                        // stored new email that differs only in case is
                                        // overwritten with the lower-cased one.
                                        byOld.NewEmail = normalizedEmailnew;
                                        await _smartCampaignEmailRedirectService.UpdateEmailRedirectAsync(byOld);
                                    }
                                    // else identical -> skip
                                    else
                                        continue;
                                }
                                else
                                {   
                                    // No old-email record -> just insert; let the DB unique index enforce to all edge cases
                                    var record = new SmartCampaignEmailRedirect
                                    {
                                        StoreId = storeId,
                                        OldEmail = normalizedEmailold,
                                        NewEmail = normalizedEmailnew
                                    };
                                    await _smartCampaignEmailRedirectService.InsertEmailRedirectAsync(record);
                                }

                                // The count covers only inserts and updates. Identical rows that
                                // hit the continue above are neither counted nor added to
                                // importedKeys.
                                count++;
                                importedKeys.Add(key);
                            }
                        }
                    }
                    if (showDebugInfo) await (printDebugInfo($"End of import- processed {count} records." ));
                    // The localized resource is a format string whose {0} receives the number of
                    // inserted or updated rows.
                    _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.ImportCsv.Success"), count));
                    return RedirectToAction("List");
                }
                else
                {
                    _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.ImportCsv.EmptyFile"));
                }

            }
            catch (Exception exc)
            {   
                // Any exception stops the import. Rows handled before it were already passed to
                // the service one at a time, nothing here undoes them, and no count is shown.
                _notificationService.ErrorNotification(exc.Message);
            }
            return RedirectToAction("List");
        }

        /// <summary>
        /// Shares the List action name; FormValueRequired selects this method only when the posted
        /// form contains an exporttocsv field.
        /// </summary>
        [HttpPost, ActionName("List")]
        [FormValueRequired("exporttocsv")]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> ExportCsv()
        {
            // Loaded outside the try block, so a failure here is not turned into a notification
            // and redirect.
            var emailredirects = await _smartCampaignEmailRedirectService.GetEmailRedirectsAsync(0, 0, int.MaxValue - 1);
            try
            {   
                //prepare in-memory file for csv export.
                var fileName = String.Format("SmartCampaignEmailRedirectExport_{0}.csv", DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss"));
                // The CSV is built in memory. The file name above uses "hh", a 12-hour clock, so a
                // time of 13:05:09 appears as 01-05-09.
                var memoryStream = new MemoryStream();
                
                //Create the writer  
                using (var csvFileWriter = new CsvFileWriter(memoryStream))
                {
                    //add each email redirect to file
                    foreach (var emailredirect in emailredirects)
                    {
                        // Columns are old email, new email and store id, the same order ImportCsv
                        // reads, so an exported file can be imported back.
                        var csvRow = new CsvRow();

                        csvRow.Add(emailredirect.OldEmail);
                        csvRow.Add(emailredirect.NewEmail);
                        csvRow.Add(emailredirect.StoreId.ToString());

                        await csvFileWriter.WriteRowAsync(csvRow);

                    }
                }
                    
                // ToArray runs after the writer is disposed, and MemoryStream.ToArray still
                // returns the contents of a closed stream.
                return File(memoryStream.ToArray(), MimeTypes.TextCsv, fileName);

            }
            catch (Exception exc)
            {
                displayErrorMessage(exc.Message);
                return RedirectToAction("List");
            }
        }

        /// <summary>
        /// Selected for List posts only when the form contains a clearall field.
        /// </summary>
        [HttpPost, ActionName("List")]
        [FormValueRequired("clearall")]
        [CheckPermission(StandardPermission.Promotions.CAMPAIGNS_CREATE_EDIT)]
        public async Task<IActionResult> ClearAll()
        {   
            // Removes every redirect for all stores in one call, going to the repository instead
            // of the service used by the other actions.
            await _smartCampaignEmailRedirectRepository.TruncateAsync();

            displaySuccessMessage(await _localizationService.GetResourceAsync("MelveVo.SmartCampaigns.EmailRedirect.AllEntiresCleared"));
            return RedirectToAction("List");

        }

        #endregion
    }
}
