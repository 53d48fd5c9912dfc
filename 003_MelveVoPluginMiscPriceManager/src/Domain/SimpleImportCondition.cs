/*
 * Options for the simple import. One product key matches lines and one price key names the price
 * to write.
 */
using MelveVo.Plugin.Misc.PriceManager.Core;

namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    public class SimpleImportCondition : BaseCondition
    {
        public ProductKey ImportProductKey { get; set; }
        public PriceKey ImportPriceKey { get; set; }
        public bool SkipHeaderLine { get; set; }
        public bool RemoveOldTierPrices { get; set; }
    }
}
