/*
 * Models the RECURSIVE table-alias function, which follows a tree structure through
 * RelationAttribute. The first read of InsteadOfExpression after FromClass, ToClass and the
 * relation are set builds an "ID" AttributeExpression and caches it. That expression is flagged to
 * join the structure table of the relation's ObjectTreeStructure: toward parents for a non-virtual
 * relation attribute, toward children for a virtual one. Reset and Clone keep the cached
 * substitute tied to the right containing expression. AcceptVisitor walks the substitute with
 * BaseVisitor after visiting this type.
 */
using talnerex.SPS.DataLayer.Query.Enums;
using talnerex.SPS.DataLayer.Schema.Internal;

// ReSharper disable once CheckNamespace

namespace talnerex.SPS.DataLayer.Query
{
	public class RecursiveOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{
		internal RecursiveOperatorFunctionExpressionType(BaseExpression containingFunctionExpression)
			: base(containingFunctionExpression)
		{
            _insteadOfExpression = null;
		}

        /// <summary>
        /// Clears the cached substitute and the relation so the instance can serve a new containing
        /// expression; the next InsteadOfExpression read rebuilds the substitute.
        /// </summary>
        internal override void Reset(BaseExpression containingFunctionExpression)
        {
            _insteadOfExpression = null;
            _relationAttribute = null;
            base.Reset(containingFunctionExpression);
        }

		

		#region InsteadOfExpression

		private BaseExpressionWithChilds _insteadOfExpression;

        /// <summary>
        /// Must be assigned before InsteadOfExpression is read with both classes set, because the
        /// getter and ObjectTreeStructure dereference it without a null check.
        /// </summary>
        private ObjectAttribute _relationAttribute;

	    internal ObjectAttribute RelationAttribute
	    {
	        get { return _relationAttribute; }
	        set { _relationAttribute = value; }
	    }

		/// <summary>
		/// The structure always comes from the non-virtual side: a virtual attribute defers to the
		/// attribute on its other side.
		/// </summary>
		private ObjectTreeStructure ObjectTreeStructure
		{
			get
			{
				if (_relationAttribute.IsVirtual)
				{
					return _relationAttribute.RelationAttributeOtherSide.UsedInObjectTreeStructure;
				}
				else
				{
					return _relationAttribute.UsedInObjectTreeStructure;
				}
			}
		}

		internal override string FunctionName => "RECURSIVE";

	    internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression,
	        int parsePosition, out int outParsePosition)
	    {
	        outParsePosition = parsePosition;
	        return expression;
	    }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the cached substitute and the child
        /// expression are cloned separately, and the copy is attached to the new containing
        /// expression.
        /// </summary>
        internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
        {
            RecursiveOperatorFunctionExpressionType functionExpressionType = MemberwiseClone() as RecursiveOperatorFunctionExpressionType;
            if (_insteadOfExpression != null)
                functionExpressionType._insteadOfExpression = _insteadOfExpression.Clone() as AttributeExpression;
            if (ChildExpression != null)
                functionExpressionType.ChildExpression = ChildExpression.Clone();
            functionExpressionType.ContainingFunctionExpression = containingFunctionExpression;
            return functionExpressionType;
        }

		internal override BracketFunctionType BracketFunctionType => BracketFunctionType.Recursive;

		internal override BaseExpression InsteadOfExpression
		{
			get
			{
				if (FromClass == null || ToClass == null)
					return null;

				if (_insteadOfExpression == null)
				{
					// A non-virtual relation attribute builds the parent-direction expression; a
					// virtual one builds the child-direction expression.
					if (!_relationAttribute.IsVirtual)
					{
						_insteadOfExpression = GetParentExpression();
					}
					else
					{
						_insteadOfExpression = GetChildExpression();
					}
                    SetContextOfInsteadOfExpression();
				    _insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
				}
				return _insteadOfExpression;
			}
		}

