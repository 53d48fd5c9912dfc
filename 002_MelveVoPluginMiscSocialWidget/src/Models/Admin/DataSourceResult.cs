/*
 * Holds one page of grid output: the rows as an untyped sequence, a total count, errors and extra
 * data.
 */
using System.Collections;

namespace MelveVo.Plugin.Misc.SocialWidget.Models.Admin
{
    public class DataSourceResult
    {
        public object ExtraData { get; set; }
        public IEnumerable Data { get; set; }
        public object Errors { get; set; }
        public int Total { get; set; }
    }
}
