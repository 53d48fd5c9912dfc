/*
 * Holds the plugin's fixed identity strings, folder and resource paths, and build constants.
 * ResourceUri is built from Folder, and the backup names forward to SmartCampaignDefaults.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns
{
    public static class PluginLog
    {
        public static string SystemName => "MelveVoSmartCampaigns";
        
        /// <summary>
        /// All three of these properties return the same string.
        /// </summary>
        public static string SystemName2 => "MelveVoPopupSubscription";
        public static string SystemName2All => "MelveVoPopupSubscription";
        public static string SystemName3 => "MelveVoPopupSubscription";
        
        
        public static string Folder => "Plugins/MelveVoSmartCampaigns";
        
        public static DateTime NopCommerceReleaseDate => new DateTime(2025, 10, 20);

        public const int ReleaseVersion = 323;

        /// <summary>
        /// With the folder above, this evaluates to
        /// "~/Plugins/MelveVoSmartCampaigns/Locales/Resources.xml".
        /// </summary>
        public static string ResourceUri => $"~/{Folder}/Locales/Resources.xml";
        public static string SettingURL => "Admin/SmartCampaignSettings/Configure";
        public static string BackupWarehouseSchedule => SmartCampaignDefaults.OldTaskType;
        /// <summary>
        /// BackupSchedule is an alias that reads SmartCampaignDefaults.OldTaskType through
        /// BackupWarehouseSchedule on each access.
        /// </summary>
        public static string BackupSchedule => BackupWarehouseSchedule;
        public static string BackupWarehouseName => SmartCampaignDefaults.TaskName;
    }
}
