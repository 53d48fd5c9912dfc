/*
 * Holds the admin-side editing state for one request type: scalar settings bound from the edit
 * form, plus select lists and nested models that fill dropdowns and sub-forms on the same page.
 * The constructor creates every collection and nested model up front, so a freshly built instance
 * can be rendered or bound without null checks. Each Selected ID list pairs with an Available
 * list: the Selected list carries what the form posts back, while the Available list only offers
 * the choices. Per-language values travel in Locales through the ILocalizedModel contract.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
/// <summary>
/// As a record derived from BaseNopEntityModel it carries the entity Id. The three interfaces
/// oblige it to expose Locales, the customer-role pair and the store pair, which shared nopCommerce
/// admin code relies on.
/// </summary>
public record RequestTypeModel : BaseNopEntityModel, ILocalizedModel<RequestTypeLocalizedModel>, IAclSupportedModel, IStoreMappingSupportedModel
{
    #region Ctor

    /// <summary>
    /// Every list starts empty rather than null, so views and code that loop over them work with
    /// zero items.
    /// </summary>
    public RequestTypeModel()
    {
        Locales = new List<RequestTypeLocalizedModel>();
        AvailableWidgets = new List<SelectListItem>();
        SelectedCustomerRoleIds = new List<int>();
        AvailableCustomerRoles = new List<SelectListItem>();
        SelectedStoreIds = new List<int>();
        AvailableStores = new List<SelectListItem>();
        AvailableEmailAccounts = new List<SelectListItem>();
        // Nested models are instantiated for the same reason, so their properties can be read or
        // bound without a null check.
        RequestTypeSearchModel = new RequestTypeSearchModel();
        AddRequestTypeCategory = new RequestTypeCategoryModel();
        AddRequestTypeManufacturer = new RequestTypeManufacturerModel();
        AddRequestTypeCondition = new RequestTypeConditionModel();
        AvailableCategories = new List<SelectListItem>();
        AvailableManufacturers = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Both bounds are nullable, so either may be left unset. The DateTimeNullable editor template
    /// chosen by UIHint allows an empty value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.DatenStartUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? DatenStartUtc { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.DatenEndUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? DatenEndUtc { get; set; }
    /// <summary>
    /// The chosen widget is stored as a plain string. AvailableWidgets supplies the SelectListItem
    /// options whose Value is posted back into it.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.Widget")]
    public string Widget { get; set; }

    public IList<SelectListItem> AvailableWidgets { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.CssClass")]
    public string CssClass { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.Name")]
    public string Name { get; set; }

    /// <summary>
    /// Each contact field comes as a Required and an Enabled flag. The model stores the two
    /// independently and does no cross-checking between them.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.EmailAddressRequired")]
    public bool EmailAddressRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.EmailAddressEnabled")]
    public bool EmailAddressEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.PhoneRequired")]
    public bool PhoneRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.PhoneEnabled")]
    public bool PhoneEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.NameRequired")]
    public bool NameRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.NameEnabled")]
    public bool NameEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.CountryRequired")]
    public bool CountryRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.CountryEnabled")]
    public bool CountryEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.StateProvinceEnabled")]
    public bool StateProvinceEnabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.StateProvinceRequired")]
    public bool StateProvinceRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ShowProductNameInEmailSubject")]
    public bool ShowProductNameInEmailSubject { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ForAllProduct")]
    public bool ForAllProduct { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ButtonCaption")]
    public string ButtonCaption { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.PageTitle")]
    public string PageTitle { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ThankYouMessage")]
    public string ThankYouMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.ButtonSendCaption")]
    public string ButtonSendCaption { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.IsPopupWindow")]
    public bool IsPopupWindow { get; set; }

    /// <summary>
    /// A plain int with no range attribute, so the model itself accepts zero or negative values.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.Published")]
    public bool Published { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.AdminComment")]
    public string AdminComment { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.NotifyCustomer")]
    public bool NotifyCustomer { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.NotifyStoreOwner")]
    public bool NotifyStoreOwner { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.NotifyVendor")]
    public bool NotifyVendor { get; set; }
    /// <summary>
    /// DisplayCaptcha is the editable setting with a resource label. EnabledCaptcha below has no
    /// display-name attribute, so it gets no resource-based label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.DisplayCaptcha")]
    public bool DisplayCaptcha { get; set; }

    public bool EnabledCaptcha { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.SendResponseToStoreOwner")]
    public bool SendResponseToStoreOwner { get; set; }

    /// <summary>
    /// The ID is a non-nullable int, so when no account is picked it binds to 0.
    /// AvailableEmailAccounts holds the options whose values map onto this ID.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.EmailAccount")]
    public int EmailAccountId { get; set; }
    public IList<SelectListItem> AvailableEmailAccounts { get; set; }

    /// <summary>
    /// The MultiSelect template posts back zero or more role IDs into this list.
    /// AvailableCustomerRoles only lists the choices, and an ID posted here need not be among them
    /// at the model level.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.AclCustomerRoles")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedCustomerRoleIds { get; set; }
    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    /// <summary>
    /// Works like the role pair above: SelectedStoreIds receives the posted store IDs, and
    /// AvailableStores supplies the options.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerRequests.RequestType.Fields.LimitedToStores")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedStoreIds { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Plain counters that default to 0 until the code building the model sets them.
    /// </summary>
    public int NumberOfAvailableCategories { get; set; }
    public int NumberOfAvailableManufacturers { get; set; }
    public int NumberOfAvailableAttributes { get; set; }

    /// <summary>
    /// Holds one RequestTypeLocalizedModel per language, matching what ILocalizedModel requires.
    /// </summary>
    public IList<RequestTypeLocalizedModel> Locales { get; set; }

    /// <summary>
    /// Created in the constructor so the page can bind its search and add forms from the same
    /// model.
    /// </summary>
    public RequestTypeSearchModel RequestTypeSearchModel { get; set; }
    public RequestTypeCategoryModel AddRequestTypeCategory { get; set; }
    public RequestTypeManufacturerModel AddRequestTypeManufacturer { get; set; }
    public RequestTypeConditionModel AddRequestTypeCondition { get; set; }
    public IList<SelectListItem> AvailableCategories { get; set; }
    public IList<SelectListItem> AvailableManufacturers { get; set; }

    #endregion
}
