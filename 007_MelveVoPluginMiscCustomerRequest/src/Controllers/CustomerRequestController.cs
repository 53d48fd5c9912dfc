/*
 * Serves the storefront side of customer requests: a request type's form as a page or popup, its
 * post, a file upload for a file attribute, and the customer's own request list and details. A
 * post flows through SendAsync. The type is checked as available, the posted attribute fields
 * become attribute XML filtered by their conditions, missing customer fields and attribute
 * warnings are gathered, and the model factory rebuilds the form. With warnings the form is shown
 * again. Without, a Pending request is stored and then the notification emails are queued, in that
 * order, because the subject formats the stored request's Id.
 */
using System.Globalization;
using System.Net;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Factories;
using MelveVo.Plugin.Misc.CustomerRequests.Helpers;
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Web.Controllers;

namespace MelveVo.Plugin.Misc.CustomerRequests.Controllers;

/// <summary>
/// The public request pages the route provider names: the request form (page and popup), the customer's
/// request history and a request's details, and the upload of an attribute's file
/// </summary>
public class CustomerRequestController : BasePublicController
{
    #region Fields

    private readonly ICustomerRequestProcessingService _customerRequestProcessingService;
    private readonly ICustomerRequestPublicModelFactory _customerRequestPublicModelFactory;
    private readonly ICustomerRequestService _customerRequestService;
    private readonly IDownloadService _downloadService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly ILocalizationService _localizationService;
    private readonly IProductService _productService;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly IRequestTypeAttributeFormatter _requestTypeAttributeFormatter;
    private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;
    private readonly IStoreContext _storeContext;
    private readonly Nop.Services.Vendors.IVendorService _vendorService;
    private readonly IWorkContext _workContext;
    private readonly EmailAccountSettings _emailAccountSettings;

    #endregion

    #region Ctor

