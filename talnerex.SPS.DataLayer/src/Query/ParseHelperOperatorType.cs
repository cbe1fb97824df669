using talnerex.SPS.DataLayer.Query.TokenParser;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Marker carrying only an operator type while text is parsed; it contributes no query text.
  /// </summary>
  internal class ParseHelperOperatorType : BaseExpression
  {
    #region internal - Variables

    private readonly OperatorType operatorType;

    #endregion

    #region internal - Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ParseHelperOperatorType"/> class.
    /// </summary>
    internal ParseHelperOperatorType(OperatorType operatorType)
    {
      // The attribute type is always Unknown because the helper stands for no value.
      this.operatorType = operatorType;
      AttributeType = AttributeType.Unknown;
    }

    #endregion

    #region public - Properties

    /// <summary>
    /// Gets the type of the operator.
    /// </summary>
    /// <value>The type of the operator.</value>
    public override OperatorType OperatorType
    {

      get { return (operatorType); }
    }
    #endregion

    #region internal - Properties
    /// <summary>
    /// Gets a value indicating whether this instance has unique results.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance has unique results; otherwise, <c>false</c>.
    /// </value>
    internal  override HasUniqueResults HasUniqueResults 
    {
      get
      {
        return HasUniqueResults.Unique;
      }
    }

    #endregion

    #region public, internal - Properties
    #region internal - Properties
    internal override string CalculatedQuery
    {
      get
      {
        return ("");
      }
    }


    /// <summary>
    /// Base object class of this expression
    /// </summary>
    internal override IDataDefinition BaseObjectClass
    {
      get { return (null);}
    }
    #endregion
    #region public - Functions
    /// <summary>
    /// Accept a visitor
    /// </summary>
    /// <param name="visitor">visitor to accept</param>
    /// <returns>a new expression</returns>
    public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
    {
      // Visitors are not applied to this helper.
      return this;
    }
    #endregion
    #region internal - Functions
    /// <summary>
    /// constructs a copy when finding a keyword
    /// </summary>
    /// <param name="parseString">parsestring</param>
    /// <param name="position">to construct</param>
    /// <returns>a new expression</returns>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      return new ParseHelperOperatorType(operatorType);
    }

    /// <summary>
    /// clone this expression
    /// </summary>
    /// <param name="stackDepth">helps detecting deep recurions</param>
    /// <returns>a new expression</returns>
    internal override BaseExpression Clone(int stackDepth = 0)
    {
      return new ParseHelperOperatorType(operatorType);
    }



    /// <summary>
    /// Boolean indicates whether the expression is an operator or not
    /// </summary>
    internal override bool IsOperator
    {
      get
      {
        return (true);
      }
    }

    /// <summary>
    /// Determines whether the expression has the same meaning as the compareExpression
    /// </summary>
    /// <param name="compareExpression">expression to compare with this expression</param>
    /// <returns><c>true</c> if [has same meaning] [the specified compare expression]; otherwise, <c>false</c>.</returns>
    internal override bool HasSameMeaning(BaseExpression compareExpression)
    {
      // Any two helpers count as equal whatever their operator types.
      if (compareExpression is ParseHelperOperatorType) return true; return false;
    }
    #endregion
    #endregion
  }
}
