/*
 * Holds one page of grid output: the rows as an untyped sequence, a total count, and optional
 * errors and extra data.
 */
using System.Collections;

using System.Collections.Generic;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public class DataSourceResult

    {

        public object ExtraData { get; set; }

        public IEnumerable Data { get; set; }

        public object Errors { get; set; }

        public int Total { get; set; }

    }

}
