/*
 * One CSV line as a list of field strings, together with its raw text.
 */
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.PriceManager.Core
{
    public class CsvRow : List<string>
    {
        public string LineText { get; set; }
    }
}
