namespace MelveVo.Plugin.Misc.Stickers.Core
{
    /// <summary>
    /// View names, form field names, activity log types and resource keys of the admin screens
    /// </summary>
    public static class LibGlobalData
    {
        // the folder of the admin views under ~/Plugins/
        public const string PluginSystemName = "Misc.Stickers/Views";

        // views
        public const string ViewsListQ = "List";
        public const string ViewsCreateQ = "Create";
        public const string ViewsEditQ = "Edit";
        public const string ViewsAddProductToStickerQ = "ProductAddPopup";
        public const string ViewsConditionEditPopupQ = "ConditionEditPopup";
        public const string ViewsConditionEditQ = "ConditionEditPopupTable";
        public const string ViewsGalerypopupQ = "PictureGaleryPopup";
        public const string ViewsTabcontentQ = "AdminTabStripContent";
        public const string ViewsManagestickerspopupQ = "StickerAddPopup";

        // activity log types and their texts ({0} : sticker id)
        public const string StandardEventCreate = "AddNewSticker";
        public const string StandardEventEdit = "EditSticker";
        public const string StandardEventDelete = "DeleteSticker";
        public const string ActivityLogCreateQ = "ActivityLog.AddNewSticker";
        public const string ActivityLogEditQ = "ActivityLog.EditSticker";
        public const string ActivityLogDeleteQ = "ActivityLog.DeleteSticker";

        // notifications
        public const string AdminDetailsQ = "Admin.MelveVo.Stickers.Added";
        public const string AdminEditQ = "Admin.MelveVo.Stickers.Updated";
        public const string AdminDeleteQ = "Admin.MelveVo.Stickers.Deleted";
        public const string AdminErrorQ = "Admin.MelveVo.Stickers.License.Limit";
        public const string AdminExpiredQ = "Stickers.Admin.License.Expired";
        public const string AdminOveriteQ = "Stickers.Admin.License.Empty";
        public const string AdminQ = "The unregistered version holds at most 5 stickers.";

        // condition popup: messages and form fields
        public const string AdminEmpty = "Select the condition group.";
        public const string AdminUnknow = "Select the condition type.";
        public const string AdminNotSet = "Select the condition property.";
        public const string FormVaultStickerQ = "StickerId";
        public const string FormVaultConditionQ = "Id";
        public const string FormVaultConditionGroupQ = "ConditionGroupId";
        public const string FormVaultConditionTypeQ = "ConditionTypeId";
        public const string FormVaultConditionPropertyQ = "ConditionPropertyId";
        public const string FormVaultConditionOperatorQ = "ConditionOperatorId";
        public const string FormVaultConditionValueIdQ = "ConditionValueId";
        public const string FormVaultConditionValueQ = "ConditionValue";

        // stickers tab of the product, category and manufacturer pages
        public const string PageDefaultSearchModeForm = "-stickers-formcontent";
        public const string EntityGroupProductsQ = "Products";
        public const string EntityGroupCategoriesQ = "Categories";
        public const string EntityGroupManufacturersQ = "Manufacturers";
    }
}
