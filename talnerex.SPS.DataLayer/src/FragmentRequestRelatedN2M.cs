/*
 * Fragment request for a many-to-many relation attribute whose links are stored as rows of an
 * association class, reached through the relation's LeftNMAttribute and RightNMAttribute. Both
 * constructors, from schema objects or from a serialized string with nested sub-requests, first
 * fill the association names in FillHelperAttributes and then attach an AssocTableBuilderN2M.
 * While a SELECT is built, BuildAdditionalFragments adds a second fragment that reads the
 * association table. In that fragment the ID, TimeStamp and attribute columns are CASE
 * expressions, which yield values only for links passing NMWhereExpression, an IN filter over the
 * base class rows. The association class's attributes also define the update table columns and the
 * extended properties set on the association table columns.
 */
#region

using System;
using System.Data;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using static talnerex.SPS.DataLayer.Persistence.Connector.DataCommand;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Related;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Transaction;

#endregion

namespace talnerex.SPS.DataLayer
{
    public class FragmentRequestRelatedN2M : FragmentRequestRelated
    {
        #region Constructor

        internal FragmentRequestRelatedN2M(ObjectClass baseClass, 
            ObjectAttribute relatedAttribute, 
            ObjectClass relatedClass, 
            SPSDataRelationBase container,
            int relationNo) 
            : base (baseClass, relatedAttribute, relatedClass, container, relationNo){
            FillHelperAttributes();
            SetAssocTableBuilder(new AssocTableBuilderN2M(this));
        }

        /// <summary>
        /// After the base constructor has read its part, this reads a count and that many nested
        /// N2M requests, stored under SubRequests keys 0 to count-1 in read order.
        /// FillHelperAttributes runs last because it needs the ObjectAttribute set by the base.
        /// </summary>
        internal FragmentRequestRelatedN2M(SPSDataRelationBase listContainer, string value, ref int pos) : base(listContainer, value, ref pos) {
            PrimitiveSerializer ps = new PrimitiveSerializer();
            int count = ps.DeSerializeInt(value, ref pos);
            for (int i = 0; i < count; i++) {
                SubRequests.Add(i, new FragmentRequestRelatedN2M(listContainer, value, ref pos));
            }

            FillHelperAttributes();
            SetAssocTableBuilder(new AssocTableBuilderN2M(this));
        }

        #endregion Constructor

        #region Query instruction

        #region SELECT Operation

