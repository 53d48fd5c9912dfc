/*
 * Carries every input of the price manager admin page in one bound object, grouped by resource-key
 * prefix into Import, SimpleImport, Export, MassUpdate and Settings sections. Many choices come in
 * pairs: a scalar property binds the posted selection, and an Available... list of SelectListItem
 * offers the options to the view. The constructor creates each of these collections up front, so
 * code that fills or renders the lists never has to test for null first. As a record, it compares
 * by member values, which for the collection properties means the same list instances rather than
 * equal contents.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.PriceManager.Models
{
    public record PriceManagerSettingsModel : BaseNopModel
    {
        /// <summary>
        /// Each collection property is assigned here. A property left out would stay null and throw
        /// as soon as a view or service enumerates it or adds to it.
        /// </summary>
        public PriceManagerSettingsModel()
        {
            AvailableImportProductKeys = new List<SelectListItem>();
            AvailableToPriceKeys = new List<SelectListItem>();
            AvailableFromPriceKeys = new List<SelectListItem>();
            AvailableImToTierStores = new List<SelectListItem>();
            AvailableImToTierCustomerRoles = new List<SelectListItem>();

            AvailableSimpleImportProductKeys = new List<SelectListItem>();
            AvailableSimpleImportPriceKeys = new List<SelectListItem>();

            AvailableExportProductKeys = new List<SelectListItem>();
            AvailableCategories = new List<SelectListItem>();
            AvailableManufacturers = new List<SelectListItem>();
            AvailableStores = new List<SelectListItem>();
            AvailableVendors = new List<SelectListItem>();
            AvailableProductTypes = new List<SelectListItem>();
            AvailablePublishedOptions = new List<SelectListItem>();
            AvailableProductSpecifications = new List<SelectListItem>();
            // Only the outer dictionary is created here. Each inner Dictionary<int, string> has to
            // be added under its key before entries can go into it.
            AvailableProductSpecificationOptions = new Dictionary<int, Dictionary<int, string>>();
            AvailableExportTierPricesFormats = new List<SelectListItem>();

            AvailableMassUpdateToPriceKeys = new List<SelectListItem>();
            AvailableMassUpdateFromPriceKeys = new List<SelectListItem>();

            AvailableStoresTierMU = new List<SelectListItem>();
            AvailableMUToTierCustomerRoles = new List<SelectListItem>();

            AvailableStoresTierMUFrom = new List<SelectListItem>();
            AvailableMUFromTierCustomerRoles = new List<SelectListItem>();
        }



        /// <summary>
        /// SelectListItem values are strings, so a key chosen from AvailableImportProductKeys binds
        /// straight into this string.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportProductKey")]
        public string ImportProductKey { get; set; }
        public IList<SelectListItem> AvailableImportProductKeys { get; set; }

        /// <summary>
        /// The Update flags are independent booleans, so any combination can be posted, including
        /// all of them false. An unchecked box binds as false.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.UpdatePrice")]
        public bool UpdatePrice { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.UpdateProductCost")]
        public bool UpdateProductCost { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.UpdateOldPrice")]
        public bool UpdateOldPrice { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.UpdateTiersPrice")]
        public bool UpdateTiersPrice { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.AdvancedUpdating")]
        public bool AdvancedUpdating { get; set; }

        /// <summary>
        /// ImportToPriceKey takes its choices from AvailableToPriceKeys. The ImportToTier quantity,
        /// store and role fields beside it are separate values and are posted whatever key is
        /// chosen.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportToPriceKey")]
        public string ImportToPriceKey { get; set; }
        public IList<SelectListItem> AvailableToPriceKeys { get; set; }

        /// <summary>
        /// This is a plain int with no range attribute, so it defaults to 0 and accepts zero or
        /// negative numbers unchanged.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportToTierQuantity")]
        public int ImportToTierQuantity { get; set; }

        /// <summary>
        /// The store and customer-role choices bind as int ids, and model binding converts the
        /// string values of the list items. A value that is not a number leaves the default 0 and
        /// adds a model-state error.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportToTierStore")]
        public int ImportToTierStoreId { get; set; }
        public IList<SelectListItem> AvailableImToTierStores { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportToTierCustomerRole")]
        public int ImportToTierCustomerRoleId { get; set; }
        public IList<SelectListItem> AvailableImToTierCustomerRoles { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportFromPriceKey")]
        public string ImportFromPriceKey { get; set; }
        public IList<SelectListItem> AvailableFromPriceKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportFromTierQuantity")]
        public int ImportFromTierQuantity { get; set; }

        /// <summary>
        /// The flag and the decimal ImportPricePercentage are separate fields, so the percentage is
        /// posted even when this flag is false.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportUsePercentage")]
        public bool ImportUsePercentage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportPricePercentage")]
        public decimal ImportPricePercentage { get; set; }

        /// <summary>
        /// This int has no range attribute, so negative or very large digit counts pass binding
        /// unchanged.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportRoundingXNumberOfDigits")]
        public int ImportRoundingXNumberOfDigits { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.ImportAddInThe99Cents")]
        public bool ImportAddInThe99Cents { get; set; }

        /// <summary>
        /// This flag applies to the Import section only. SimpleImport has its own
        /// SimpleImportSkipHeaderLine, so the two are set independently.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.SkipHeaderLine")]
        public bool SkipHeaderLine { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Import.RemoveOldTierPrices")]
        public bool ImportRemoveOldTierPrices { get; set; }

        /// <summary>
        /// SimpleImport has only a product key, a price key and two flags, with no tier, percentage
        /// or rounding fields of its own.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.SimpleImport.SimpleImportProductKey")]
        public string SimpleImportProductKey { get; set; }
        public IList<SelectListItem> AvailableSimpleImportProductKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.SimpleImport.SimpleImportPriceKey")]
        public string SimpleImportPriceKey { get; set; }
        public IList<SelectListItem> AvailableSimpleImportPriceKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.SimpleImport.SimpleImportSkipHeaderLine")]
        public bool SimpleImportSkipHeaderLine { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.SimpleImport.RemoveOldTierPrices")]
        public bool SimpleImportRemoveOldTierPrices { get; set; }

        /// <summary>
        /// The Export fields start here. The Search... filters below reuse the core catalog
        /// product-list resource keys, so their labels match the stock product search page.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportProductKey")]
        public string ExportProductKey { get; set; }
        public IList<SelectListItem> AvailableExportProductKeys { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
        public string SearchProductName { get; set; }

        /// <summary>
        /// The filter ids are ints with 0 as the unset default. What 0 selects depends on the list
        /// items the view supplies.
        /// </summary>
        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
        public int SearchCategoryId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchIncludeSubCategories")]
        public bool SearchIncludeSubCategories { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchManufacturer")]
        public int SearchManufacturerId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
        public int SearchStoreId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
        public int SearchVendorId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductType")]
        public int SearchProductTypeId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.SearchPublished")]
        public int SearchPublishedId { get; set; }

        /// <summary>
        /// No SelectListItem list belongs to these two specification ids. The nested
        /// AvailableProductSpecificationOptions dictionary is the only option store of that shape
        /// in the model.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.SearchProductSpecification")]
        public int SearchProductSpecificationId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.SearchProductSpecificationOption")]
        public int SearchProductSpecificationOptionId { get; set; }


        /// <summary>
        /// Both export dates are nullable, so either bound can be left empty. The UIHint makes the
        /// view render them with the DateTimeNullable editor template. Nothing here checks that
        /// From comes before To.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.CreatedOnFrom")]
        [UIHint("DateTimeNullable")]
        public DateTime? ExportCreatedOnFrom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.CreatedOnTo")]
        [UIHint("DateTimeNullable")]
        public DateTime? ExportCreatedOnTo { get; set; }

        /// <summary>
        /// Boolean is the same type as bool, so this binds like the other flags.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.AvailableForSale")]
        public Boolean AvailableForSale { get; set; }

        /// <summary>
        /// ExportPrice, ExportOldPrice, ExportPriceCost and ExportTierPrices are independent flags,
        /// so any subset of columns can be requested.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportPrice")]
        public bool ExportPrice { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportOldPrice")]
        public bool ExportOldPrice { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportPriceCost")]
        public bool ExportPriceCost { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportTierPrices")]
        public bool ExportTierPrices { get; set; }

        /// <summary>
        /// The selected format id sits here, but its option list, AvailableExportTierPricesFormats,
        /// is declared after ExportProductCombinationPrice.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportTierPricesFormat")]
        public int ExportTierPricesFormatId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportProductCombinationPrice")]
        public bool ExportProductCombinationPrice { get; set; }
        public IList<SelectListItem> AvailableExportTierPricesFormats { get; set; }


        /// <summary>
        /// These option lists serve the Export filters. Each one starts empty from the constructor
        /// and stays empty unless it is filled before rendering.
        /// </summary>
        public IList<SelectListItem> AvailableCategories { get; set; }

        public IList<SelectListItem> AvailableManufacturers { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        public IList<SelectListItem> AvailableVendors { get; set; }

        public IList<SelectListItem> AvailableProductTypes { get; set; }

        public IList<SelectListItem> AvailablePublishedOptions { get; set; }

        public IList<SelectListItem> AvailableProductSpecifications { get; set; }

        /// <summary>
        /// Both the outer and inner keys are ints, with a string label. Reading an outer key that
        /// was never added through the indexer throws KeyNotFoundException, so an absent key needs
        /// TryGetValue.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> AvailableProductSpecificationOptions { get; set; }

        /// <summary>
        /// This flag and ExportExtraParameters are the last Export inputs. They are plain booleans
        /// that default to false.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.CreateHeaderLine")]
        public bool CreateHeaderLine { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.ExportExtraParameters")]
        public bool ExportExtraParameters { get; set; }


        /// <summary>
        /// Mass update keeps its own nullable date range but uses the Export CreatedOnFrom and
        /// CreatedOnTo resource keys, so its labels read the same as in the Export section.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.CreatedOnFrom")]
        [UIHint("DateTimeNullable")]
        public DateTime? MassUpdateCreatedOnFrom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Export.CreatedOnTo")]
        [UIHint("DateTimeNullable")]
        public DateTime? MassUpdateCreatedOnTo { get; set; }

        /// <summary>
        /// The target key, tier quantity, store and role mirror the Import target fields but bind
        /// separately, so values chosen in one section never carry over to the other.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateToPriceKey")]
        public string MassUpdateToPriceKey { get; set; }
        public IList<SelectListItem> AvailableMassUpdateToPriceKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateToTierQuantity")]
        public int MassUpdateToTierQuantity { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateToTierStore")]
        public int MassUpdateToTierStoreId { get; set; }
        public IList<SelectListItem> AvailableStoresTierMU { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateToTierCustomerRole")]
        public int MassUpdateToTierCustomerRoleId { get; set; }
        public IList<SelectListItem> AvailableMUToTierCustomerRoles { get; set; }

        /// <summary>
        /// This flag is independent of the tier id fields, so a quantity, store and role are posted
        /// whether it is set or not.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateTierCreateIfNoExists")]
        public bool MassUpdateTierCreateIfNoExists { get; set; }

        /// <summary>
        /// The model does not link this flag to the MassUpdateFrom... fields that follow, so the
        /// From values are posted whether or not it is set.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.AnotherSourcePricing")]
        public bool AnotherSourcePricing { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateFromPriceKey")]
        public string MassUpdateFromPriceKey { get; set; }
        public IList<SelectListItem> AvailableMassUpdateFromPriceKeys { get; set; }

        /// <summary>
        /// The From tier quantity, store and role use their own option lists,
        /// AvailableStoresTierMUFrom and AvailableMUFromTierCustomerRoles, which are separate from
        /// the target lists.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateFromTierQuantity")]
        public int MassUpdateFromTierQuantity { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateFromTierStore")]
        public int MassUpdateFromTierStoreId { get; set; }
        public IList<SelectListItem> AvailableStoresTierMUFrom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.MassUpdateFromTierCustomerRole")]
        public int MassUpdateFromTierCustomerRoleId { get; set; }
        public IList<SelectListItem> AvailableMUFromTierCustomerRoles { get; set; }


        /// <summary>
        /// A percentage and an amount are both decimals posted together. UsePercentage is the only
        /// field in this group that tells them apart, and the model itself applies neither.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.UsePercentage")]
        public bool UsePercentage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.PricePercentage")]
        public decimal PricePercentage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.PriceAmount")]
        public decimal PriceAmount { get; set; }

        /// <summary>
        /// This string has no display attribute, so it has no localized label.
        /// </summary>
        public string PrimaryStoreCurrencyCode { get; set; }

        /// <summary>
        /// This int works like ImportRoundingXNumberOfDigits but binds separately. Without a range
        /// attribute, any int value is accepted.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.RoundingXNumberOfDigits")]
        public int RoundingXNumberOfDigits { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.MassUpdate.AddInThe99Cents")]
        public bool AddInThe99Cents { get; set; }


        /// <summary>
        /// These three Settings fields end the editable inputs. SerialNumber and StoreUrl are plain
        /// strings with no validation attributes, so empty or malformed text binds as posted.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Settings.SerialNumber")]
        public string SerialNumber { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PriceManager.Settings.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// This and the four properties after it have no display-name attribute, so none of them
        /// carries a localized label.
        /// </summary>
        public bool IsRegisted { get; set; }

        public string PathView { get; set; }
        public bool IsLoggedInAsVendor { get; set; }
        public bool IsRunning { get; set; }
        public string MessageThead { get; set; }
    }
}
