namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// SubFilter bracket function; ConstructCopy returns a new subclass instance so the parser
    /// creates the right type.
    /// </summary>
    public class SubFilterFunctionOperatorExpression : FunctionOperatorExpression
	{
		#region public - Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SubFilterFunctionOperatorExpression"/> class.
		/// </summary>
        public SubFilterFunctionOperatorExpression() : base(BracketFunctionType.SubFilter) { }

		#endregion

		#region public - Functions
		/// <summary>
		/// Constructs the copy.
		/// </summary>
		/// <param name="parseString">The parse string.</param>
		/// <param name="position">The position.</param>
		/// <returns>A copy.</returns>
		public override BaseExpression ConstructCopy(string parseString, ref int position)
		{
			// ------
			// ACHTUNG!
			// ------

			// 
			// Dieser Schritt ist für jede Instanz von FunctionExpression neu zu implementieren,
			// da prinzipiell eine neue Instanz der jeweiligen Klasse zurück gegeben werden muss!!
			// 

			return new SubFilterFunctionOperatorExpression();
		}


		/// <summary>
		/// Acceptes the visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <returns></returns>
		public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
		{
			BaseExpression visitedExpression;
			SubFilterFunctionOperatorExpression visitedFunctionExpression;

			// The Visit overload for sub-filters is used only if the base visit still returns a
			// sub-filter node.
			visitedExpression = base.AcceptVisitor(visitor);
			visitedFunctionExpression = visitedExpression as SubFilterFunctionOperatorExpression;

			if (visitedFunctionExpression != null)
			{
				return visitor.Visit(visitedFunctionExpression);
			}
			else
				return visitor.Visit(visitedExpression);
		}
		#endregion
	}
}
