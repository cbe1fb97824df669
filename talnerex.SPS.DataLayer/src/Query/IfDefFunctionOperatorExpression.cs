namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// IfDef bracket function; ConstructCopy must return a fresh instance of this subclass so the
    /// keyword parser creates the right type.
    /// </summary>
    public class IfDefFunctionOperatorExpression : FunctionOperatorExpression
	{
		#region public - Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="IfDefFunctionOperatorExpression"/> class.
		/// </summary>
        public IfDefFunctionOperatorExpression() : base(BracketFunctionType.IfDef) { }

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

			return new IfDefFunctionOperatorExpression();
		}


		/// <summary>
		/// Acceptes the visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <returns></returns>
		public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
		{
			BaseExpression visitedExpression;
			IfDefFunctionOperatorExpression visitedFunctionExpression;

			// The base visit may return a different expression; the visitor is called again with
			// the IfDef-typed overload only if the result is still an IfDef node.
			visitedExpression = base.AcceptVisitor(visitor);
			visitedFunctionExpression = visitedExpression as IfDefFunctionOperatorExpression;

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
