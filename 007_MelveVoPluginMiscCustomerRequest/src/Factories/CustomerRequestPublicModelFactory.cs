/*
 * Builds the storefront view models for customer requests: the request form, the current
 * customer's list of requests and the details of one request. PrepareCustomerRequestModelAsync
 * fills the form from the request type, from an optional product (its attributes with prices and
 * pictures), from the current customer's contact data and from country and state lists. It then
 * calls PrepareCustomRequestTypeAttributesAsync last to append the request type's own attributes,
 * re-selecting values from an optional attributes XML. Picture models are memoized in the static
 * cache under keys that include the store and connection security. Settings and a registration
 * flag are read once in the constructor and reused for every model this instance builds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Security;
using Nop.Services.Common;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Security;
using Nop.Services.Tax;
using Nop.Web.Factories;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Customer;
using Nop.Services.Stores;
using Nop.Web.Models.Media;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories
{
    /// <summary>
    /// Represents the customer request public model factory implementation
    /// </summary>
    public class CustomerRequestPublicModelFactory : ICustomerRequestPublicModelFactory
    {
        #region Fields

        /// <summary>
        /// Used only to build the account navigation block on the request list page.
        /// </summary>
        private readonly ICustomerModelFactory _customerModelFactory;
        
        /// <summary>
        /// Captcha appears on the form only when this global setting and the request type both
        /// enable it.
        /// </summary>
        private readonly CaptchaSettings _captchaSettings;
        /// <summary>
        /// Plugin settings. Only showDebugInfo is read from them, once, in the constructor.
        /// </summary>
        private readonly CustomerRequestsSettings _customerRequestSettings;
        private readonly IPictureService _pictureService;
        private readonly ICurrencyService _currencyService;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly ICustomerService _customerService;
        private readonly ICountryService _countryService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IDownloadService _downloadService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Supplies the picture sizes: ProductDetailsPictureSize or AssociatedProductPictureSize
        /// for the product's default picture, and ImageSquarePictureSize for attribute image
        /// squares.
        /// </summary>
        private readonly MediaSettings _mediaSettings;
        private bool _isDebug;
        private readonly AllaVex _logger;
        private readonly IPermissionService _permissionService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IProductService _productService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IStoreContext _storeContext;
        private readonly IStateProvinceService _stateProvinceService;
        /// <summary>
        /// Holds memoized picture models for attribute image squares and for the product's default
        /// picture, so repeated form loads skip the picture service.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly ITaxService _taxService;
        private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IWebHelper _webHelper;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Captured once per factory instance in the constructor and copied onto every form model
        /// as IsRegisted.
        /// </summary>
        private readonly Boolean _isRegisted;

        #endregion

        #region Ctor

        /// <summary>
        /// Stores the injected services and settings, then derives three values from them.
        /// customerRequestSettings is dereferenced for showDebugInfo, so a null settings object
        /// makes construction throw.
        /// </summary>
        public CustomerRequestPublicModelFactory(ICustomerModelFactory customerModelFactory, 
            ICustomerRequestService customerRequestService,
            IProductService productService, 
            IWorkContext workContext, 
            IStoreContext storeContext,
            IPictureService pictureService, 
            ILocalizationService localizationService,
            IWebHelper webHelper, 
            IStaticCacheManager staticCacheManager,
            IProductAttributeService productAttributeService, 
            IPermissionService permissionService,
            IPriceCalculationService priceCalculationService,
            ITaxService taxService, 
            ICurrencyService currencyService, 
            IPriceFormatter priceFormatter,
            ICustomerService customerService, 
            ICountryService countryService, 
            IStateProvinceService stateProvinceService,
            IDownloadService downloadService, 
            IUrlRecordService urlRecordService,
            IRequestTypeAttributeParser requestTypeAttributeParser,
            CaptchaSettings captchaSettings, 
            MediaSettings mediaSettings,
            CustomerRequestsSettings customerRequestSettings,
            IDateTimeHelper dateTimeHelper)
        {
            this._customerModelFactory = customerModelFactory;
            this._customerRequestService = customerRequestService;
            this._productService = productService;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._pictureService = pictureService;
            this._localizationService = localizationService;
            this._webHelper = webHelper;
            this._staticCacheManager = staticCacheManager;
            this._productAttributeService = productAttributeService;
            this._permissionService = permissionService;
            this._priceCalculationService = priceCalculationService;
            this._taxService = taxService;
            this._currencyService = currencyService;
            this._priceFormatter = priceFormatter;
            this._customerService = customerService;
            this._countryService = countryService;
            this._stateProvinceService = stateProvinceService;
            this._downloadService = downloadService;
            this._urlRecordService = urlRecordService;
            this._requestTypeAttributeParser = requestTypeAttributeParser;
            this._captchaSettings = captchaSettings;
            this._mediaSettings = mediaSettings;
            this._customerRequestSettings = customerRequestSettings;
            this._dateTimeHelper = dateTimeHelper;

            // A TestDataPlugin is created here rather than injected, and its IsRegisted value is
            // read only once, so later changes are not seen by this instance.
            this._isRegisted = new TestDataPlugin().IsRegisted;
            this._isDebug = _customerRequestSettings.showDebugInfo;
            // The logger receives the debug flag assigned on the line above, so _isDebug must be
            // set before this line runs.
            this._logger = new AllaVex(_isDebug);
        }
        #endregion

        /// <summary>
        /// Prepare the customer request request type attribute models
        /// </summary>
        /// <param name="requestType">Request type</param>
        /// <param name="overrideAttributesXml">Overridden customer request type attributes in XML format</param>
        /// <returns>List of the customer request request type attribute model</returns>
        public virtual async Task<IList<CustomerRequestModel.RequestTypeAttributeModel>> PrepareCustomRequestTypeAttributesAsync(RequestType requestType, string overrideAttributesXml = "")
        {
            // A null request type throws ArgumentNullException before any service call. The caller
            // PrepareCustomerRequestModelAsync has already returned null in that case.
            ArgumentNullException.ThrowIfNull(requestType);

            var result = new List<CustomerRequestModel.RequestTypeAttributeModel>();
            // One model is built per attribute returned for this request type, in the service's
            // order. A type with no attributes yields an empty list, not null.
            var requestTypeAttributes = await _customerRequestService.GetRequestTypeAttributesByRequestTypeIdAsync(requestType.Id);
            foreach (var attribute in requestTypeAttributes)
            {
                // Name is localized for the working language. DefaultValue starts as the stored
                // default and may be replaced below by text or a download GUID taken from the XML.
                var attributeModel = new CustomerRequestModel.RequestTypeAttributeModel
                {
                    Id = attribute.Id,
                    Name = await _localizationService.GetLocalizedAsync(attribute, x => x.Name),
                    IsRequired = attribute.IsRequired,
                    AttributeControlType = attribute.AttributeControlType,
                    DefaultValue = attribute.DefaultValue
                };
                // Extensions are split on commas with empty entries dropped but without trimming.
                // For example, "pdf,,jpg" becomes ["pdf","jpg"], while "pdf, jpg" keeps a leading
                // space in " jpg".
                if (!string.IsNullOrEmpty(attribute.ValidationFileAllowedExtensions))
                    attributeModel.AllowedFileExtensions = attribute.ValidationFileAllowedExtensions
                        .Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

                // Values are loaded only for control types where ShouldHaveValues returns true.
                // Other types keep an empty Values list.
                if (attribute.ShouldHaveValues())
                {
                    //values
                    var requestTypeAttributeValues = await _customerRequestService.GetRequestTypeAttributeValuesAsync(attribute.Id);
                    foreach (var attributeValue in requestTypeAttributeValues)
                    {
                        // Each value starts with its stored IsPreSelected flag. For choice
                        // controls, the switch below may clear that flag and set it again from the
                        // XML.
                        var valueModel = new CustomerRequestModel.RequestTypeAttributeValueModel
                        {
                            Id = attributeValue.Id,
                            Name = await _localizationService.GetLocalizedAsync(attributeValue, x => x.Name),
                            ColorSquaresRgb = attributeValue.ColorSquaresRgb, //used with "Color squares" attribute type
                            IsPreSelected = attributeValue.IsPreSelected
                        };
                        attributeModel.Values.Add(valueModel);
                    }
                }

                //set already selected attributes
                var selectedAttributesXml = !string.IsNullOrEmpty(overrideAttributesXml) ?
                        overrideAttributesXml : "";
                // An empty or null override XML becomes "", and the checks inside the cases then
                // skip re-selection, so the stored defaults stay in place.
                switch (attribute.AttributeControlType)
                {
                    // For choice controls, a non-empty XML replaces the default selection
                    // entirely. Example: values 7 and 8, with 7 pre-selected, and XML selecting 8
                    // gives 7 false and 8 true. Parsed values are matched by Id against this
                    // attribute's values only, so ids that belong to other attributes in the same
                    // XML match nothing here.
                    case AttributeControlType.DropdownList:
                    case AttributeControlType.RadioList:
                    case AttributeControlType.Checkboxes:
                    case AttributeControlType.ColorSquares:
                        if (!string.IsNullOrEmpty(selectedAttributesXml))
                        {
                            //clear default selection
                            foreach (var item in attributeModel.Values)
                                item.IsPreSelected = false;

                            //select new values
                            var selectedValues = await _requestTypeAttributeParser.ParseRequestTypeAttributeValuesAsync(selectedAttributesXml);
                            foreach (var attributeValue in selectedValues)
                                foreach (var item in attributeModel.Values)
                                    if (attributeValue.Id == item.Id)
                                        item.IsPreSelected = true;
                        }
                        break;
                    // Read-only checkboxes keep their stored pre-selection whatever the XML holds.
                    case AttributeControlType.ReadonlyCheckboxes:
                        {
                            //do nothing
                            //values are already pre-set
                        }
                        break;
                    // For text inputs, only the first value entered for this attribute id is used.
                    // It replaces the stored default, and with no entry the default stays.
                    case AttributeControlType.TextBox:
                    case AttributeControlType.MultilineTextbox:
                        if (!string.IsNullOrEmpty(selectedAttributesXml))
                        {
                            var enteredText = (await _requestTypeAttributeParser.ParseValuesAsync(selectedAttributesXml, attribute.Id)).ToList();
                            if (enteredText.Any())
                                attributeModel.DefaultValue = enteredText[0];
                        }
                        break;
                    // The date text is parsed with the "D" standard format, which is the current
                    // culture's long date pattern. If nothing was entered, or the text doesn't
                    // match that pattern exactly, SelectedDay, SelectedMonth and SelectedYear keep
                    // their defaults.
                    case AttributeControlType.Datepicker:
                        {
                            var enteredText = (await _requestTypeAttributeParser.ParseValuesAsync(selectedAttributesXml, attribute.Id)).ToList();
                            if (enteredText.Any() && DateTime.TryParseExact(enteredText[0], "D", CultureInfo.CurrentCulture, DateTimeStyles.None, out var selectedDate))
                            {
                                attributeModel.SelectedDay = selectedDate.Day;
                                attributeModel.SelectedMonth = selectedDate.Month;
                                attributeModel.SelectedYear = selectedDate.Year;
                            }
                        }
                        break;
                    // The first value entered for a file upload is parsed as a GUID. DefaultValue
                    // is replaced with the download's GUID text only when the download service
                    // returns a record; otherwise the stored default stays.
                    case AttributeControlType.FileUpload:
                        if (!string.IsNullOrEmpty(selectedAttributesXml))
                        {
                            var enteredText = await _requestTypeAttributeParser.ParseValuesAsync(selectedAttributesXml, attribute.Id);
                            Guid.TryParse(enteredText.FirstOrDefault(), out Guid downloadGuid);
                            var download = await _downloadService.GetDownloadByGuidAsync(downloadGuid);
                            if (download != null)
                            {
                                attributeModel.DefaultValue = download.DownloadGuid.ToString();
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Every attribute is added, including those whose control type the switch leaves
                // unchanged.
                result.Add(attributeModel);
            }

            return result;
        }

        /// <summary>
        /// Prepare the customer request model
        /// </summary>
        /// <param name="model">Customer request model</param>
        /// <param name="requestType">Request type</param>
        /// <param name="productId">Product identifier (if customer request is opened from product menu, it confides only this product in request)</param>
        /// <param name="excludeProperties">Whether to exclude populating of model properties from the entity</param>
        /// <param name="overrideCustomCustomerAttributesXml">Overridden Request type attributes in XML format</param>
        /// <returns>Customer request model</returns>
        public virtual async Task<CustomerRequestModel> PrepareCustomerRequestModelAsync(CustomerRequestModel model, RequestType requestType, int productId, bool excludeProperties = false, string overrideCustomCustomerAttributesXml = "")
        {
            // A missing request type makes the method return null, so callers must check the
            // result. A null model is replaced by a new one only after this check.
            if (requestType == null)
                return null;

            if (model == null)
                model = new CustomerRequestModel();

            // model.Id carries the request type id, not the id of a saved request.
            model.Id = requestType.Id;
            // Captions, title, description and thank-you text are localized for the working
            // language. These fields are always overwritten, even on a model passed in.
            model.ButtonCaption =  await _localizationService.GetLocalizedAsync(requestType, x => x.ButtonCaption);
            model.PageTitle = await _localizationService.GetLocalizedAsync(requestType, x => x.PageTitle);
            model.ButtonSendCaption = await _localizationService.GetLocalizedAsync(requestType, x => x.ButtonSendCaption);
            model.IsPopupWindow = requestType.IsPopupWindow;
            model.Description = await _localizationService.GetLocalizedAsync(requestType, x => x.Description);
            model.ThankYouMessage = await _localizationService.GetLocalizedAsync(requestType, x => x.ThankYouMessage);

            // Example: Enabled true with DisplayCaptcha false gives false, so both flags must be
            // set for the captcha to appear.
            model.DisplayCaptcha = _captchaSettings.Enabled && requestType.DisplayCaptcha;
            model.IsRegisted = _isRegisted;
            //product info
            model.ProductId = productId;
            // The product fields are reset first, so a form opened without a product (productId 0)
            // carries blank product names even if the passed-in model had values.
            model.ProductName = "";
            model.ProductSeName = "";
            //associated product pictures
            //associated product attributes
            if (productId != 0)
            {
                var product = await _productService.GetProductByIdAsync(productId);
                // A missing, deleted or unpublished product makes the whole method return null,
                // rather than a form without product data.
                if (product == null || product.Deleted || !product.Published)
                    return null;

                model.ProductId = product.Id;
                model.ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
                model.ProductSeName = await _urlRecordService.GetSeNameAsync(product);
                model.IsRental = product.IsRental;

                //prepare short description
                model.ShortDescription = await _localizationService.GetLocalizedAsync(product, x => x.ShortDescription);

                // With this flag false, defaultPictureSize resolves to ProductDetailsPictureSize,
                // and the picture URL calls below receive true as their third argument.
                var associatedProduct = false;

                // Pictures (of associated product, if specified)
                var defaultPictureSize = associatedProduct
                    ? _mediaSettings.AssociatedProductPictureSize
                    : _mediaSettings.ProductDetailsPictureSize;

                // Each attribute mapping of the product becomes a ProductAttributeModel. If the
                // underlying attribute record is missing, the model still gets built with an empty
                // Name and Description.
                var productAttributeMappings = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id);
                foreach (var productAttributeMapping in productAttributeMappings)
                {
                    var productAttribute = await _productAttributeService.GetProductAttributeByIdAsync(productAttributeMapping.ProductAttributeId);
                    var attributeModel = new ProductDetailsModel.ProductAttributeModel
                    {
                        Id = productAttributeMapping.Id,
                        ProductId = product.Id,
                        ProductAttributeId = productAttributeMapping.ProductAttributeId,
                        Name = productAttribute != null ? await _localizationService.GetLocalizedAsync(productAttribute, x => x.Name) : "",
                        Description = productAttribute != null ? await _localizationService.GetLocalizedAsync(productAttribute, x => x.Description) : "",
                        TextPrompt = productAttributeMapping.TextPrompt,
                        IsRequired = productAttributeMapping.IsRequired,
                        AttributeControlType = productAttributeMapping.AttributeControlType,
                        DefaultValue = productAttributeMapping.DefaultValue,
                        HasCondition = !string.IsNullOrEmpty(productAttributeMapping.ConditionAttributeXml)
                    };
                    // Split the same way as request type extensions: commas separate entries,
                    // empty entries are dropped and spaces are kept.
                    if (!string.IsNullOrEmpty(productAttributeMapping.ValidationFileAllowedExtensions))
                    {
                        attributeModel.AllowedFileExtensions = productAttributeMapping.ValidationFileAllowedExtensions
                            .Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .ToList();
                    }

                    // Values, prices and pictures are loaded only for mappings where
                    // ShouldHaveValues returns true.
                    if (productAttributeMapping.ShouldHaveValues())
                    {
                        //values
                        var attributeValues = await _productAttributeService.GetProductAttributeValuesAsync(productAttributeMapping.Id);
                        foreach (var attributeValue in attributeValues)
                        {
                            var valueModel = new ProductDetailsModel.ProductAttributeValueModel
                            {
                                Id = attributeValue.Id,
                                Name = await _localizationService.GetLocalizedAsync(attributeValue, x => x.Name),
                                ColorSquaresRgb = attributeValue.ColorSquaresRgb, //used with "Color squares" attribute type
                                IsPreSelected = attributeValue.IsPreSelected,
                            };
                            attributeModel.Values.Add(valueModel);

                            //display price if allowed
                            if (await _permissionService.AuthorizeAsync(StandardPermissionProvider.DisplayPrices))
                            {   
                                // Price adjustment pipeline: the base adjustment for the current
                                // customer and store, then the tax service's price, then
                                // conversion from the primary store currency to the working
                                // currency. The value after tax, before conversion, decides the
                                // sign below.
                                var priceAdjustmentBase = await _priceCalculationService.GetProductAttributeValuePriceAdjustmentAsync(product, attributeValue, await _workContext.GetCurrentCustomerAsync(), await _storeContext.GetCurrentStoreAsync());
                                var priceAdjustment = (await _taxService.GetProductPriceAsync(product, priceAdjustmentBase)).price;
                                var priceAdjustmentValue = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(priceAdjustment, await _workContext.GetWorkingCurrencyAsync());
                                valueModel.PriceAdjustmentValue = priceAdjustmentValue;

                                // Example: an adjustment of 5 shows as "+" plus the formatted 5.
                                // An adjustment of -3 is negated to 3 before formatting and shown
                                // as "-" plus the formatted 3, so the formatter never gets a
                                // negative number. Zero leaves PriceAdjustment unset.
                                if (priceAdjustment > decimal.Zero)
                                    valueModel.PriceAdjustment = "+" + await _priceFormatter.FormatPriceAsync(priceAdjustmentValue, false, false);
                                else if (priceAdjustment < decimal.Zero)
                                    valueModel.PriceAdjustment = "-" + await _priceFormatter.FormatPriceAsync(-priceAdjustmentValue, false, false);
                            }

                            //prepare picture model
                            if (attributeValue.ImageSquaresPictureId > 0)
                            {
                                // The key includes the picture id, whether the connection is
                                // secured, and the store. URLs built for different schemes or
                                // stores are therefore cached separately.
                                var productAttributeImageSquarePictureCacheKey = _staticCacheManager.PrepareKeyForDefaultCache(NopModelCacheDefaults.ProductAttributeImageSquarePictureModelKey, attributeValue.ImageSquaresPictureId, _webHelper.IsCurrentConnectionSecured(), (await _storeContext.GetCurrentStoreAsync()));
                                // A missing picture produces an empty PictureModel. That empty
                                // model is cached as well, so later requests for the same key
                                // don't query the picture service again.
                                valueModel.ImageSquaresPictureModel = await _staticCacheManager.GetAsync(productAttributeImageSquarePictureCacheKey, async () =>
                                {
                                    var valueImageSquaresPicture = await _pictureService.GetPictureByIdAsync(attributeValue.ImageSquaresPictureId);
                                    if (valueImageSquaresPicture != null)
                                    {
                                        return new PictureModel
                                        {
                                            FullSizeImageUrl = (await _pictureService.GetPictureUrlAsync(valueImageSquaresPicture)).Url,
                                            ImageUrl = (await _pictureService.GetPictureUrlAsync(valueImageSquaresPicture, _mediaSettings.ImageSquarePictureSize)).Url
                                        };
                                    }

                                    //if value hasn't defined image squares picture - return empty model
                                    return new PictureModel();
                                });
                            }

                            //used with "Picture" attribute type
                            valueModel.PictureId = (await _productAttributeService.GetProductAttributeValuePicturesAsync(attributeValue.Id)).FirstOrDefault()?.PictureId ?? 0;
                        }
                    }

                    // The attribute model is added even when it has no values.
                    model.ProductAttributes.Add(attributeModel);
                }

                //default picture
                var defaultPictureModelCacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.ProductCustomerRequestsPicturesModelKey, 
                    product, defaultPictureSize, associatedProduct, (await _workContext.GetWorkingLanguageAsync()), _webHelper.IsCurrentConnectionSecured(), (await _storeContext.GetCurrentStoreAsync()));
                // The cache key includes the product, size, flag, working language, connection
                // security and store. Title and alt text are localized per language, and URLs vary
                // by scheme and store.
                model.DefaultPictureModel = await _staticCacheManager.GetAsync(defaultPictureModelCacheKey, async () =>
                {
                    var productName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
                    // Only the first picture returned for the product is used. Each
                    // GetPictureUrlAsync call returns a URL and picture tuple, and picture is
                    // reassigned from it so the title and alt text below read the picture actually
                    // returned. A size of 0 requests the full-size URL.
                    var picture = (await _pictureService.GetPicturesByProductIdAsync(product.Id)).FirstOrDefault();
                    string fullSizeImageUrl, imageUrl;
                    (fullSizeImageUrl, picture) = await _pictureService.GetPictureUrlAsync(picture, 0, !associatedProduct);
                    (imageUrl, picture) = await _pictureService.GetPictureUrlAsync(picture, defaultPictureSize, !associatedProduct);

                    // Title and alt text come from the picture when it has them. Otherwise they
                    // come from the localized format resources filled with the product's localized
                    // name.
                    var pictureModel = new PictureModel
                    {
                        ImageUrl = imageUrl,
                        FullSizeImageUrl = fullSizeImageUrl,

                        //"title" attribute
                        Title = (picture != null && !string.IsNullOrEmpty(picture.TitleAttribute))
                            ? picture.TitleAttribute
                            : string.Format(await _localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat.Details"), productName),

                        //"alt" attribute
                        AlternateText = (picture != null && !string.IsNullOrEmpty(picture.AltAttribute))
                            ? picture.AltAttribute
                            : string.Format(await _localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat.Details"), productName)
                    };

                    return pictureModel;
                });
            }

            //Set customer info
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Contact fields that are already filled, as on a re-posted form, are kept. Only blank
            // ones take the current customer's stored values.
            model.EmailAddress = (string.IsNullOrWhiteSpace(model.EmailAddress)) ? customer.Email : model.EmailAddress;

            model.Phone = (string.IsNullOrWhiteSpace(model.Phone)) ? customer.Phone : model.Phone;
            // Example: a blank model name for a customer with no first or last name gives " ".
            // That value is whitespace, so the next line replaces it with the customer's Username.
            model.Name = (string.IsNullOrWhiteSpace(model.Name)) ? customer.FirstName + " " + customer.LastName : model.Name;
            model.Name = !string.IsNullOrWhiteSpace(model.Name) ? model.Name : (await _workContext.GetCurrentCustomerAsync()).Username;
            //currently set to default value
            if(model.CountryId == 0)
                model.CountryId = customer.CountryId;

            // The country list is built only when the request type enables countries. It starts
            // with a "0" placeholder, and a country is marked Selected when its id equals
            // model.CountryId, which was taken from the customer when it was 0.
            if (requestType.CountryEnabled)
            {
                //Prepare Country Send Dropdown List
                model.AvailableCountries.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("Checkout.SelectCountry"), Value = "0" });
                // The working language id is passed to the country query, and each country's name
                // is localized for the item text.
                var availableLanguage = await _workContext.GetWorkingLanguageAsync();
                foreach (var a in await _countryService.GetAllCountriesAsync(availableLanguage.Id))
                    model.AvailableCountries.Add(new SelectListItem { Text = await _localizationService.GetLocalizedAsync(a, x => x.Name), Value = a.Id.ToString(), Selected = a.Id == model.CountryId });

                // The state list is built only when the type enables both countries and states.
                // States are looked up for model.CountryId, so a CountryId of 0 usually yields no
                // states.
                if(requestType.StateProvinceEnabled)
                {
                    // As with CountryId, a StateProvinceId of 0 falls back to the customer's
                    // stored state.
                    if(model.StateProvinceId == 0)
                        model.StateProvinceId = customer.StateProvinceId;

                    //Prepare State/Province Send Dropdown List
                    var stateProvinces = await _stateProvinceService.GetStateProvincesByCountryIdAsync(model.CountryId, (await _workContext.GetWorkingLanguageAsync()).Id);
                    // When the country has states, a "0" placeholder comes first, followed by the
                    // states. The one matching model.StateProvinceId is marked Selected.
                    if (stateProvinces.Any())
                    {
                        model.AvailableStates.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("Address.SelectState"), Value = "0" });
                        foreach (var s in stateProvinces)
                            model.AvailableStates.Add(new SelectListItem { Text = await _localizationService.GetLocalizedAsync(s, x => x.Name), Value = s.Id.ToString(), Selected = (s.Id == model.StateProvinceId) });
                    }
                    else
                    {
                        // The "0" placeholder is never Selected, so this is true only when
                        // model.CountryId matched a listed country. With no states, that case gets
                        // the "other" caption and the no-country case gets the select-state
                        // caption.
                        var selectCountry = model.AvailableCountries.Any(x => x.Selected);
                        model.AvailableStates.Add(new SelectListItem
                        {
                            Text = selectCountry
                                ? await _localizationService.GetResourceAsync("Address.OtherNonUS")
                                : await _localizationService.GetResourceAsync("Address.SelectState"),
                            Value = "0"
                        });
                    }
                }
            }
            
            // Each requirement and visibility flag works as a logical OR. A true value already on
            // the model stays true, and a false one takes the request type's value. Example: model
            // PhoneRequired false with type PhoneRequired true gives true.
            model.EmailAddressRequired = model.EmailAddressRequired ? model.EmailAddressRequired : requestType.EmailAddressRequired;
            model.EmailAddressEnabled = model.EmailAddressEnabled ? model.EmailAddressEnabled : requestType.EmailAddressEnabled;
            model.PhoneRequired = model.PhoneRequired ? model.PhoneRequired : requestType.PhoneRequired;
            model.PhoneEnabled = model.PhoneEnabled ? model.PhoneEnabled : requestType.PhoneEnabled;
            model.NameRequired = model.NameRequired ? model.NameRequired : requestType.NameRequired;
            model.NameEnabled = model.NameEnabled ? model.NameEnabled : requestType.NameEnabled;
            model.CountryRequired = model.CountryRequired ? model.CountryRequired : requestType.CountryRequired;
            model.CountryEnabled = model.CountryEnabled ? model.CountryEnabled : requestType.CountryEnabled;
            model.StateProvinceEnabled = model.StateProvinceEnabled ? model.StateProvinceEnabled : requestType.StateProvinceEnabled;
            model.StateProvinceRequired = model.StateProvinceRequired ? model.StateProvinceRequired : requestType.StateProvinceRequired;

            // Request type attributes are appended last, with the override XML passed through so
            // earlier selections are restored on a re-posted form.
            foreach(var attribute in await PrepareCustomRequestTypeAttributesAsync(requestType, overrideCustomCustomerAttributesXml))
            {
                model.RequestTypeAttributes.Add(attribute);
            }
            return model;
        }

        /// <summary>
        /// Prepare the customer request list model
        /// </summary>
        /// <returns>Customer request list model</returns>
        public virtual async Task<CustomerRequestListModel> PrepareCustomerRequestsListModelAsync()
        {
            // Builds the current customer's request list in the current store.
            var model = new CustomerRequestListModel();

            // The navigation block is prepared with the Orders entry as the active tab.
            model.NavigationModel = await _customerModelFactory.PrepareCustomerNavigationModelAsync(CustomerNavigationEnum.Orders);

            // A page size of int.MaxValue on page 0 returns every matching request in one page.
            // The vendor id is fixed at 0.
            var customerRequests = await _customerRequestService.SearchCustomerRequestsAsync
                    (
                        storeId: (await _storeContext.GetCurrentStoreAsync()).Id,
                        vendorId: 0,
                        customerId: (await _workContext.GetCurrentCustomerAsync()).Id,
                        pageIndex: 0,
                        pageSize: int.MaxValue
                    );

            // The request type is looked up per request. A missing type shows an empty string, and
            // an existing type shows its stored Name, not a localized one.
            foreach (var request in customerRequests)
            {
                var requestType = await _customerRequestService.GetRequestTypeByIdAsync(request.RequestTypeId);
                model.CustomerRequests.Add(new CustomerRequestListModel.CustomerRequestInfoModel()
                {
                    Id = request.Id,
                    CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(request.CreatedOnUtc, DateTimeKind.Utc),
                    CustomerRequestStatus = await _localizationService.GetLocalizedEnumAsync(request.RequestStatus),
                    CustomerRequestType = requestType is not null ? requestType.Name : "",
                });
            }

            return model;
        }

        /// <summary>
        /// Prepare the customer request details model
        /// </summary>
        /// <param name="customerRequest">Request</param>
        /// <returns>Request details model</returns>
        public virtual async Task<CustomerRequestDetailsModel> PrepareRequestDetailsModelAsync(CustomerRequest customerRequest)
        {
            // A null request throws ArgumentNullException before the model is created.
            ArgumentNullException.ThrowIfNull(customerRequest);
            
            var model = new CustomerRequestDetailsModel
            {
                Id = customerRequest.Id,
                RequestStatus = await _localizationService.GetLocalizedEnumAsync(customerRequest.RequestStatus),
            };

            //Request type
            var requestType = await _customerRequestService.GetRequestTypeByIdAsync(customerRequest.RequestTypeId);
            // The type caption is the localized PageTitle. If the type no longer exists,
            // RequestType stays unset.
            if (requestType != null)
            {
                model.RequestType = await _localizationService.GetLocalizedAsync(requestType, x => x.PageTitle);
            }

            //customer info
            var customer = await _customerService.GetCustomerByIdAsync(customerRequest.CustomerId);
            // The email is shown only for a customer who exists and is registered. Missing or
            // unregistered customers get the localized guest text.
            model.CustomerInfo = customer != null && await _customerService.IsRegisteredAsync(customer) ? customer.Email : await _localizationService.GetResourceAsync("CustomerRequests.Public.Details.CustomerInfo.Guest");
            // Creation time is stored in UTC and converted to the current user's time zone for
            // display.
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(customerRequest.CreatedOnUtc, DateTimeKind.Utc);
            // The contact fields and messages are copied exactly as stored on the request, not
            // from the current customer.
            model.CustomerEmail = customerRequest.CustomerEmail;
            model.CustomerPhone = customerRequest.CustomerPhone;
            model.CustomerName = customerRequest.CustomerName;
            model.CustomerMessage = customerRequest.CustomerMessage;
            model.ResponseMessage = customerRequest.ResponseMessage;

            return model;
        }
    }
}
