using System;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Expression class which represents an literal value
  /// </summary>
  public class LiteralExpression : BaseExpression
  {
    #region internal - Variables

    private object _parameterValue;

    #endregion

    #region internal - Constructor

    /// <summary>
    /// Constructor for internal purposes
    /// </summary>
    /// <param name="value">Literal value of the expression</param>
    internal LiteralExpression(object value)
    {
      // The parameter value starts unset, so ParameterValue falls back to Value.
      IsExpression = true;
      Value = value;
      _parameterValue = null;
      ExplicitParameter = false;
    }
    #endregion

    #region public - Constructor

    /// <summary>
    /// Constructor of a LiteralExpression
    /// </summary>
    /// <param name="value">The literal value</param>
    /// <param name="attributeType">type of the attribute which is represented by the value</param>
    public LiteralExpression(object value, AttributeType attributeType)
      :this(value)
    {
      AttributeType = attributeType;
    }
    #endregion

    #region internal, public - Properties

    /// <summary>
    /// A literal result is always unique
    /// </summary>
    internal  override HasUniqueResults HasUniqueResults
    {
      get
      {
        return HasUniqueResults.Unique;
      }
    }

    #endregion
    #region internal - Properties

    /// <summary>
    /// Defines interface to the database
    /// </summary>
    internal override string CalculatedQuery
    {
      get
      {
        // Explicit parameters are written without quotes; the size is carried separately by
        // ParameterSize.
        if (ExplicitParameter)
        {
          // we have to seize with sizes, because we only support ANSI in our queries 
          return (Value.ToString());
        }
        else if (AttributeType == AttributeType.StringType || AttributeType == AttributeType.GuidType)
          return (string.Format("'{0}'", Value));
        else
          return (Value.ToString());
      }
    }

    /// <summary>
    /// Determines whether the expression has the same meaning as the compareExpression
    /// </summary>
    /// <param name="compareExpression">Expression that should be compared to this one</param>
    /// <returns>Boolean indicating whether the two expression have the same meaning</returns>
    internal override bool HasSameMeaning(BaseExpression compareExpression)
    {
      LiteralExpression compareLiteralExpression;

      compareLiteralExpression = compareExpression as LiteralExpression;
      if (compareLiteralExpression == null) return false;
      // Throws when Value is null.
      if (!Value.Equals(compareLiteralExpression.Value)) return false;
      if (compareLiteralExpression.AttributeType != AttributeType) return false;
      return true;
    }

    /// <summary>
    /// Constructs a copy of this expression
    /// </summary>
    /// <param name="parseString">parse string</param>
    /// <param name="position">to construct</param>
    /// <returns>a new expression</returns>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      return new LiteralExpression(Value, AttributeType);
    }

    #endregion
    #region internal - Functions

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="stackDepth">The stack depth.</param>
    /// <returns></returns>
    internal override BaseExpression Clone(int stackDepth = 0)
    {
      LiteralExpression returnValue;

      // Shallow copy: Value and the parameter value are shared with the original, not copied.
      returnValue = (LiteralExpression)MemberwiseClone();
      return returnValue;

    }

    #endregion

    #region internal - Properties

    /// <summary>
    /// Literal size to bind
    /// </summary>
    internal override int AttributeLength
    {
      get
      {
        if (ExplicitParameter)
          return ParameterSize;
        return base.AttributeLength;
      }
    }

    /// <summary>
    /// Boolean indicates whether the expression is an operator or not
    /// </summary>
    internal override bool IsOperator
    {
      get { return (false); }

    }



    /// <summary>
    /// Nodetype of this expression
    /// </summary>
    public override NodeType NodeType
    {

      get { return NodeType.Literal; }
    }

    /// <summary>
    /// if visitor is to visit then do it
    /// </summary>
    /// <param name="visitor">visitor to accept</param>
    /// <returns>accepted expression</returns>
    public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
    {
      return visitor.Visit(this);
    }

    /// <summary>
    /// Literal expression has no base object class
    /// </summary>
    internal override Schema.Internal.IDataDefinition BaseObjectClass
    {
      get { return (null); }
    }


    /// <summary>
    /// OperatorType of this expression : Literal
    /// </summary>
    public override OperatorType OperatorType
    {
      get { return (OperatorType.Literal); }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    public object Value { get; set; }

    /// <summary>
    /// Gets the value which should be used inside a string (without string enclosing ')
    /// </summary>
    public object InnerValue
    {
      get
      {
        if (Value != null 
          && ((AttributeType == AttributeType.StringType) || (AttributeType == AttributeType.TextType)))
        {
          var valueString = Value.ToString();
          // Strips the first and last character, assuming the value holds its enclosing quotes.
          // Example: "'abc'" gives "abc". Values of length 0 or 1 are returned unchanged.
          return valueString.Length > 1 ? valueString.Substring(1, valueString.Length - 2) : valueString;
        }
        return Value;
      }
    }

    /// <summary>
    /// Gets parameter value if IsParameter; otherwise, gets value
    /// </summary>
    public object ParameterValue
    {
      get
      {
        // The parameter value is used only when the literal is flagged as a parameter and a value
        // has been assigned.
        if (IsParameter && _parameterValue != null)
        {
          return _parameterValue;
        }
        else
          return Value;
      }
      set
      {
        // Assigning null stores DBNull, so an explicit null still overrides Value.
        _parameterValue = value ?? DBNull.Value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is parameter.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is parameter; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    public bool IsParameter { get; private set; }

    /// <summary>
    /// True only for the list attribute types; all other types, including Unknown, give false.
    /// </summary>
    public bool IsListParameter
    {
      get
      {
        switch (AttributeType)
        {
          case AttributeType.IntTypeList:
          case AttributeType.GuidTypeList:
          case AttributeType.DateTypeList:
          case AttributeType.StringTypeList:
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// If true value is transformed to a parameter (param instead of 'param') 
    /// </summary>
    public bool ExplicitParameter { get; internal set; }
    #endregion

    #region internal - Functions

    internal bool InternalIsParameter
    {
      set { IsParameter = value; }
    }

    #endregion

    #region Public - Properties

    /// <summary>
    /// Defines the size of the binded parameter (e.g. used if string should be seized)
    /// </summary>
    public int ParameterSize { get; set; }

    #endregion
  }
}
