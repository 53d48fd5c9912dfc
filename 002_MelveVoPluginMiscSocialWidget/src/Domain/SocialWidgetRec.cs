using Nop.Core;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.SocialWidget.Domain
{
    /// <summary>
    /// Social buttons shown in a widget zone
    /// </summary>
    public class SocialWidgetRec : BaseEntity, IStoreMappingSupported
    {
        public bool Published { get; set; }

        /// <summary>
        /// Widget zone
        /// </summary>
        public string Widget { get; set; }

        /// <summary>
        /// View file that renders the buttons
        /// </summary>
        public string WidgetFile { get; set; }

        /// <summary>
        /// Buttons, as "button/pattern" tokens joined by '&amp;'
        /// </summary>
        public string SocialSetting { get; set; }

        public string AdminComment { get; set; }

        public bool LimitedToStores { get; set; }
    }
}
