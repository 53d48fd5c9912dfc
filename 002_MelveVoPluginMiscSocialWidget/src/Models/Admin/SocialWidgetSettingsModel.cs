/*
 * Backs the plugin's settings form: a master enable switch, Open Graph meta tag options with a
 * picture id, and fields for Facebook, VK, Twitter, LinkedIn, Pinterest and Instagram, plus debug
 * and serial-number fields. Every setting from Enabled through Instagram_Name is paired with a
 * bool ending in _OverrideForStore. ActiveStoreScopeConfiguration records which store scope the
 * form was loaded for. Together they let one form hold either the shared values or a single
 * store's overrides.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;
using MelveVo.Plugin.Misc.SocialWidget.Models;

namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public record SocialWidgetSettingsModel : BaseNopModel, ISettingsModel
    {
        /// <summary>
        /// Store id the form was loaded for; under nopCommerce's store-scope convention 0 is the
        /// all-stores scope, where the override flags have no effect.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Each flag is tied to its setting only by the shared name prefix, so renaming a setting
        /// means renaming its flag too to keep them paired.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.EnableOpenGraphMetaTags")]
        public bool EnableOpenGraphMetaTags { get; set; }
        public bool EnableOpenGraphMetaTags_OverrideForStore { get; set; }
        
        /// <summary>
        /// The Picture UI hint selects the picture upload editor, which stores the chosen picture's
        /// id here as an int.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.OpenGraphMetaTagsPictureId")]
        [UIHint("Picture")]
        public int OpenGraphMetaTagsPictureId { get; set; }
        public bool OpenGraphMetaTagsPictureId_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Facebook_Enable")]
        public bool Facebook_Enable { get; set; }
        public bool Facebook_Enable_OverrideForStore { get; set; }
        
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Facebook_appId")]
        public string Facebook_appId { get; set; }
        public bool Facebook_appId_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Facebook_admins")]
        public string Facebook_admins { get; set; }
        public bool Facebook_admins_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Facebook_Name")]
        public string Facebook_Name { get; set; }
        public bool Facebook_Name_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Vk_Enable")]
        public bool Vk_Enable { get; set; }
        public bool Vk_Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Vk_appId")]
        public string Vk_appId { get; set; }
        public bool Vk_appId_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Twitter_Enable")]
        public bool Twitter_Enable { get; set; }
        public bool Twitter_Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Twitter_Id")]
        public string Twitter_Id { get; set; }
        public bool Twitter_Id_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.LinkedIn_Enable")]
        public bool LinkedIn_Enable { get; set; }
        public bool LinkedIn_Enable_OverrideForStore { get; set; }        

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Pinterest_Enable")]
        public bool Pinterest_Enable { get; set; }
        public bool Pinterest_Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Pinterest_Name")]
        public string Pinterest_Name { get; set; }
        public bool Pinterest_Name_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Pinterest_User_URL")]
        public string Pinterest_User_URL { get; set; }
        public bool Pinterest_User_URL_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Pinterest_Pin_URL")]
        public string Pinterest_Pin_URL { get; set; }
        public bool Pinterest_Pin_URL_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Pinterest_Board_URL")]
        public string Pinterest_Board_URL { get; set; }
        public bool Pinterest_Board_URL_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Instagram_Enable")]
        public bool Instagram_Enable { get; set; }
        public bool Instagram_Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Instagram_Name")]
        public string Instagram_Name { get; set; }
        public bool Instagram_Name_OverrideForStore { get; set; }

        /// <summary>
        /// showDebugInfo and the three members below have no _OverrideForStore partner, so the
        /// model carries no per-store flag for them.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// IsRegisted carries no NopResourceDisplayName, so no localized label key is attached to
        /// it.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
