/*
 * Builds the admin-area view models for customer requests: the search form, the paged grid list
 * and the single-request details view. The search model is prepared first, filling the status
 * dropdown with an "All" entry valued 0 and the available stores. The list method then reads that
 * model's filters, converts its local dates to UTC, limits results to the current vendor and maps
 * each entity on the returned page to a row model. The details method copies one request entity
 * into a details model field by field, resolving the store, request type and customer through the
 * injected services. Every service and setting comes in through the constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models
{
    /// <summary>
    /// Represents the customer request model factory implementation
    /// </summary>
    public class CustomerRequestAdminModelFactory : ICustomerRequestAdminModelFactory
    {
        #region Fields

        /// <summary>
        /// Injected dependencies. None are replaced after construction, so each call uses the same
        /// service instances.
        /// </summary>
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly IStoreService _storeService;
        private readonly ICustomerService _customerService;
        private readonly ILocalizationService _localizationService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IWorkContext _workContext;
        private readonly CatalogSettings _catalogSettings;
        private readonly CustomerRequestsSettings _customerRequestsSettings;

        /// <summary>
        /// Copied from the plugin settings once in the constructor, so a later change to that
        /// setting does not reach an instance that already exists.
        /// </summary>
        private readonly bool _showDebugInfo;
        private readonly AllaVex _logger;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerRequestAdminModelFactory"/> class.
        /// </summary>
        /// <param name="baseAdminModelFactory">Represents base admin model factory implementation.</param>
        /// <param name="customerRequestService">Holds plugin service methods for managing CustomerRequests</param>
        /// <param name="storeService">Provides methods for managing stores</param>
        /// <param name="customerService">Provides methods for managing customers</param>
        /// <param name="localizationService">Provides methods to localization entities</param>
        /// <param name="dateTimeHelper">Provides methods for working with date and time</param>
        /// <param name="workContext">Provides access to working context.</param>
        /// <param name="catalogSettings">Provides catalog settings.</param>
        /// <param name="customerRequestsSettings">CustomerRequests settings.</param>
        public CustomerRequestAdminModelFactory(IBaseAdminModelFactory baseAdminModelFactory,
            ICustomerRequestService customerRequestService,
            IStoreService storeService,
            ICustomerService customerService,
            ILocalizationService localizationService,
            IDateTimeHelper dateTimeHelper,
            IWorkContext workContext,
            CatalogSettings catalogSettings,
            CustomerRequestsSettings customerRequestsSettings)
        {
            _baseAdminModelFactory = baseAdminModelFactory;
            _customerRequestService = customerRequestService;
            _storeService = storeService;
            _customerService = customerService;
            _localizationService = localizationService;
            _dateTimeHelper = dateTimeHelper;
            _workContext = workContext;
            _catalogSettings = catalogSettings;

            _customerRequestsSettings = customerRequestsSettings;

            // The flag is read before the logger is created so that the same value goes to both
            // the field and the logger's constructor.
            _showDebugInfo = _customerRequestsSettings.showDebugInfo;
            _logger = new AllaVex(_showDebugInfo);
        }
               
        #endregion

        #region Utilities

        private async Task Log(string message)
        {
            if (_showDebugInfo)
                await _logger.LogMessageAsync(message);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare CustomerRequest search model
        /// </summary>
        /// <param name="searchModel">CustomerRequest search model.</param>        
        /// <returns>CustomerRequest search model.</returns>
        public virtual async Task<CustomerRequestSearchModel> PrepareCustomerRequestSearchModelAsync(CustomerRequestSearchModel searchModel)
        {
            // A null search model is rejected up front because every later step writes into it.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // Applies the admin grid page size to the model before it goes to the view, so the
            // first grid request carries a page size.
            searchModel.SetGridPageSize();

            //prepare available CustomerRequestStatuses
            searchModel.AvailableRequestStatuses = (await CustomerRequestStatus.Pending.ToSelectListAsync(false)).ToList();
            // ToSelectListAsync is called with false, so Pending is not pre-selected. This
            // inserted entry, value 0, becomes the default, and the list method reads the value 0
            // as "no status filter".
            searchModel.AvailableRequestStatuses.Insert(0, new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("Admin.CatalogRequests.Fields.RequestStatus.All"),
                Value = "0",
                Selected = true
            });

            //prepare available stores                        
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            //hide stores list for searching by default if we have only one (in other cases it'll be shown to admin)
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();
            
            return searchModel;
        }


        /// <summary>
        /// Prepare paged customerRequest list model
        /// </summary>
        /// <param name="searchModel">customerRequest search model.</param>
        /// <returns>CustomerRequest list model.</returns>
        public virtual async Task<CustomerRequestListModel> PrepareCustomerRequestListModelAsync(CustomerRequestSearchModel searchModel)
        {
            // Null is rejected here too, since every filter below is read from this model.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // The admin enters dates in their own time zone. Each date is converted to UTC with
            // the current time zone so it can be compared with the stored CreatedOnUtc values.
            DateTime? searchStartDateUtc = searchModel.SearchStartDate.HasValue
                ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync())
                : null;
            // One day is added to the converted end date so the upper bound lies at the start of
            // the following day. Choosing 5 March gives a bound of 6 March 00:00 local time,
            // expressed in UTC, so requests created during 5 March fall before it.
            DateTime? searchEndDateUtc = searchModel.SearchEndDate.HasValue
                    ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1)
                    : null;

            // A null status list, or one that contains the "All" value 0, becomes null, meaning no
            // status filter. Picking statuses such as 1 and 3 sends [1, 3]; picking 0 and 3 sends
            // null.
            var searchRequestStatusIds = (searchModel.SearchRequestStatusIds?.Contains(0) ?? true) ? null: searchModel.SearchRequestStatusIds.ToList();

            //get vendor id if currently logged in user is vendor
            var currentVendor = await _workContext.GetCurrentVendorAsync();
            // Vendor users have their results limited to their own vendor id; other users pass 0.
            var searchVendorId = (currentVendor?.Id) ?? 0;

            var customerRequests = await _customerRequestService.SearchCustomerRequestsAsync(storeId: searchModel.SearchStoreId,
                vendorId: searchVendorId,
                customerId: 0,
                createdFromUtc: searchStartDateUtc,
                createdToUtc: searchEndDateUtc,
                rsIds: searchRequestStatusIds,
                customerEmail: searchModel.SearchCustomerEmail,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);
            
            // PrepareToGridAsync fills the paging data from the returned page and invokes this
            // delegate to produce the row models.
            var model = await new CustomerRequestListModel().PrepareToGridAsync(searchModel, customerRequests, () =>
            {
                // Each row does its own store and request type lookups. A missing store or type
                // yields an empty name rather than an error.
                return customerRequests.SelectAwait(async x =>
                {
                    var store = await _storeService.GetStoreByIdAsync(x.StoreId);
                    var requestType = await _customerRequestService.GetRequestTypeByIdAsync(x.RequestTypeId);

                    //fill in model values from the entity
                    var customerRequestModel = new CustomerRequestDetailsModel()
                    {
                        Id = x.Id,
                        StoreName = store != null ? store.Name : "",
                        RequestStatusId = x.RequestStatusId,
                        RequestStatus = await _localizationService.GetLocalizedEnumAsync(x.RequestStatus),
                        RequestTypeId = x.RequestTypeId,
                        RequestType = requestType != null ? requestType.Name : "",
                        CustomerEmail = x.CustomerEmail,
                        CustomerFullName = x.CustomerName ?? "",
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc)
                    };

                    // Rows show the request type's Name, while the details view shows its
                    // localized PageTitle.
                    return customerRequestModel;
                });
            });

            // The list model holds the mapped rows together with the paging values from the
            // service result.
            return model;
        }
        
        /// <summary>
        /// Prepare CustomerRequest details model
        /// </summary>
        /// <param name="model">CustomerRequest details model</param>
        /// <param name="customerRequest">CustomerRequest</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>CustomerRequest details model</returns>
        public virtual async Task<CustomerRequestDetailsModel> PrepareCustomerRequestDetailsModelAsync(CustomerRequestDetailsModel model,
            CustomerRequest customerRequest, bool excludeProperties)
        {
            if (model == null)
            {
                if(customerRequest == null)
                    model = new CustomerRequestDetailsModel();
                else
                    model = new CustomerRequestDetailsModel();
            }
                
            model.Id = customerRequest.Id;
            // The status is kept both as localized text for display and as its numeric id.
            model.RequestStatus = await _localizationService.GetLocalizedEnumAsync(customerRequest.RequestStatus);  
            model.RequestStatusId = customerRequest.RequestStatusId;
            var requestType = await _customerRequestService.GetRequestTypeByIdAsync(customerRequest.RequestTypeId);
            // RequestType is set only when the type lookup finds something. Otherwise the model
            // keeps whatever value it already had.
            if (requestType != null)
                model.RequestType = await _localizationService.GetLocalizedAsync(requestType, x => x.PageTitle);
            model.RequestTypeId = customerRequest.RequestTypeId;
            // A store that cannot be found is shown as an empty name.
            var store = await _storeService.GetStoreByIdAsync(customerRequest.StoreId);
            model.StoreName = store != null ? store.Name : "";
            model.CustomerId = customerRequest.CustomerId;
            
            var customer = await _customerService.GetCustomerByIdAsync(customerRequest.CustomerId);
            // Only a customer that is found and is registered is shown by email. A missing
            // customer or a guest gets the localized guest text instead.
            model.CustomerInfo = customer != null && await _customerService.IsRegisteredAsync(customer) ? customer.Email : await _localizationService.GetResourceAsync("Admin.CatalogRequests.Users.Guest");
            model.CustomerIp = customerRequest.CustomerIp;
            // The creation time is stored in UTC and converted to the current user's time zone for
            // display, the same as in the list rows.
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(customerRequest.CreatedOnUtc, DateTimeKind.Utc);

            // These contact and message fields are copied directly from the entity without any
            // lookup or localization.
            model.CustomerEmail = customerRequest.CustomerEmail;
            model.CustomerPhone = customerRequest.CustomerPhone;
            model.CustomerName = customerRequest.CustomerName;
            model.CustomerMessage = customerRequest.CustomerMessage;
            model.ResponseMessage = customerRequest.ResponseMessage;
            model.AdminComment = customerRequest.AdminComment;
            // Cancelling is offered for every status except Cancelled, so a request that is
            // already cancelled cannot be cancelled again.
            model.CanCancelRequest = customerRequest.RequestStatus != CustomerRequestStatus.Cancelled;

            // The returned model is either the instance the caller passed in, now populated, or a
            // newly created one.
            return model;
        }

        #endregion
    }
}
