/*
 * Represents one attribute reference in a parsed query expression tree, either bound to a schema
 * IAttribute or kept as a bare name. Child expressions occupy parameter slot 0 and form dotted or
 * join paths, which CalculatedQuery renders back into bracketed query text and HasSameMeaning
 * compares. The metadata getters (length, key, nullability, default, display name, ID, column
 * name) answer from the schema attribute only for a childless node, and otherwise defer to the
 * base expression. The relation section turns the attribute's role in a relation into inner and
 * outer tables, columns, schemas and databases, including archive variants. LanguageExpression
 * wraps a language-dependent attribute in an IsNull function around a subquery over the language
 * class, filtered by owner, non-null value and a chain of UI cultures.
 */
namespace talnerex.SPS.DataLayer.Query {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using talnerex.SPS.DataLayer.Archive;
    using CultureInfo = System.Globalization.CultureInfo;
    using IAttribute = talnerex.SPS.DataLayer.Schema.Internal.IAttribute;
    using IDataDefinition = talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition;
    using ObjectAttribute = talnerex.SPS.DataLayer.Schema.Internal.ObjectAttribute;
    using ObjectRelation = talnerex.SPS.DataLayer.Schema.Internal.ObjectRelation;

    /// <summary>
    /// Implements IJoinExpression, so join type, join name and alias base name are exposed to join
    /// handling through this node.
    /// </summary>
    public sealed class AttributeExpression : BaseExpressionWithChilds, IJoinExpression {
        /// <summary>
        /// Explicit name. The ObjectAttribute setter clears it, after which AttributeName falls
        /// back to the schema attribute's name.
        /// </summary>
        private string _attributeName = null;

        /// <summary>
        /// Schema attribute backing this node. Most metadata getters read it only when no child is
        /// attached.
        /// </summary>
        private IAttribute _objectAttribute = null;
        /// <summary>
        /// Attribute whose owning class names the target of an object-ID join. When set, it
        /// overrides relation lookups for the plain Left and Right sides and forces the LeftSide
        /// role.
        /// </summary>
        private IAttribute _objectIdRelatedAttribute = null;

        /// <summary>
        /// Set through IsClassExpressionInternal. It marks a node that names a class or alias
        /// rather than a column, so uniqueness and time-stamp questions are passed on to the child.
        /// </summary>
        private bool _isClassExpression = false;
        private bool _isNmAttribute = false;
        /// <summary>
        /// When true, HasUniqueResults reports Aggregate before making any other check.
        /// </summary>
        private bool _isAsteriskAttribute = false;

        /// <summary>
        /// Cached language-resolution flag. The DoLanguageResolve and LanguageExpression getters
        /// clear it when no language-dependent ObjectAttribute is bound, and only
        /// InternalDoLanguageResolve sets it again.
        /// </summary>
        private bool _doLanguageResolve = true;
        
        /// <summary>
        /// Column name filled by BuildFromSchemaObjectAttribute for non-virtual attributes; it
        /// stays null for virtual ones.
        /// </summary>
        internal string SqlName;

        public string FullAttributeName { get; set; }

        /// <summary>
        /// Maps a schema value type to a query type. List parameters have list forms only for Guid,
        /// Int, Date and String, and every other type yields Unknown. In scalar mode Currency maps
        /// to DecimalType, while CurrencyCode and StringTypeShort both collapse to StringType, so a
        /// Currency column compares as a decimal. Schema types not listed also become Unknown.
        /// </summary>
        public static AttributeType GetQueryAttributeType(talnerex.SPS.DataLayer.Schema.AttributeType attributeType, bool isListParameter = false) {
            if(isListParameter) {
                switch(attributeType) {
                    case talnerex.SPS.DataLayer.Schema.AttributeType.GuidType:
                        return AttributeType.GuidTypeList;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.IntType:
                        return AttributeType.IntTypeList;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.DateType:
                        return AttributeType.DateTypeList;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.StringType:
                        return AttributeType.StringTypeList;
                    default:
                        return AttributeType.Unknown;
                }
            } else {
                switch(attributeType) {
                    case talnerex.SPS.DataLayer.Schema.AttributeType.BitType:
                        return AttributeType.BitType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.BlobType:
                        return AttributeType.BlobType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.BoolType:
                        return AttributeType.BoolType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.DateType:
                        return AttributeType.DateType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.FloatType:
                        return AttributeType.FloatType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.GuidType:
                        return AttributeType.GuidType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.IntType:
                        return AttributeType.IntType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.DecimalType:
                        return AttributeType.DecimalType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.Currency:
                        return AttributeType.DecimalType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.CurrencyCode:
                        return AttributeType.StringType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.LongType:
                        return AttributeType.LongType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.StringType:
                        return AttributeType.StringType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.StringTypeShort:
                        return AttributeType.StringType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.VarBinaryType:
                        return AttributeType.VarBinaryType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.TextType:
                        return AttributeType.TextType;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.VirtualRelationEnd:
                        return AttributeType.VirtualRelationEnd;
                    case talnerex.SPS.DataLayer.Schema.AttributeType.ExpressionGuidType:
                        return AttributeType.ExpressionGuidType;
                    default:
                        return AttributeType.Unknown;
                }
            }
        }

