/*
 * Pairs an order string with a query expression, with no logic.
 */
namespace talnerex.SPS.DataLayer.Query
{
    public class ColumnOrder
	{
		public string Order;
		public BaseExpression BaseExpression;
	}
}
