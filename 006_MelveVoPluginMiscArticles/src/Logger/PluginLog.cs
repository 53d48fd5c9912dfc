/*
 * Holds fixed plugin identifiers, a release number, and a reference date chosen by the running
 * platform version. TestDataPlugin reads these values when it checks registration.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using System;

namespace MelveVo.Plugin.Misc.Articles.Logger
{
    public static class PluginLog
    {
        /// <summary>
        /// release version
        /// </summary>
        public const int ReleaseVersion = 302;

        public static string SystemName { get { return "MelveVo-Articles"; } }
        public static string PluginFolder { get { return "MelveVo.Plugin.Misc.Articles"; } }
        /// <summary>
        /// SystemName2 and SystemName2All are appended to a prefix to form the two keys that
        /// TestDataPlugin.IsValidSerial tries. SystemName3 is the setting key under which the
        /// stored licence string is read.
        /// </summary>
        public static string SystemName2 { get { return "zGnzs^g_i_mL-i)aA'r|UU^$p8bLy"; } }
        public static string SystemName3 { get { return "zGnzs^g_i_mL-i)aA'r|UU^$p8bLy" + "-SystemSetting"; } }
        public static string SystemName2All { get { return "zFyzx'g_i_mL-i)aA'r|UU^$p8bLy"; } }

        public static DateTime NopCommerceReleaseDate
        {
            get {
                // For any version not listed, the current UTC time is returned, so the expiry
                // check measures against the present moment.
                switch (NopVersion.CurrentVersion)
                {
                    case "4.10": return new DateTime(2019, 5, 29);
                    case "4.00": return new DateTime(2018, 7, 27);
                    case "3.80": return new DateTime(2017, 11, 9);
                    case "3.90": return new DateTime(2017, 3, 15);
                    case "3.70": return new DateTime(2016, 8, 3);
                    default: return DateTime.UtcNow;
                }
            }
        }
    }
}
