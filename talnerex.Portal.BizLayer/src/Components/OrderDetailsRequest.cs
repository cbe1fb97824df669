/*
 * Groups the where-expression, paging, sort order, currency and result-size options that the
 * user-decide order listing passes to GetOrdersDetails as a single object.
 */
namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Request parameters for loading order details.
    /// </summary>
    internal class OrderDetailsRequest
    {
        /// <summary>
        /// Holds the built where-expression: approval-task subqueries with any caller filter
        /// appended as "AND (filter)".
        /// </summary>
        public string OrdersWhere { get; set; }
        public bool GetProgressChain { get; set; }
        public string OrderCostsCurrencyCode { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        public string OrderBy { get; set; }
        public bool MinimalResultSet { get; set; }
        public bool OnlyServicesRelatedToDecider { get; set; }
        public bool LoadApprovals { get; set; }
    }
}
