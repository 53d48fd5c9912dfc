/*
 * Persisted plugin settings: an on/off switch gating the extra widget zones, a picture size, a
 * debug flag, a serial number and a stored version.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.CustomerRequests
{
    public class CustomerRequestsSettings : ISettings
    {
        public bool Enabled { get; set; }
        public int ProductDetailsPictureSize { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }

        public int Version { get; set; }
    }
}
