namespace MelveVo.Plugin.Misc.PriceManager.Domain
{
    /// <summary>
    /// How a new price is worked out from a source price
    /// </summary>
    public class BaseCondition
    {
        public bool UsePercentage { get; set; }
        public decimal PricePercentage { get; set; }
        public decimal PriceAmount { get; set; }
        public int RoundingXNumberOfDigits { get; set; }
        public bool AddInThe99Cents { get; set; }
    }
}
