/*
 * Holds the metadata of one object tree: an object type, a parent-pointing attribute that
 * implements a relation, a path class, an optional parent-child class, and two expression strings
 * for roots and lost-and-found objects. GetNewStructure checks a relation and builds a new
 * instance, while the Id setters resolve stored GUIDs through the SchemaManager and throw read
 * exceptions on empty, unknown or wrongly typed ids; SaveSelf writes the references back as
 * columns. The expression members build join chains starting from the parent attribute, choosing a
 * self-join form or a form that crosses to the other class through a table alias, then run them
 * through VisitorAddSchemaInfo. Setting ParentObjectAttribute links the attribute back to this
 * structure, and DeleteSelf removes that link, so nearly every member needs the parent attribute
 * set first.
 */
using System;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// One of the basic schema structures that describes the tree meta data.
    /// </summary>
    public class ObjectTreeStructure : BasicSchemaClass, IObjectTreeStructure
    {
        #region internal static fields

        /// <summary>
        /// ObjectTreeStructure class ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid ObjectTreeStructureClassId = new Guid("{DD0BC46D-D25A-4bb5-B94B-D4D89511512C}");
        /// <summary>
        /// Hierarchy editor class ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid StructureHelperClassId = new Guid("{3911562B-F33F-4bdc-AD03-73E52F5CE600}");

        /// <summary>
        /// Structure-Number attribute ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid NumberAttributeId = new Guid("{214E5A4E-7AA1-4bf0-AFD7-9B43C57F916C}");

        /// <summary>
        /// Basic Schema - Name attribute ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid NameAttributeId = new Guid("{00C7901A-2AE1-4371-88BA-494627603CE8}");
        /// <summary>
        /// Basic Schema - LostAndFoundAsql attribute ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid LostAndFoundAsqlAttributeId = new Guid("{9A412D69-923F-497a-BAA3-D0F822B2B23E}");

        /// <summary>
        /// Basic Schema - RootObjectCondition attribute ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid RootAsqlAttributeId = new Guid("{B6324427-16D7-4415-8B86-5ECEC0893393}");

        /// <summary>
        /// Structure-ForObjectType relation ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid ForObjectTypeRelationId = new Guid("{7DCB0AE5-92E2-4830-AA2C-CA195C6D5FB8}");
        /// <summary>
        /// Structure-ParentObjectAttribute relation ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid ParentObjectAttributeRelationId = new Guid("{2ADFF075-7046-46b7-A7B8-334B923DBA73}");
        /// <summary>
        /// Structure-PathClass relation ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid PathClassRelationId = new Guid("{F3910F98-0D83-4e6d-8B96-CEE6C1ABCD1E}");
        /// <summary>
        /// Structure-ParentChildClass relation ID <see cref="Guid"/>
        /// </summary>
        internal static readonly Guid ParentChildClassRelationId = new Guid("{645FF117-8609-41ae-952F-EC7C76138FB9}");
        #endregion

        #region constants

        /// <summary>
        /// Table name of object tree structure table <see cref="string"/>
        /// </summary>
        internal const string ClassName = "BasicSchemaObjectTreeStructure";
        /// <summary>
        /// Table name of object tree structure Helper table <see cref="string"/>
        /// </summary>
        internal const string StructureHelperClassName = "BasicSchemaStructure-Helper";


        /// <summary>
        /// Column names of the structure's own row; SaveSelf writes the ForObjectType through
        /// LostAndFoundAsql columns by these names, NumberColumn aside.
        /// </summary>
        internal const string NumberColumn = "Number";
        internal const string ForObjectTypeColumn = "ForObjectType";
        internal const string ParentObjectAttributeColumn = "ParentObjectAttribute";
        internal const string PathClassColumn = "PathClass";
        internal const string ParentChildClassColumn = "ParentChildClass";
        internal const string RootAsqlColumn = "RootAsql";
        internal const string LostAndFoundAsqlColumn = "LostAndFoundAsql";

        internal const string UsedInObjectTreeStructureColumn = "UsedInObjectTreeStructure";
        internal const string UsedAsParentObjectAttributeColumn = "UsedAsParentObjectAttribute";
        internal const string UsedAsPathClassColumn = "UsedAsPathClass";
        internal const string UsedAsParentChildClassColumn = "UsedAsParentChildClass";


        internal const string ForObjectTypeRelationName = "SchemaRelation-BasicSchemaObjectTreeStructure-ForObjectType";
        internal const string ParentObjectAttributeRelationName = "SchemaRelation-BasicSchemaObjectTreeStructure-ParentObjectAttribute";
        internal const string PathClassRelationName = "SchemaRelation-BasicSchemaObjectTreeStructure-PathClass";
        internal const string ParentChildClassRelationName = "SchemaRelation-BasicSchemaObjectTreeStructure-ParentChildClass";
        #endregion

        #region private fields

        /// <summary>
        /// References resolved from stored ids or set directly; SaveSelf reads the ID of the first
        /// three without a null check, while _parentChildClass may stay null and is then skipped.
        /// </summary>
        private ObjectType _forObjectType = null;
        private ObjectAttribute _parentObjectAttribute = null;
        private ObjectClass _pathClass = null;
        private ObjectClass _parentChildClass = null;

        /// <summary>
        /// Expression strings kept exactly as given, with no parsing or checks here, and passed to
        /// the writer unchanged, null included.
        /// </summary>
        private String _rootAsql;
        private String _lostAndFoundAsql;

        #endregion

        /// <summary>
        /// Returns the table name constant, so every instance reports the same class name
        /// regardless of its id.
        /// </summary>
        public override string InstanceClassName
        {
            get { return ObjectTreeStructure.ClassName; }
        }

        #region internal methods


        /// <summary>
        /// Leaves every reference null; the Id setters or internal setters must fill them before
        /// SaveSelf or any expression member runs, since those dereference the fields directly.
        /// </summary>
        internal ObjectTreeStructure(SchemaManager schemaManager) : base(schemaManager)
        {

        }

        /// <summary>
        /// GetNewStructure calls this with a freshly made sequential GUID and a name built from the
        /// type, class and attribute names.
        /// </summary>
        internal ObjectTreeStructure(Guid id, string name, SchemaManager schemaManager)
            : base(id, name, schemaManager)
        {

        }

        /// <summary>
        /// Creates a new Structure Schema Class
        /// </summary>
        /// <param name="typeID">ID of the parent object type</param>
        /// <param name="objectRelation">Relation which should be used for storing the structure</param>
        /// <param name="rootExpression">SQL-Expression for getting all classes with no parent - @ParentIdTag may be used to identify th id value inside the SQL-Expression</param>
        /// <param name="lostAndFoundExpression">SQL-Expression for getting the object for the lost and found view - @ParentIdTag may be used to identify th id value inside the SQL-Expression</param>      
        /// <returns>New BasicSchemaClass</returns>
        internal static ObjectTreeStructure GetNewStructure(Guid typeID, ObjectRelation objectRelation,
            string rootExpression, string lostAndFoundExpression)
        {
            // The schema manager comes from the relation, so a null objectRelation fails here with
            // a NullReferenceException before any rule is checked.
            SchemaManager schemaManager = objectRelation.SchemaManager;
            // Only a zero-or-one-to-many relation is accepted, which lets each child point to at
            // most one parent, as a tree needs.
            if (objectRelation.RelationClass != ObjectRelationType.ZeroOrOneToMany)
            {
                throw new SPSSchemaBuilderException(typeof(ObjectTreeStructure), "RelationTypeIllegal");
            }

            // The type must already be registered; the later indexer lookup relies on this check.
            if (!schemaManager.ObjectTypes.Contains(typeID))
            {
                throw new SPSSchemaBuilderException(typeof(ObjectTreeStructure), "TypeWithIdNotExists",typeID);
            }

            // The left attribute's class is taken as the parent side and the right attribute's
            // class as the structure side of the relation.
            ObjectClass parentClass = objectRelation.LeftAttribute.BelongsToSchemaObjectClass;
            ObjectClass structureClass = objectRelation.RightAttribute.BelongsToSchemaObjectClass;

            // Both classes must appear in the type's UsedInTypeTable, otherwise the relation spans
            // classes outside this type.
            if (!parentClass.UsedInTypeTable.Contains(typeID) ||
                !structureClass.UsedInTypeTable.Contains(typeID))
            {
                throw new SPSSchemaBuilderException(typeof(ObjectTreeStructure), "ClassInSameType");
            }

            ObjectType type = schemaManager.ObjectTypes[typeID];

            // Both classes must also be single mandatory classes of the type, so every object of
            // the type carries exactly one row of each.
            if (!type.RelatedClassesSingleMandatory.Contains(parentClass.ID) ||
                !type.RelatedClassesSingleMandatory.Contains(structureClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(ObjectTreeStructure), "ClassSingleMandatoryInType");
            }

            // The stored attribute is the non-virtual side: the left one unless it is virtual,
            // then the right one; the ParentObjectAttribute setter still throws if the chosen side
            // is virtual or has no implemented relation.
            ObjectAttribute attribute = objectRelation.LeftAttribute;

            if (attribute.IsVirtual)
            {
                attribute = objectRelation.RightAttribute;
            }

            // Name is type, owning class and attribute joined by hyphens, for example type
            // "Project", class "Task", attribute "Parent" gives "Project-Task-Parent".
            string name = type.Name + "-" + attribute.BelongsToSchemaObjectClass.Name + "-" + attribute.Name;


            // Assigning ParentObjectAttribute below also sets the attribute's
            // UsedInObjectTreeStructure to this new structure at once; PathClass is not set here
            // and must be assigned before SaveSelf, which reads its ID.
            ObjectTreeStructure structure = new ObjectTreeStructure(SequentialGuid.NewSqlGuid(), name, schemaManager);
            structure.ForObjectType = type;
            structure.ParentObjectAttribute = attribute;
            structure.RootAsql = rootExpression;
            structure.LostAndFoundAsql = lostAndFoundExpression;

            return structure;
        }


        /// <summary>
        /// Writes referenced objects by their IDs; the parent-child class column is written only
        /// when the target row has that column and a class is set, so tables without it and
        /// structures without one both pass.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            writer.Write(ForObjectTypeColumn, _forObjectType.ID);
            writer.Write(ParentObjectAttributeColumn, _parentObjectAttribute.ID);
            writer.Write(PathClassColumn, _pathClass.ID);
            if (writer.HasColumn(ParentChildClassColumn) && _parentChildClass != null)
            {
                writer.Write(ParentChildClassColumn, _parentChildClass.ID);
            }
            writer.Write(RootAsqlColumn, _rootAsql);
            writer.Write(LostAndFoundAsqlColumn, _lostAndFoundAsql);
        }

        /// <summary>
        /// Clears the attribute's back-reference before the base deletion, so the attribute no
        /// longer names a deleted structure; a structure whose attribute was never set skips this.
        /// </summary>
        internal override void DeleteSelf(ISchemaWriteContext context)
        {
            if (_parentObjectAttribute != null)
            {
                _parentObjectAttribute.UsedInObjectTreeStructure = null;
            }

            base.DeleteSelf(context);
        }

        #endregion

        #region Expressions aliases

        /// <summary>
        /// True when the implemented relation's left attribute belongs to the same class as the
        /// parent attribute; then expressions stay inside that class, otherwise they cross to the
        /// other class through a T-operator table alias. Throws if no parent attribute is set.
        /// </summary>
        public Boolean IsSelfJoin
        {
            get
            {
                if (_parentObjectAttribute.ImplementedRelation.LeftAttribute.BelongsToSchemaObjectClass.ID ==
                    this._parentObjectAttribute.BelongsToSchemaObjectClass.ID)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Non-self-join case yields alias(RelationOtherSide) -&gt; "ID" with an inner join, so
        /// rows without a related parent drop out; the self-join case is just "ID". Both get schema
        /// info from the parent attribute's class.
        /// </summary>
        internal BaseExpression BaseParentIdExpression
        {
            get
            {
                VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);

                if (!IsSelfJoin)
                {
                    TableAliasOperatorExpression aliasExpression = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                    aliasExpression.Parameter.Add(new AttributeExpression(_parentObjectAttribute.RelationOtherSide.Name));
                    aliasExpression.ChildExpression = new AttributeExpression("ID");
                    aliasExpression.JoinType = JoinType.InnerJoin;
                    return visitor.AddSchemaInfo(aliasExpression);
                }
                else
                {
                    AttributeExpression expression = new AttributeExpression("ID");
                    return visitor.AddSchemaInfo(expression);
                }
            }
        }

        /// <summary>
        /// Same shape as BaseParentIdExpression, but ends in "Expression-ObjectID" instead of "ID",
        /// again with an inner join in the non-self-join case.
        /// </summary>
        internal BaseExpression BaseParentObjectIdExpression
        {
            get
            {
                VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);

                if (!IsSelfJoin)
                {
                    TableAliasOperatorExpression aliasExpression = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                    aliasExpression.Parameter.Add(new AttributeExpression(_parentObjectAttribute.RelationOtherSide.Name));
                    aliasExpression.ChildExpression = new AttributeExpression("Expression-ObjectID");
                    aliasExpression.JoinType = JoinType.InnerJoin;
                    return visitor.AddSchemaInfo(aliasExpression);
                }
                else
                {
                    AttributeExpression expression = new AttributeExpression("Expression-ObjectID");
                    return visitor.AddSchemaInfo(expression);
                }
            }
        }

        // base parent to parent id expression
        internal AttributeExpression BaseToParentBaseIdExpression
        {
            // Left join with no child, so GetParentExpression ends the chain in "ID" and keeps
            // rows whose parent pointer finds no match.
            get { return GetParentExpression(JoinType.LeftJoin, null); }
        }

        /// <summary>
        /// Starts from an attribute named after the parent attribute, lets
        /// AddParentExpressionToAttribute hang the rest of the chain under it, and then adds schema
        /// info anchored at the attribute's own class.
        /// </summary>
        private AttributeExpression GetParentExpression(JoinType joinType, BaseExpression childExpression)
        {
            AttributeExpression structureRelatedAttribute = new AttributeExpression(_parentObjectAttribute.Name);
            AddParentExpressionToAttribute(joinType, structureRelatedAttribute, childExpression);

            VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);
            return childVisitor.AddSchemaInfo(structureRelatedAttribute) as AttributeExpression;
        }

        /// <summary>
        /// Non-self-join: attribute -&gt; alias(owning class name) -&gt; child, with the join type
        /// set on both levels; for attribute "Parent" in class "Task" with no child this gives
        /// Parent -&gt; T(Task) -&gt; ID. Self-join: the child is attached only when given, so with
        /// null the attribute stands alone.
        /// </summary>
        private void AddParentExpressionToAttribute(JoinType joinType, AttributeExpression structureRelatedAttribute, BaseExpression childExpression)
        {
            if (!IsSelfJoin)
            {
                TableAliasOperatorExpression attribute = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                attribute.Parameter.Add(new AttributeExpression(_parentObjectAttribute.BelongsToSchemaObjectClass.Name));

                structureRelatedAttribute.ChildExpression = attribute;
                structureRelatedAttribute.JoinType = joinType;

                if(childExpression == null)
                {
                    attribute.ChildExpression = new AttributeExpression("ID");
                }
                else
                {
                    attribute.ChildExpression = childExpression;
                }

                attribute.JoinType = joinType;                
            }
            else
            {
                if (childExpression != null)
                {
                    structureRelatedAttribute.ChildExpression = childExpression;
                }
            }
        }

        /// <summary>
        /// Walks the opposite way from GetParentExpression: starts at the relation attribute on the
        /// other side, ends in the given child or "ID", and in the non-self-join case wraps
        /// everything in alias(RelationOtherSide) with the same join type on both levels.
        /// </summary>
        internal BaseExpressionWithChilds GetChildExpression(JoinType joinType, BaseExpression childExpression)
        {
            AttributeExpression structureRelatedAttribute = new AttributeExpression(_parentObjectAttribute.RelationAttributeOtherSide.Name);

            if (childExpression == null)
            {
                structureRelatedAttribute.ChildExpression = new AttributeExpression("ID");
            }
            else
            {
                structureRelatedAttribute.ChildExpression = childExpression;
            }

            structureRelatedAttribute.JoinType = joinType;

            // The outer node returned is the alias wrapper when crossing classes, else the
            // attribute itself; schema info is added to that outer node.
            BaseExpressionWithChilds parentExpression = structureRelatedAttribute;
            if (!IsSelfJoin)
            {
                TableAliasOperatorExpression attribute = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                attribute.Parameter.Add(new AttributeExpression(_parentObjectAttribute.RelationOtherSide.Name));
                attribute.ChildExpression = structureRelatedAttribute;

                attribute.JoinType = joinType;

                parentExpression = attribute;
            }

            VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);

            return childVisitor.AddSchemaInfo(parentExpression) as BaseExpressionWithChilds;
        }

        internal BaseExpression BaseParentToChildIdExpression
        {
            // Left join keeps parents that have no children, whose child ID then stays empty.
            get { return GetChildExpression(JoinType.LeftJoin, null); }
        }

        /// <summary>
        /// Same chain as GetChildExpression, but ending in the used-in-type condition of the parent
        /// attribute's class instead of an ID, always with left joins.
        /// </summary>
        internal BaseExpression BaseParentToChildUsedInTypeExpression
        {
            get
            {
                AttributeExpression structureRelatedAttribute = new AttributeExpression(_parentObjectAttribute.RelationAttributeOtherSide.Name);
                structureRelatedAttribute.ChildExpression = this.BaseUsedInTypeCondition;
                structureRelatedAttribute.JoinType = JoinType.LeftJoin;

                BaseExpression parentExpression = structureRelatedAttribute;
                if (!IsSelfJoin)
                {
                    TableAliasOperatorExpression attribute = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                    attribute.Parameter.Add(new AttributeExpression(_parentObjectAttribute.RelationOtherSide.Name));
                    attribute.ChildExpression = structureRelatedAttribute;

                    attribute.JoinType = JoinType.LeftJoin;

                    parentExpression = attribute;
                }

                VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);

                return childVisitor.AddSchemaInfo(parentExpression);

            }
        }

        /// <summary>
        /// Mirrors AddParentExpressionToAttribute with the used-in-type condition as the end of the
        /// chain and left joins at each level, so rows with no matching parent are kept.
        /// </summary>
        internal BaseExpression BaseToParentBaseUsedInTypeExpression
        {
            get
            {
                AttributeExpression structureRelatedAttribute = new AttributeExpression(_parentObjectAttribute.Name);

                if (!IsSelfJoin)
                {
                    TableAliasOperatorExpression attribute = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                    attribute.Parameter.Add(new AttributeExpression(_parentObjectAttribute.BelongsToSchemaObjectClass.Name));
                    structureRelatedAttribute.ChildExpression = attribute;
                    structureRelatedAttribute.JoinType = JoinType.LeftJoin;

                    attribute.ChildExpression = this.BaseUsedInTypeCondition;
                    attribute.JoinType = JoinType.LeftJoin;
                }
                else
                {
                    structureRelatedAttribute.ChildExpression = this.BaseUsedInTypeCondition;
                    structureRelatedAttribute.JoinType = JoinType.LeftJoin;
                }

                VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);

                return childVisitor.AddSchemaInfo(structureRelatedAttribute);
            }
        }

        /// <summary>
        /// Condition built by the object type for the class that owns the parent attribute; throws
        /// if ForObjectType is not set.
        /// </summary>
        internal BaseExpression BaseUsedInTypeCondition
        {
            get { return _forObjectType.GetUsedInTypeCondition(_parentObjectAttribute.BelongsToSchemaObjectClass); }
        }

        /// <summary>
        /// Same condition, but for the class on the other side of the relation.
        /// </summary>
        internal BaseExpression ParentUsedInTypeCondition
        {
            get { return _forObjectType.GetUsedInTypeCondition(_parentObjectAttribute.RelationOtherSide); }
        }

        /// <summary>
        /// The bare parent attribute with schema info, with no join chain in either case.
        /// </summary>
        internal BaseExpression BaseToParentExpression
        {
            get
            {
                AttributeExpression structureRelatedAttribute = new AttributeExpression(_parentObjectAttribute.Name);
                VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);
                return childVisitor.AddSchemaInfo(structureRelatedAttribute);
            }
        }

        /// <summary>
        /// Non-self-join: anchored at the other side's class, crosses back through alias(owning
        /// class) to the parent attribute with an inner join; self-join: same result as
        /// BaseToParentExpression.
        /// </summary>
        internal BaseExpression ParentBaseToParentExpression
        {
            get
            {
                if (!IsSelfJoin)
                {
                    TableAliasOperatorExpression attribute = new TableAliasOperatorExpression(BracketFunctionType.TOperator);
                    attribute.Parameter.Add(new AttributeExpression(_parentObjectAttribute.BelongsToSchemaObjectClass.Name));

                    attribute.ChildExpression = new AttributeExpression(_parentObjectAttribute.Name);

                    attribute.JoinType = JoinType.InnerJoin;

                    VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.RelationOtherSide);
                    return childVisitor.AddSchemaInfo(attribute);
                }
                else
                {
                    AttributeExpression attribute = new AttributeExpression(_parentObjectAttribute.Name);
                    VisitorAddSchemaInfo childVisitor = new VisitorAddSchemaInfo(_parentObjectAttribute.BelongsToSchemaObjectClass);
                    return childVisitor.AddSchemaInfo(attribute);
                }
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Write-only setter used while reading rows; an empty or unknown id throws a read
        /// exception naming the column, otherwise the type is looked up.
        /// </summary>
        internal Guid ForObjectTypeId
        {
            set
            {
                if (value == Guid.Empty)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ForObjectTypeColumnNotSet", ForObjectTypeColumn);
                }

                if (!this.SchemaManager.ObjectTypes.Contains(value))
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ForObjectTypeColumnTypeIDUnknown", ForObjectTypeColumn);
                }

                _forObjectType = this.SchemaManager.ObjectTypes[value];
            }
        }

        /// <summary>
        /// The internal setter takes any value without the checks that ForObjectTypeId applies.
        /// </summary>
        public ObjectType ForObjectType
        {
            get { return _forObjectType; }
            internal set { _forObjectType = value; }
        }

        /// <summary>
        /// Goes through the ParentObjectAttribute setter, so its type check and back-reference
        /// apply after the id checks pass.
        /// </summary>
        internal Guid ParentObjectAttributeId
        {
            set
            {
                if (value == Guid.Empty)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentObjectAttributeColumnNotSet", ParentObjectAttributeColumn);
                }

                if (!this.SchemaManager.ObjectAttributes.Contains(value))
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentObjectAttributeColumnAttributeIDUnknown", ParentObjectAttributeColumn);
                }

                this.ParentObjectAttribute = this.SchemaManager.ObjectAttributes[value];
            }
        }

        public ObjectAttribute ParentObjectAttribute
        {
            get { return _parentObjectAttribute; }
            // The field is assigned before the check, so after a throw it still holds the rejected
            // attribute, and only an accepted attribute gets UsedInObjectTreeStructure pointed
            // back here; a null value fails with a NullReferenceException.
            internal set
            {
                _parentObjectAttribute = value;
                if (_parentObjectAttribute.ImplementedRelation == null || _parentObjectAttribute.IsVirtual)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentObjectAttributeColumnAttributeWrongType", ParentObjectAttributeColumn, _parentObjectAttribute.Name);
                }

                _parentObjectAttribute.UsedInObjectTreeStructure = this;
            }
        }

        public String RootAsql
        {
            get { return _rootAsql; }
            internal set { _rootAsql = value; }
        }

        /// <summary>
        /// The class must exist and be a structure class; _pathClass is assigned before the type
        /// check, so a wrongly typed class stays in the field after the exception.
        /// </summary>
        internal Guid PathClassId
        {
            set
            {
                if (value == Guid.Empty)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "PathClassColumnNotSet", PathClassColumn);
                }

                if (!this.SchemaManager.ContainsClass(value))
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "PathClassColumnPathClassIDUnknown", PathClassColumn);
                }

                _pathClass = this.SchemaManager.GetClass(value);

                if (_pathClass.ClassType != ObjectClassType.StructureClass)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "PathClassColumnPathClassWrongType", PathClassColumn);
                }
            }
        }

        /// <summary>
        /// Same checks and ordering as PathClassId; if it is never set, _parentChildClass stays
        /// null and SaveSelf skips its column.
        /// </summary>
        internal Guid ParentChildClassId
        {
            set
            {
                if (value == Guid.Empty)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentChildClassColumnNotSet", ParentChildClassColumn);
                }

                if (!this.SchemaManager.ContainsClass(value))
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentChildClassColumnPathClassIDUnknown", ParentChildClassColumn);
                }

                _parentChildClass = this.SchemaManager.GetClass(value);

                if (_parentChildClass.ClassType != ObjectClassType.StructureClass)
                {
                    throw new SPSSchemaReadException(typeof(ObjectTreeStructure), "ParentChildClassColumnPathClassWrongType", ParentChildClassColumn);
                }
            }
        }

        /// <summary>
        /// The internal setters of PathClass and ParentChildClass skip the existence and
        /// StructureClass checks of the Id setters.
        /// </summary>
        public ObjectClass PathClass
        {
            get { return _pathClass; }
            internal set { _pathClass = value; }
        }

        public ObjectClass ParentChildClass
        {
            get { return _parentChildClass; }
            internal set { _parentChildClass = value; }
        }

        /// <summary>
        /// Returns the parent-child class through its IDataDefinition view, or null while none is
        /// set.
        /// </summary>
        public IDataDefinition ParentChildDataDefinition
        {
            get { return this.ParentChildClass; }
        }

        /// <summary>
        /// Unlike RootAsql this property is internal in both directions and takes any value, null
        /// included.
        /// </summary>
        internal String LostAndFoundAsql
        {
            get { return _lostAndFoundAsql; }
            set { _lostAndFoundAsql = value; }
        }
        #endregion
    }
}
