using System;
namespace MelveVo.Plugin.Misc.CustomerRequests.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "MelveVo.Plugin.Misc.CustomerRequests";
        public static string SystemName2 => "MelveVo.CustomerRequests";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "misc_customerrequests_plugin_name";
        
        public static string Folder => "CustomerRequests";
        public const int ReleaseVersion = 210;
        
        /// <summary>
        /// Дата выпуска nopcommerce версии
        /// </summary>
        public static DateTime NopCommerceReleaseDate => new DateTime(2024, 4, 26);
        
    }
}
