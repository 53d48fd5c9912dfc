/*
 * Fixed plugin name strings and one fixed date, exposed as static read-only properties.
 * PluginFolder returns the same value as SystemName.
 */
using System;

namespace MelveVo.Plugin.Misc.Stickers.Logger
{
    public static class PluginLog
    {
        public static string SystemName => "Misc.Stickers";
        public static string PluginFolder => SystemName;
        public static string SystemName2 => "MelveVo.Stickers";
        public static string SystemName2All => "MelveVo.---.All";
        public static string SystemName3 => "stickerssettings.serialnumber";

        public static DateTime NopCommerceReleaseDate => new DateTime(2019, 5, 29);
    }
}
