/*
 * Summary of ratings: the average as a float and the number of ratings.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class RatingSummaryInfo
    {
        public float Average { get; set; }
        public int Count { get; set; }
    }
}
