namespace MelveVo.Plugin.Misc.StickerManager.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "Misc.StickerManager";
        public static string SystemName2 => "MelveVo.StickerManager";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "stickermanagersettings.serialnumber";

        /// <summary>
        /// The plugin's virtual root
        /// </summary>
        public static string Folder => "~/Plugins/Misc.StickerManager/";

        /// <summary>
        /// The widget zones the stickers show in, and the top-menu zones the configure page offers
        /// </summary>
        public static string WidgetZonesFile => "WidgetZones.xml";
        public static string FileNameUpdate => WidgetZonesFile;

        public static string ResourceUri => Folder + "Locales/Resources.xml";

        public static DateTime NopCommerceReleaseDate => new DateTime(2024, 4, 26);
    }
}
