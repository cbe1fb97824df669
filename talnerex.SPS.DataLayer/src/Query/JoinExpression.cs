using System;
using talnerex.SPS.DataLayer.Query.TokenParser;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
  /// <summary>
  /// Class represents a Join within an expression
  /// </summary>
  public class JoinExpression : BaseExpressionWithChilds, IJoinExpression
  {
    #region Public - Constructor

    /// <summary>
    /// Initializes a new instance of the JoinExpression class.
    /// </summary>
    public JoinExpression()
    {
      // JoinCondition starts as null, and CalculatedQuery and UniqueJoinName throw until it is
      // set.
      this.JoinCondition = null;
    }

    #endregion

    #region Public - Member

    /// <summary> FullAttributeName
    /// </summary>
    public string FullAttributeName { get; set; }
    #endregion

    #region Public - Functions

    /// <summary>
    /// Accept a visitor
    /// </summary>
    /// <param name="visitor">visitor to accept</param>
    /// <returns>a new expression</returns>
    public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor)
    {
      return visitor.Visit(this);
    }

    /// <summary>
    /// Constructs an empty join of the same kind.
    /// </summary>
    public override BaseExpression ConstructCopy(string parseString, ref int position)
    {
      return new JoinExpression { JoinType = this.JoinType, JoinName = this.JoinName };
    }
    #endregion

    #region Public - Properties

    /// <summary>
    /// Condition based on operator expression
    /// </summary>
    public BaseExpression JoinCondition { get; set; }

    #endregion

    #region internal - Properties

    /// <summary>
    /// Boolean indicates whether the expression is an operator or not
    /// </summary>
    internal override bool IsOperator
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Operator type of the Join
    /// </summary>
    public override OperatorType OperatorType
    {
      get
      {
        return OperatorType.TableAliasFunction;
      }
    }

    /// <summary>
    /// Calculated query
    /// </summary>
    internal override string CalculatedQuery
    {
      get
      {
        // get the join direction string
        string joinDirection;
        switch (this.JoinType)
        {
          // An undefined join type is rendered the same as an inner join ("=").
          case JoinType.Undefined:
          case JoinType.InnerJoin:
            joinDirection = "=";
            break;
          case JoinType.LeftJoin:
            joinDirection = "<";
            break;
          case JoinType.RightJoin:
            joinDirection = ">";
            break;
          // Any other join type is written as ".".
          default:
            joinDirection = ".";
            break;
        }

        // Example: class Order, condition X, left join, name J and child Y give
        // "JOIN([Order],X)<[{J}Y]".
        return ("JOIN([" + BaseObjectClass.Name + "]," + JoinCondition.CalculatedQuery + ")" + 
            joinDirection + "[{" + JoinName + "}" + ChildExpression.CalculatedQuery + "]");
      }
    }

    /// <summary>
    /// Same class, join kind, name, condition and child.
    /// </summary>
    internal override bool HasSameMeaning(BaseExpression compareExpression)
    {
      var other = compareExpression as JoinExpression;
      if (other == null || other.JoinType != this.JoinType || other.BaseObjectClass != this.BaseObjectClass
          || string.Compare(other.JoinName, this.JoinName, StringComparison.OrdinalIgnoreCase) != 0)
        return false;
      if ((other.JoinCondition == null) != (this.JoinCondition == null) || (other.ChildExpression == null) != (this.ChildExpression == null))
        return false;
      return (this.JoinCondition == null || this.JoinCondition.HasSameMeaning(other.JoinCondition))
          && (this.ChildExpression == null || this.ChildExpression.HasSameMeaning(other.ChildExpression));
    }

    #endregion

    #region Public - Properties

    /// <summary>
    /// Baseclass of the related ClassPart
    /// </summary>
    public override ObjectAttribute ObjectAttribute { get; internal set; }

    /// <summary>
    /// True if the joined class is a n:m-realition
    /// </summary>
    internal override bool IsNMAttribute { get; set; }

    /// <summary>
    /// Get the unique join name for this join expression
    /// </summary>
    public string UniqueJoinName
    {
      get
      {
        // Key made of the condition text and the joined class name, so equal conditions on
        // different classes stay distinct.
        return this.JoinCondition.CalculatedQuery + "-" + this.BaseObjectClass.Name;
      }
    }


    /// <summary>
    /// Child expression of the join
    /// </summary>
    public override BaseExpression ChildExpression { get; set; }

    /// <summary>
    /// Gets or sets the SQL attribute name.
    /// </summary>
    /// <value>The DBM attribute name.</value>
    public string SQLAttributeName { get; set; }

    public string OuterDb
    {
      get
      {
        return (BaseObjectClass.MainTableDatabaseName);
      }
    }

    /// <summary>
    /// Returns the alias base name for this parameter
    /// </summary>
    string IJoinExpression.AliasBaseName
    {
      get
      {
        return AliasBaseName;
      }
    }

    /// <summary>
    /// Gets or sets the type of the join.
    /// </summary>
    /// <value>The type of the join.</value>
    public override JoinType JoinType { get; set; }

    /// <summary>
    /// Gets or sets the name of the join.
    /// </summary>
    /// <value>The name of the join.</value>
    public override string JoinName { get; set; }

    public string OuterTableSchema
    {
      get
      {
        // When UseArchive is set the schema name is always "Archive", regardless of the class's
        // main table schema.
        return ((UseArchive)?"Archive":BaseObjectClass.MainTableDatabaseSchema);
      }
    }

    public string OuterTableName
    {
      get
      {
        return (BaseObjectClass.MainTableName);
      }
    }
    #endregion
  }
}
