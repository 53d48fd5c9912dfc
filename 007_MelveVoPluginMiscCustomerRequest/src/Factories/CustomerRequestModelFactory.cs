/*
 * Builds the view models for a storefront customer-request feature: the request form for a request
 * type, which can be tied to a product, the current customer's list of past requests, and the
 * details of one request. PrepareCustomerRequestModel fills the request type's captions and field
 * switches, the product's data with attribute values, prices and cached pictures, contact defaults
 * from the current customer's profile, and the country and state lists. It then calls
 * PrepareCustomRequestTypeAttributes to append the request type's own attributes, which re-applies
 * answers from an attributes XML string so a redisplayed form keeps its entries. Every method
 * reads the current customer, language, currency and store from the shared work and store
 * contexts, while the registration flag and the logger are fixed once in the constructor.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Logger;
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Tax;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nop.Services.Customers;
using Nop.Services.Seo;
using Nop.Web.Factories;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories
{
    /// <summary>
    /// Holds only injected services and settings plus values read in the constructor, so each call
    /// re-reads the current customer, store, language and currency from the contexts instead of
    /// caching them on the instance.
    /// </summary>
    public class CustomerRequestModelFactory : ICustomerRequestModelFactory
    {
        #region Fields

        private readonly ICustomerModelFactory _customerModelFactory;
        private readonly ICurrencyService _currencyService;
        private readonly ICustomerRequestService _customerRequestService;
        private readonly IDownloadService _downloadService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly ICountryService _countryService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly ICustomerService _customerService;
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IPictureService _pictureService;
        private readonly IPriceFormatter _priceFormatter;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IProductService _productService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IRequestTypeAttributeParser _requestTypeAttributeParser;
        private readonly ITaxService _taxService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly ICacheManager _cacheManager;
        private readonly IUrlRecordService _urlRecordService;
        private readonly CaptchaSettings _captchaSettings;
        private readonly CustomerRequestsSettings _customerRequestSettings;
        private readonly MediaSettings _mediaSettings;
        /// <summary>
        /// Copied from the plugin object once at construction and passed into every form model, so
        /// this instance never sees a later change of that object's flag.
        /// </summary>
        private readonly bool _isRegisted;
        private readonly IDateTimeHelper _dateTimeHelper;
        /// <summary>
        /// Created in the constructor from the debug setting rather than injected like the other
        /// dependencies.
        /// </summary>
        private readonly AllaVex _logger;

        /// <summary>
        /// Read once from the plugin settings' showDebugInfo in the constructor; a settings change
        /// after construction does not reach this instance.
        /// </summary>
        private bool _isDebug;

        #endregion

        #region Ctor

        public CustomerRequestModelFactory(ICustomerModelFactory customerModelFactory,
            ICustomerRequestService customerRequestService,
            IProductService productService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IPictureService pictureService,
            ILocalizationService localizationService,
            IWebHelper webHelper,
            ICacheManager cacheManager,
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
            IGenericAttributeService genericAttributeService,
            IRequestTypeAttributeParser requestTypeAttributeParser,
            CaptchaSettings captchaSettings,
            MediaSettings mediaSettings,
            CustomerRequestsSettings customerRequestSettings,
            IDateTimeHelper dateTimeHelper,
            TestDataPlugin vsn)
        {
            this._customerModelFactory = customerModelFactory;
            this._customerRequestService = customerRequestService;
            this._productService = productService;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._pictureService = pictureService;
            this._localizationService = localizationService;
            this._webHelper = webHelper;
            this._cacheManager = cacheManager;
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
            this._genericAttributeService = genericAttributeService;
            this._requestTypeAttributeParser = requestTypeAttributeParser;
            this._captchaSettings = captchaSettings;
            this._mediaSettings = mediaSettings;
            this._customerRequestSettings = customerRequestSettings;
            this._dateTimeHelper = dateTimeHelper;
            _isRegisted = vsn.IsRegisted;
            _isDebug = _customerRequestSettings.showDebugInfo;
            // Must come after _isDebug is assigned, because the logger is built from that value.
            _logger = new AllaVex(_isDebug);
        }
        #endregion

        #region Utilities

        #endregion

        #region Methods

        /// <summary>
        /// Prepare the request type attribute model
        /// </summary>
        /// <param name="requestType">Request type</param>
        /// <param name="overrideAttributesXml">Overridden request type attributes in XML format</param>
        /// <returns>List of request type attribute model</returns>
        public virtual IList<CustomerRequestModel.RequestTypeAttributeModel> PrepareCustomRequestTypeAttributes(RequestType requestType,
            string overrideAttributesXml = "")
        {
            // Throws instead of returning null, unlike PrepareCustomerRequestModel, which returns
            // null for a missing request type; callers must pass a loaded request type.
            if (requestType == null)
                throw new ArgumentNullException(nameof(requestType));

            var result = new List<CustomerRequestModel.RequestTypeAttributeModel>();
            // The order in which the service returns the attributes becomes the order of the
            // models in the result and so of the form fields.
            var requestAttributes = _customerRequestService.GetRequestTypeAttributesByRequestTypeId(requestType.Id);
            foreach (var attribute in requestAttributes)
            {
                var attributeModel = new CustomerRequestModel.RequestTypeAttributeModel
                {
                    Id = attribute.Id,
                    Name = _localizationService.GetLocalized(attribute, x => x.Name),
                    IsRequired = attribute.IsRequired,
                    AttributeControlType = attribute.AttributeControlType,
                    DefaultValue = attribute.DefaultValue
                };

                // An empty or null setting leaves AllowedFileExtensions as the model created it.
                if (!string.IsNullOrEmpty(attribute.ValidationFileAllowedExtensions))
                {
                    // For ".pdf,,.jpg" this gives [".pdf", ".jpg"], since RemoveEmptyEntries drops
                    // the empty piece; spaces are kept, so ".pdf, .jpg" gives ".pdf" and " .jpg".
                    attributeModel.AllowedFileExtensions = attribute.ValidationFileAllowedExtensions
                        .Split(",", StringSplitOptions.RemoveEmptyEntries)
                        .ToList();
                }
                
                // Only attributes for which ShouldHaveValues is true load a value list; the rest
                // add nothing to Values.
                if (attribute.ShouldHaveValues())
                {
                    //values
                    var reqAttributeValues = _customerRequestService.GetRequestTypeAttributeValues(attribute.Id);
                    foreach (var attributeValue in reqAttributeValues)
                    {
                        var attributeValueModel = new CustomerRequestModel.RequestTypeAttributeValueModel
                        {
                            Id = attributeValue.Id,
                            Name = _localizationService.GetLocalized(attributeValue, x => x.Name),
                            ColorSquaresRgb = attributeValue.ColorSquaresRgb,
                            IsPreSelected = attributeValue.IsPreSelected
                        };
                        attributeModel.Values.Add(attributeValueModel);
                    }
                }

                //set already selected attributes
                var selectedRequestTypeAttributesXml = !string.IsNullOrEmpty(overrideAttributesXml) ?
                    overrideAttributesXml : "";
                switch (attribute.AttributeControlType)
                {
                    case AttributeControlType.DropdownList:
                    case AttributeControlType.RadioList:
                    case AttributeControlType.Checkboxes:
                    case AttributeControlType.ColorSquares:
                        {
                            // Stored preselection is replaced only when override XML exists: every
                            // value is cleared first, then set again where its Id matches a parsed
                            // selected value, so a posted answer wins over the configured
                            // defaults.
                            if (!string.IsNullOrEmpty(selectedRequestTypeAttributesXml))
                            {
                                //clear default selection
                                foreach (var item in attributeModel.Values)
                                    item.IsPreSelected = false;

                                //select new values
                                var selectedValues = _requestTypeAttributeParser.ParseRequestTypeAttributeValues(selectedRequestTypeAttributesXml);
                                // The parse call gets no attribute id, so the selected values may
                                // belong to any attribute in the XML; comparing against this
                                // attribute's own value Ids keeps other attributes' selections
                                // out.
                                foreach (var attributeValue in selectedValues)
                                    foreach (var item in attributeModel.Values)
                                        if (attributeValue.Id == item.Id)
                                            item.IsPreSelected = true;
                            }
                        }
                        break;
                    case AttributeControlType.TextBox:
                    case AttributeControlType.MultilineTextbox:
                        {
                            if (!string.IsNullOrEmpty(selectedRequestTypeAttributesXml))
                            {
                                // ParseValues is keyed by this attribute's Id, so only its own
                                // entered text is read.
                                var enteredText = _requestTypeAttributeParser.ParseValues(selectedRequestTypeAttributesXml, attribute.Id);
                                // Only the first entered value becomes the default; an empty
                                // result leaves the stored DefaultValue in place.
                                if (enteredText.Any())
                                    attributeModel.DefaultValue = enteredText[0];
                            }
                        }
                        break;
                    case AttributeControlType.Datepicker:
                        {
                            // The stored text must match the current culture's long date pattern
                            // ("D") exactly; text that does not parse leaves SelectedDay,
                            // SelectedMonth and SelectedYear unset.
                            var enteredText = _requestTypeAttributeParser.ParseValues(selectedRequestTypeAttributesXml, attribute.Id);
                            if (enteredText.Any() && DateTime.TryParseExact(enteredText[0], "D", CultureInfo.CurrentCulture,
                                    DateTimeStyles.None, out var selectedDate))
                            {
                                attributeModel.SelectedDay = selectedDate.Day;
                                attributeModel.SelectedMonth = selectedDate.Month;
                                attributeModel.SelectedYear = selectedDate.Year;
                            }

                            break;
                        }
                    case AttributeControlType.FileUpload:
                        if (!string.IsNullOrEmpty(selectedRequestTypeAttributesXml))
                        {
                            // The outcome of TryParse is not branched on; whether a download is
                            // found for the parsed guid decides below if DefaultValue changes.
                            Guid.TryParse(_requestTypeAttributeParser.ParseValues(selectedRequestTypeAttributesXml, attribute.Id)
                                .FirstOrDefault(), out var downloadGuid);

                            var download = _downloadService.GetDownloadByGuid(downloadGuid);
                            // Only a found download replaces DefaultValue, with the download's
                            // guid as text; otherwise the stored default stays.
                            if (download != null)
                            {
                                attributeModel.DefaultValue = download.DownloadGuid.ToString();
                            }
                        }

                        break;
                }

                result.Add(attributeModel);
            }

            return result;
        }

        /// <summary>
        /// Prepare the customer request model
        /// </summary>
        /// <param name="model">Customer request model</param>
        /// <param name="requestType">Request type</param>
        /// <param name="productId">Product Id</param>
        /// <param name="excludeProperties">Whether to exclude populating of model properties from the entity</param>
        /// <param name="overrideCustomCustomerAttributesXml">Overridden request type attributes in XML format</param>
        /// <returns>Customer request model</returns>
        public virtual CustomerRequestModel PrepareCustomerRequestModel(CustomerRequestModel model,
            RequestType requestType, int productId, bool excludeProperties = false, string overrideCustomCustomerAttributesXml = "")
        {
            // A missing request type returns null rather than throwing, so callers must check the
            // result.
            if (requestType == null)
            {
                return null;
            }
            // A model passed in, such as one bound from a posted form, keeps the email, phone,
            // name, country and state the user entered, because those are filled below only when
            // blank or zero.
            if (model == null)
            {
                model = new CustomerRequestModel();
            }
            // The model's Id is the request type's Id, not the Id of a saved request.
            model.Id = requestType.Id;
            model.ButtonCaption = _localizationService.GetLocalized(requestType, x => x.ButtonCaption);
            model.PageTitle = _localizationService.GetLocalized(requestType, x => x.PageTitle);
            model.ButtonSendCaption = _localizationService.GetLocalized(requestType, x => x.ButtonSendCaption);
            model.IsPopupWindow = requestType.IsPopupWindow;
            model.Description = _localizationService.GetLocalized(requestType, x => x.Description);
            model.ThankYouMessage = _localizationService.GetLocalized(requestType, x => x.ThankYouMessage);
            // Captcha is shown only when it is enabled both in the global captcha settings and on
            // this request type.
            model.DisplayCaptcha = _captchaSettings.Enabled && requestType.DisplayCaptcha;
            model.IsRegisted = _isRegisted;

            // ProductId keeps the value passed in, and the product texts are reset so a reused
            // model does not carry an earlier product's name.
            model.ProductId = productId;
            model.ProductName = "";
            model.ProductSeName = "";
            // A productId of 0 means no product; a nonzero id whose product is missing, deleted or
            // unpublished makes the whole method return null through the else branch, so no form
            // is built for it.
            if (productId != 0)
            {
                var product = _productService.GetProductById(productId);
                if (product != null && !product.Deleted && product.Published)
                {
                    model.ProductId = product.Id;
                    model.ProductName = _localizationService.GetLocalized(product, x => x.Name);
                    model.ProductSeName = _urlRecordService.GetSeName(product);
                    model.IsRental = product.IsRental;
                    model.ShortDescription = _localizationService.GetLocalized(product, x => x.ShortDescription);

                    #region Prepare attributes

                    // Each product attribute mapping becomes a ProductDetailsModel attribute,
                    // built the same way as the request type attributes: allowed extensions, then
                    // values for list types.
                    foreach (var attribute in _productAttributeService.GetProductAttributeMappingsByProductId(product.Id))
                    {
                        var attributeModel = new ProductDetailsModel.ProductAttributeModel
                        {
                            Id = attribute.Id,
                            ProductId = product.Id,
                            ProductAttributeId = attribute.ProductAttributeId,
                            Name = _localizationService.GetLocalized(attribute.ProductAttribute, x => x.Name),
                            Description = _localizationService.GetLocalized(attribute.ProductAttribute, x => x.Description),
                            TextPrompt = attribute.TextPrompt,
                            IsRequired = attribute.IsRequired,
                            AttributeControlType = attribute.AttributeControlType,
                            DefaultValue = attribute.DefaultValue,
                            HasCondition = !string.IsNullOrEmpty(attribute.ConditionAttributeXml)
                        };

                        if (!string.IsNullOrEmpty(attribute.ValidationFileAllowedExtensions))
                        {
                            attributeModel.AllowedFileExtensions = attribute.ValidationFileAllowedExtensions
                                .Split(",", StringSplitOptions.RemoveEmptyEntries)
                                .ToList();
                        }

                        if (attribute.ShouldHaveValues())
                        {
                            //values
                            var attributeValues = _productAttributeService.GetProductAttributeValues(attribute.Id);
                            foreach (var attributeValue in attributeValues)
                            {
                                var attributeValueModel = new ProductDetailsModel.ProductAttributeValueModel
                                {
                                    Id = attributeValue.Id,
                                    Name = _localizationService.GetLocalized(attributeValue, x => x.Name),
                                    ColorSquaresRgb = attributeValue.ColorSquaresRgb, //used with "Color squares" attribute type
                                    IsPreSelected = attributeValue.IsPreSelected
                                };
                                attributeModel.Values.Add(attributeValueModel);

                                //display price if allowed
                                if (_permissionService.Authorize(StandardPermissionProvider.DisplayPrices))
                                {
                                    // The adjustment is computed for the current customer in the
                                    // primary store currency, passed through tax for this product,
                                    // then converted to the working currency for display.
                                    var priceAdjustmentBase = _priceCalculationService.GetProductAttributeValuePriceAdjustment(attributeValue, _workContext.CurrentCustomer);
                                    var priceAdjustment = _taxService.GetProductPrice(product, priceAdjustmentBase, out _);
                                    var priceAdjustmentValue = _currencyService.ConvertFromPrimaryStoreCurrency(priceAdjustment, _workContext.WorkingCurrency);

                                    // The sign is taken from the amount before conversion and the
                                    // formatted number is always positive: an adjustment of -5
                                    // becomes "-" plus the formatted 5, not "--5", and zero gives
                                    // no text at all.
                                    if (priceAdjustment > decimal.Zero)
                                        attributeValueModel.PriceAdjustment = "+" + _priceFormatter.FormatPrice(priceAdjustmentValue, false, false);
                                    else
                                        if (priceAdjustment < decimal.Zero) //sets a negative value
                                        attributeValueModel.PriceAdjustment = "-" + _priceFormatter.FormatPrice(-priceAdjustmentValue, false, false);

                                    // The numeric value is kept signed and in the working
                                    // currency, unlike the display text.
                                    attributeValueModel.PriceAdjustmentValue = priceAdjustmentValue;
                                }

                                //picture/image squares
                                if (attributeValue.ImageSquaresPictureId > 0)
                                {
                                    //cache
                                    var imageCacheKey = string.Format(ModelCacheEventConsumer.PRODUCTATTRIBUTE_IMAGESQUARES_PICTURE_MODEL_KEY,
                                        attributeValue.ImageSquaresPictureId,
                                        _webHelper.IsCurrentConnectionSecured(),
                                        _storeContext.CurrentStore.Id);
                                    // The key combines picture id, whether the connection is
                                    // secure and the store id, so http, https and per-store URLs
                                    // are cached apart; a picture that is not found caches an
                                    // empty PictureModel under the same key.
                                    attributeValueModel.ImageSquaresPictureModel = _cacheManager.Get(imageCacheKey, () =>
                                    {
                                        var picture = _pictureService.GetPictureById(attributeValue.ImageSquaresPictureId);
                                        if (picture != null)
                                        {
                                            return new PictureModel
                                            {
                                                FullSizeImageUrl = _pictureService.GetPictureUrl(picture, 0),
                                                ImageUrl = _pictureService.GetPictureUrl(picture, _mediaSettings.ImageSquarePictureSize)
                                            };
                                        }
                                        return new PictureModel();
                                    });
                                }

                                // PictureId is copied for every value, whether or not it has an
                                // image square.
                                attributeValueModel.PictureId = attributeValue.PictureId;
                            }
                        }

                        model.ProductAttributes.Add(attributeModel);
                    }

                    #endregion

                    #region Prepare picture
                    //pictures (could be moved to cache method)
                    var pictureSize = _customerRequestSettings.ProductDetailsPictureSize;
                    //prepare picture model
                    if (pictureSize <= 0)
                        pictureSize = _mediaSettings.ProductThumbPictureSize;

                    // The picture size comes from the plugin setting and falls back to the media
                    // thumb size when the setting is zero or negative; the resolved size,
                    // language, connection security and store are part of the key, so changing any
                    // of them uses a separate cache entry.
                    var defaultPictureCacheKey = string.Format(ModelCacheEventConsumer.PRODUCT_DEFAULTPICTURE_MODEL_KEY,
                        product.Id,
                        pictureSize,
                        true,
                        _workContext.WorkingLanguage.Id,
                        _webHelper.IsCurrentConnectionSecured(),
                        _storeContext.CurrentStore.Id);
                    model.DefaultPictureModel = _cacheManager.Get(defaultPictureCacheKey, () =>
                    {
                        // Only the product's first picture is fetched, and both the sized and
                        // full-size URLs come from it.
                        var picture = _pictureService.GetPicturesByProductId(product.Id, 1).FirstOrDefault();
                        // Title and alternate text use the product's stored Name, not the
                        // localized name used for ProductName.
                        return new PictureModel
                        {
                            ImageUrl = _pictureService.GetPictureUrl(picture, pictureSize),
                            FullSizeImageUrl = _pictureService.GetPictureUrl(picture, 0),
                            Title = string.Format(_localizationService.GetResource("Media.Product.ImageLinkTitleFormat"), product.Name),
                            AlternateText = string.Format(_localizationService.GetResource("Media.Product.ImageAlternateTextFormat"), product.Name)
                        };
                    });
                    #endregion
                }
                else
                {
                    // Returning here skips the contact defaults and request type attributes, so a
                    // bad product id gives no partial model.
                    return null;
                }
            }

            // Each contact field below is filled from the current customer only when it is blank,
            // so text already on the model survives a redisplay.
            var customer = _workContext.CurrentCustomer;
            if (string.IsNullOrWhiteSpace(model.EmailAddress))
            {
                model.EmailAddress = customer.Email;
            }
            if (string.IsNullOrWhiteSpace(model.Phone))
            {
                model.Phone = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.PhoneAttribute);
            }
            if (string.IsNullOrWhiteSpace(model.Name))
            {
                // When both name attributes are missing the concatenation gives " ", which
                // IsNullOrWhiteSpace treats as blank, so the username fallback below still
                // applies.
                model.Name = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.FirstNameAttribute) + " " +
                _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.LastNameAttribute);
            }
            if (string.IsNullOrWhiteSpace(model.Name))
            {
                // Reached when the model name and the profile names are all blank.
                model.Name = _workContext.CurrentCustomer.Username;
            }

            // A CountryId of 0 means no choice yet; the profile country is applied even when the
            // country field is disabled for this request type.
            if (model.CountryId == 0)
            {
                model.CountryId = _genericAttributeService.GetAttribute<int>(customer, NopCustomerDefaults.CountryIdAttribute);
            }
            if (requestType.CountryEnabled)
            {
                // The "select country" entry uses value "0" so that 0 keeps meaning no selection
                // when the form is posted back.
                model.AvailableCountries.Add(new SelectListItem
                {
                    Text = _localizationService.GetResource("Address.SelectCountry"),
                    Value = "0"
                });
                foreach (var c in _countryService.GetAllCountries(_workContext.WorkingLanguage.Id))
                {
                    // At most one country is marked selected, the one matching model.CountryId;
                    // with CountryId 0 none is.
                    model.AvailableCountries.Add(new SelectListItem
                    {
                        Text = _localizationService.GetLocalized(c, x => x.Name),
                        Value = c.Id.ToString(),
                        Selected = c.Id == model.CountryId
                    });
                }

                // States are listed only when countries are enabled too, because the list depends
                // on the chosen country id.
                if (requestType.StateProvinceEnabled)
                {
                    //states
                    if (model.StateProvinceId == 0)
                    {
                        model.StateProvinceId = _genericAttributeService.GetAttribute<int>(customer, NopCustomerDefaults.StateProvinceIdAttribute);
                    }
                    // The states are those of model.CountryId, which may have come from the
                    // profile rather than from user input.
                    var states = _stateProvinceService.GetStateProvincesByCountryId(model.CountryId, _workContext.WorkingLanguage.Id).ToList();
                    if (states.Any())
                    {
                        model.AvailableStates.Add(new SelectListItem
                        {
                            Text = _localizationService.GetResource("Address.SelectState"),
                            Value = "0"
                        });

                        foreach (var s in states)
                        {
                            model.AvailableStates.Add(new SelectListItem
                            {
                                Text = _localizationService.GetLocalized(s, x => x.Name),
                                Value = s.Id.ToString(),
                                Selected = (s.Id == model.StateProvinceId)
                            });
                        }
                    }
                    else
                    {
                        // The placeholder is never marked selected itself, so this is true only
                        // when a real country matched model.CountryId.
                        bool anyCountrySelected = model.AvailableCountries.Any(x => x.Selected);

                        // With a country chosen but no states for it, the single entry uses the
                        // Address.OtherNonUS text; with no country chosen it uses
                        // Address.SelectState, and its value stays "0" either way.
                        model.AvailableStates.Add(new SelectListItem
                        {
                            Text = _localizationService.GetResource(anyCountrySelected ?
                                "Address.OtherNonUS" : "Address.SelectState"),
                            Value = "0"
                        });
                    }
                }
            }

            // Each flag acts as an OR: a true already on the model stays true, otherwise the
            // request type's value is taken. Model false and type true gives true; model true and
            // type false also gives true, so the request type cannot turn off a flag set on the
            // model.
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

            //request type attributes
            foreach (var attribute in PrepareCustomRequestTypeAttributes(requestType, overrideCustomCustomerAttributesXml))
                model.RequestTypeAttributes.Add(attribute);

            // Request type attributes, built with the override XML so earlier answers reappear,
            // were appended to the model's list just before this return.
            return model;
        }

        /// <summary>
        /// Prepare the customer request list model
        /// </summary>
        /// <returns>Customer request list model</returns>
        public virtual CustomerRequestListModel PrepareCustomerRequestsListModel()
        {
            // The navigation model for the customer account pages is prepared by the customer
            // model factory.
            var model = new CustomerRequestListModel
            {
                NavigationModel = _customerModelFactory.PrepareCustomerNavigationModel(20)
            };

            // The search is limited to the current store and the current customer, so a customer
            // only sees their own requests.
            var requests = _customerRequestService.SearchCustomerRequests(_storeContext.CurrentStore.Id, 0,
                _workContext.CurrentCustomer.Id);
            
            foreach (var req in requests)
            {
                // One request type lookup runs per request; a type that no longer exists gives a
                // fixed placeholder text instead of an exception.
                var requestType = _customerRequestService.GetRequestTypeById(req.RequestTypeId);
                var customerRequestModel = new CustomerRequestListModel.CustomerRequestInfoModel
                {
                    Id = req.Id,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(req.CreatedOnUtc, DateTimeKind.Utc),
                    CustomerRequestStatus = _localizationService.GetLocalizedEnum(req.RequestStatus),
                    CustomerRequestType = requestType != null ? requestType.Name : "(task has been deleted or updated)"
                };

                model.CustomerRequests.Add(customerRequestModel);
            }

            return model;
        }

        /// <summary>
        /// Prepare the request details model
        /// </summary>
        /// <param name="customerRequest">Customer request</param>
        /// <returns>Request details model</returns>
        public virtual CustomerRequestDetailsModel PrepareRequestDetailsModel(CustomerRequest customerRequest)
        {
            // Throws on null, so callers must load and check the request before building its
            // details.
            if (customerRequest == null)
                throw new ArgumentNullException(nameof(customerRequest));

            var model = new CustomerRequestDetailsModel();
            model.Id = customerRequest.Id;
            model.RequestStatus = _localizationService.GetLocalizedEnum(customerRequest.RequestStatus);

            var requestType = _customerRequestService.GetRequestTypeById(customerRequest.RequestTypeId);
            if (requestType != null)
            {
                // When the request type no longer exists, RequestType is left unset rather than
                // filled with placeholder text as in the list.
                model.RequestType = _localizationService.GetLocalized(requestType, x => x.PageTitle);
            }
            var customer = _customerService.GetCustomerById(customerRequest.CustomerId);
            // Registered customers show their account email; guests and customers that are no
            // longer found show a localized resource text.
            model.CustomerInfo = customer != null && customer.IsRegistered() ? customer.Email :
                _localizationService.GetResource("ZENDATRA.PDF.Request.CustomerGuest");
            model.CreatedOn = _dateTimeHelper.ConvertToUserTime(customerRequest.CreatedOnUtc, DateTimeKind.Utc);
            // The contact values are those saved with the request, which may differ from the
            // account's current email shown in CustomerInfo.
            model.CustomerEmail = customerRequest.CustomerEmail;
            model.CustomerPhone = customerRequest.CustomerPhone;
            model.CustomerName = customerRequest.CustomerName;
            model.CustomerMessage = customerRequest.CustomerMessage;
            model.ResponseMessage = customerRequest.ResponseMessage;

            return model;
        }

        #endregion
    }
}
