namespace MelveVo.Plugin.Misc.CustomerRequests
{
    /// <summary>
    /// Names the plugin's folder, the zone of its sample request types and the entity groups of its admin tab
    /// </summary>
    public static class CustomerRequestDefaults
    {
        public static string ProviderSystemName => "Misc.CustomerRequests";
        public static string SystemName => ProviderSystemName;

        public static string Widget_BeforeContent => "productdetails_before_pictures";

        public static string ProductEntityGroup => "Products";
        public static string CategoryEntityGroup => "Categories";
        public static string ManufacturerEntityGroup => "Manufacturers";
    }

    /// <summary>
    /// The product page zones the request button renders in, and the views it renders
    /// </summary>
    public static class DefaultValueProduct
    {
        public const string PRODUCT_DETAILS_BELOW_FULL_DESCRIPTION_ZONE = "productdetails_below_full_description";
        public const string PRODUCT_DETAILS_BELOW_RELATED_PRODUCTS_ZONE = "productdetails_below_related_products";

        public const string RENDER_CUSTOM_REQUEST_BUTTON_VIEW_PATH = "RenderCustomRequestButton";
        public const string RENDER_CUSTOM_REQUEST_BUTTON_VIEW_PATH_OFF_CANVAS = "RenderCustomRequestButtonOffCanvas";
        public const string RENDER_SELECTED_CUSTOM_REQUEST_TYPE_ATTRIBUTES_VIEW_PATH = "SelectedRequestTypeAttributes";
    }

    /// <summary>
    /// The prefixes of the zones whose entity the request buttons are chosen for
    /// </summary>
    public static class DefaultValueCustomerRequestButton
    {
        public const string PRODUCT_BOX_BUTTON_PREFIX = "productbox_";
        public const string PRODUCT_DETAILS_BUTTON_PREFIX = "productdetails_";
        public const string CATEGORY_HEADER_BUTTON_PREFIX = "categorydetails_";
        public const string MANUFACTURER_HEADER_BUTTON_PREFIX = "manufacturerdetails_";
        public const string BEFORE_SHOPPING_CART_FORM = "order_summary_content_before";
    }

    public static class DefaultValueCommon
    {
        public const string RENDER_CUSTOM_REQUEST_BUTTONS_VIEW_PATH = "RenderCustomRequestButtons";
    }

    /// <summary>
    /// Path fragments of the views and styles, in a theme first, then in the plugin folder
    /// </summary>
    public static class Constants
    {
        public const string cView = ".cshtml";
        public const string cCss = ".css";
        public const string cFileThemeRoot = "/Themes/";
        public const string csPViews = "/Views/";
        public const string cFilePluginViews = "/Views/";
        public const string cFileContentCss = "/Content/css/";
    }

    /// <summary>
    /// The names of the admin tab strips the request-type tab is added to
    /// </summary>
    public static class TabStripNames
    {
        public static string Product => "product-edit";
        public static string Category => "category-edit";
        public static string Manufacturer => "manufacturer-edit";
    }
}
