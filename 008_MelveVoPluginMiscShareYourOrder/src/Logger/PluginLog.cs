/*
 * Holds the ShareYourOrder plugin's fixed names: its system names, folder, locale file path, admin
 * configure URL, widget zones, view component name and default share texts.
 */
namespace MelveVo.Plugin.Misc.ShareYourOrder.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "Misc.ShareYourOrder";
        public static string SystemName2 => "MelveVo.ShareYourOrder";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "shareyourordersettings.serialnumber";

        public static string Folder => "Misc.ShareYourOrder";
        /// <summary>
        /// Built from Folder, so changing the folder moves the resource file path too.
        /// </summary>
        public static string ResourceUri => $"~/Plugins/{Folder}/Locales/Resources.xml";
        public static string AdminUrl => "Admin/ShareYourOrderSettings/Configure";

        public static DateTime NopCommerceReleaseDate => new DateTime(2024, 4, 26);

        /// <summary>
        /// Each read returns a new array, so a caller that changes it never affects other callers.
        /// </summary>
        public static char[] Separators => new[] { ',', ';' };
        public static string CheckoutCompletedBeforeAndAfter => "checkout_completed_bottom";
        public static string ShareOrderTransitionPageWidgetZone => "orderdetails_page_bottom";
        public static string ShareOrderGetWidgetViewComponentName => "ShareYourOrder";

        /// <summary>
        /// [NAME], [STORENAME] and [BONUS] are left as placeholders in the default texts.
        /// </summary>
        public static string MesssageDefaultTitle => "I have just ordered [NAME] at [STORENAME]";
        public static string MesssageDefaultBefor => "Share your order and get [BONUS] off your next order!";
    }
}
