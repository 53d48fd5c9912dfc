/*
 * One tag name with how many articles carry it.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.Articles.Models
{
    public record ArticleTagModel : BaseNopModel
    {
        public string Name { get; set; }

        public int ArticleCount { get; set; }
    }
}
