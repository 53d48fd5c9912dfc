/*
 * Carries enable flags for Facebook, Twitter and LinkedIn, along with the Facebook app id and
 * Twitter id.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SocialWidget.Models
{
    public record SocialNetworkSettingModel : BaseNopModel
    {
        public bool Facebook_Enable { get; set; }
        public string Facebook_appId { get; set; }

        public bool Twitter_Enable { get; set; }
        public string Twitter_Id { get; set; }

        public bool LinkedIn_Enable { get; set; }
    }
}
