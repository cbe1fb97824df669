using System;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Class for adding information about the current user to the query
  /// </summary>
  public class SecurityFunctionOperatorExpression : FunctionOperatorExpression
  {
    #region private/internal - Variables
    
    private CurrentSecuritySubType _currentSecuritySubType;
    
    private string _requestedObjectName;

    internal IDataDefinition ForObjectClass { get; set; }

    #endregion

    #region public - Constructor
    
    public SecurityFunctionOperatorExpression()
    {
      // A plain strategy is used instead of a bracket strategy because this class overrides the
      // bracket type, operator type and query text itself.
      this.functionExpressionType = new FunctionExpression.FunctionExpressionType(this);
    }
    #endregion

    #region internal - Functions
    
    internal override void CheckAndAddAttributeType()
    {
      // Exactly two parameters, neither of them null, are required.
      if (!(Parameter.Count == 2 && Parameter[0] != null && Parameter[1] != null))
      {
        throw ExpressionParserException.BuildException("CurrentSecurityOpParaError");
      }

      if ((Parameter[0].NodeType != NodeType.Literal) ||
        (Parameter[0].AttributeType != AttributeType.StringType))
      {
        throw ExpressionParserException.BuildException("CurrentSecurityOpFirstParaType");
      }

      if ((Parameter[1].NodeType != NodeType.Literal) ||
        (Parameter[1].AttributeType != AttributeType.StringType))
      {
        throw ExpressionParserException.BuildException("CurrentSecurityOpSecondType");
      }

      bool isFound = false;
      foreach (CurrentSecuritySubType subType in Enum.GetValues(typeof(CurrentSecuritySubType)))
      {
        if (subType == CurrentSecuritySubType.Undefined) continue;
        // The literal still holds its quotes, so the subtype name is compared with quotes added
        // and case ignored. Example: 'read' matches subtype Read. Undefined is never accepted.
        if (string.Compare("'" + subType.ToString() + "'", ((LiteralExpression)Parameter[0]).Value.ToString(), true) == 0)
        {
          this._currentSecuritySubType = subType;
          isFound = true;
          break;
        }
      }

      if (!isFound)
      {
        throw ExpressionParserException.BuildException("CurrentSecurityOpFirstParaUnknown");
      }

      if (Parameter[1].AttributeType == AttributeType.StringType)
      {
        string fullStringName = ((LiteralExpression)Parameter[1]).Value.ToString();
        // Strips the enclosing quotes. Example: "'Order'" gives "Order"; a value shorter than two
        // characters throws.
        _requestedObjectName = fullStringName.Substring(1, fullStringName.Length - 2);
      }
    }
    
    /// <summary>
    /// Determines whether the expression has the same meaning as the compareExpression
    /// </summary>
    /// <param name="compareExpression">Expression that should be compared to this one</param>
    /// <returns>Boolean indicating whether the two expression have the same meaning</returns>
    internal override bool HasSameMeaning(BaseExpression compareExpression)
    {
      SecurityFunctionOperatorExpression securityExpression;
      securityExpression = compareExpression as SecurityFunctionOperatorExpression;
      if (securityExpression == null) return false;
      // The subtype is compared before the parameters so different subtypes never count as equal.
      if (this._currentSecuritySubType != securityExpression._currentSecuritySubType) return false;
      return base.HasSameMeaning(compareExpression);
    }

    #endregion

    #region internal, public - Properties

    /// <summary>
    /// Gets the calculated query.
    /// </summary>
    /// <value>The calculated query.</value>
    internal override string CalculatedQuery
    {
      get
      {
        return ("CURRENTSECURITY(" + CalculatedQueryParameterList() + ")");
      }
    }
    
    /// <summary>
    /// Gets the type of the operator.
    /// </summary>
    /// <value>The type of the operator.</value>
    public override OperatorType OperatorType
    {
      get { return OperatorType.BracketFunktion; }
    }
    
    /// <summary>
    /// Constructs a copy of this expression, so we can make a query of it
    /// </summary>
    /// <param name="parseString">The parse string.</param>
    /// <param name="position">The position.</param>
    /// <returns>A copy.</returns>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      return new SecurityFunctionOperatorExpression();
    }

    #endregion

    #region public - Properties

    /// <summary>
    /// Gets the type of the bracket function.
    /// </summary>
    /// <value>The type of the bracket function.</value>
    public override BracketFunctionType BracketFunctionType
    {
      get { return BracketFunctionType.CurrentSecurity; }
    }

    /// <summary>
    /// Gets the type of the current security sub.
    /// </summary>
    /// <value>The type of the current security sub.</value>
    public CurrentSecuritySubType CurrentSecuritySubType
    {
      get { return _currentSecuritySubType; }
      internal set { _currentSecuritySubType = value; }
    }


    /// <summary>
    /// Gets or sets the name of the requestet object.
    /// </summary>
    /// <value>The name of the requestet object.</value>
    public string RequestedObjectName
    {
      get { return _requestedObjectName; }
      internal set { _requestedObjectName = value; }
    }

    /// <summary>
    /// Is always an IntType
    /// </summary>
    public override AttributeType AttributeType
    {
      get { return AttributeType.IntType; }
    }

    /// <summary>
    /// Acceptes the visitor.
    /// </summary>
    /// <param name="visitor">The visitor.</param>
    /// <returns></returns>
    public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
    {
      return visitor.Visit(this);
    }
    #endregion

    #region internal - Functions
    
    /// <summary>
    /// Determines whether the securityFunction should be used (only needed if we want to secure the object)
    /// </summary>
    /// <returns></returns>
    internal bool IsSecurable()
    {
      // False for classes that are not securable, so the security function may be left out.
      return SecurityHelper.IsSecurable(this.ForObjectClass);
    }
    #endregion
  }
}
