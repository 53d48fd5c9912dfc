/*
 * Breadcrumb trail for article pages: an on/off flag and a list of items, each holding an id,
 * display name and SEO name.
 */
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public class ArticleBreadCrumbModel
    {
        public ArticleBreadCrumbModel()
        {
            Items = new List<BreadCrumbItem>();
        }

        public bool Enabled { get; set; }
        public IList<BreadCrumbItem> Items { get; set; }

        public class BreadCrumbItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string SeName { get; set; }
        }
    }
}