        internal static AttributeExpression BuildFromSchemaObjectAttribute(IAttribute objectAttribute) {
            AttributeExpression result = new AttributeExpression(objectAttribute.Name);

            // A virtual attribute has no column of its own. Its type therefore comes from the ID
            // attribute that carries the virtual relation, and SqlName stays unset.
            if(objectAttribute.IsVirtual) {
                result.AttributeType = GetQueryAttributeType(objectAttribute.IDForVirtualRelation.AttributeValueType);
            } else {
                result.AttributeType = GetQueryAttributeType(objectAttribute.AttributeValueType);
                result.SqlName = objectAttribute.DbColumnName;
            }

            // The schema name doubles as the data set column name. This also makes a childless
            // result count as an alias expression.
            result.DataSetColumnName = objectAttribute.Name;
            result.Attribute = objectAttribute;
            result.HasSchemaInfo = true;

            // Resolution is switched on explicitly here. DoLanguageResolve still turns it off when
            // the bound attribute is not language dependent.
            result.InternalDoLanguageResolve = true;

            return result;
        }

        /// <summary>
        /// Name plus a preset query type; ConstructCopy uses this constructor.
        /// </summary>
        internal AttributeExpression(string attributeName, AttributeType attributeType)
            : this(attributeName) {
            AttributeType = attributeType;
        }

        public AttributeExpression(string attributeName) {
            _attributeName = attributeName;
            AttributeType = AttributeType.Unknown;

            // Reserves parameter slot 0 for ChildExpression. Its getter and setter index that slot
            // directly, so the slot must exist before either is used.
            Parameter.Add(null);
            
            _objectAttribute = null;
            _isClassExpression = false;
            _isAsteriskAttribute = false;
            _objectIdRelatedAttribute = null;
            _isNmAttribute = false;
            _doLanguageResolve = true;

            NoSchemaResolve = false;

            AddStructureChild = false;
            AddStructureParent = false;
        }

        public override NodeType NodeType {
            get { return NodeType.Attribute; }
        }

        public override OperatorType OperatorType {
            get { return OperatorType.Attribute; }
        }

        /// <summary>
        /// Appends the related class when an object-ID related attribute is set. For example,
        /// attribute Owner related to class Customer gives Owner-Customer, so two joins through one
        /// attribute to different classes get different names.
        /// </summary>
        public string UniqueJoinName {
            get {
                if(ObjectIDRelatedClass != null) {
                    return string.Join("", AttributeName, "-", ObjectIDRelatedClass.Name);
                } else {
                    return AttributeName;
                }
            }
        }

        public string AttributeName {
            get {
                // An explicit name wins. Once the ObjectAttribute setter has cleared it, the
                // schema attribute's name is used, so one of the two must be set.
                return _attributeName ?? _objectAttribute.Name;
            }
        }

        public bool DoLanguageResolve {
            get {
                // Checks the ObjectAttribute cast, not the raw field, so an IAttribute that is not
                // an ObjectAttribute also disables resolution. Once cleared, the flag stays false
                // for later reads.
                if(ObjectAttribute == null || ObjectAttribute.LanguageDependent == talnerex.SPS.DataLayer.Schema.LanguageDependent.NotSupported) {
                    _doLanguageResolve = false;
                }
                return _doLanguageResolve;
            }
        }

        public override BaseExpression ChildExpression {
            // Backed by the parameter slot 0 that the constructor reserves.
            get { return Parameter[0]; }
            set { Parameter[0] = value; }
        }

        string IJoinExpression.AliasBaseName {
            get { return AliasBaseName; }
        }

        #region IJoinExpression Members

        public override JoinType JoinType { get; set; }

        public override string JoinName { get; set; }

        #endregion

