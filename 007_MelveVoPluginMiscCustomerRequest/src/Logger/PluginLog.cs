/*
 * Gathers the plugin's fixed names, paths, resource keys and HTML format templates in one static
 * class; the entity group names forward to CustomerRequestDefaults.
 */
using System;
namespace MelveVo.Plugin.Misc.CustomerRequests.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "Misc.CustomerRequests";
        public static string SystemName2 => "MelveVo.CustomerRequests";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "misc_customerrequests_plugin_name";
        
        public static string Folder => "~/Plugins/Misc.CustomerRequests";
        /// <summary>
        /// Built from Folder, so moving the plugin folder moves the resource path with it:
        /// ~/Plugins/Misc.CustomerRequests/Locales/Resources.xml.
        /// </summary>
        public static string ResourceUri => $"{Folder}/Locales/Resources.xml";
        public const int ReleaseVersion = 210;
        
        /// <summary>
        /// Дата выпуска nopcommerce версии
        /// </summary>
        public static DateTime NopCommerceReleaseDate => new DateTime(2024, 4, 26);

        public static string EntityProduct => CustomerRequestDefaults.ProductEntityGroup;
        public static string EntityCategory => CustomerRequestDefaults.CategoryEntityGroup;
        public static string EntityManufacturer => CustomerRequestDefaults.ManufacturerEntityGroup;
        public static string TabsTitleLocalesKey => "Plugins.WelviNor.CustomerRequests.RequestType";
        /// <summary>
        /// URL format filled with the entity group and entity id to load a tab's content.
        /// </summary>
        public static string TabsContentLocalesKey => "/Admin/RequestType/TabContent?entityGroup={0}&entityId={1}";
        public static string DivName => "customer-requests";
        /// <summary>
        /// Placeholder order differs from position: {0} is the tab id, {1} the iframe source and
        /// {2} the title.
        /// </summary>
        public static string TabsShortCodeBegin => "<div class='tab-pane' id='{0}' title='{2}'><iframe src='{1}' style='width:100%;border:0'></iframe></div>";
        public static string TabsShortCodeLinkBegin => "<li><a data-toggle='tab' href='#{0}'>";
        
    }
}
