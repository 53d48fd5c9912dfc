/*
 * Carries values for rendering Open Graph meta tags: a showtag switch, page fields such as site
 * name, url, title, description, image and type, the Facebook app and admin ids, and per-network
 * enable flags with a VK app id.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SocialWidget.Models
{
    public record OpenGraphMetaTagModel : BaseNopModel
    {
        public bool showtag { get; set; }

        public string site_name { get; set; }
        public string url { get; set; }
        public string title { get; set; }

        public string description { get; set; }
        public string image { get; set; }
        public string type { get; set; }
        public string fb_app_id { get; set; }
        public string fb_admins { get; set; }

        public bool vk_enable { get; set; }
        public string vk_app_id { get; set; }

        public bool twitter_enable { get; set; }

        public bool linkedin_enable { get; set; }
        public bool pinterest_enable { get; set; }
        public bool instagram_enable { get; set; }
    }
}
