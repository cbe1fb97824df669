/*
 * Walks an expression tree only to measure how deeply it nests, starting from CheckStackDepth.
 * Each overridden Visit increments _stackDepth before descending into children and decrements it
 * afterward, so the counter always equals the depth of the current recursion path. Passing
 * MaxStackDepth throws ASQLExpressionTooComplex. Security function nodes are neither counted nor
 * descended into.
 */
using System;

#pragma warning disable 1591

// ReSharper disable once CheckNamespace

namespace talnerex.SPS.DataLayer.Query
{
	/// <summary>
	/// Begrenzt die Verschachtelungstiefe eines Expressiontrees, damit der Stack-Verbrauch im Rahmen bleibt. In Grenzsituationen (hoher Stack-Verbrauch, sehr kleiner Stack zB: Tasks)
	/// kommt es bei dotnet-Code sonst oft zur StackOverflowException, die man nicht fangen kann.
	/// </summary>
	public class VisitorStackProtection : BaseExpressionVisitor
	{
		private const int MaxStackDepth = 1500;

		private int _stackDepth;

		public void CheckStackDepth(BaseExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Restarts at zero because a throw skips the matching decrements and can leave the
			// counter raised on a reused instance.
			_stackDepth = 0;

			expression.AcceptVisitor(this);
		}


		#region public override void Visit(XyExpression expression)


		public override void Visit(SecurityFunctionOperatorExpression expression)
		{
		}

		public override void Visit(BinaryOperatorExpression expression)
		{
			CheckStackDepthAdd();
			// Null operands are skipped instead of visited.
			expression.LeftExpression?.AcceptVisitor(this);
			expression.RightExpression?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		public override void Visit(LiteralExpression expression)
		{
			CheckStackDepthAdd();
			CheckStackDepthSub();
		}

		public override void Visit(UnaryOperatorExpression expression)
		{
			CheckStackDepthAdd();
			expression.Expression?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		public override void Visit(FunctionOperatorExpression expression)
		{
			CheckStackDepthAdd();
			foreach (var expr in expression.Parameter)
				expr?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		public override void Visit(TableAliasOperatorExpression expression)
		{
			CheckStackDepthAdd();
			foreach (var expr in expression.Parameter)
				expr?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		public override void Visit(JoinExpression expression)
		{
			CheckStackDepthAdd();
			foreach (var expr in expression.Parameter)
				expr?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		public override void Visit(AttributeExpression expression)
		{
			CheckStackDepthAdd();
			foreach (var expr in expression.Parameter)
				expr?.AcceptVisitor(this);
			CheckStackDepthSub();
		}

		/// <summary>
		/// Only each column's expression is visited; the columns themselves add no depth.
		/// </summary>
		internal override void Visit(OrderByExpression expression)
		{
			CheckStackDepthAdd();
			foreach (var co in expression.Columns)
				co.BaseExpression?.AcceptVisitor(this);
			CheckStackDepthSub();
		}


		/// <summary>
		/// The generic fallback counts the node and then hands it to the base visitor's dispatch.
		/// </summary>
		public override void Visit(BaseExpression expression)
		{
			CheckStackDepthAdd();
			base.Visit(expression);
			CheckStackDepthSub();
		}


		#endregion



		private void CheckStackDepthAdd()
		{
			_stackDepth ++;
			// Example: the root is depth 1, so the 1501st nested level throws.
			if (_stackDepth > MaxStackDepth)
			{
				throw ExpressionParserException.BuildException("ASQLExpressionTooComplex");
			}
		}


		private void CheckStackDepthSub()
		{
			_stackDepth --;
		}
	}
}
