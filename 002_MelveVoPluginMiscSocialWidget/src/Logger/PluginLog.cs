/*
 * Holds the social widget plugin's name strings, its settings key text and a fixed release date.
 * PluginFolder is the system name, which gives the folder name used in paths under ~/Plugins/.
 */
using System;

namespace MelveVo.Plugin.Misc.SocialWidget.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "MelveVo.Plugin.Misc.SocialWidget";
        public static string PluginFolder => SystemName;
        public static string SystemName2 => "MelveVo.SocialWidget";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "socialwidgetsettings.serialnumber";

        public static DateTime NopCommerceReleaseDate => new DateTime(2019, 5, 29);
    }
}