		private BaseExpressionWithChilds GetChildExpression()
		{

			// Child direction: the ID of the relation's other-side class is flagged
			// AddStructureChild, using the parent-child class's first table name and schema, and
			// the function's child expression hangs below it.
			AttributeExpression srcExpression = new AttributeExpression("ID");
			srcExpression.ChildExpression = ChildExpression;

            srcExpression.ObjectAttribute = _relationAttribute.RelationOtherSide.AttributeTable["ID"];
            srcExpression.BaseObjectClassInternal = _relationAttribute.RelationOtherSide;
            srcExpression.ObjectIDRelatedAttribute = _relationAttribute.RelationOtherSide.AttributeTable["ID"];
            srcExpression.AddStructureChild = true;
			srcExpression.StructureTableName = ObjectTreeStructure.ParentChildClass.FirstTable.Name;
			srcExpression.StructureTableSchemaName = ObjectTreeStructure.ParentChildClass.FirstTable.StoredIn.DatabaseSchema;

			srcExpression.JoinType = this.JoinType;
		    srcExpression.JoinName = JoinName;
			BaseExpressionWithChilds expr = srcExpression;

			// A function call without a parent sits at the root, so the ID attribute is wrapped in
			// a T-operator table alias that names the other-side class. Otherwise the attribute
			// itself takes the function's parent.
			if (this.ContainingFunctionExpression.ParentExpression == null)
			{
				TableAliasOperatorExpression tableAlias =
					new TableAliasOperatorExpression(BracketFunctionType.TOperator);
				tableAlias.Parameter.Add(new AttributeExpression(_relationAttribute.RelationOtherSide.Name));

                tableAlias.ParentExpression = this.ContainingFunctionExpression.ParentExpression;
				tableAlias.JoinType = this.JoinType;
				tableAlias.JoinName = JoinName;

				tableAlias.ChildExpression = expr;
				expr = tableAlias;
			}
			else
			{
				expr.ParentExpression = this.ContainingFunctionExpression.ParentExpression;
			}

			expr.AddSchemaInfo(_relationAttribute.RelationOtherSide, null);
			return expr;
		}

		private AttributeExpression GetParentExpression()
		{
			// Parent direction: the ID of the class that owns the relation, linked through the
			// other side's IDForVirtualRelation and flagged AddStructureParent.
			AttributeExpression srcExpression = new AttributeExpression("ID");

            srcExpression.ParentExpression = this.ContainingFunctionExpression.ParentExpression;
            srcExpression.ObjectAttribute = _relationAttribute.BelongsToSchemaObjectClass.AttributeTable["ID"];
            srcExpression.BaseObjectClassInternal = _relationAttribute.BelongsToSchemaObjectClass;
            srcExpression.ObjectIDRelatedAttribute = _relationAttribute.RelationAttributeOtherSide.IDForVirtualRelation;
            srcExpression.AddStructureParent = true;
			srcExpression.StructureTableName = ObjectTreeStructure.ParentChildClass.FirstTable.Name;
			srcExpression.StructureTableSchemaName = ObjectTreeStructure.ParentChildClass.FirstTable.StoredIn.DatabaseSchema;

			srcExpression.JoinType = this.JoinType;
		    srcExpression.JoinName = JoinName;

			// If the tree structure is not a self join, a T-operator table alias naming the
			// other-side class is placed between the ID attribute and the function's child. For a
			// self join, the child attaches directly.
			if (!ObjectTreeStructure.IsSelfJoin)
			{
				TableAliasOperatorExpression tableAlias =
					new TableAliasOperatorExpression(BracketFunctionType.TOperator);
				tableAlias.Parameter.Add(new AttributeExpression(_relationAttribute.RelationOtherSide.Name));
				tableAlias.ChildExpression = ChildExpression;
			    tableAlias.JoinName = JoinName;
				tableAlias.JoinType = this.JoinType;

				srcExpression.ChildExpression = tableAlias;
			}
			else
			{
				srcExpression.ChildExpression = ChildExpression;
			}

			srcExpression.AddSchemaInfo(_relationAttribute.BelongsToSchemaObjectClass, null);
		    return srcExpression;
		}


        
        
        public override void AcceptVisitor(FunctionExpressionTypeVisitor visitor)
        {
            visitor.Visit(this);
            if (InsteadOfExpression != null && visitor.BaseVisitor != null)
                InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
        }

        #endregion
    }
}
