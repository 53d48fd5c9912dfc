/*
 * Holds the plugin's options, which the setting service saves and loads as one ISettings object.
 * Enabled gates the widget zones, and Version is checked by the startup upgrade.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.SocialWidget
{
    public class SocialWidgetSettings : ISettings
    {
        public bool Enabled { get; set; }


        public bool EnableOpenGraphMetaTags { get; set; }
        public int OpenGraphMetaTagsPictureId { get; set; }

        public bool Facebook_Enable { get; set; }
        public string Facebook_appId { get; set; }
        public string Facebook_admins { get; set; }
        public string Facebook_Name { get; set; }

        public bool Vk_Enable { get; set; }
        public string Vk_appId { get; set; }

        public bool Twitter_Enable { get; set; }
        public string Twitter_Id { get; set; }


        /// <summary>
        /// Install sets no value for this field or for the Pinterest and Instagram fields below, so
        /// after install they keep false or null.
        /// </summary>
        public bool LinkedIn_Enable { get; set; }

        public bool Pinterest_Enable { get; set; }
        public string Pinterest_Name { get; set; }
        public string Pinterest_User_URL { get; set; }
        public string Pinterest_Pin_URL { get; set; }
        public string Pinterest_Board_URL { get; set; }

        public bool Instagram_Enable { get; set; }
        public string Instagram_Name { get; set; }

        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// A stored value below 201 triggers the startup upgrade, which raises it to 201.
        /// </summary>
        public int Version { get; set; }
    }
}
