using System;
using talnerex.SPS.DataLayer.Query.TokenParser;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Operator node whose behaviour (query text, attribute type, parameter hooks, visiting) is
  /// delegated to a FunctionExpressionType strategy chosen by the constructor.
  /// </summary>
  public class FunctionOperatorExpression : BaseExpression
  {
    #region private/internal - Variables

    protected FunctionExpression.FunctionExpressionType functionExpressionType;
    #endregion

    #region internal - Methods

    /// <summary>
    /// Builds a searched case with exactly two parameters, first the WHEN/THEN pair and then the
    /// ELSE branch, in that order.
    /// </summary>
    internal static FunctionOperatorExpression ConstructCaseWhenThenElse(
        BaseExpression condition, 
        BaseExpression thenResult, 
        BaseExpression elseResult)
    {
      FunctionOperatorExpression returnValue;
      UnaryOperatorExpression when;
      UnaryOperatorExpression els;

      returnValue = new FunctionOperatorExpression(OperatorType.CaseSearch);

      when = UnaryOperatorExpression.ConstructWhenThen(condition, thenResult);
      els = new UnaryOperatorExpression(OperatorType.Else);
      els.Expression = elseResult;
      returnValue.Parameter.Add(when);
      returnValue.Parameter.Add(els);

      return returnValue;
    }
    #endregion

    #region protected - Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionOperatorExpression"/> class.
    /// </summary>
    protected FunctionOperatorExpression()
    {

      IsExpression = true;

    }

    #endregion

    #region public - Constructor


    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionOperatorExpression"/> class.
    /// </summary>
    /// <param name="operatorType">Type of the operator.</param>
    public FunctionOperatorExpression(OperatorType operatorType)
      : this()
    {
      // The strategy receives this instance so it can act on this node's parameters.
      functionExpressionType = FunctionExpression.FunctionExpressionType.
          GetCaseFunctionExpressionType(operatorType, this);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionOperatorExpression"/> class.
    /// </summary>
    /// <param name="bracketFunctionType">Type of the bracket function.</param>
    public FunctionOperatorExpression(BracketFunctionType bracketFunctionType)
      : this()
    {
      functionExpressionType = FunctionExpression.FunctionExpressionType.GetBracketFunctionExpressionType(
          bracketFunctionType, this);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionOperatorExpression"/> class.
    /// </summary>
    /// <param name="inFunctionType">Type of the in function.</param>
    public FunctionOperatorExpression(InFunctionType inFunctionType)
      : this()
    {
      functionExpressionType = FunctionExpression.FunctionExpressionType.GetInFunctionExpressionType(
          inFunctionType, this);
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionOperatorExpression"/> class.
    /// </summary>
    /// <param name="aggregateFunctionType">Type of the aggregate function.</param>
    public FunctionOperatorExpression(AggregateFunctionType aggregateFunctionType)
      : this()
    {
      this.functionExpressionType = FunctionExpression.FunctionExpressionType.GetAggregateFunctionExpressionType
          (aggregateFunctionType, this);
      
    }
    #endregion

    #region internal - Properties

    /// <summary>
    /// Gets the instead of expression.
    /// </summary>
    /// <value>The instead of expression.</value>
    internal BaseExpression InsteadOfExpression
    {

      get
      {
        // Throws when no strategy has been set, as with the protected constructor alone.
        return functionExpressionType.InsteadOfExpression;
      }
    }

    #endregion

    #region internal - Functions
    /// <summary>
    /// Checks the type of the and add attribute.
    /// </summary>
    internal virtual void CheckAndAddAttributeType()
    {
      // Virtual so subclasses can validate their own parameters instead of deferring to the
      // strategy.
      functionExpressionType.CheckAndAddAttributeType(this);
    }

    /// <summary>
    /// Called when [parameter set].
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="oldParameter">The old parameter.</param>
    /// <param name="newParameter">The new parameter.</param>
    internal override void OnParameterSet(int key, BaseExpression oldParameter, BaseExpression newParameter)
    {
      // The strategy may still be null while a subclass constructor runs, so the base hook runs
      // first and the strategy is only notified once set.
      base.OnParameterSet(key, oldParameter, newParameter);
      if (functionExpressionType != null)
        functionExpressionType.OnParameterSet(key, oldParameter, newParameter, this);
    }


    /// <summary>
    /// Called when [parameter set complete].
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="oldParameter">The old parameter.</param>
    /// <param name="newParameter">The new parameter.</param>
    internal override void OnParameterSetComplete(int key, BaseExpression oldParameter, BaseExpression newParameter)
    {
      base.OnParameterSetComplete(key, oldParameter, newParameter);
      if (functionExpressionType != null)
      {
        functionExpressionType.OnParameterSetComplete(key, oldParameter, newParameter, this);
      }
    }

    #endregion

    #region public - Properties

    /// <summary>
    /// Gets the type of the aggregate function.
    /// </summary>
    /// <value>The type of the aggregate function.</value>
    public AggregateFunctionType AggregateFunctionType
    {

      get
      {
        return functionExpressionType.AggregateFunctionType;
      }
    }

    /// <summary>
    /// Sets the type of the aggregate function.
    /// </summary>
    /// <value>The type of the aggregate function.</value>
    internal void SetAggregateFunctionType(AggregateFunctionType aggregateFunctionType)
    {
      // Replaces the whole strategy, so any state the previous strategy held for this node is
      // dropped.
      functionExpressionType = FunctionExpression.FunctionExpressionType.GetAggregateFunctionExpressionType
          (aggregateFunctionType, this);
    }

    /// <summary>
    /// Sets the type of the in function.
    /// </summary>
    /// <value>The type of the in function.</value>
    internal void SetInFunctionType(InFunctionType inFunctionType)
    {
      functionExpressionType = FunctionExpression.FunctionExpressionType.
          GetInFunctionExpressionType(inFunctionType, this);
    }

    /// <summary>
    /// Gets the type of the bracket function.
    /// </summary>
    /// <value>The type of the bracket function.</value>
    public virtual BracketFunctionType BracketFunctionType
    {

      get
      {
        return functionExpressionType.BracketFunctionType;
      }
    }

    /// <summary>
    /// Gets the type of the in function.
    /// </summary>
    /// <value>The type of the in function.</value>
    public InFunctionType InFunctionType
    {
      get
      {
        return functionExpressionType.InFunctionType;
      }
    }

    /// <summary>
    /// Gets the function expression type.
    /// </summary>
    /// <value>The function expression type.</value>
    /// <remarks>
    /// 	<para><font class="ClassName">GenericFunctionExpression</font>:
    /// 	</para>
    /// </remarks>
    internal FunctionExpression.FunctionExpressionType FunctionExpressionType
    {
      get
      {
        return functionExpressionType;
      }
    }

    #endregion

    #region public - Functions
    /// <summary>
    /// Acceptes the visitor.
    /// </summary>
    /// <param name="visitor">The visitor.</param>
    /// <returns></returns>
    public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
    {
      return visitor.Visit(this);
    }
    /// <summary>
    /// The visitor's OperatorExpression is swapped to this node for the duration of the strategy
    /// visit and restored afterwards, so nested function nodes see their own operator and the outer
    /// one gets its value back.
    /// </summary>
    public void AcceptVisitor(FunctionExpression.VisitorFunctionExpressionType visitor)
    {
      BaseExpression b;

      if (functionExpressionType != null)
      {
        b = visitor.OperatorExpression;
        visitor.OperatorExpression = this;
        
        functionExpressionType.AcceptVisitor(visitor);
        visitor.OperatorExpression = b;
      }
    }
    #endregion

    #region internal - Functions
    /// <summary>
    /// Compares the meaning of this and another expression.
    /// </summary>
    /// <param name="compareExpression">The compare expression.</param>
    /// <returns>
    /// true if the expressions have the same meaning
    /// </returns>
    internal override bool HasSameMeaning(BaseExpression compareExpression)
    {
      FunctionOperatorExpression compareFunctionExpression;

      compareFunctionExpression = compareExpression as FunctionOperatorExpression;
      if (compareFunctionExpression == null) return false;

      // Operator, aggregate and bracket types must all match; the in-function type is not
      // compared.
      if (this.OperatorType != compareFunctionExpression.OperatorType ||
      this.AggregateFunctionType != compareFunctionExpression.AggregateFunctionType ||
          this.BracketFunctionType != compareFunctionExpression.BracketFunctionType) return false;

      if (this.Parameter.Count != compareFunctionExpression.Parameter.Count) return false;
      for (int i = 0; i < Parameter.Count; i++)
      {
        BaseExpression thisExpression;
        BaseExpression compareParameterExpression;

        thisExpression = Parameter[i];
        compareParameterExpression = compareFunctionExpression.Parameter[i];

        // A null parameter on either side makes the expressions differ, even if both are null.
        if (!((thisExpression != null) && (compareParameterExpression != null) &&
            thisExpression.HasSameMeaning(compareParameterExpression)))
        {
          return false;
        }

      }

      return true;
    }


    /// <summary>
    /// Constructs the copy.
    /// </summary>
    /// <param name="parseString">The parse string.</param>
    /// <param name="position">The position.</param>
    /// <returns></returns>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      // ------
      // ACHTUNG!
      // ------

      // 
      // Dieser Schritt ist für jede Instanz von FunctionOperatorExpression neu zu implementieren,
      // da prinzipiell eine neue Instanz der jeweiligen Klasse zurück gegeben werden muss!!
      // 

      FunctionOperatorExpression returnValue;

      // The parameterless constructor leaves the strategy unset, so a cloned strategy is assigned
      // and reset to point at the new instance rather than this one.
      returnValue = new FunctionOperatorExpression();
      returnValue.functionExpressionType = this.functionExpressionType.Clone(this);
      returnValue.functionExpressionType.Reset(returnValue);

      // There is no known case when keyword Case is followd by When
      if (returnValue.OperatorType == OperatorType.CaseSearch) position = position - 4;

      return returnValue;
    }

    /// <summary>
    /// Clones the specified stack depth.
    /// </summary>
    /// <param name="stackDepth">The stack depth.</param>
    /// <returns></returns>
    internal override BaseExpression Clone(int stackDepth = 0)
    {
      FunctionOperatorExpression clonedExpression;

      clonedExpression = ((FunctionOperatorExpression)base.Clone(stackDepth));
      // The strategy is cloned and then reset onto the clone; without the reset it would still
      // refer to this instance.
      clonedExpression.functionExpressionType = functionExpressionType.Clone(this);
      clonedExpression.functionExpressionType.Reset(clonedExpression);
      return clonedExpression;
    }

    #endregion


    #region public, internal - Properties

    #region public - Properties
    /// <summary>
    /// Gets the type of the operator.
    /// </summary>
    /// <value>The type of the operator.</value>
    public override OperatorType OperatorType
    {

      get
      {
        return functionExpressionType.OperatorType;
      }
    }


    /// <summary>
    /// Gets the node type.
    /// </summary>
    /// <value>The node type.</value>
    public override NodeType NodeType
    {

      get { return NodeType.FunctionOperator; }
    }
    #endregion

    #region internal - Properties

    /// <summary>
    /// Gets the calculated query.
    /// </summary>
    /// <value>The calculated query.</value>
    internal override string CalculatedQuery
    {

      get
      {
        // Yields the placeholder text " notSupported " when no strategy has been set.
        if (functionExpressionType != null)
          return functionExpressionType.CalculatedQuery(this);
        else
          return (" notSupported ");
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has unique results.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance has unique results; otherwise, <c>false</c>.
    /// </value>
    internal override HasUniqueResults HasUniqueResults
    {
      get
      {
        // falls es sich um eine Aggregartfunktion handelt, 
        // dann alle Ergebisse summieren.
        if (this.OperatorType == OperatorType.AggregateFunction)
          return HasUniqueResults.Aggregate;
        else
          return base.HasUniqueResults;
      }
    }


    /// <summary>
    /// Gets a value indicating whether this instance is operator.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is operator; otherwise, <c>false</c>.
    /// </value>
    internal override bool IsOperator
    {

      get { return true; }
    }

    /// <summary>
    /// Gets the base object class.
    /// </summary>
    /// <value>The base object class.</value>
    internal override Schema.Internal.IDataDefinition BaseObjectClass
    {

      get
      {
        // Returns the first parameter's base object class that is not null, or null when none has
        // one; a null parameter entry would throw here.
        foreach (BaseExpression expression in Parameter)
        {
          if (expression.BaseObjectClass != null)
            return expression.BaseObjectClass;
        }
        return null;
      }
    }

    #endregion
    #endregion
  }
}
