/*
 * Handles the one-to-many side of a related fragment request. Here the association table is the
 * other side's class table, joined from the outer row's ID to the other side's relation attribute.
 * Both constructors let the base constructor run first, then set the helper names and attach an
 * AssocTableBuilderOne2N. The deserializing constructor also reads a count and recursively builds
 * that many nested requests from the same string and position. Before saving,
 * TransferRelationChangesToDBAssoc turns added and deleted association rows into edits of the
 * relation column, and AddTablesToBuilderForChange then passes that table to the update builder.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Persistence;
using static talnerex.SPS.DataLayer.Persistence.Connector.DataCommand;
using talnerex.SPS.DataLayer.Related;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer {
    /// <summary>
    /// FragmentRequestRelatedOne2N.
    /// </summary>
    public class FragmentRequestRelatedOne2N : FragmentRequestRelated {
        #region constructors

        /// <summary>
        /// Create a related request(called from outer FragmentRequest).
        /// </summary>
        /// <param name="baseClass">The start class of the path (OBJECT_CLASS.NAME).</param>
        /// <param name="relatedAttribute">The related association/object reference attribut in path terms.</param>
        /// <param name="relatedClass">The destination class of the related path.</param>
        /// <param name="container">The outer fragment request.</param>
        /// <param name="relationNo">The key identifing a related subrequest in the outer container.</param>
        internal FragmentRequestRelatedOne2N(ObjectClass baseClass, ObjectAttribute relatedAttribute, ObjectClass relatedClass,
            SPSDataRelationBase container, int relationNo)
            : base(baseClass, relatedAttribute, relatedClass, container, relationNo) {
            // This runs after the base constructor because it reads ObjectAttribute, which must
            // already be set.
            FillHelperAttributes();
            SetAssocTableBuilder( new AssocTableBuilderOne2N(this));
        }

        /// <summary>
        /// Contructor for constructing related requests from a given string serialisation(called from outer FragmentRequest).
        /// </summary>
        /// <param name="listContainer">The outer FragmentRequest.</param>
        /// <param name="value">The string that represents the serialized.</param>
        /// <param name="pos">The current read position.</param>
        internal FragmentRequestRelatedOne2N(SPSDataRelationBase listContainer, string value, ref int pos)
            : base(listContainer, value, ref pos) {
            var ser = new PrimitiveSerializer();
            // The count of nested requests is stored after the base fields, and every read moves
            // pos forward.
            var count = ser.DeSerializeInt(value, ref pos);
            for (var i = 0; i < count; i++) {
                // Each child reads its own fields and its own children from the shared pos, so
                // this order must match the order they were written in. The children get keys 0 to
                // count-1 and share the same outer container.
                SubRequests.Add(i, new FragmentRequestRelatedOne2N(listContainer, value, ref pos));
            }
            // The helper names are set only after every nested request has been read.
            FillHelperAttributes();
            SetAssocTableBuilder( new AssocTableBuilderOne2N(this));
        }

        #endregion

        #region properties

        /// <inheritdoc />
        internal override AttributeRelationSide AttributeRelationSide {
            get { return AttributeRelationSide.One2N; }
        }

        /// <summary>
        /// In a one-to-N relation the other side's class table acts as the association table. Its
        /// GUID and name come from RelationOtherSide, the outer side joins on "ID", and the inner
        /// side joins on the other side's relation attribute, so more than one row may match.
        /// </summary>
        private void FillHelperAttributes() {
            HasAlwaysSingleResult = false;

            AssocTableOuterAttributeName = "ID";
            AssocTableInnerAttributeName = ObjectAttribute.RelationAttributeOtherSide.Name;
            AssocTableGuid = ObjectAttribute.RelationOtherSide.ID;
            AssocTableClassName = ObjectAttribute.RelationOtherSide.Name;
        }

        #endregion

        #region reaction to changes

        /// <summary>
        /// Transfers the changes to database assoc.
        /// </summary>
        internal override void TransferRelationChangesToDBAssoc(SPSTransaction spsTransaction) {
            base.TransferRelationChangesToDBAssoc(spsTransaction);

            // When no association table was loaded, there is nothing to rewrite.
            if (AssocTableDBSet == null)
                return;

            // added changes
            var changes = AssocTableDBSet.Select(null, null, DataViewRowState.Added);
            foreach (var row in changes) {
                foreach (DataColumn column in AssocTableDBSet.Columns) {
                    // The ID column is left alone so the row keeps its key.
                    if (column.ColumnName == "ID")
                        continue;
                    var newValue = row[column, DataRowVersion.Current];
                    // The column is cleared first and then accepted, so a non-null value ends up
                    // with null as its original version and the value as its current version, and
                    // the row leaves the Added state.
                    if (row[column, DataRowVersion.Current] != DBNull.Value) {
                        row[column] = DBNull.Value;
                    }
                    row.AcceptChanges();
                    row.BeginEdit();
                    row[column] = newValue;
                    row.EndEdit();
                }
            }

            // deleted changes
            changes = AssocTableDBSet.Select(null, null, DataViewRowState.Deleted);
            foreach (var row in changes) {
                // Constraints are turned off while this row is restored and edited, and turned
                // back on at the end of the row's loop body.
                DataSet.EnforceConstraints = false;
                // RejectChanges takes the row out of the Deleted state and restores its earlier
                // values so it can be edited.
                row.RejectChanges();
                // Writing null to a column that is already null would not count as a change. A
                // type-fitting placeholder is therefore written and accepted first. For example, a
                // Guid column gets Guid.Empty, then null.
                if (row.IsNull(AssocTableInnerAttributeName)) {
                    row.BeginEdit();
                    switch (ObjectAttribute.RelationAttributeOtherSide.AttributeValueType) {
                        case AttributeType.StringType:
                        case AttributeType.StringTypeShort:
                            row[AssocTableInnerAttributeName] = "";
                            break;
                        case AttributeType.GuidType:
                            row[AssocTableInnerAttributeName] = Guid.Empty;
                            break;
                        case AttributeType.IntType:
                        case AttributeType.LongType:
                        case AttributeType.FloatType:
                        case AttributeType.BoolType:
                        case AttributeType.DecimalType:
                            row[AssocTableInnerAttributeName] = 0;
                            break;
                        case AttributeType.DateType:
                            row[AssocTableInnerAttributeName] = DateTime.MinValue;
                            break;
                        // Any relation attribute type that has no placeholder here stops the
                        // transfer with an exception.
                        default:
                            throw new SPSDataEngineException(typeof(FragmentRequestRelatedOne2N),
                                                             "IllegalTypeRelationAttribute");
                    }
                    row.EndEdit();
                    row.AcceptChanges();
                }
                // The deleted link reaches the builder as this row's relation column set to null,
                // while the other-side row itself is kept.
                row.BeginEdit();
                row[AssocTableInnerAttributeName] = DBNull.Value;
                row.EndEdit();
                DataSet.EnforceConstraints = true;
            }
        }

        #endregion

        #region Make persistent

        /// <summary>
        /// Only the association table is added, with attribute security checked and pre/post
        /// security not checked.
        /// </summary>
        internal override void AddTablesToBuilderForChange(UpdateCommandBuilder builder, Guid typeId) {
            if (AssocTableDBSet == null)
                return;
            builder.AddTableInstructions(AssocTableDBSet, AttributeSecurity.Check, typeId, PrePostSecurity.NoCheck,
                                         null);
        }

        #endregion
    }
}