        /// <summary>
        /// After the base fragments, this builds a second request on the other side's class that
        /// selects from AssocTableName, is not a base request and allows DISTINCT. It shares this
        /// request's final where expression, parameters, materializer and security flag. Paging and
        /// sorting come from a FragmentRequestExtensionOrdered built from Count, Start and
        /// OrderByLookup.
        /// </summary>
        internal override void BuildAdditionalFragments(ISelectQueryBuilder selectQueryBuilder, 
            CreateSqlQueryParameters createQueryParameters) {
            base.BuildAdditionalFragments(selectQueryBuilder, createQueryParameters);
            

            FragmentRequestBase fr;
            fr = new FragmentRequestBase(ObjectAttribute.RelationOtherSide, 
                                         ColumnSelectOption.List,
                                         "");
            fr.IsBaseRequest = false;
            fr.AllowDistinct = true;
            fr.WhereExpressionFinal = WhereExpressionFinal;
            fr.AsqlParameters.Merge(AsqlParameters);
            fr.SelectTableName = AssocTableName;
            fr.SuppressTypeIDHelperColumn = true;
            fr.Materializer = Materializer;
            fr.IsSecured = IsSecured;
            
            // setze die FragmentExtension
            FragmentRequestExtensionOrdered fro = new FragmentRequestExtensionOrdered(Count, Start, OrderByLookup);
            fr.AddExtension(fro);

            // Die Objects-ID muss zwingend dabei sein ..
            AttributeExpression ae = AttributeExpression.BuildFromSchemaObjectAttribute(ObjectAttribute.RelationOtherSide.AttributeTable["ID"]);
            ae.DataSetColumnName = ObjectAttribute.RelationAttributeOtherSide.Name;
            ae.SqlName = ObjectAttribute.RelationAttributeOtherSide.Name;
            ae.IsExpression = true;
            fr.ColumnExpressionTable.Add(ae);

            // ID, TimeStamp and the relation attribute each come from the CASE built by
            // CaseNMAttributeNotNullAndNMWhereExpression, so each is NULL for association rows
            // that fail the NM filter.
            FunctionOperatorExpression textTimeStamp = CaseNMAttributeNotNullAndNMWhereExpression("ID");
            textTimeStamp.DataSetColumnName = "ID";
            fr.ColumnExpressionTable.Add(textTimeStamp);
            
            FunctionOperatorExpression tsTimeStamp = CaseNMAttributeNotNullAndNMWhereExpression("TimeStamp");
            tsTimeStamp.DataSetColumnName = "TimeStamp";
            tsTimeStamp.ForceTimeStamp = true;
            fr.ColumnExpressionTable.Add(tsTimeStamp);

            FunctionOperatorExpression targetAttribute = CaseNMAttributeNotNullAndNMWhereExpression(ObjectAttribute.Name);
            targetAttribute.DataSetColumnName = ObjectAttribute.Name;
            fr.ColumnExpressionTable.Add(targetAttribute);
            
            // Wenn die Fragmentspalten nicht vorhanden sind, brauchen wir sie eben auch nicht mehr sortieren
            if(fro.OrderBy != null && fro.OrderBy.Length != 0)
            {
                // OrderBy is read as pairs, with the column name at each even index. A length of 4
                // checks the names at 0 and 2, while a length of 3 throws
                // OrderByArgumentsEvenCount.
                if (fro.OrderBy.Length%2 != 0)
                {
                    throw new SPSDataEngineException(typeof(FragmentRequestRelatedN2M), "OrderByArgumentsEvenCount");
                }
                // Wir schauen einfach mal, ob die aufgeführten Felder dabei sind, sollten einige fehlen, 
                // fügen wir entsprechende Expressions hinzu
                for (int i = 0; i < fro.OrderBy.Length/2; i++)
                {
                    string orderByName = fro.OrderBy[i*2];
                    // A sort column not yet selected by the fragment is copied with Clone(0) from
                    // this request's ColumnExpressionTable. If that lookup yields null,
                    // OrderByColumnInColumnsList is thrown.
                    if(!fr.ColumnExpressionTable.Contains(orderByName)){
                        BaseExpression be = ColumnExpressionTable[orderByName];
                        if(be != null)
                        {
                            fr.ColumnExpressionTable.Add(be.Clone(0));
                        }
                        else {
                            throw new SPSDataEngineException(typeof(FragmentRequestRelatedN2M), "OrderByColumnInColumnsList", orderByName);
                        }
                    }
                    
                }
            }
            
            // Die Spalten des NMAttributes einzeln aufführen ist nicht nötig,
            // sonst müssten wir die Spalten eh in Fragmentspaltennamen umbennen

            fr.PrepareBuildCommand();
            // PrepareBuildCommand runs before PrepareSelectCommand, which receives the same
            // builder and parameters as this request.
            fr.PrepareSelectCommand(ref selectQueryBuilder, createQueryParameters);
        }
        
        #endregion

        #endregion Query instruction

        internal override AttributeRelationSide AttributeRelationSide {
            get { return AttributeRelationSide.N2M; }
        }

        #region Update Operations

        /// <summary>
        /// Only the association table of the dataset goes to the builder, with the attribute
        /// security check on and pre/post checks off. Nothing is added while AssocTableDBSet is
        /// null.
        /// </summary>
        internal override void AddTablesToBuilderForChange(UpdateCommandBuilder builder, Guid typeId) {
            if (AssocTableDBSet != null) {
                builder.AddTableInstructions(AssocTableDBSet, AttributeSecurity.Check, typeId, PrePostSecurity.NoCheck);
            }
        }

