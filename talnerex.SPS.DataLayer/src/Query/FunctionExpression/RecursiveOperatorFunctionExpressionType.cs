/*
 * Implements the RECURSIVE table-alias function, which the parser leaves unchanged and which is
 * later replaced by a generated ID attribute expression joined over a parent/child tree structure.
 * Once FromClass, ToClass and RelationAttribute are set, InsteadOfExpression builds that
 * replacement on first read and caches it. It walks toward the parent for a non-virtual relation
 * attribute and toward the child for a virtual one. Visiting the function also visits the
 * replacement with the base visitor.
 */
namespace talnerex.SPS.DataLayer.Query.FunctionExpression
{
	public class RecursiveOperatorFunctionExpressionType : TableAliasFunctionExpressionType
	{

		#region private member
		/// <summary>
		/// Cached replacement expression; null until InsteadOfExpression is first read with both
		/// classes set, and cleared again by Reset.
		/// </summary>
		private BaseExpressionWithChilds _insteadOfExpression;
		/// <summary>
		/// Relation that drives the recursion; it must be set before InsteadOfExpression or
		/// ObjectTreeStructure is read, because both dereference it directly.
		/// </summary>
		private talnerex.SPS.DataLayer.Schema.Internal.IAttribute _relationAttribute;
		#endregion

		internal RecursiveOperatorFunctionExpressionType(BaseExpression containingFunctionExpression): base(containingFunctionExpression)
		{
			_insteadOfExpression = null;
		}

		internal override void Reset(BaseExpression containingFunctionExpression)
		{
			_insteadOfExpression = null;
			_relationAttribute = null;
			base.Reset (containingFunctionExpression);
		}
		#region Properties

		internal talnerex.SPS.DataLayer.Schema.Internal.IAttribute RelationAttribute
		{
			get
			{
				return _relationAttribute;
			}
			set
			{
				_relationAttribute = value;
			}
		}

		internal talnerex.SPS.DataLayer.Schema.Internal.IObjectTreeStructure ObjectTreeStructure
		{
			get
			{
				// For a virtual relation attribute the tree structure is read from its opposite
				// side; otherwise it is read from the attribute itself.
				if (_relationAttribute.IsVirtual)
				{
					return _relationAttribute.RelationAttributeOtherSide.UsedInObjectTreeStructure;
				}
				else
					return _relationAttribute.UsedInObjectTreeStructure;
			}
		}


		internal override string FunctionName
		{
			get
			{
				return "RECURSIVE";
			}
		}
		#endregion

		/// <summary>
		/// Nothing is consumed after the function call: the position is returned as passed and the
		/// expression is returned unchanged.
		/// </summary>
		internal override BaseExpression PostParse(string parseString, TableAliasOperatorExpression expression, int parsePosition, out int outParsePosition)
		{
			outParsePosition = parsePosition;
			return expression;
		}

		internal override FunctionExpressionType Clone(BaseExpression containingFunctionExpression)
		{
			// MemberwiseClone copies references, so the cached replacement and the child
			// expression are cloned explicitly; the relation attribute and the from and to classes
			// stay shared with the original.
			RecursiveOperatorFunctionExpressionType result = MemberwiseClone() as RecursiveOperatorFunctionExpressionType;
			if (_insteadOfExpression != null)
				result._insteadOfExpression = _insteadOfExpression.Clone(0) as AttributeExpression;
			if (ChildExpression != null)
				result.ChildExpression = this.ChildExpression.Clone (0);
			result.ContainingFunctionExpression = containingFunctionExpression;
			return result;
		}

		internal override BracketFunctionType BracketFunctionType
		{
			get
			{
				return BracketFunctionType.Recursive;
			}
		}