    public CustomerRequestController(ICustomerRequestProcessingService customerRequestProcessingService,
        ICustomerRequestPublicModelFactory customerRequestPublicModelFactory,
        ICustomerRequestService customerRequestService,
        IDownloadService downloadService,
        IEmailAccountService emailAccountService,
        ILocalizationService localizationService,
        IProductService productService,
        IQueuedEmailService queuedEmailService,
        IRequestTypeAttributeFormatter requestTypeAttributeFormatter,
        IRequestTypeAttributeParser requestTypeAttributeParser,
        IStoreContext storeContext,
        Nop.Services.Vendors.IVendorService vendorService,
        IWorkContext workContext,
        EmailAccountSettings emailAccountSettings)
    {
        _customerRequestProcessingService = customerRequestProcessingService;
        _customerRequestPublicModelFactory = customerRequestPublicModelFactory;
        _customerRequestService = customerRequestService;
        _downloadService = downloadService;
        _emailAccountService = emailAccountService;
        _localizationService = localizationService;
        _productService = productService;
        _queuedEmailService = queuedEmailService;
        _requestTypeAttributeFormatter = requestTypeAttributeFormatter;
        _requestTypeAttributeParser = requestTypeAttributeParser;
        _storeContext = storeContext;
        _vendorService = vendorService;
        _workContext = workContext;
        _emailAccountSettings = emailAccountSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// The request type, when it is published and shown to the current customer in the current store
    /// </summary>
    private async Task<RequestType> GetAvailableRequestTypeAsync(int id)
    {
        // The cached list acts as a gate: an id absent from it gives null without loading the
        // entity. An id present is then loaded fresh and must still be published and not deleted,
        // so a stale cache entry alone never makes a type available.
        if (!(await _customerRequestProcessingService.GetAllRequestTypeCachedAsync()).Any(t => t.Id == id))
            return null;
        var requestType = await _customerRequestService.GetRequestTypeByIdAsync(id);
        return requestType is { Published: true, Deleted: false } ? requestType : null;
    }

    /// <summary>
    /// The request type attributes the form posted, in XML; attributes whose condition is not met are left out
    /// </summary>
    private async Task<string> ParseRequestTypeAttributesAsync(RequestType requestType, IFormCollection form)
    {
        // Pass one builds raw XML from the form, one attribute at a time; pass two, below, keeps
        // only the attributes whose conditions hold.
        var attributesXml = string.Empty;
        var attributes = await _customerRequestService.GetRequestTypeAttributesByRequestTypeIdAsync(requestType.Id);
        foreach (var attribute in attributes)
        {
            // Form fields are named by attribute id: attribute 12 posts as
            // request_type_attribute_12, and a date posts as request_type_attribute_12_day, _month
            // and _year.
            var controlId = $"request_type_attribute_{attribute.Id}";
            switch (attribute.AttributeControlType)
            {
                case AttributeControlType.DropdownList:
                case AttributeControlType.RadioList:
                case AttributeControlType.ColorSquares:
                case AttributeControlType.Checkboxes:
                    // List controls may post several ids joined by commas: "3,7" adds values 3 and
                    // 7, while an empty, non-numeric or zero entry adds nothing.
                    foreach (var value in form[controlId].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries))
                        if (int.TryParse(value, out var valueId) && valueId > 0)
                            attributesXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(attributesXml, attribute, valueId.ToString());
                    break;
                case AttributeControlType.ReadonlyCheckboxes:
                    // Read-only checkboxes ignore the form and take the values marked
                    // pre-selected, so whatever the form posts for them has no effect.
                    foreach (var value in (await _customerRequestService.GetRequestTypeAttributeValuesAsync(attribute.Id)).Where(v => v.IsPreSelected))
                        attributesXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(attributesXml, attribute, value.Id.ToString());
                    break;
                case AttributeControlType.TextBox:
                case AttributeControlType.MultilineTextbox:
                case AttributeControlType.FileUpload:
                    // Text, multiline and file fields store the trimmed text; blank input leaves
                    // the attribute out.
                    var text = form[controlId].ToString().Trim();
                    if (!string.IsNullOrEmpty(text))
                        attributesXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(attributesXml, attribute, text);
                    break;
                case AttributeControlType.Datepicker:
                    // All three parts must parse as numbers and form a real date; day 31 with
                    // month 2 fails and the attribute is left out. The value stored is the long
                    // date text of the current culture, not the numbers.
                    if (int.TryParse(form[controlId + "_day"], out var day) && int.TryParse(form[controlId + "_month"], out var month) &&
                        int.TryParse(form[controlId + "_year"], out var year) && DateTime.TryParse($"{year}-{month}-{day}", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        attributesXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(attributesXml, attribute, date.ToString("D"));
                    break;
            }
        }

        // Conditions are tested against the full raw XML, not against metXml, so an attribute can
        // still depend on an attribute that is itself dropped here. Only a false result drops an
        // attribute; kept attributes are copied value by value.
        var metXml = string.Empty;
        foreach (var attribute in await _requestTypeAttributeParser.ParseRequestTypeAttributesAsync(attributesXml))
        {
            if (await _requestTypeAttributeParser.IsConditionMetAsync(attribute, attributesXml) == false)
                continue;
            foreach (var value in await _requestTypeAttributeParser.ParseValuesAsync(attributesXml, attribute.Id))
                metXml = await _requestTypeAttributeParser.AddRequestTypeAttributeAsync(metXml, attribute, value);
        }
        return metXml;
    }

    /// <summary>
    /// The warnings of the customer fields the request type requires and the form left empty
    /// </summary>
    private async Task<IList<string>> GetCustomerDataWarningsAsync(RequestType requestType, CustomerRequestModel model)
    {
        var warnings = new List<string>();
        // Adds a warning only when the field is both required and empty, worded as the field's
        // label, a colon, then the shared field-error text.
        async Task CheckAsync(bool required, bool empty, string resource)
        {
            if (required && empty)
                warnings.Add($"{await _localizationService.GetResourceAsync(resource)}: {await _localizationService.GetResourceAsync("MelveVo.Plugins.CustomerRequests.Validators.FormFieldError")}");
        }

        // A field counts as required only when it is also enabled, so a required but disabled
        // field never warns.
        await CheckAsync(requestType.NameEnabled && requestType.NameRequired, string.IsNullOrWhiteSpace(model.Name), "MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Name");
        await CheckAsync(requestType.EmailAddressEnabled && requestType.EmailAddressRequired, string.IsNullOrWhiteSpace(model.EmailAddress), "MelveVo.Plugin.Misc.CustomerRequests.CustomerData.EmailAddress");
        await CheckAsync(requestType.PhoneEnabled && requestType.PhoneRequired, string.IsNullOrWhiteSpace(model.Phone), "MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Phone");
        // A CountryId of 0 means no country was chosen.
        await CheckAsync(requestType.CountryEnabled && requestType.CountryRequired, model.CountryId == 0, "MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Country");
        // State or province is checked only when country is enabled as well.
        await CheckAsync(requestType.CountryEnabled && requestType.StateProvinceEnabled && requestType.StateProvinceRequired, model.StateProvinceId == 0, "Account.Fields.StateProvince");
        return warnings;
    }

    /// <summary>
    /// Queues the notifications of a new request the request type asks for
    /// </summary>
    private async Task QueueNotificationsAsync(RequestType requestType, CustomerRequest customerRequest, Product product)
    {
        // The sending account falls back in order: the request type's account, the default account
        // from the settings, then the first account found. With none, nothing is queued, though
        // the request is already stored by then.
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(requestType.EmailAccountId)
                           ?? await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId)
                           ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
        if (emailAccount == null)
            return;

        // The subject resource is read in the language the customer used and gets the request Id
        // as its {0}.
        var subject = string.Format(await _localizationService.GetResourceAsync("MelveVo.CustomerRequests.Subject", customerRequest.CustomerLanguageId, true, "", false), customerRequest.Id);
        if (requestType.ShowProductNameInEmailSubject && product != null)
            subject = $"{subject} - {await _localizationService.GetLocalizedAsync(product, x => x.Name)}";
        // The body lists name, email and phone, HTML-encoded and separated by line breaks,
        // followed by the formatted attribute text.
        var body = $"{WebUtility.HtmlEncode(customerRequest.CustomerName)}<br />{WebUtility.HtmlEncode(customerRequest.CustomerEmail)}<br />" +
                   $"{WebUtility.HtmlEncode(customerRequest.CustomerPhone)}<br />{customerRequest.CustomerMessage}";

        // Each notification shares the same subject, body and sending account; only the recipient
        // differs.
        async Task QueueAsync(string to, string toName, QueuedEmailPriority priority) =>
            await _queuedEmailService.InsertQueuedEmailAsync(new QueuedEmail
            {
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = to,
                ToName = toName,
                Priority = priority,
                Subject = subject,
                Body = body,
                CreatedOnUtc = DateTime.UtcNow,
                EmailAccountId = emailAccount.Id
            });

        // The customer copy needs an email address on the request.
        if (requestType.NotifyCustomer && !string.IsNullOrWhiteSpace(customerRequest.CustomerEmail))
            await QueueAsync(customerRequest.CustomerEmail, customerRequest.CustomerName, QueuedEmailPriority.High);
        // The store owner copy goes to the sending account's own address.
        if (requestType.NotifyStoreOwner)
            await QueueAsync(emailAccount.Email, emailAccount.DisplayName, QueuedEmailPriority.High);
        // The vendor is the one of the product the request was made for; a missing vendor or one
        // with an empty email gets nothing.
        if (requestType.NotifyVendor && customerRequest.VendorId > 0 &&
            await _vendorService.GetVendorByIdAsync(customerRequest.VendorId) is { Email.Length: > 0 } vendor)
            await QueueAsync(vendor.Email, vendor.Name, QueuedEmailPriority.High);
    }

    /// <summary>
    /// Stores the posted request, or shows the form again with its warnings
    /// </summary>
    private async Task<IActionResult> SendAsync(int id, int productId, CustomerRequestModel model, IFormCollection form, string viewName)
    {
        // Checked again on the post, so a post for an unavailable type gets 404 just as the form
        // does.
        var requestType = await GetAvailableRequestTypeAsync(id);
        if (requestType == null)
            return NotFound();

        var attributesXml = await ParseRequestTypeAttributesAsync(requestType, form);
        // Customer field warnings come first, then the attribute warnings computed from the
        // filtered XML.
        var warnings = await GetCustomerDataWarningsAsync(requestType, model);
        foreach (var warning in await _requestTypeAttributeParser.GetAttributeWarningsAsync(attributesXml, requestType.Id))
            warnings.Add(warning);

        // The posted contact values are kept aside because the next line replaces model with the
        // factory's result.
        var (name, email, phone) = (model.Name, model.EmailAddress, model.Phone);
        // The form is rebuilt before the warnings are judged, so the warning view and the success
        // view get the same prepared model. A null result gives 404 and nothing is stored.
        model = await _customerRequestPublicModelFactory.PrepareCustomerRequestModelAsync(model, requestType, productId, true, attributesXml);
        if (model == null)
            return NotFound();
        // Any warning stops here: nothing is stored and no email is queued.
        if (warnings.Any())
        {
            foreach (var warning in warnings)
                model.Warnings.Add(warning);
            return View(await ResolveViewPathHelper.GetViewPathAsync(viewName), model);
        }

        // A productId of 0 or less, or one with no product, leaves ProductId and VendorId at 0, so
        // no vendor is notified.
        var product = productId > 0 ? await _productService.GetProductByIdAsync(productId) : null;
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Each new request starts Pending. The message saved is the attribute XML formatted as
        // text, while the XML itself goes only to the view.
        var customerRequest = new CustomerRequest
        {
            StoreId = (await _storeContext.GetCurrentStoreAsync()).Id,
            CustomerId = customer.Id,
            ProductId = product?.Id ?? 0,
            VendorId = product?.VendorId ?? 0,
            RequestTypeId = requestType.Id,
            RequestStatus = CustomerRequestStatus.Pending,
            CustomerIp = HttpContext.Connection.RemoteIpAddress?.ToString(),
            CustomerLanguageId = (await _workContext.GetWorkingLanguageAsync()).Id,
            CustomerEmail = email,
            CustomerPhone = phone,
            CustomerName = name,
            CustomerMessage = await _requestTypeAttributeFormatter.FormatAttributesAsync(requestType, attributesXml),
            CreatedOnUtc = DateTime.UtcNow
        };
        // Stored before the notifications so the subject can format its Id.
        await _customerRequestService.InsertCustomerRequestAsync(customerRequest);
        await QueueNotificationsAsync(requestType, customerRequest, product);

        // The success view gets the thank-you message as the result and, through ViewBag, the
        // request type and its XML.
        model.SuccessfullySent = true;
        model.Result = model.ThankYouMessage;
        ViewBag.RequestType = requestType;
        ViewBag.AttributesXml = attributesXml;
        return View(await ResolveViewPathHelper.GetViewPathAsync(viewName), model);
    }

    #endregion

    #region Request form

    public async Task<IActionResult> CustomerRequestPage(int id, int productId)
    {
        var requestType = await GetAvailableRequestTypeAsync(id);
        if (requestType == null)
            return NotFound();

        var model = await _customerRequestPublicModelFactory.PrepareCustomerRequestModelAsync(null, requestType, productId);
        if (model == null)
            return NotFound();

        return View(await ResolveViewPathHelper.GetViewPathAsync("CustomerRequestPage"), model);
    }

    [HttpPost]
    public Task<IActionResult> CustomerRequestPage(int id, int productId, CustomerRequestModel model, IFormCollection form) =>
        SendAsync(id, productId, model, form, "CustomerRequestPage");

    /// <summary>
    /// Same steps as CustomerRequestPage; only the rendered view differs.
    /// </summary>
    public async Task<IActionResult> PopUpWindow(int id, int productId)
    {
        var requestType = await GetAvailableRequestTypeAsync(id);
        if (requestType == null)
            return NotFound();

        var model = await _customerRequestPublicModelFactory.PrepareCustomerRequestModelAsync(null, requestType, productId);
        if (model == null)
            return NotFound();

        return View(await ResolveViewPathHelper.GetViewPathAsync("PopUpWindow"), model);
    }

    /// <summary>
    /// The popup's post has its own action name but renders the PopUpWindow view, whether it shows
    /// warnings or success.
    /// </summary>
    [HttpPost]
    public Task<IActionResult> PopUpWindowPost(int id, int productId, CustomerRequestModel model, IFormCollection form) =>
        SendAsync(id, productId, model, form, "PopUpWindow");

    [HttpPost]
    public async Task<IActionResult> UploadFileRequestTypeAttribute(int attributeId)
    {
        var attribute = await _customerRequestService.GetRequestTypeAttributeByIdAsync(attributeId);
        // Only a file-upload attribute accepts files; a wrong or unknown id answers success false
        // with an empty guid.
        if (attribute is not { AttributeControlType: AttributeControlType.FileUpload })
            return Json(new { success = false, downloadGuid = Guid.Empty });

        // Only the first posted file is taken.
        var file = Request.Form.Files.FirstOrDefault();
        if (file == null)
            return Json(new { success = false, message = "No file uploaded", downloadGuid = Guid.Empty });

        // GetFileName drops any folder part of the client's name, and the extension is lowercased:
        // "Scan.PDF" gives ".pdf".
        var fileName = Path.GetFileName(file.FileName);
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        if (!string.IsNullOrEmpty(attribute.ValidationFileAllowedExtensions))
        {
            // The allowed list is lowercased with one leading dot, so "PDF, .jpg" allows ".pdf"
            // and ".jpg". An empty setting allows every extension.
            var allowed = attribute.ValidationFileAllowedExtensions.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => "." + x.Trim().TrimStart('.').ToLowerInvariant());
            if (!allowed.Contains(extension))
                return Json(new { success = false, message = "The file extension is not allowed", downloadGuid = Guid.Empty });
        }
        // The limit is in kilobytes: 500 allows up to 512000 bytes. No value or 0 means no limit.
        if (attribute.ValidationFileMaximumSize is > 0 && file.Length > attribute.ValidationFileMaximumSize.Value * 1024)
            return Json(new { success = false, message = $"The maximum file size is {attribute.ValidationFileMaximumSize} KB", downloadGuid = Guid.Empty });

        // The whole file is read into memory to become the download's binary.
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        // The name is stored without its extension, which is kept apart with its leading dot.
        var download = new Download
        {
            DownloadGuid = Guid.NewGuid(),
            DownloadBinary = stream.ToArray(),
            ContentType = file.ContentType,
            Filename = Path.GetFileNameWithoutExtension(fileName),
            Extension = extension,
            IsNew = true
        };
        await _downloadService.InsertDownloadAsync(download);

        // The client gets the new download's guid to refer to the stored file.
        return Json(new { success = true, message = "The file is uploaded", downloadGuid = download.DownloadGuid });
    }

    #endregion

    #region History

    public async Task<IActionResult> List()
    {
        return View(await ResolveViewPathHelper.GetViewPathAsync("List"), await _customerRequestPublicModelFactory.PrepareCustomerRequestsListModelAsync());
    }

    public async Task<IActionResult> RequestDetails(int requestId)
    {
        var customerRequest = await _customerRequestService.GetCustomerRequestByIdAsync(requestId);
        // A request that is missing, deleted or owned by another customer gives the same 404, so
        // only its owner can open it.
        if (customerRequest == null || customerRequest.Deleted || customerRequest.CustomerId != (await _workContext.GetCurrentCustomerAsync()).Id)
            return NotFound();

        return View(await ResolveViewPathHelper.GetViewPathAsync("RequestDetails"), await _customerRequestPublicModelFactory.PrepareRequestDetailsModelAsync(customerRequest));
    }

    #endregion
}
