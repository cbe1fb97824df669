namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>Price values of a service as the catalog evaluates them.</summary>
    public static class PriceHelper
    {
        /// <summary>Which price of a service is evaluated: AmountAbsolute is its amount in money.</summary>
        public enum ExportPriceFields
        {
            AmountAbsolute
        }
    }
}