		internal override BaseExpression InsteadOfExpression
		{
			get
			{
				// Without both classes no replacement is built and null is returned; the cache
				// stays empty, so a later read can still build it.
				if (FromClass == null || ToClass == null)
					return null;
				
				if (_insteadOfExpression == null)
				{
					if (_relationAttribute.IsVirtual == false)
					{
						_insteadOfExpression = GetParentExpression();
					}
					else
						_insteadOfExpression = GetChildExpression();
					
					SetContextOfInsteadOfExpression();
					// The replacement takes the function's place in the tree by adopting the
					// containing expression's parent.
					_insteadOfExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
				}
				
				return _insteadOfExpression;
			}
		}
		
		
		/// <summary>
		/// Builds an ID attribute on the relation's other-side class, flagged to join the structure
		/// as a child, and carrying this function's child expression and join settings.
		/// </summary>
		private BaseExpressionWithChilds GetChildExpression()
		{
			AttributeExpression ctmp = new AttributeExpression ("ID");
			ctmp.ChildExpression = this.ChildExpression;
			ctmp.Attribute = _relationAttribute.RelationOtherSide.AttributeTable ["ID"];
			ctmp.BaseObjectClassInternal = _relationAttribute.RelationOtherSide;
			ctmp.ObjectIDRelatedAttribute = _relationAttribute.RelationOtherSide.AttributeTable ["ID"];
			ctmp.AddStructureChild = true;
			ctmp.StructureTableName = this.ObjectTreeStructure.ParentChildDataDefinition.MainTableName;
			ctmp.StructureTableSchemaName = this.ObjectTreeStructure.ParentChildDataDefinition.MainTableDatabaseSchema;
			ctmp.JoinType = this.JoinType;
			ctmp.JoinName = this.JoinName;
			BaseExpressionWithChilds c = ctmp;
			
			// Wenn wir uns keinen Parent haben, brauchen wir eine Parent für den Tree
			if (ContainingFunctionExpression.ParentExpression == null)
			{
				// With no parent to attach to, the ID attribute is wrapped in a T operator on the
				// other-side class, which becomes the root of the returned tree.
				TableAliasOperatorExpression operatorExpression = new TableAliasOperatorExpression (BracketFunctionType.TOperator);
				operatorExpression.Parameter.Add (new AttributeExpression (_relationAttribute.RelationOtherSide.Name));
				operatorExpression.ParentExpression = ContainingFunctionExpression.ParentExpression;
				operatorExpression.JoinType = this.JoinType;
				operatorExpression.JoinName = this.JoinName;
				operatorExpression.ChildExpression = c;
				c = operatorExpression;
			}
			else
				c.ParentExpression = ContainingFunctionExpression.ParentExpression;
			VisitorAddSchemaInfo collection = new VisitorAddSchemaInfo(_relationAttribute.RelationOtherSide);
			c = collection.AddSchemaInfo(c) as BaseExpressionWithChilds;
			
			return c;
		}

		/// <summary>
		/// Builds an ID attribute on the class owning the relation, flagged to join the structure
		/// as a parent, and related through the other side's virtual-relation ID.
		/// </summary>
		private AttributeExpression GetParentExpression()
		{
			AttributeExpression atmp = new AttributeExpression ("ID");
			atmp.ParentExpression = ContainingFunctionExpression.ParentExpression;
			atmp.Attribute = _relationAttribute.BelongsToSchemaObjectClass.AttributeTable ["ID"];
			atmp.BaseObjectClassInternal = _relationAttribute.BelongsToSchemaObjectClass;
			atmp.ObjectIDRelatedAttribute = _relationAttribute.RelationAttributeOtherSide.IDForVirtualRelation;
			atmp.AddStructureParent = true;
			atmp.StructureTableName = this.ObjectTreeStructure.ParentChildDataDefinition.MainTableName;
			atmp.StructureTableSchemaName = this.ObjectTreeStructure.ParentChildDataDefinition.MainTableDatabaseSchema;
			atmp.JoinType = this.JoinType;
			atmp.JoinName = this.JoinName;
			
			// Wenn Self-Join Structure, dann ist diese Beziehung direkt an der ID anzuhängen.
			if (this.ObjectTreeStructure.IsSelfJoin)
				atmp.ChildExpression = this.ChildExpression;
			else
			{
				// For a structure that is not a self-join, a T operator on the relation's
				// other-side class sits between the ID attribute and this function's child
				// expression.
				TableAliasOperatorExpression imp = new TableAliasOperatorExpression (BracketFunctionType.TOperator);
				imp.Parameter.Add (new AttributeExpression (_relationAttribute.RelationOtherSide.Name));
				imp.ChildExpression = this.ChildExpression;
				imp.JoinName = this.JoinName;
				imp.JoinType = this.JoinType;
				atmp.ChildExpression = imp;
			}
				
			
			VisitorAddSchemaInfo collection = new VisitorAddSchemaInfo(_relationAttribute.BelongsToSchemaObjectClass);
			atmp = collection.AddSchemaInfo(atmp) as AttributeExpression;
			
			return atmp;
		}
		
		public override void AcceptVisitor(VisitorFunctionExpressionType visitor)
		{
			visitor.Visit(this);
			
			if (InsteadOfExpression != null && visitor.BaseVisitor != null)
				InsteadOfExpression.AcceptVisitor(visitor.BaseVisitor);
		}
	}
}
