/*
 * Serves the nopCommerce admin pages for customer requests: a searchable list, a detail page, and
 * POST actions that save, delete, cancel, change status or email a response. Every action first
 * checks the ManageOrders permission. Actions that work on one request load it through the request
 * service and pass it to the vendor ownership check before changing anything, so a vendor only
 * acts on its own requests. Several POST actions share the route name "Edit" or "List" and are
 * told apart by which form button was submitted. Debug logging and the trial-notice helper read
 * state that is fixed once in the constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Controllers
{
    /// <summary>
    /// Admin controller whose actions all redirect back to List or Edit after a change rather than
    /// rendering a view, except the two GET pages.
    /// </summary>
    public class CustomerRequestAdminController : BaseAdminController
    {
        #region Fields
        private readonly ICustomerRequestAdminModelFactory _customerRequestAdminModelFactory;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly IWorkContext _workContext;

        private readonly IEmailAccountService _emailAccountService;
        private readonly EmailAccountSettings _emailAccountSettings;
        /// <summary>
        /// Created directly in the constructor rather than injected; its IsExpired and IsRegisted
        /// flags drive the notices shown on the list page.
        /// </summary>
        private readonly TestDataPlugin _TestDataPlugin;
        /// <summary>
        /// Copied once from the settings at construction, so a settings change only applies to
        /// controllers created afterwards.
        /// </summary>
        private readonly bool _ShowDebugInfo;
        /// <summary>
        /// Built with the debug flag and used only through LogDebugMessage.
        /// </summary>
        private readonly AllaVex _allaVex;
        private readonly CustomerRequestsSettings _customerRequestsSettings;

        #endregion


        #region Ctor

        public CustomerRequestAdminController(
            ICustomerRequestAdminModelFactory customerRequestAdminModelFactory,
            ICustomerRequestService customerRequestService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            IQueuedEmailService queuedEmailService,
            IEmailAccountService emailAccountService,
            IWorkContext workContext,
            EmailAccountSettings emailAccountSettings,
            CustomerRequestsSettings customerRequestsSettings)
        {
            _customerRequestAdminModelFactory = customerRequestAdminModelFactory;
            _customerRequestService = customerRequestService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _queuedEmailService = queuedEmailService;
            _workContext = workContext;
			
			_emailAccountService = emailAccountService;
            _emailAccountSettings = emailAccountSettings;

            _TestDataPlugin = new TestDataPlugin();
            _customerRequestsSettings = customerRequestsSettings;
            // The settings must be assigned before this line because the flag is read from them
            // here and then passed to the AllaVex instance below.
            _ShowDebugInfo = _customerRequestsSettings.showDebugInfo;
            _allaVex = new AllaVex(_ShowDebugInfo);

        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes through AllaVex only when debug info is enabled; otherwise the message is dropped
        /// without any call.
        /// </summary>
        private async Task LogDebugMessage(string message)
        {
            if (_ShowDebugInfo)
            {
                await _allaVex.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Displays an error notification message
        /// </summary>
        /// <param name="message">The notification message</param>
        /// <param name="encode">Whether to HTML encode the message</param>
        private void ShowError(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// Success counterpart of ShowError; messages are HTML encoded unless encode is false.
        /// </summary>
        private void ShowSuccess(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }



        /// <summary>
        /// Check whether the current user has access to the customer requests
        /// </summary>
        /// <param name="customerRequest">Request item</param>
        /// <returns>True if current user has access, otherwise false</returns>
        protected virtual async Task<bool> HasAccessToCustomerRequestAsync(CustomerRequest customerRequest)
        {
            // A null request is a caller error here, not an access denial; the actions below all
            // check for null before calling this.
            if (customerRequest is null)
                throw new ArgumentNullException(nameof(customerRequest));

            // A user who is not linked to a vendor (for example a store administrator) gets access
            // to every request.
            var vendor = await _workContext.GetCurrentVendorAsync();
            if (vendor is null)
                //not a vendor; has access
                return true;

            // A vendor only passes when the request's VendorId equals its own Id; a request with
            // VendorId 0 is therefore hidden from every vendor.
            if (customerRequest.VendorId == vendor.Id)
                //vendor is owner
                return true;

            return false;
        }

        /// <summary>
        /// Builds the plugin view path, for example "Edit" becomes
        /// "~/Plugins/Misc.CustomerRequests/Areas/Admin/Views/Edit.cshtml".
        /// </summary>
        private string GetViewPath(string viewName)
        {
            return "~/Plugins/Misc.CustomerRequests/Areas/Admin/Views/" + viewName + ".cshtml";
        }

        /// <summary>
        /// Despite its name this does not depend on the debug flag: it shows a localized error when
        /// the trial has expired, otherwise a success notice with trial details when the plugin is
        /// not registered, and nothing when it is registered and not expired.
        /// </summary>
        private async Task showDebugInfo()
        {

            // Expiry is checked first, so an expired copy never shows the trial notice even if it
            // is unregistered.
            if (_TestDataPlugin.IsExpired)
            {
                var trialm = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.TrialPeriodOver");
                ShowError("" + trialm + "");
            }
            else
            if (!_TestDataPlugin.IsRegisted)
            {
                var trialLicenseInfo = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomerRequests.TrialVersion.TrialExpires");
                ShowSuccess("" + trialLicenseInfo + "");
            }
            
        }

        #endregion
        #region Methods

        public async Task<IActionResult> List()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            //prepare model
            var model = await _customerRequestAdminModelFactory.PrepareCustomerRequestSearchModelAsync(new CustomerRequestSearchModel());

            // Notifications queued here are displayed with the rendered list view.
            await showDebugInfo();

            return View(GetViewPath("List"), model);
        }

        [HttpPost]
        public async Task<IActionResult> List(CustomerRequestSearchModel searchModel)
        {
            // The grid is loaded by an AJAX call, so denial is returned as DataTables JSON instead
            // of an access-denied page.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return await AccessDeniedDataTablesJson();

            var CustomerRequestListModel = await _customerRequestAdminModelFactory.PrepareCustomerRequestListModelAsync(searchModel);

            return Json(CustomerRequestListModel);
        }

        /// <summary>
        /// Handles the List form only when it contains the go-to-request-by-number field, taking
        /// priority over the plain List POST for that submission.
        /// </summary>
        [HttpPost, ActionName("List")]
        [FormValueRequired("go-to-request-by-number")]
        public async Task<IActionResult> GoToRequestId(CustomerRequestSearchModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            //try to get a request with the specified id
            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(model.GoDirectlyToNumber);
            // This lookup does not check the Deleted flag; a deleted request is still redirected
            // to Edit, which then sends it back to List.
            if (customerRequest is not null)
                return RedirectToAction("Edit", "CustomerRequestAdmin", new { id = customerRequest.Id });

            // An unknown number falls back to the normal list page, including its permission check
            // and trial notices.
            return await List();
        }

        public async Task<IActionResult> Edit(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(id);
            // Soft-deleted requests are treated as missing and send the user back to the list.
            if (customerRequest is null || customerRequest.Deleted)
                return RedirectToAction("List");

            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("List");

            var model = await _customerRequestAdminModelFactory.PrepareCustomerRequestDetailsModelAsync(null, customerRequest, false);

            return View(GetViewPath("Edit"), model);
        }

        /// <summary>
        /// Runs for either save button; ParameterBasedOnFormName sets continueEditing to true only
        /// when the "save-continue" button was pressed.
        /// </summary>
        [FormValueRequired("save-continue", "save")]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        [HttpPost]
        public async Task<IActionResult> Edit(CustomerRequestDetailsModel model, bool continueEditing)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(model.Id);
            if (customerRequest is null || customerRequest.Deleted)
                return RedirectToAction("List");

            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("List");

            // Only the response text and admin comment are taken from the posted model; status and
            // customer fields stay as stored.
            customerRequest.ResponseMessage = model.ResponseMessage;
            customerRequest.AdminComment = model.AdminComment;
            await _customerRequestService.UpdateCustomerRequestAsync(customerRequest);		

            // "Save and continue" reloads the same request; plain "Save" returns to the list.
            return continueEditing ? RedirectToAction("Edit", new { id = customerRequest.Id }) : RedirectToAction("List");
        }

        [HttpPost]
        public async Task<IActionResult> Delete(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(id);
            if (customerRequest is null)
                return RedirectToAction("List");

            // Without ownership the user is redirected to Edit, which repeats the same check and
            // then redirects to List.
            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("Edit", new { id = customerRequest.Id });

            // How the deletion is performed is left to the service; the controller only redirects
            // afterwards.
            await _customerRequestService.DeleteCustomerRequestAsync(customerRequest);		

            return RedirectToAction("List");
        }

        /// <summary>
        /// Shares the Edit route and is chosen when the form contains the cancel button.
        /// </summary>
        [FormValueRequired("cancelrequest")]
        [HttpPost, ActionName("Edit")]
        public async Task<IActionResult> CancelRequest(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(id);
            if (customerRequest is null)
                return RedirectToAction("List");

            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("List");

            // Sets the status through the enum property, whereas ChangeRequestStatus below writes
            // the numeric id directly.
            customerRequest.RequestStatus = CustomerRequestStatus.Cancelled;
            await _customerRequestService.UpdateCustomerRequestAsync(customerRequest);		

            return RedirectToAction("Edit", new { id = customerRequest.Id });
        }

        /// <summary>
        /// Chosen when the status save button is pressed; the id comes from the route or form while
        /// the new status comes from the posted model.
        /// </summary>
        [FormValueRequired("btnSaveRequestStatus")]
        [HttpPost, ActionName("Edit")]
        public async Task<IActionResult> ChangeRequestStatus(int id, CustomerRequestDetailsModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(id);
            if (customerRequest is null)
                return RedirectToAction("List");

            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("List");

            // The posted value is stored without further checks in this method.
            customerRequest.RequestStatusId = model.RequestStatusId;
            await _customerRequestService.UpdateCustomerRequestAsync(customerRequest);		

            return RedirectToAction("Edit", new { id = customerRequest.Id });
        }

        /// <summary>
        /// Saves the posted response and then queues it as an email to the customer, and optionally
        /// a copy to the store address.
        /// </summary>
        [FormValueRequired("notifyRecipient")]
        [HttpPost, ActionName("Edit")]
        public async Task<IActionResult> NotifyRecipient(CustomerRequestDetailsModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
                return AccessDeniedView();

            var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(model.Id);
            if (customerRequest is null || customerRequest.Deleted)
                return RedirectToAction("List");

            if (!await HasAccessToCustomerRequestAsync(customerRequest))
                return RedirectToAction("List");

            // The edits are saved before the request type and email account are looked up, so they
            // persist even when no email is sent below.
            customerRequest.ResponseMessage = model.ResponseMessage;
            customerRequest.AdminComment = model.AdminComment;
            await _customerRequestService.UpdateCustomerRequestAsync(customerRequest);

            // Without a request type there is no email account or owner-copy setting to use, so
            // the method returns to the list without sending.
            var requestType = await _customerRequestService.GetRequestTypeByIdAsync(customerRequest.RequestTypeId);
            if (requestType is null)
                return RedirectToAction("List");

            // Account choice falls back in order: the request type's account, then the default
            // account from settings, then the first account found.
            var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(requestType.EmailAccountId);

            if (emailAccount is null)
                emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);

            if (emailAccount is null)
            {
                // No email account in the settings defined as default email account found.
                // Try to get any email account
                var anyEmailAccount = await _emailAccountService.GetAllEmailAccountsAsync();
                // Null when no email accounts exist, in which case nothing is queued and the user
                // still lands on the Edit page.
                emailAccount = anyEmailAccount.FirstOrDefault();
            }

            if (emailAccount is not null)
            {
                // Fetches the subject in the customer's language and fills in the request id, so a
                // resource "Request #{0}" with id 42 gives "Request #42".
                string subject = string.Format(await _localizationService.GetResourceAsync("MelveVo.CustomerRequests.Subject", customerRequest.CustomerLanguageId, true, "", false), customerRequest.Id); 

                // Insert queued email to the customer
                var queuedEmail = new QueuedEmail
                {
                    From = emailAccount.Email,
                    FromName = emailAccount.DisplayName,
                    To = customerRequest.CustomerEmail,
                    ToName = customerRequest.CustomerName,
                    Priority = QueuedEmailPriority.High,
                    Subject = subject,
                    Body = customerRequest.ResponseMessage,
                    CreatedOnUtc = DateTime.UtcNow,
                    EmailAccountId = emailAccount.Id
                };

                // Queued with high priority; the actual sending is done later by the queued email
                // mechanism, not by this request.
                await _queuedEmailService.InsertQueuedEmailAsync(queuedEmail);


                // The owner copy is sent from and to the chosen account's own address, at low
                // priority, with the same subject and body.
                if (requestType.SendResponseToStoreOwner)
                {
                    // Insert queued email to the merchant
                    var queuedEmailMerchant = new QueuedEmail
                    {
                        From = emailAccount.Email,
                        FromName = emailAccount.DisplayName,
                        To = emailAccount.Email,
                        ToName = emailAccount.DisplayName,
                        Priority = QueuedEmailPriority.Low,
                        Subject = subject,
                        Body = customerRequest.ResponseMessage,
                        CreatedOnUtc = DateTime.UtcNow,
                        EmailAccountId = emailAccount.Id
                    };
                    await _queuedEmailService.InsertQueuedEmailAsync(queuedEmailMerchant);
                }
            }

            // Returns to the Edit page whether or not an email account was found, with no
            // notification about the outcome.
            return RedirectToAction("Edit", new { id = customerRequest.Id });
        }

        #endregion
    }
}
