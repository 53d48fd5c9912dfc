/*
 * Carries the paging request for an admin list, defaulting to page 1 with ten rows per page.
 */
namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public class DataSourceRequest
    {
        public DataSourceRequest()
        {
            this.Page = 1;
            this.PageSize = 10;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
