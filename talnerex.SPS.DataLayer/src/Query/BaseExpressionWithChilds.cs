using System;

using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Expression with a single child chain, such as a relation path leading to an attribute, plus
    /// join settings.
    /// </summary>
    public abstract class BaseExpressionWithChilds : BaseExpression
    {
        #region Properties

        public abstract ObjectAttribute ObjectAttribute { get; internal set; }

        public override bool HasChilds
        {
            get
            {
                return ChildExpression != null;
            }
        }

        

        public bool UseArchiveSchema { get; set; }
        
        internal bool UseArchive { get; set; }
        
        internal BaseExpression BasedOnExpression { get; set; }


        #endregion

        #region Overridings

        internal override IDataDefinition BaseObjectClass => _baseObjectClass;

        internal IDataDefinition BaseObjectClassInternal
        {
            set => _baseObjectClass = value;
        }


        /// <summary>
        /// Gets the last attribute expression in the chain. For example the chain:
        /// ObjectRelation1.ObjectRelation2.ObjectRelation3.ObjectProperty1  
        /// will contain ObjectPropery1 in the ChildExpression.
        /// This property will return then ObjectProperty1.
        /// </summary>
        /// <returns>The last attribute expression.</returns>
        public AttributeExpression AttributeExpressionChainEnd
        {
            get
            {
                // Follows ChildExpression while it is a BaseExpressionWithChilds. The end is
                // returned only when it is an AttributeExpression with no child; a chain ending in
                // some other expression gives null.
                var expr = this;
                while ((expr.ChildExpression != null) && (expr.ChildExpression is BaseExpressionWithChilds))
                {
                    expr = expr.ChildExpression as BaseExpressionWithChilds;
                }

                if (expr == null) return null;
                if (expr.ChildExpression == null && (expr is AttributeExpression))
                    return expr as AttributeExpression;
                return null;
            }
        }

        public IAttribute Attribute
        {
            get => ObjectAttribute;
            internal set => ObjectAttribute = value as ObjectAttribute;
        }

        #endregion

        #region Private functions

        // This function creates a shallow copy of the instance exluding the child instances
        internal BaseExpressionWithChilds ShallowCloneWithoutChilds()
        {
            // The copy shares every field with the source except Parameter, which gets a fresh
            // list holding a single null entry at position 0 so the child slot exists but is
            // empty.
            var expr = (BaseExpressionWithChilds) MemberwiseClone();
            expr.Parameter = new ParameterList(expr);

            expr.Parameter.Insert(0, null);
            return expr;
        }


        /// <summary>
        /// copies the parent structure for an expression including the aliases so
        /// you can use it to filter on the same table with other conditions
        /// 
        /// </summary>
        /// <param name="parent">parent object</param>
        /// <returns>returns a BaseExpressionWithChilds object with the attribute structure of the parent</returns>
        
        private BaseExpressionWithChilds ParentAttributeExpression(BaseExpressionWithChilds parent)
        {
            // Rebuilds the path from the root down to parent by cloning each ancestor and chaining
            // them, without the original children. The resulting root is detached, then given this
            // node's alias entries so joins resolve to the same aliases.
            BaseExpressionWithChilds attributeCode = null;
            while (parent != null)
            {
                // Clone copies each level with its arguments; the child is then replaced by the
                // chain built so far, so only the ancestor path remains.
                var exprCopy = (BaseExpressionWithChilds) parent.Clone();
                exprCopy.ChildExpression = attributeCode;
                exprCopy.ParentExpression = null;
                attributeCode = exprCopy;
                parent = parent.ParentAttribute;
            }
            if (attributeCode != null)
            {
                // An inherited table is found through the parent link, which is cleared at 719, so
                // a null here means the top copy has no table of its own.
                if (attributeCode.SubQueryAliasTable == null) attributeCode.SubQueryAliasTable = new SubQueryAliasTable();
                attributeCode.SubQueryAliasTable.Add(SubQueryAliasTable);
            }

            return attributeCode;
        }
        #endregion

        #region Internal Stuff

        /// <summary>
        /// Path to this node's parent attribute, to add conditions at the same level.
        /// </summary>
        internal BaseExpressionWithChilds ParentExpressionForSameLvl =>
            ParentAttributeExpression(ParentAttribute);

        /// <summary>
        /// Path including this node, to add conditions one level below it.
        /// </summary>
        internal BaseExpressionWithChilds ParentExpressionNextLvl =>
            ParentAttributeExpression(this);

        #endregion Internal Stuff

        #region Constructor

        protected BaseExpressionWithChilds()
        {
        }

        private IDataDefinition _baseObjectClass;

        #endregion

        #region Public Members (ReadOnly)

        // The child expression. Can be any expression or null.
        public abstract BaseExpression ChildExpression { get; set; }

        public abstract JoinType JoinType { get; set; }

        public abstract string JoinName { get; set; }

        internal abstract bool IsNMAttribute { get; set; }
        #endregion
        
        #region Public Members (Read/Write)
        #endregion
    }
}
