/*
 * One article in a list or search result: SEO name, title, author, short body, picture, date,
 * comment settings and tags. Tags is not created by default, so it may be null.
 */
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Media;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleOverviewModel : BaseNopEntityModel
    {
        public string SeName { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }

        public string ShortBody { get; set; }

        public PictureModel PictureModel { get; set; }

        public DateTime DateUserTimeZone { get; set; }

        public int NumberOfComments { get; set; }
        public bool AllowComments { get; set; }
        public IList<string> Tags { get; set; }
    }
}
