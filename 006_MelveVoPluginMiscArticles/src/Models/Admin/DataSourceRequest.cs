namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    /// <summary>
    /// A request for grid data
    /// </summary>
    public partial class DataSourceRequest
    {
        /// <summary>
        /// Defaults apply when the grid sends no paging: first page, ten rows.
        /// </summary>
        public DataSourceRequest()
        {
            // Page numbers start at 1, not 0.
            Page = 1;
            PageSize = 10;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
