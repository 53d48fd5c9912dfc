/*
 * Holds one widget's file name plus account names and links for Facebook, Twitter, Pinterest and
 * Instagram, with an Id inherited from BaseNopEntityModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SocialWidget.Models
{
    public record SocialNetworkDetailsModel : BaseNopEntityModel
    {
        public string WidgetFile { get; set; }

        public string Facebook_Name { get; set; }

        public string Twitter_Id { get; set; }

        public string Pinterest_Name { get; set; }
        public string Pinterest_User_URL { get; set; }

        public string Pinterest_Pin_URL { get; set; }

        public string Pinterest_Board_URL { get; set; }

        public string Instagram_Name { get; set; }

    }
}
