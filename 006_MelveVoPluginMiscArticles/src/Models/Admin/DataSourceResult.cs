namespace MelveVo.Plugin.Misc.Articles.Models.Admin
{
    /// <summary>
    /// A response for grid data
    /// </summary>
    public partial class DataSourceResult
    {
        /// <summary>
        /// Untyped payload the grid carries back unchanged alongside the rows.
        /// </summary>
        public object ExtraData { get; set; }
        public System.Collections.IEnumerable Data { get; set; }
        public object Errors { get; set; }
        /// <summary>
        /// Count of all matching rows, not just the current page, so the pager can size itself.
        /// </summary>
        public int Total { get; set; }
    }
}
