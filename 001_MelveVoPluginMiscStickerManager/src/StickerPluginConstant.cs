/*
 * Collects the string constants the sticker plugin shares. These are its configuration and menu
 * routes, the resource keys and system names of the menu entries, placeholder tokens, public view
 * names and the entity kinds a sticker is mapped to. It also holds a permission property that maps
 * to the host's manage-settings record.
 */
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.StickerManager
{
    public static class StickerPluginConstant
    {
        /// <summary>
        /// ConfigurationUrl and Plugin_Menu_URL_StickerSettings name the same action; this one has
        /// no leading slash.
        /// </summary>
        public const string ConfigurationUrl = "Admin/StickerManagerSettings/Configure";

        /// <summary>
        /// The plugin's locale resources (the uninstall removes those of its locale file)
        /// </summary>
        public const string Plugin_Name = "Plugins.Misc.StickerManager";

        public const string Plugin_Menu_Title = "Plugins.Misc.StickerManager.Menu.Title";
        /// <summary>
        /// Equals the plugin's system name; the two menu system names extend it with a dotted
        /// suffix.
        /// </summary>
        public const string Plugin_Systen_Name = "Misc.StickerManager";
        public const string Plugin_Menu_StickerManagement_Title = "Plugins.Misc.StickerManager.Menu.StickerManagement";
        public const string Plugin_Menu_URL_StickerManagement = "/Admin/StickerManagerAdmin/List";
        public const string Plugin_Menu_Systen_Name_StickerManagement = "Misc.StickerManager.StickerManagement";
        public const string Plugin_Menu_StickerSettings_Title = "Plugins.Misc.StickerManager.Menu.StickerSettings";
        public const string Plugin_Menu_URL_StickerSettings = "/Admin/StickerManagerSettings/Configure";
        public const string Plugin_Menu_Systen_Name_StickerSettings = "Misc.StickerManager.StickerSettings";
    }

    public static class Names
    {
        public static class AdminMenus
        {
            /// <summary>
            /// The host's menu node of the third-party plugins
            /// </summary>
            public const string PluginsAdmin = "Third party plugins";
        }

        public const string Information = nameof(Information);
    }

    public static class StickerManagerDefaults
    {
        /// <summary>
        /// Each token is wrapped in percent signs. HtmlDiscountPercantage is a composite format, so
        /// string.Format with 15 gives -15%.
        /// </summary>
        public const string TokenDiscountPercentage = "%discount%";
        public const string TokenStockAvailable = "%stock%";
        public const string TokenDaysValid = "%days%";
        public const string HtmlDiscountPercantage = "-{0}%";

        public static class Menu
        {
            public const string Complete = "Sticker manager";
        }
    }

    public static class StickerManagerSharedDefaults
    {
        /// <summary>
        /// View names are stored without an extension. Joined with DefaultViewExtenstion they give
        /// file names such as StickerManager.Carousel.cshtml.
        /// </summary>
        public const string PublicLayoutsCarouselView = "StickerManager.Carousel";
        public const string PublicLayoutsVirtualCategoriesView = "StickerManager.VirtualCategory";
        public const string PublicLayoutsCategoryProductsView = "StickerManager.CategoryProducts";
        public const string DefaultViewExtenstion = ".cshtml";
    }

    /// <summary>
    /// The kinds of entity a sticker is mapped to from their admin pages
    /// </summary>
    public static class StickerManagerEntityGroup
    {
        public const string Product = "Product";
        public const string Category = "Category";
        public const string Manufacturer = "Manufacturer";
    }

    public static class StickerManagerPermissionProvider
    {
        public static class StickerManagerPermission
        {
            /// <summary>
            /// Stickers have no permission of their own: the property returns the host's
            /// ManageSettings record, so a check against it is a check of the settings permission.
            /// </summary>
            public static PermissionRecord ManageStickerType => StandardPermissionProvider.ManageSettings;
        }
    }
}