        /// <summary>
        /// Names are compared ignoring case, and both nodes must either have a child or lack one.
        /// Join type and join name are compared only when children exist, and then the check
        /// recurses into the children. Childless nodes with equal names match regardless of their
        /// join settings.
        /// </summary>
        internal override bool HasSameMeaning(BaseExpression compareExpression) {
            AttributeExpression compareExpressionAsAttribute = compareExpression as AttributeExpression;
            if(compareExpressionAsAttribute == null)
                return false;
            if(string.Compare(compareExpressionAsAttribute.AttributeName, AttributeName, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            if((compareExpressionAsAttribute.ChildExpression == null) != (ChildExpression == null)) {
                return false;
            }
            if(ChildExpression != null) {
                if(compareExpressionAsAttribute.JoinType != JoinType || string.Compare(compareExpressionAsAttribute.JoinName, JoinName, StringComparison.OrdinalIgnoreCase) != 0)
                    return false;
                return ChildExpression.HasSameMeaning(compareExpressionAsAttribute.ChildExpression);
            } else {
                return true;
            }
        }

        public override BaseExpression AcceptVisitor(BaseExpressionVisitor visitor) {
            return visitor.Visit(this);
        }

        internal string InternalAttributeName {
            set {
                _attributeName = value;
            }
        }

        /// <summary>
        /// Ignores the parse string and the position and copies only the name and query type, so
        /// schema binding, children and flags are not carried over.
        /// </summary>
        public override BaseExpression ConstructCopy(string parseString, ref int position) {
            return new AttributeExpression(AttributeName, AttributeType);
        }

        internal bool AddStructureParent { get; set; }
        internal bool AddStructureChild { get; set; }
        internal string StructureTableName { get; set; }
        internal string StructureTableSchemaName { get; set; }

        internal override bool IsAliasExpression {
            get {
                // A childless node that has a data set column name counts as an alias.
                return ChildExpression == null && !string.IsNullOrEmpty(DataSetColumnName);
            }
        }

        public bool NoSchemaResolve { get; set; }

        internal bool InternalDoLanguageResolve {
            set { 
                _doLanguageResolve = value; 
            }
        }

        internal override string CalculatedQuery {
            get {
                // A leaf renders as its bare name.
                if(ChildExpression == null) {
                    return AttributeName;
                } else {
                    // The join type picks the operator between the bracketed parts: = for
                    // undefined or inner, < for left, > for right, and a dot for any other type. A
                    // join name is prefixed to the child in braces. For example, a left join named
                    // x from Customer to Name gives [Customer]<[{x}Name].
                    switch(JoinType) {
                        case JoinType.Undefined:
                        case JoinType.InnerJoin:
                            if(JoinName != null)
                                return string.Format("[{0}]=[{{{1}}}{2}]", AttributeName, JoinName, ChildExpression.CalculatedQuery);
                            else
                                return string.Format("[{0}]=[{1}]", AttributeName, ChildExpression.CalculatedQuery);
                        case JoinType.LeftJoin:
                            if(JoinName != null)
                                return string.Format("[{0}]<[{{{1}}}{2}]", AttributeName, JoinName, ChildExpression.CalculatedQuery);
                            else
                                return string.Format("[{0}]<[{1}]", AttributeName, ChildExpression.CalculatedQuery);
                        case JoinType.RightJoin:
                            if(JoinName != null)
                                return string.Format("[{0}]>[{{{1}}}{2}]", AttributeName, JoinName, ChildExpression.CalculatedQuery);
                            else
                                return string.Format("[{0}]>[{1}]", AttributeName, ChildExpression.CalculatedQuery);
                        default:
                            if(JoinName != null)
                                return string.Format("[{0}].[{{{1}}}{2}]", AttributeName, JoinName, ChildExpression.CalculatedQuery);
                            else
                                return string.Format("[{0}].[{1}]", AttributeName, ChildExpression.CalculatedQuery);
                    }
                }
            }
        }

        internal override bool IsOperator {
            get { return false; }
        }

        internal override HasUniqueResults HasUniqueResults {
            get {
                // Asterisk selections are aggregates regardless of schema data.
                if(_isAsteriskAttribute)
                    return HasUniqueResults.Aggregate;
                // A class node has no value of its own, so it reports what its child reports.
                if(IsClassExpression) {
                    return ChildExpression.HasUniqueResults;
                } else {
                    if(_objectAttribute != null && _objectAttribute.ImplementedRelation != null) {
                        talnerex.SPS.DataLayer.Schema.Internal.IRelation relation = _objectAttribute.ImplementedRelation;
                        // N:M relations can yield several rows per object. For 1:N and 0..1:N
                        // relations only the left attribute's side fans out: following such a
                        // relation from its left attribute gives NotUnique, while from its right
                        // attribute the check continues into the child.
                        if(relation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany) {
                            return HasUniqueResults.NotUnique;
                        } else if(relation.LeftAttribute == _objectAttribute) {
                            if(relation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.OneToMany ||
                                relation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ZeroOrOneToMany) {
                                return HasUniqueResults.NotUnique;
                            }
                        }
                        // On a relation path, uniqueness depends on the rest of the chain.
                        if(ChildExpression != null) {
                            return ChildExpression.HasUniqueResults;
                        }
                    }
                    // Plain attributes, unbound nodes and relation ends without a child all count
                    // as Unique.
                    return HasUniqueResults.Unique;
                }
            }
        }

        internal override int AttributeLength {
            get {
                // Length comes from the end of the path: the child first, then the schema
                // attribute, then the base default.
                if(ChildExpression != null)
                    return ChildExpression.AttributeLength;
                else if(_objectAttribute != null) {
                    return _objectAttribute.AttributeLength;
                } else {
                    return base.AttributeLength;
                }
            }
        }

        internal override talnerex.SPS.DataLayer.Schema.AttributePrimaryKey PrimaryKey {
            get {
                // Key, nullability, default, display name and ID share one rule: only a childless
                // node bound to a schema attribute answers from the schema, and any path defers to
                // the base implementation.
                if(ChildExpression == null && _objectAttribute != null) {
                    return _objectAttribute.PrimaryKey;
                } else {
                    return base.PrimaryKey;
                }
            }
        }
        internal override talnerex.SPS.DataLayer.Schema.AttributeAllowNull AllowNull {
            get {
                if(ChildExpression == null && _objectAttribute != null) {
                    // Read-only attributes and archive reads are reported as nullable, whatever
                    // the schema's setting.
                    if(_objectAttribute.ReadOnly == talnerex.SPS.DataLayer.Schema.AttributeReadOnly.ReadOnly || UseArchive)
                        return talnerex.SPS.DataLayer.Schema.AttributeAllowNull.AllowNull;
                    return _objectAttribute.AllowNull;
                } else {
                    return base.AllowNull;
                }
            }
        }
        internal override object DefaultValue {
            get {
                if(ChildExpression == null && _objectAttribute != null) {
                    return _objectAttribute.DefaultValue;
                } else {
                    return base.DefaultValue;
                }
            }
        }
        internal override string DisplayName {
            get {
                if(ChildExpression == null && _objectAttribute != null) {
                    return _objectAttribute.CurrentCultureDisplayName;
                } else {
                    return base.DisplayName;
                }
            }
        }
        internal override Guid ID {
            get {
                if(ChildExpression == null && _objectAttribute != null) {
                    return _objectAttribute.ID;
                } else {
                    return base.ID;
                }
            }
        }

        public SPSReaderAttribute ReaderAttribute {
            get {
                // Null when no schema attribute is bound.
                return _objectAttribute?.ReaderAttribute;
            }
        }

        /// <summary>
        /// Returns this node unchanged when no language-dependent ObjectAttribute is bound,
        /// clearing the flag as DoLanguageResolve does. Otherwise it builds an IsNull function. Its
        /// first parameter is the language subquery and its second a copy of this node with
        /// resolution switched off, so DoLanguageResolve reports false for the copy.
        /// </summary>
        public BaseExpression LanguageExpression {
            get {
                if(ObjectAttribute == null || ObjectAttribute.LanguageDependent == talnerex.SPS.DataLayer.Schema.LanguageDependent.NotSupported) {
                    _doLanguageResolve = false;
                    return this;
                } else {
                    AttributeExpression newChild = Clone(0) as AttributeExpression;

                    newChild.InternalDoLanguageResolve = false;

                    FunctionOperatorExpression subQueryExpression = new FunctionOperatorExpression(BracketFunctionType.IsNull);

                    List<int> lcids = new List<int>();

                    // Collects up to three culture IDs from the current UI culture and its
                    // parents, stopping as soon as a parent has the same ID. A region culture such
                    // as de-CH gives de-CH, de and the invariant culture. A neutral culture gives
                    // two entries, and the invariant culture, whose parent is itself, gives one.
                    CultureInfo cInfo = CultureInfo.CurrentUICulture;
                    lcids.Add(cInfo.LCID);
                    if(cInfo.LCID != cInfo.Parent.LCID) {
                        lcids.Add(cInfo.Parent.LCID);
                        if(cInfo.Parent.LCID != cInfo.Parent.Parent.LCID) {
                            lcids.Add(cInfo.Parent.Parent.LCID);
                        }
                    }

                    subQueryExpression.Parameter.Add(SubQueryForLCID(lcids));

                    // The copy hangs under ParentExpressionNextLvl. The function takes this node's
                    // alias base name so its alias matches the original node's.
                    newChild.ParentExpression = ParentExpressionNextLvl;
                    subQueryExpression.Parameter.Add(newChild);

                    subQueryExpression.AliasBaseName = AliasBaseName;

                    return subQueryExpression;
                }
            }
        }

        public Guid ObjectAttributeID {
            get {
                // Guid.Empty when no schema attribute is bound.
                if(_objectAttribute != null) {
                    return _objectAttribute.ID;
                } else
                    return Guid.Empty;
            }
        }

        internal override talnerex.SPS.DataLayer.Schema.AttributeTimeStamp IsTimeStamp {
            get {
                // Class nodes pass the question to their child; otherwise the leaf rule of the
                // other metadata getters applies.
                if(_isClassExpression)
                    return ChildExpression.IsTimeStamp;
                if(ChildExpression == null && _objectAttribute != null)
                    return _objectAttribute.IsTimeStamp;
                return base.IsTimeStamp;
            }
        }

        internal override string DataTableColumnName {
            get {
                // Also requires a column name, so a bound attribute without one falls back to the
                // base value.
                if(ChildExpression == null && _objectAttribute != null && _objectAttribute.DbColumnName != null) {
                    return _objectAttribute.DbColumnName;
                } else {
                    return base.DataTableColumnName;
                }
            }
        }

        internal IAttribute ObjectIDRelatedAttribute {
            get { return _objectIdRelatedAttribute; }
            set {
                // Virtual attributes are refused with an exception; null clears the related
                // attribute.
                if(value != null && value.IsVirtual) {
                    throw new SPSDataEngineException(typeof(AttributeExpression), "RelatedAttributeVirtual");
                }
                _objectIdRelatedAttribute = value;
            }
        }

        internal IDataDefinition ObjectIDRelatedClass {
            get {
                // Class that owns the related ID attribute; null when none is set.
                return _objectIdRelatedAttribute?.BelongsToSchemaObjectClass;
            }
        }

        internal IDataDefinition RelationOtherSide {
            get {
                // The related ID attribute's class takes precedence over the schema attribute's
                // other side.
                if(_objectIdRelatedAttribute != null)
                    return _objectIdRelatedAttribute.BelongsToSchemaObjectClass;
                return _objectAttribute?.RelationOtherSide;
            }
        }

        internal IAttribute RelationAttributeOtherSide {
            get {
                // Same precedence: the related ID attribute itself, then the schema's other-side
                // attribute, otherwise null.
                return _objectIdRelatedAttribute ?? _objectAttribute?.RelationAttributeOtherSide;
            }
        }

        public talnerex.SPS.DataLayer.Schema.AttributeType AttributeValueType {
            get {
                // Without a schema attribute, the integer 200 is cast to the schema enum as the
                // fallback value.
                return (talnerex.SPS.DataLayer.Schema.AttributeType)((int?)_objectAttribute?.AttributeValueType ?? 200);
            }
        }

        /// <summary>
        /// Unknown when unbound, and LeftSide whenever an object-ID related attribute is set. For a
        /// bound attribute, matching the relation's left or right attribute gives LeftSide or
        /// RightSide. For N:M the N:M attributes map crosswise: LeftNMAttribute gives RightNMSide
        /// and RightNMAttribute gives LeftNMSide. An N:M relation matching none of the four throws,
        /// and any other unmatched relation stays NoRelation.
        /// </summary>
        internal AttributeRelationRole AttributeRelationRole {
            get {
                AttributeRelationRole result = AttributeRelationRole.Unknown;
                if(_objectIdRelatedAttribute != null)
                    return AttributeRelationRole.LeftSide;
                if(_objectAttribute != null) {
                    result = AttributeRelationRole.NoRelation;
                    if(_objectAttribute.RoleInRelation == talnerex.SPS.DataLayer.Schema.AttributeRelationRole.MultiRelation) {
                        result = AttributeRelationRole.MultiRelation;
                    } else if(_objectAttribute.RoleInRelation != talnerex.SPS.DataLayer.Schema.AttributeRelationRole.NoRelation) {
                        // Any role other than NoRelation and MultiRelation is expected to come
                        // with an implemented relation, which is read here without a null check.
                        talnerex.SPS.DataLayer.Schema.Internal.IRelation relation = _objectAttribute.ImplementedRelation;
                        if(relation.LeftAttribute == _objectAttribute) {
                            result = AttributeRelationRole.LeftSide;
                        } else if(relation.RightAttribute == _objectAttribute) {
                            result = AttributeRelationRole.RightSide;
                        }
                        if(result == AttributeRelationRole.NoRelation && relation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany) {
                            if(relation.LeftNMAttribute == _objectAttribute) {
                                result = AttributeRelationRole.RightNMSide;
                            } else if(relation.RightNMAttribute == _objectAttribute) {
                                result = AttributeRelationRole.LeftNMSide;
                            } else {
                                throw ExpressionParserException.BuildException("RelationAttribteNoRelationMatch", AttributeName);
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Maps the schema relation class to the query enum: NoRelation when no relation is
        /// implemented, Unknown when unbound or when the class has no mapping.
        /// </summary>
        internal ObjectRelationType ObjectRelationType {
            get {
                if(_objectAttribute != null) {
                    if(_objectAttribute.ImplementedRelation == null)
                        return ObjectRelationType.NoRelation;
                    switch(_objectAttribute.ImplementedRelation.RelationClass) {
                        case talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany:
                            return ObjectRelationType.ManyToMany;
                        case talnerex.SPS.DataLayer.Schema.ObjectRelationType.NullOrOneToOne:
                            return ObjectRelationType.NullOrOneToOne;
                        case talnerex.SPS.DataLayer.Schema.ObjectRelationType.OneToMany:
                            return ObjectRelationType.OneToMany;
                        case talnerex.SPS.DataLayer.Schema.ObjectRelationType.OneToOne:
                            return ObjectRelationType.OneToOne;
                        case talnerex.SPS.DataLayer.Schema.ObjectRelationType.ZeroOrOneToMany:
                            return ObjectRelationType.ZeroOrOneToMany;
                        default:
                            return ObjectRelationType.Unknown;
                    }
                } else {
                    return ObjectRelationType.Unknown;
                }
            }
        }

        /// <summary>
        /// NoSchemaResolve returns the raw name even when schema data exists. A bound attribute
        /// yields its column, taken through IDForVirtualRelation for virtual ones. An unbound node
        /// is accepted only as a literal * with Asterisk type. All other cases, and a bound
        /// attribute without a column name, throw a parser exception naming the attribute.
        /// </summary>
        public string SQLAttributeName {
            get {
                if(NoSchemaResolve) {
                    return _attributeName;
                } else if(_objectAttribute != null) {
                    string name;
                    if(_objectAttribute.IsVirtual) {
                        if(_objectAttribute.IDForVirtualRelation == null) {
                            throw ExpressionParserException.BuildException("AttributeVirtualNoIDForRelation", AttributeName);
                        }
                        name = _objectAttribute.IDForVirtualRelation.DbColumnName;
                    } else {
                        name = _objectAttribute.DbColumnName;
                    }
                    if(name == null) {
                        throw ExpressionParserException.BuildException("NoDataAttributeResolve", AttributeName);
                    }
                    return name;
                } else if(AttributeName == "*" && AttributeType == AttributeType.Asterisk) {
                    return "*";
                } else {
                    throw ExpressionParserException.BuildException("NoObjectAttributeResolve", AttributeName);
                }
            }
        }

        #region Internal Relation Properties
        /// <summary>
        /// These relation properties assume the attribute takes part in a relation.
        /// GetRelationObjectAttribute throws when neither a related ID attribute nor an implemented
        /// relation supplies the requested side.
        /// </summary>
        internal string FirstInnerObjectAttributeDbColumnName {
            get {
                return FirstInnerObjectAttribute.DbColumnName;
            }
        }

        internal string FirstInnerSqlAttributeName {
            get {
                // In relation-archive mode the inner relation table uses the fixed column names
                // Outer and Inner instead of schema columns.
                if(NeedsRelationArchiveSchema) {
                    return "Outer";
                } else {
                    return FirstInnerObjectAttributeDbColumnName;
                }
            }
        }

        internal string SecondInnerObjectAttributeDbColumnName {
            get {
                return SecondInnerObjectAttribute.DbColumnName;
            }
        }

        internal string SecondInnerSqlAttributeName {
            get {
                if(NeedsRelationArchiveSchema) {
                    return "Inner";
                } else {
                    return SecondInnerObjectAttributeDbColumnName;
                }
            }
        }

        internal string SecondOuterObjectAttributeDbColumnName {
            get {
                return SecondOuterObjectAttribute.DbColumnName;
            }
        }

        internal string SecondOuterSqlAttributeName {
            get {
                return SecondOuterObjectAttributeDbColumnName;
            }
        }

        internal string FirstInnerObjectAttributeDbTableName {
            get {
                return FirstInnerObjectAttribute.BelongsToSchemaObjectClass.MainTableName;
            }
        }

        internal string FirstArchivingInnerObjectAttributeDbTableName {
            get {
                // The archive relation table name is derived from the other-side attribute through
                // ArchivingSchemaConst.
                return ArchivingSchemaConst.RelationTableName(ObjectAttribute.RelationAttributeOtherSide);
            }
        }

        internal bool FirstInnerHasArchiveSchema {
            get {
                return ObjectAttribute.RelationOtherSide.HasArchiveSchema;
            }
        }

        internal string InnerTable {
            get {
                // Either archive flag switches to the archive relation table.
                if(UseArchiveSchema || NeedsRelationArchiveSchema)
                    return FirstArchivingInnerObjectAttributeDbTableName;
                else
                    return FirstInnerObjectAttributeDbTableName;
            }
        }

        public string OuterTableName {
            get {
                return SecondOuterObjectAttribute.BelongsToSchemaObjectClass.MainTableName;
            }
        }

        internal string InnerTableSchema {
            get {
                // Only relation-archive mode moves the inner table to the Archive schema, whereas
                // OuterTableSchema below also switches on plain UseArchiveSchema.
                if(NeedsRelationArchiveSchema) {
                    return "Archive";
                } else {
                    return FirstInnerObjectAttribute.BelongsToSchemaObjectClass.MainTableDatabaseSchema;
                }
            }
        }

        public string OuterTableSchema {
            get {
                if(UseArchiveSchema || NeedsRelationArchiveSchema) {
                    return "Archive";
                } else {
                    return SecondOuterObjectAttribute.BelongsToSchemaObjectClass.MainTableDatabaseSchema;
                }
            }
        }

        public bool NeedsArchiveUnion { get; set; }

        public bool OuterTableHasArchiveSchema {
            get {
                return SecondOuterObjectAttribute.BelongsToSchemaObjectClass.HasArchiveSchema;
            }
        }

        public List<string> OuterBaseTableColumns {
            get {
                // Each read builds a new list of the outer class's non-virtual column names.
                return new List<string>(SecondOuterObjectAttribute.BelongsToSchemaObjectClass.AttributeTable.Where(a => !a.IsVirtual).Select(a => a.DbColumnName));
            }
        }

        /// <summary>
        /// True when the archive schema is in use and the attribute is either a virtual N:M end or
        /// a non-virtual attribute with an implemented relation. It is also true whenever the join
        /// name equals archive in any letter case, independent of UseArchiveSchema.
        /// </summary>
        private bool NeedsRelationArchiveSchema {
            get {
                if(UseArchiveSchema) {
                    if(ObjectAttribute != null) {
                        if(ObjectAttribute.IsVirtual && ObjectRelationType == ObjectRelationType.ManyToMany ||
                            !ObjectAttribute.IsVirtual && ObjectAttribute.ImplementedRelation != null) {
                            return true;
                        }
                    }
                }
                if(string.Compare(JoinName, "archive", StringComparison.InvariantCultureIgnoreCase) == 0) {
                    return true;
                }
                return false;
            }
        }

        internal string InnerDb {
            get {
                return FirstInnerObjectAttribute.BelongsToSchemaObjectClass.MainTableDatabaseName;
            }
        }

        public string OuterDb {
            get {
                return SecondOuterObjectAttribute.BelongsToSchemaObjectClass.MainTableDatabaseName;
            }
        }

        /// <summary>
        /// A LeftSide role picks Left, or LeftNM for N:M relations, and any other role picks Right
        /// or RightNM. For example, a LeftSide attribute in an N:M relation reads LeftNM here and
        /// RightNM as SecondInnerObjectAttribute.
        /// </summary>
        private IAttribute FirstInnerObjectAttribute {
            get {
                return GetRelationObjectAttribute(AttributeRelationRole == AttributeRelationRole.LeftSide ? (ObjectAttribute.ImplementedRelation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany ? ObjectRelation.Side.LeftNM : ObjectRelation.Side.Left) :
                    (ObjectAttribute.ImplementedRelation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany ? ObjectRelation.Side.RightNM : ObjectRelation.Side.Right));
            }
        }

        /// <summary>
        /// Takes the side opposite to FirstInnerObjectAttribute.
        /// </summary>
        private IAttribute SecondInnerObjectAttribute {
            get {
                return GetRelationObjectAttribute(AttributeRelationRole == AttributeRelationRole.LeftSide ? (ObjectAttribute.ImplementedRelation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany ? ObjectRelation.Side.RightNM : ObjectRelation.Side.Right) :
                    (ObjectAttribute.ImplementedRelation.RelationClass == talnerex.SPS.DataLayer.Schema.ObjectRelationType.ManyToMany ? ObjectRelation.Side.LeftNM : ObjectRelation.Side.Left));
            }
        }

        /// <summary>
        /// The outer side is Right for the LeftSide and LeftNMSide roles and Left for all others;
        /// it never requests an N:M side.
        /// </summary>
        private IAttribute SecondOuterObjectAttribute {
            get {
                return GetRelationObjectAttribute(AttributeRelationRole == AttributeRelationRole.LeftSide || AttributeRelationRole == AttributeRelationRole.LeftNMSide ? ObjectRelation.Side.Right : ObjectRelation.Side.Left);
            }
        }

        /// <summary>
        /// For plain Left and Right the related ID attribute wins without consulting the relation,
        /// while N:M sides always come from the implemented relation. A missing relation or side
        /// throws, and a virtual relation attribute is replaced by its IDForVirtualRelation.
        /// </summary>
        private IAttribute GetRelationObjectAttribute(talnerex.SPS.DataLayer.Schema.Internal.ObjectRelation.Side side) {
            if((side == ObjectRelation.Side.Left || side == ObjectRelation.Side.Right) && _objectIdRelatedAttribute != null) {
                return _objectIdRelatedAttribute;
            }

            if(_objectAttribute == null || _objectAttribute.ImplementedRelation == null) {
                throw new SPSDataEngineException(typeof(AttributeExpression), "RelationObjectAttributeNull");
            }

            IAttribute relationAttribute = _objectAttribute.ImplementedRelation.GetAttribute(side);
            if(relationAttribute == null) {
                throw new SPSDataEngineException(typeof(AttributeExpression), "RelationObjectAttributeNull");
            }

            if(relationAttribute.IsVirtual)
                return relationAttribute.IDForVirtualRelation;

            return relationAttribute;
        }
        #endregion

        internal bool IsClassExpression {
            get { return _isClassExpression; }
        }

        internal override bool IsNMAttribute {
            // Set from outside; nothing in this type derives it.
            get { return _isNmAttribute; }
            set { _isNmAttribute = value; }
        }

        internal bool IsClassExpressionInternal {
            set {
                _isClassExpression = value;
            }
        }

        internal bool IsAsteriskAttribute {
            get {
                return _isAsteriskAttribute;
            }
            set {
                _isAsteriskAttribute = value;
            }
        }

        /// <summary>
        /// The getter yields null when the bound IAttribute is not an ObjectAttribute. The setter
        /// also clears the explicit name so that AttributeName follows the schema.
        /// </summary>
        public override ObjectAttribute ObjectAttribute {
            get {
                return _objectAttribute as ObjectAttribute;
            }
            internal set {
                _objectAttribute = value;
                _attributeName = null;
            }
        }

        /// <summary>
        /// Builds a subquery over the language class, aliased as Lang- plus the attribute name. Its
        /// parameters, in order, are the class node, the translated value, a where condition (owner
        /// matches this object, value not null, LCID in the list) and an ascending order-by on a
        /// CASE that maps each culture ID to its list position. The most specific culture therefore
        /// sorts first.
        /// </summary>
        private BaseExpression SubQueryForLCID(List<int> lcids) {
            var newExpression = new SubQueryFunctionOperatorExpression();
            // Starts from this node's alias table and adds the language class under its own alias.
            newExpression.SubQueryAliasTable.Add(SubQueryAliasTable);

            string classAlias = "Lang-" + _objectAttribute.Name;
            newExpression.SubQueryAliasTable.Add(classAlias, LanguageClass);

            var subqueryParameter = (newExpression.FunctionExpressionType as FunctionExpression.SubQueryFunctionExpressionType);
            subqueryParameter.DBTableName = LanguageClass.MainTableName;
            subqueryParameter.DBTableDatabase = LanguageClass.MainTableDatabaseName;
            // Archive mode and the language class's table metadata are handed to the subquery
            // function type.
            subqueryParameter.UseArchive = UseArchive;
            subqueryParameter.DBTableTableColumns.AddRange(LanguageClass.AttributeTable.Where(a => !a.IsVirtual).Select(a => a.DbColumnName));
            subqueryParameter.DBTableDatabaseSchema = LanguageClass.MainTableDatabaseSchema;

            newExpression.Parameter.Add(new AttributeExpression(LanguageClass.Name) {
                DataSetColumnName = classAlias
            });

            AttributeExpression langValue = BuildFromLanguageClass(classAlias, _objectAttribute.Name);
            newExpression.Parameter.Add(langValue);

            AttributeExpression langOwner = BuildFromLanguageClass(classAlias, "Owner");

            // The owner side is a copy of this node's parent path when one exists, otherwise a new
            // class node named by the alias base name. Its child is the ID attribute behind the
            // other side of the language class's Owner relation, so the condition compares the
            // language row's Owner with the owning object's ID.
            BaseExpressionWithChilds attributeOwner;
            if(ParentAttribute == null) {
                attributeOwner = new AttributeExpression(AliasBaseName) { IsClassExpressionInternal = true };
            } else {
                attributeOwner = ParentAttribute.Clone(0) as BaseExpressionWithChilds;
            }
            AttributeExpression attributeOwnerID = BuildFromSchemaObjectAttribute(LanguageClass.AttributeTable["Owner"].RelationAttributeOtherSide.IDForVirtualRelation);
            attributeOwner.ChildExpression = attributeOwnerID;
            attributeOwnerID.ParentExpression = attributeOwner;
            attributeOwner.BaseObjectClassInternal = _objectAttribute.BelongsToSchemaObjectClass;
            attributeOwner.AliasBaseName = AliasBaseName;

            BinaryOperatorExpression ownerLeftCond = new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal);
            ownerLeftCond.LeftExpression = langOwner;
            ownerLeftCond.RightExpression = attributeOwner;

            UnaryOperatorExpression nullCheckExpression = new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNotNull) {
                Expression = BuildFromLanguageClass(classAlias, _objectAttribute.Name)
            };

            FunctionOperatorExpression lcidConditions = new FunctionOperatorExpression(InFunctionType.In);
            lcidConditions.Parameter.Add(BuildFromLanguageClass(classAlias, "LCID"));
            // Adds one integer literal per collected culture ID.
            foreach(var lcid in lcids)
                lcidConditions.Parameter.Add(new LiteralExpression(lcid, AttributeType.IntType));

            BinaryOperatorExpression searchCondition1 = new BinaryOperatorExpression(OperatorType.LogicalAnd, BinaryOperatorSubType.And);
            searchCondition1.LeftExpression = ownerLeftCond;
            searchCondition1.RightExpression = nullCheckExpression;

            BinaryOperatorExpression searchCondition2 = new BinaryOperatorExpression(OperatorType.LogicalAnd, BinaryOperatorSubType.And);
            searchCondition2.LeftExpression = searchCondition1;
            searchCondition2.RightExpression = lcidConditions;

            newExpression.Parameter.Add(searchCondition2);

            FunctionOperatorExpression orderBy = new FunctionOperatorExpression(OperatorType.CaseSimple);
            orderBy.ParentExpression = newExpression;
            orderBy.Parameter.Add(BuildFromLanguageClass(classAlias, "LCID"));

            // Priority 1 goes to the first, most specific culture. With de-CH, de and invariant,
            // the CASE maps them to 1, 2 and 3.
            int prio = 1;
            foreach(var lcid in lcids) {
                UnaryOperatorExpression whenExpression = new UnaryOperatorExpression(OperatorType.When);
                BinaryOperatorExpression thenExpression = new BinaryOperatorExpression(OperatorType.Then);
                thenExpression.LeftExpression = new LiteralExpression(lcid, AttributeType.IntType);
                thenExpression.RightExpression = new LiteralExpression(prio, AttributeType.IntType);

                whenExpression.Expression = thenExpression;
                orderBy.Parameter.Add(whenExpression);
                prio++;
            }

            OrderByExpression orderByExpression = new OrderByExpression();
            ColumnOrder columnOrderByExpression = new ColumnOrder();
            columnOrderByExpression.Order = "ASC";
            columnOrderByExpression.BaseExpression = orderBy;
            orderByExpression.Columns.Add(columnOrderByExpression);
            newExpression.Parameter.Add(orderByExpression);

            return newExpression;
        }

        private AttributeExpression BuildFromLanguageClass(string alias, string attributeName) {
            // Builds alias.attribute as a class node with the schema attribute as its child; the
            // language class must contain the named attribute.
            AttributeExpression result = new AttributeExpression(alias) { IsClassExpressionInternal = true };
            AttributeExpression langOwner = BuildFromSchemaObjectAttribute(LanguageClass.AttributeTable[attributeName]);
            result.ChildExpression = langOwner;
            return result;
        }

        private talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition LanguageClass {
            get {
                // Looked up again on every read through the schema manager and the owning class's
                // LanguageClassID, so a schema attribute must be bound.
                return _objectAttribute.SchemaManager.GetClass(_objectAttribute.BelongsToSchemaObjectClass.LanguageClassID);
            }
        }

        internal bool NeedsArchiveRelationCoalesce { get; set; }
    }
}
