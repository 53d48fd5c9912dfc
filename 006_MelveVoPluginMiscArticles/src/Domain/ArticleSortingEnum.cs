namespace MelveVo.Plugin.Misc.Articles.Domain
{
    /// <summary>
    /// Article sorting
    /// </summary>
    public enum ArticleSortingEnum
    {
        /// <summary>
        /// Position
        /// </summary>
        Default = 0,
        NameAsc = 10,
        NameDesc = 20,                
        UpdatedOn = 30,
        CreatedOn = 5,
    }
}
