/*
 * Fragment request for a many-to-one attribute whose reference is a column of the owning class
 * itself. Its association table is therefore that class, with inner column "ID" and outer column
 * the attribute. Before persisting, PersistAssocChangesInRelationDataSet compares each changed
 * object row with its association row or with its own original value, then calls AddRef or
 * RemoveRef. The overrides of those reference methods also write the attribute column in
 * ObjectClassTable. When changes are transferred to the database association table, deleted links
 * null the parent row's reference and added or modified links are copied column by column into the
 * parent row.
 */
#region

using System;
using System.Data;
using System.Globalization;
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
    public class FragmentRequestRelatedN2One : FragmentRequestRelated
    {
        #region Constructor

        internal FragmentRequestRelatedN2One(ObjectClass baseClass, 
            ObjectAttribute relatedAttribute, 
            ObjectClass relatedClass, 
            SPSDataRelationBase container,
            int relationNo) 
            : base (baseClass, relatedAttribute, relatedClass, container, relationNo){
            FillHelperAttributes();
            SetAssocTableBuilder(new AssocTableBuilderN2One(this));
        }

        /// <summary>
        /// Reads the base part, then a count of nested N2One requests stored under SubRequests keys
        /// 0 to count-1. FillHelperAttributes runs afterwards because it reads ObjectAttribute.
        /// </summary>
        internal FragmentRequestRelatedN2One(SPSDataRelationBase listContainer, string value, ref int pos) : base(listContainer, value, ref pos) {
            PrimitiveSerializer ps = new PrimitiveSerializer();
            int count = ps.DeSerializeInt(value, ref pos);
            for (int i = 0; i < count; i++) {
                SubRequests.Add(i, new FragmentRequestRelatedN2One(listContainer, value, ref pos));
            }

            FillHelperAttributes();
            SetAssocTableBuilder(new AssocTableBuilderN2One(this));
        }

        #endregion Constructor

        /// <summary>
        /// Unchanged and deleted object rows are skipped. When AssocTable holds rows, each object
        /// row is compared with the association row found by its ID. Otherwise the row's Current
        /// and Original versions of the attribute are compared. The base method runs after all rows
        /// are handled.
        /// </summary>
        internal override void PersistAssocChangesInRelationDataSet() {
            if (ObjectClassTable != null) {
                foreach (DataRow dr in ObjectClassTable.Rows) {
                    if (dr.RowState == DataRowState.Unchanged || dr.RowState == DataRowState.Deleted) {
                        continue;
                    }

                    Guid innerGuid = ((Guid)dr["ID"]);
                    DataColumn relationColumn = ObjectClassTable.Columns[ObjectAttribute.Name];

                    // Wenn wir Refs haben, behandeln sie diese
                    if (AssocTable != null) {
                        if (AssocTable.Rows.Count != 0) {
                            DataRow derAssoc = AssocTable.Rows.Find(innerGuid);
                            // Example: the association row links object A to X. If A's attribute
                            // is now null, RemoveRef(X, A) is called; if it is now Y, AddRef(Y, A)
                            // is called. The null case is tested first, so the second branch never
                            // casts a null to Guid.
                            if ((dr.IsNull(relationColumn, DataRowVersion.Current)) && (derAssoc != null)) {
                                RemoveRef((Guid)derAssoc[AssocTableOuterAttributeName], innerGuid);
                            }
                            else if (derAssoc != null && !derAssoc[AssocTableOuterAttributeName].Equals(dr[ObjectAttribute.Name, DataRowVersion.Current])) {
                                AddRef((Guid)dr[relationColumn, DataRowVersion.Current], innerGuid);
                            }
                        }
                    }
                    // Anderenfalls müssen wir die Referenzen anpassen, dafür sollte die Originalspalte
                    // und die Modified Spalte vorhanden sein.
                    if (AssocTable == null || AssocTable.Rows.Count == 0) {
                        // Die Spalte ist NOT NULL nicht null und sie ist geändert und sie weicht von der Originalspalte ab
                        if (!dr.IsNull(relationColumn, DataRowVersion.Current) && (((dr.RowState == DataRowState.Modified) && (dr.IsNull(relationColumn, DataRowVersion.Original) || !dr[relationColumn, DataRowVersion.Current].Equals(dr[relationColumn, DataRowVersion.Original]))) || (dr.RowState == DataRowState.Added))) {
                            // Without association rows: an added row with value Y, or a modified
                            // row that went from null or X to Y, leads to AddRef(Y, id).
                            AddRef((Guid)dr[relationColumn, DataRowVersion.Current], innerGuid);
                        }
                        // Die Spaltte ist NULL, Zustand geändert und hatte aber vorher einen Wert
                        if (dr.IsNull(relationColumn, DataRowVersion.Current) && (dr.RowState == DataRowState.Modified) && !(dr.IsNull(relationColumn, DataRowVersion.Original))) {
                            // A modified row that went from X to null leads to RemoveRef(X, id),
                            // using the Original version because Current is null.
                            RemoveRef((Guid)dr[relationColumn, DataRowVersion.Original], innerGuid);
                        }
                    }
                }
            }
            base.PersistAssocChangesInRelationDataSet();
        }


        internal override AttributeRelationSide AttributeRelationSide {
            get { return AttributeRelationSide.N2One; }
        }

        #region Helper
        
        /// <summary>
        /// N:1 always has a single result. The association table is the attribute's own class,
        /// keyed by "ID", with the attribute as the outer column.
        /// </summary>
        private void FillHelperAttributes() {
            HasAlwaysSingleResult = true;
            AssocTableOuterAttributeName = ObjectAttribute.Name;
            AssocTableInnerAttributeName = "ID";
            AssocTableGuid = ObjectAttribute.BelongsToSchemaObjectClass.ID;
            AssocTableClassName = ObjectAttribute.BelongsToSchemaObjectClass.Name;
        }
        
        #endregion Helper
        #region Assoc Column Operations

        /// <summary>
        /// Any pending update row for the same inner ID is deleted first, so an object keeps at
        /// most one pending reference row. AcceptChanges then leaves the new row Unchanged, and its
        /// status is kept in the Update-Status column. Finally refID is mirrored into the object's
        /// attribute column when that row exists.
        /// </summary>
        internal override void AddRefToUpdateTable(Guid refID, Guid innerGuid) {
            foreach (DataRow dr in UpdateTable.Select("[" + AssocTableInnerAttributeName + "]=Convert('" + innerGuid + "', 'System.Guid')")) {
                dr.Delete();    
            }
            
            DataRow dNewRow = UpdateTable.NewRow();

            dNewRow["Update-Status"] = FragmentRequestRelated.UpdateStatus.Inserted;
            dNewRow[AssocTableInnerAttributeName] = innerGuid;
            dNewRow[AssocTableOuterAttributeName] = refID;
            UpdateTable.Rows.Add(dNewRow);
            UpdateTable.AcceptChanges();

            DataRow rowOfInnerClassTable = ObjectClassTable.Rows.Find(innerGuid);
            if (rowOfInnerClassTable != null) {
                rowOfInnerClassTable[ObjectAttribute.Name] = refID;
            }
        }

        /// <summary>
        /// Clears the object's attribute column before the base method records the removal.
        /// </summary>
        internal override void RemoveRef(Guid refID, bool refIDIsNull, Guid innerGuid, Guid manyToManyID) {
            DataRow rowOfInnerClassTable = ObjectClassTable.Rows.Find(innerGuid);
            if (rowOfInnerClassTable != null) {
                rowOfInnerClassTable[ObjectAttribute.Name] = DBNull.Value;            
            }
            base.RemoveRef(refID, refIDIsNull, innerGuid, manyToManyID);
        }
            
        #endregion

        #region Conflict Resolution

        /// <summary>
        /// Expression on the other-side relation attribute, left-joined as "B-0", with NOT IN over
        /// the inner IDs of update rows whose status is Deleted, or just FragmentID when set.
        /// Returns null when no IN expression results.
        /// </summary>
        internal override BaseExpression WhereDeleteExpression {
            get {
                AttributeExpression ae = new AttributeExpression(ObjectAttribute.RelationAttributeOtherSide.Name);
                ae.JoinType = JoinType.LeftJoin;
                ae.JoinName = "B-0";
                FunctionOperatorExpression foe;
                
                if (HasFragmentId) {
                    foe = BuildInExpression(UpdateTable.Select(string.Format(CultureInfo.InvariantCulture, "[Update-Status]={0} AND [{1}] = '{2}'", (int)UpdateStatus.Deleted, AssocTableInnerAttributeName, FragmentID),
                        "[" + AssocTableInnerAttributeName + "] ASC"), AssocTableInnerAttributeName, "ID");
                } else {
                    foe = BuildInExpression(UpdateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture),
                        "[" + AssocTableInnerAttributeName + "] ASC"), AssocTableInnerAttributeName, "ID");
                }
                
                if (foe != null) {
                    foe.SetInFunctionType(InFunctionType.NotIn);
                    ae.ChildExpression = foe;
                    return ae;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs after the base transfer. Deleted association rows are briefly restored so their
        /// parent row can be reached, because a deleted row has no Current version for
        /// GetParentRow. The parent's outer column is then nulled and the row is deleted again,
        /// with constraints off around the steps. Added and modified rows copy every column into
        /// their parent row. AcceptChanges comes last, so these rows are not processed twice.
        /// </summary>
        internal override void TransferRelationChangesToDBAssoc(SPSTransaction spsTransaction) {
            base.TransferRelationChangesToDBAssoc(spsTransaction);
            if (AssocTableDBSet != null) {
                DataRow[] drs = AssocTableDBSet.Select(null, null, DataViewRowState.Deleted);
                foreach (DataRow dr in drs) {
                    DataSet.EnforceConstraints = false;
                    dr.RejectChanges();
                    DataRow pr = dr.GetParentRow(AssocRelationDBSetName);
                    if (pr != null) {
                        pr.BeginEdit();
                        pr[AssocTableOuterAttributeName] = DBNull.Value;
                        pr.EndEdit();
                    }
                    dr.Delete();                        
                    DataSet.EnforceConstraints = true;
                }
                foreach (DataRow dr in AssocTableDBSet.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent)) {
                    DataRow pr = dr.GetParentRow(AssocRelationDBSetName);
                    foreach (DataColumn dc in AssocTableDBSet.Columns) {
                        pr.BeginEdit();
                        pr[dc.ColumnName] = dr[dc];
                        pr.EndEdit();
                    }
                }
                AssocTableDBSet.AcceptChanges();
            }            
        }
        
        #endregion

        #region Update Operations

        /// <summary>
        /// Adds no tables to the builder for this side.
        /// </summary>
        internal override void AddTablesToBuilderForChange(UpdateCommandBuilder builder, Guid typeId) {
            return;
        }

        /// <summary>
        /// After the base deletion, each update row with status Deleted nulls the attribute column
        /// of the object row with the same ID. Here "ID" is also the inner column name.
        /// </summary>
        protected override void AssocTableDeleteRows(DataTable updateTable) {
            base.AssocTableDeleteRows(updateTable);
            // N:1 Relationen: Eigenschaft in veränderten Objekten NullAbhängigkeitsklasse zurücksetzen
            DataRow[] drUpdate = updateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture));
            foreach (DataRow dr in drUpdate) {
                DataRow drObjClass = ObjectClassTable.Rows.Find(dr["ID"]);
                if (drObjClass != null) {
                    drObjClass[ObjectAttribute.Name] = DBNull.Value;
                }
            }
        }
        #endregion
    }
}