        /// <summary>
        /// Adds one nullable column for each attribute of the association class, typed through the
        /// query attribute type mapping. MaxLength is set only for text, varbinary and short string
        /// attributes.
        /// </summary>
        protected override void AddClassColumnsToUpdateTable() {
            foreach (ObjectAttribute sja in ObjectAttribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.AttributeTable) {
                DataColumn dc = UpdateTable.Columns.Add(sja.Name, BaseExpression.GetAttributeTypeDotNetType(AttributeExpression.GetQueryAttributeType(sja.AttributeValueType, false)));
                if ((sja.AttributeValueType == Schema.AttributeType.TextType) ||
                    (sja.AttributeValueType == Schema.AttributeType.VarBinaryType) ||
                    (sja.AttributeValueType == Schema.AttributeType.StringTypeShort)) {
                    dc.MaxLength = sja.AttributeLength;
                }
                dc.AllowDBNull = true;
            }
        }

        #endregion

        #region Helper
        
        /// <summary>
        /// An N:M request never has a single result. When this attribute is the relation's
        /// LeftAttribute, the inner column is LeftNM and the outer is RightNM; from the right side
        /// they are swapped. The association table's ID and class name always come from LeftNM's
        /// class.
        /// </summary>
        private void FillHelperAttributes() {
            HasAlwaysSingleResult = false;
            if (ReferenceEquals(ObjectAttribute.ImplementedRelation.LeftAttribute, ObjectAttribute)) {
                AssocTableInnerAttributeName = ObjectAttribute.ImplementedRelation.LeftNMAttribute.Name;
                AssocTableOuterAttributeName = ObjectAttribute.ImplementedRelation.RightNMAttribute.Name;
            }
            else {
                AssocTableInnerAttributeName = ObjectAttribute.ImplementedRelation.RightNMAttribute.Name;
                AssocTableOuterAttributeName = ObjectAttribute.ImplementedRelation.LeftNMAttribute.Name;
            }
            AssocTableGuid = ObjectAttribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID;
            AssocTableClassName = ObjectAttribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.Name;
        }

