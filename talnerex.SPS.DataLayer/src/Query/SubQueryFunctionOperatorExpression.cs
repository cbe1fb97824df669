using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
  #region SubQueryAliasTable

  /// <summary>
  /// Case-insensitive map from alias name to class definition used within a sub-query.
  /// </summary>
  internal class SubQueryAliasTable 
  {
    private readonly Dictionary<string, IDataDefinition> _innerList;

    public SubQueryAliasTable()
    {
        _innerList = new Dictionary<string, IDataDefinition>(StringComparer.InvariantCultureIgnoreCase);
    }

    public string NullLevel { get; set; }

    public SubQueryAliasTable Clone()
    {
      SubQueryAliasTable returnValue = new SubQueryAliasTable();
      // NullLevel is copied inside the loop, so an empty table does not copy it.
      foreach (KeyValuePair<string, IDataDefinition> alias in _innerList)
      {
        returnValue._innerList.Add(alias.Key, alias.Value);
        returnValue.NullLevel = NullLevel;
      }
      return returnValue;
    }

    

    public virtual IDataDefinition this[string key]
    {
      get { return _innerList[key]; }
            set { _innerList[key] = value; }
    }

    public void Add(SubQueryAliasTable subQueryAliasTable)
    {
      if (subQueryAliasTable != null)
      {
        // Aliases already present are kept; the incoming table fills in only missing names.
        foreach (string key in subQueryAliasTable._innerList.Keys)
        {
          // If inheritence from SchemaObjectClass the base known the SchemaObjectClass Alias
          if (!(this.Contains(key)))
          {
            this.Add(key, subQueryAliasTable[key]);
          }
        }
      }
    }
    /// <summary>
    /// Adds the parse result.
    /// </summary>
    /// <param name="aliasExpression">The alias expression.</param>
    /// <param name="parser">The parser.</param>
    /// <param name="schemaManager">The schema manager.</param>
    /// <exception cref="ExpressionParserException">
    /// 	<para>IncorrectAliasDefinition</para>
    /// 	<para><br/> 
    /// 	<b>or</b>
    /// 	<br/>
    /// 	IncorrectAliasDefinitionClassNotExists</para>
    /// 	<para><br/> 
    /// 	<b>or</b>
    /// 	<br/>
    /// 	IncorrectAliasDefinitionNotUnique</para>
    /// </exception>
    /// <remarks>
    /// 	<para><font class="DefaultStyle">Use this </font>
    /// 	</para>
    /// </remarks>
    public void AddParseResult(string aliasExpression, ColumnExpressionParser parser, SchemaManager schemaManager)
    {
      ExpressionTable expressionTable;
      AttributeExpression parsedExpression;

      expressionTable = parser.Parse(aliasExpression);
      foreach (BaseExpression expr in expressionTable)
      {
        parsedExpression = expr as AttributeExpression;
        // Each alias must be a plain attribute expression with no child and a non-empty column
        // name, which acts as the alias.
        if ((parsedExpression == null) || (parsedExpression.ChildExpression != null) ||
          ( parsedExpression.DataSetColumnName == null) || (parsedExpression.DataSetColumnName.Length == 0))
        {
          throw ExpressionParserException.BuildException("IncorrectAliasDefinition");
        }

        IDataDefinition objectClass = schemaManager.GetClass(parsedExpression.AttributeName);
        if (objectClass == null)
        {
          throw ExpressionParserException.BuildException("IncorrectAliasDefinitionClassNotExists",
            parsedExpression.AttributeName);
        }

        // Reusing an alias in the same table is rejected instead of overwritten.
        if (this.Contains(parsedExpression.DataSetColumnName))
        {
          throw ExpressionParserException.BuildException("IncorrectAliasDefinitionNotUnique", parsedExpression.DataSetColumnName);
        }
        this.Add(parsedExpression.DataSetColumnName, objectClass);
      }
    }

    /// <summary>
    /// Add Operation for dictionary class
    /// </summary>
    /// <param name="key">key of container</param>
    /// <param name="value">value of container</param>
    public virtual void Add(string key, IDataDefinition value)
    {
      _innerList.Add(key, value);
    }

    /// <summary>
    /// Indicates whether an element with same identifier is already in dictionary
    /// </summary>
    /// <param name="key">identifier of container element</param>
    /// <returns>True if there exists an element with same given identifier</returns>
    public virtual bool Contains(string key)
    {
      return _innerList.ContainsKey(key);
    }

    /// <summary>
    /// Removes an element with the given identifier</summary>
    /// <param name="key">identifier of container element</param>
    public virtual void Remove(string key)
    {
      _innerList.Remove(key);
    }

    /// <summary>
    /// Count of list elements
    /// </summary>
    public int Count
    {
      get { return _innerList.Count; }
    }

    public Dictionary<string,IDataDefinition>.KeyCollection Keys
    {
      get 
      {
        return _innerList.Keys;
      }
    }
    
  }
    #endregion

    /// <summary>
    /// Operator expression which represents a subquery inside an expression
    /// </summary>
    public class SubQueryFunctionOperatorExpression : FunctionOperatorExpression
    {
        private bool _useTopClause;

        private bool _isUsedInExists;

        #region Public - Constructor

        /// <summary>
        /// Constructor of subquery operator expression
        /// </summary>
        public SubQueryFunctionOperatorExpression()
            : base(BracketFunctionType.SubQuery)
        {
            SubQueryAliasTable = new SubQueryAliasTable();

            // by default we will only load the TOP of the subquery
            this._useTopClause = true;
            this._isUsedInExists = false;
        }

        #endregion
        #region Public - Properties

        /// <summary>
        /// Indicator whether the operator has childs (for example UnaryOperatorExpression has no childs but BinaryOperatorExpression has)
        /// </summary>
        public override bool HasChilds
        {
            get
            {
                return (true);
            }
        }

        /// <summary>
        /// Operator type of the subquery operator expression
        /// </summary>
        public override OperatorType OperatorType
        {
            get
            {
                return OperatorType.SubQueryFunktion;
            }
        }

        /// <summary>
        /// Indicates whether to use TOP Clause in subquery
        /// </summary>
        public bool UseTopClause
        {
            get
            {
                return _useTopClause;
            }
        }

        /// <summary>
        /// Indicates whether to use TOP Clause in subquery
        /// </summary>
        internal bool InternalUseTopClause
        {
            set
            {
                this._useTopClause = value;
            }
        }
        /// <summary>
        /// Indicates whether subquery is used within an exists clause.
        /// </summary>
        public bool IsUsedInExists
        {
            get
            {
                return _isUsedInExists;
            }
        }

        /// <summary>
        /// Indicates whether subquery is used within an exists clause.
        /// </summary>
        internal bool InternalIsUsedInExists
        {
            set
            {
                this._isUsedInExists = value;
            }
        }
        #endregion
        #region internal - Properties

        /// <summary>
        /// Base parameter of the alias base
        /// </summary>
        internal AttributeExpression AliasBaseParameter
        {
            get
            {
                // Throws when the first parameter is missing or is not an alias.
                if ((Parameter[0] == null) || !Parameter[0].IsAliasExpression)
                {
                    throw ExpressionParserException.BuildException("SubQueryOpFirstParaAlias");
                }
                return (Parameter[0] as AttributeExpression);
            }

        }
        /// <summary>
        /// Parameter class of the alias base
        /// </summary>
        internal string AliasBaseClassName
        {
            get
            {
                return (AliasBaseParameter.AttributeName);
            }
        }
        /// <summary>
        /// Returns the alias base name for this parameter
        /// </summary>
        internal override string AliasBaseName
        {
            get
            {
                return (AliasBaseParameter.DataSetColumnName);
            }
        }
        #endregion
        #region public - Functions

        /// <summary>
        /// return a copy of the subquery
        /// </summary>
        /// <param name="parseString">parse string</param>
        /// <param name="position">to construct the copy</param>
        /// <returns>a new subquery expression</returns>
        public override BaseExpression ConstructCopy(string parseString, ref int position)
        {
            return (new SubQueryFunctionOperatorExpression());
        }
        #endregion
        #region public, internal - Properties

        /// <summary>
        /// Type of this bracket function
        /// </summary>
        public override BracketFunctionType BracketFunctionType
        {

            get { return BracketFunctionType.SubQuery; }

        }

        /// <summary>
        /// Indicates whether this operator has subquery parameter
        /// </summary>
        internal override bool IsSubQueryExpression
        {
            get
            {
                return (true);
            }
            // The getter always returns true, so a value set here does not change what this
            // property reports.
            set
            {
                base.IsSubQueryExpression = value;
            }
        }

        #region internal - Properties
        /// <summary>
        /// Abfrage: Sind Ergebnisse auf einander verlinkt 
        /// </summary>
        internal override HasUniqueResults HasUniqueResults
        {
            get
            {
                return HasUniqueResults.Unique;
            }
        }


        #endregion
        #region internal - Functions

        internal override bool HasSameMeaning(BaseExpression compareExpression)
        {
            bool hasSameBasicMeaning;
            SubQueryFunctionOperatorExpression compareSubQueryExpression;

            hasSameBasicMeaning = base.HasSameMeaning(compareExpression);
            if (hasSameBasicMeaning)
            {
                // The base check already confirmed a FunctionOperatorExpression but not this type;
                // a plain function compared here would throw.
                compareSubQueryExpression = compareExpression as SubQueryFunctionOperatorExpression;
                if ((this._useTopClause != compareSubQueryExpression._useTopClause) ||
                  (string.Compare(AliasBaseClassName, compareSubQueryExpression.AliasBaseClassName, true) != 0) ||
                  (this._isUsedInExists != compareSubQueryExpression._isUsedInExists))
                {
                    hasSameBasicMeaning = false;
                }
            }
            return (hasSameBasicMeaning);
        }
        #endregion
        #endregion
    }
}
