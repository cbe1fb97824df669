using System;
using talnerex.SPS.DataLayer.Query.TokenParser;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Placeholder expression that renders as empty text and is equal to any other DummyExpression.
    /// </summary>
    public class DummyExpression : BaseExpression
	{
		#region public - Functions
		/// <summary>
		/// Acceptes the visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <returns></returns>
		public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
		{
			// Visitors are not applied; the node is returned as it is.
			return this;
		}
		#endregion

		#region internal - Functions
		internal override IDataDefinition BaseObjectClass
		{
			get { return null; }
		}


		/// <summary>
		/// Determines whether the expression has the same meaning as the compareExpression
		/// </summary>
		/// <param name="compareExpression">Expression that should be compared to this one</param>
		/// <returns>Boolean indicating whether the two expression have the same meaning</returns>
		internal override bool HasSameMeaning(BaseExpression compareExpression)
		{
			if (compareExpression is DummyExpression) return true;
			return false;
		}
		#endregion

		#region internal, public - Properties

		public override AttributeType AttributeType
		{
			get { return AttributeType.Unknown; }
		}
		#endregion
		#region internal - Properties

		#region internal - Properties
		internal override HasUniqueResults HasUniqueResults
		{
			get { return HasUniqueResults.Unique; }
		}


		internal override bool IsOperator
		{
			get { return false; }

		}


		internal override string CalculatedQuery
		{
			get { return "";  }
		}
		#endregion
		#region public - Properties

		public override OperatorType OperatorType
		{
			get { return OperatorType.Dummy; }
		}
		#endregion
		#endregion
		#region internal - Functions

		/// <summary>
		/// Clones the specified stack depth.
		/// </summary>
		/// <param name="stackDepth">The stack depth.</param>
		/// <returns></returns>
		/// <remarks>
		/// 	<para><font class="DefaultStyle">Use this </font>
		/// 	</para>
		/// </remarks>
		internal override BaseExpression Clone(int stackDepth = 0)
		{
			// The node holds no state, so a fresh instance is a full copy.
			return new DummyExpression();
		}

		/// <summary>
		/// Construct copy.
		/// </summary>
		/// <param name="parseString">The parse string.</param>
		/// <param name="position">The position.</param>
		/// <returns>A copy.</returns>
		/// <remarks>
		/// 	<para><font class="DefaultStyle">Use this </font>
		/// 	</para>
		/// </remarks>
		public override BaseExpression ConstructCopy(string parseString, ref int position)
		{
			return new DummyExpression();
		}
		#endregion
		#region Public - Functions

		public DummyExpression()
		{
			
		}
		#endregion
	}
}
