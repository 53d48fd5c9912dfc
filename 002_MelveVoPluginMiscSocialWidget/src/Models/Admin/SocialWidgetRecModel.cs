/*
 * Edit model for one social widget record: a widget choice with its option list, the widget file,
 * publication, an admin note, store limits and chosen social buttons. The Available lists hold the
 * select options offered by the form, while SelectedStoreIds and CheckedSocialButtons hold what
 * was picked. Labels come from localized resource keys through NopResourceDisplayName.
 */
using Nop.Web.Framework.Models;
using System.Collections.Generic;
using Nop.Web.Framework.Mvc.ModelBinding;
using MelveVo.Plugin.Misc.SocialWidget.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public record SocialWidgetRecModel : BaseNopEntityModel
    {
        /// <summary>
        /// Starts every list empty rather than null, so a view can enumerate options and store ids
        /// at once; CheckedSocialButtons is an array not set here, so it stays null until assigned.
        /// </summary>
        public SocialWidgetRecModel()
        {
            AvailableWidgets = new List<SelectListItem>();
            SelectedStoreIds = new List<int>();
            AvailableStores = new List<SelectListItem>();
            AvailableSocialButtons = new List<SelectListItem>();
        }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.Widget")]
        public string Widget { get; set; }
        public System.Collections.Generic.IList<SelectListItem> AvailableWidgets { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.WidgetFile")]
        public string WidgetFile { get; set; }

        public string SocialSetting { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.AdminComment")]
        public string AdminComment { get; set; }

        /// <summary>
        /// The MultiSelect UI hint picks the editor template for choosing several stores, whose ids
        /// land in this list.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.Fields.LimitedToStores")]
        [UIHint("MultiSelect")]
        public System.Collections.Generic.IList<int> SelectedStoreIds { get; set; }
        public System.Collections.Generic.IList<SelectListItem> AvailableStores { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SocialWidget.AvailableSocialButtons")]
        public System.Collections.Generic.IList<SelectListItem> AvailableSocialButtons { get; set; }
        public string[] CheckedSocialButtons { get; set; }
        public string PathView { get; set; }
    }
}
