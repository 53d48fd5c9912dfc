/*
 * Plugin settings persisted through nopCommerce's ISettings mechanism: paging options, the
 * top-menu widget zone, a version number, a debug flag and a serial number.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.StickerManager
{
    public class StickerManagerSettings : ISettings
    {

        public int PageSize { get; set; }

        public bool AllowCustomersToSelectPageSize { get; set; }

        public string PageSizeOptions { get; set; }

        public string TopMenuWidgetZone { get; set; }

        public int Version { get; set; }

        public bool showDebugInfo { get; set; }
		
		public string SerialNumber { get; set; }

    }
}
