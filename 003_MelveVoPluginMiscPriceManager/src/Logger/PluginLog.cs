/*
 * Static read-only properties that return fixed identifiers: two equal system names, a folder name
 * that repeats SystemName, two further fixed strings, and a fixed date.
 */
using System;

namespace MelveVo.Plugin.Misc.PriceManager.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "MelveVo.PriceManager";
        public static string PluginFolder => SystemName;
        public static string SystemName2 => "MelveVo.PriceManager";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "pricemanagersettings.serialnumber";

        public static DateTime NopCommerceReleaseDate => new DateTime(2019, 5, 29);
    }
}