        /// <summary>
        /// Sort columns found in the loop are first marked read-only. The association class's
        /// attributes then get their guid and name and lose that mark, so an attribute column that
        /// is also a sort column does not stay read-only.
        /// </summary>
        protected override void AddExtendedPropertiesToAssocTableColumns() {
            DataTable dt = AssocTable;
            if (dt != null) {
                string[] orderBy = OrderByLookup;
                if (orderBy != null) {
                    for (int i = 0; i < orderBy.Length / 2 - 1; i++) {
                        if (dt.Columns.Contains(orderBy[i * 2])) {
                            dt.Columns[orderBy[i * 2]].ExtendedProperties["ColumnAttributeReadOnly"] = "1";
                        }
                    }
                }
                foreach (ObjectAttribute oa in ObjectAttribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.AttributeTable) {
                    if (dt.Columns.Contains(oa.Name)) {
                        dt.Columns[oa.Name].ExtendedProperties["ColumnAttributeGuid"] = oa.ID.ToString();
                        if (dt.Columns[oa.Name].ExtendedProperties.ContainsKey("ColumnAttributeReadOnly")) {
                            dt.Columns[oa.Name].ExtendedProperties.Remove("ColumnAttributeReadOnly");    
                        }
                        
                        dt.Columns[oa.Name].ExtendedProperties["ColumnAttributeName"] = oa.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns CASE WHEN attr IS NOT NULL AND NMWhereExpression THEN attr ELSE NULL. Here attr
        /// is the NM class attribute, marked as NM attribute, placed as the child of a copy of the
        /// other-side relation attribute expression.
        /// </summary>
        private FunctionOperatorExpression CaseNMAttributeNotNullAndNMWhereExpression(string attributeName) {
            // Liefert ein Case When Attribut is not null Then where
            BaseExpressionWithChilds leftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(NMClass.AttributeTable[attributeName]);
            leftExpression.IsNMAttribute = true;
            BaseExpressionWithChilds relAttr = OtherSideRelationAttributeExpression.ShallowCloneWithoutChilds();
            relAttr.ChildExpression = leftExpression;
            leftExpression = relAttr;

            // Case Attribute when IS NULL
            FunctionOperatorExpression foe = new FunctionOperatorExpression(OperatorType.CaseSearch);
            UnaryOperatorExpression when = new UnaryOperatorExpression(OperatorType.When);
            BinaryOperatorExpression then = new BinaryOperatorExpression(OperatorType.Then);
            UnaryOperatorExpression leftWhen = new UnaryOperatorExpression(OperatorType.LogicalIsNull);
            leftWhen.UnaryOperatorSubType = UnaryOperatorSubType.IsNotNull;
            // The IS NOT NULL test gets a Clone(0) of the attribute, while the THEN branch keeps
            // the original, so the two branches do not share one expression node.
            leftWhen.Expression = leftExpression.Clone(0);
            then.LeftExpression = BaseExpression.AndLogicalCombineExpressions(leftWhen, NMWhereExpression);
            then.RightExpression = leftExpression;
            when.Expression = then;
            foe.Parameter.Add(when);

            UnaryOperatorExpression elseLiteral = new UnaryOperatorExpression(OperatorType.Else);
            elseLiteral.Expression = new LiteralExpression("Null", Query.AttributeType.Null);
            foe.Parameter.Add(elseLiteral);

            return foe;
        }

        // Liefert die Klasse von der Relation aus.
        private ObjectClass NMClass => ObjectAttribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass;

        private AttributeExpression OtherSideRelationAttributeExpression {
            get {
                return AttributeExpression.BuildFromSchemaObjectAttribute(ObjectAttribute.RelationAttributeOtherSide);
            }
        }


        /// <summary>
        /// Builds an IN list over the ID column of the base class table's original rows, sorted by
        /// ID and limited to the FragmentID row when HasFragmentId is set. Its first parameter is
        /// replaced by the NM class's RelatedAttributeName attribute so the test runs on
        /// association rows. The result is wrapped under the other-side relation attribute, or null
        /// when BuildInExpression returns null.
        /// </summary>
        private BaseExpression NMWhereExpression {
            get {
                BaseExpression ret = null;
                FunctionOperatorExpression fe;
                if (HasFragmentId) {
                    fe = BuildInExpression(ObjectClassTable.Select(
                                                                 "ID=Convert('" + FragmentID + "', 'System.Guid')",
                                                                 "ID ASC",
                                                                 DataViewRowState.OriginalRows),
                                                             "ID",
                                                             RelatedAttributeName);                    
                } else {
                    fe = BuildInExpression(ObjectClassTable.Select("", 
                                                                    "ID ASC", 
                                                                    DataViewRowState.OriginalRows), 
                                            "ID",
                                            RelatedAttributeName);    
                }
                
                if (fe != null) {
                    AttributeExpression attributeExpressionForNMClass = AttributeExpression.BuildFromSchemaObjectAttribute(NMClass.AttributeTable[RelatedAttributeName]);
                    attributeExpressionForNMClass.IsNMAttribute = true;
                    fe.Parameter[0] = attributeExpressionForNMClass;
                    BaseExpressionWithChilds relation = OtherSideRelationAttributeExpression.ShallowCloneWithoutChilds();
                    relation.ChildExpression = fe;
                    ret = relation;
                }
                return ret;
            }
        }

        /// <summary>
        /// OrderBy extended by AddColumnToOrderBy with the other-side relation attribute's column,
        /// which the fragment above always selects.
        /// </summary>
        private string[] OrderByLookup => FragmentRequestExtensionOrdered.AddColumnToOrderBy(OrderBy, ObjectAttribute.RelationAttributeOtherSide.Name);

        #endregion Helper
    }
}
