/*
 * Keeps the related objects of one relation attribute as tables in a container's shared DataSet
 * and collects reference edits to be written back later. A load reads the IDs in the base class
 * table and builds a filter from them and from any pending changes. The rows it returns fill a
 * data table and an association table, which are then linked by DataRelations. AddRef, RemoveRef,
 * ClearRefs and edits made on the association table are not written straight away; each becomes a
 * row with an Update-Status in an UpdateTable that lives in the container's RelationDataSet.
 * TransferRelationChangesToDBAssoc then loads only the affected stored rows into a scratch table
 * with the ".255" suffix and applies deletes, inserts and updates there. Several methods switch
 * _relationNo to 255 for a while, which changes every derived table and relation name, and then
 * restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Related;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.Common;
using ObjectRelationType = talnerex.SPS.DataLayer.Schema.ObjectRelationType;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// Subclasses supply AttributeRelationSide and must call SetAssocTableBuilder before a load,
	/// because FinalizeLoad calls Build on that builder.
	/// </summary>
	public abstract class FragmentRequestRelated : FragmentRequestBase
	{
		/// <summary>
		/// Owner of BaseDataSet, which holds the base class table, the loaded data and association
		/// tables and their relations, and of RelationDataSet, which holds UpdateTable.
		/// </summary>
		private readonly SPSDataRelationBase _container;
		private Guid _baseClassId;
		private readonly string _baseClassName;
		private Guid _relatedAttributeId;
		private readonly string _relatedAttributeName;
		private Guid _fragmentId;
		private readonly ObjectAttribute _objectAttribute;
		/// <summary>
		/// A value of -1 leaves the derived names without a suffix; any other value is appended as
		/// ".N". For example, base association name "Rel.Items" with 2 becomes "Rel.Items.2". The
		/// value 255 is the scratch suffix used by the DB-set methods.
		/// </summary>
		private int _relationNo;
		/// <summary>
		/// Column of the association table that holds the base object's ID;
		/// AddAssocRelationToDataSet links it to the ID column of ObjectClassTable.
		/// </summary>
		private string _assocTableInnerAttributeName;
		/// <summary>
		/// Column of the association table that holds the referenced object's ID;
		/// AddDataRelationToDataSet links it to the ID column of the data table.
		/// </summary>
		private string _assocTableOuterAttributeName;
		private Guid _assocTableGuid;
		private string _assocTableClassName;
		private Related.AssocTableBuilder _assocTableBuilder;
		/// <summary>
		/// When true, AssocTableInsertRows rewrites an already stored single link instead of
		/// leaving it untouched.
		/// </summary>
		private bool _hasAlwaysSingleResult;
		/// <summary>
		/// Created lazily by SubRequests. Serialize, Remove and
		/// PersistAssocChangesInRelationDataSet pass through it to the nested requests.
		/// </summary>
		private Dictionary<int, FragmentRequestRelated> _subRequests;
		private readonly FragmentRequestExtensionOrdered _extensionOrdered;
		/// <summary>
		/// Copy of RelationDataSet taken in PrepareBuildCommand. LoadCatchHandler puts it back so
		/// that pending reference changes survive a failed load.
		/// </summary>
		private DataSet _tryRelationClone;
		/// <summary>
		/// Set to false only while TransferRelationChangesToDBAssoc loads stored rows, so that this
		/// load adds no DataRelations.
		/// </summary>
		private bool _createRelations;

		internal abstract AttributeRelationSide AttributeRelationSide { get; }

		/// <summary>
		/// Queries the related class with All and List columns and no additional columns. Relation
		/// number -1 gives unsuffixed names, and only attribute-level security applies.
		/// </summary>
		internal FragmentRequestRelated(ObjectClass baseClass, ObjectAttribute relatedAttribute, ObjectClass relatedClass, SPSDataRelationBase container)
			: base(relatedClass, ColumnSelectOption.All | ColumnSelectOption.List, "")
		{
			IsBaseRequest = false;
			_baseClassId = baseClass.ID;
			_baseClassName = baseClass.Name;
			_relatedAttributeId = relatedAttribute.ID;
			_objectAttribute = relatedAttribute;
			_relatedAttributeName = _objectAttribute.Name;
			// Needs only _objectAttribute, which is assigned just above, so it can run before
			// _container is set.
			AddRelationAttributeToColumns();
			_relationNo = -1;
			_createRelations = true;
			_container = container;
			IsSecured = IsSecured.OnlyAttribute;
			// Count, Start and OrderBy delegate to this extension, so it must exist before any of
			// them is read or written.
			_extensionOrdered = AddExtension(new FragmentRequestExtensionOrdered()) as FragmentRequestExtensionOrdered;
		}

		/// <summary>
		/// Adds the other side's relation column, so that loaded rows carry the value that points
		/// back to their base object. Virtual other sides and columns already present are skipped,
		/// which avoids a duplicate entry. SetColumnExpressionTable calls this again after the base
		/// rebuilds the column list.
		/// </summary>
		private void AddRelationAttributeToColumns()
		{
			// Ist OtherSide definiert und wird nicht behandelt wie eine View, dann die Relation OtherSide Spalte Vorsichthalber in ColumnExpressionTable eintragen
			if (_objectAttribute.RelationAttributeOtherSide != null
				&& !_objectAttribute.RelationAttributeOtherSide.IsVirtual
				&& !ColumnExpressionTable.Contains(_objectAttribute.RelationAttributeOtherSide.Name))
			{
				ColumnExpressionTable.Add(AttributeExpression.BuildFromSchemaObjectAttribute(_objectAttribute.RelationAttributeOtherSide));
			}
		}

		internal FragmentRequestRelated(ObjectClass baseClass, ObjectAttribute relatedAttribute, ObjectClass relatedClass, SPSDataRelationBase container, int relationNo)
			: this(baseClass, relatedAttribute, relatedClass, container)
		{
			_relationNo = relationNo;
		}

		/// <summary>
		/// Reads the base-class ID, attribute ID, relation number, fragment ID, where text, Count,
		/// Start and order-by list in the order SerializeToString writes them after the base part.
		/// </summary>
		internal FragmentRequestRelated(SPSDataRelationBase listContainer, string value, ref int pos)
			: base(value, ref pos)
		{
			_container = listContainer;
			IsBaseRequest = false;
			PrimitiveSerializer serializer = new PrimitiveSerializer();
			string baseClassIdText = serializer.DeSerializeString(value, ref pos);
			_baseClassId = new Guid(baseClassIdText);
			string relatedAttributeIdText = serializer.DeSerializeString(value, ref pos);
			_relatedAttributeId = new Guid(relatedAttributeIdText);
			_relationNo = serializer.DeSerializeInt(value, ref pos);
			string fragmentIdText = serializer.DeSerializeString(value, ref pos);
			// Fragment text that does not parse falls back to Guid.Empty, so HasFragmentId is
			// false and every base row is used.
			try
			{
				_fragmentId = new Guid(fragmentIdText);
			}
			catch
			{
				_fragmentId = Guid.Empty;
			}
			Where = serializer.DeSerializeString(value, ref pos);
			// Must come before Count and Start are set, since both write into this extension.
			_extensionOrdered = AddExtension(new FragmentRequestExtensionOrdered()) as FragmentRequestExtensionOrdered;
			Count = serializer.DeSerializeInt(value, ref pos);
			Start = serializer.DeSerializeInt(value, ref pos);
			int orderByCount = serializer.DeSerializeInt(value, ref pos);
			// A count of 0 leaves OrderBy unset, which matches how a null OrderBy is written.
			if (orderByCount > 0)
			{
				OrderBy = new string[orderByCount];
				for (int i = 0; i < orderByCount; i++)
				{
					OrderBy[i] = serializer.DeSerializeString(value, ref pos);
				}
			}
			// Class and attribute names are not stored; they are looked up again by ID in the
			// schema manager of the current SchemaContext.
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(SchemaContext);
			ObjectClass baseClass = schemaManager.GetClass(_baseClassId);
			_baseClassName = baseClass.Name;
			_objectAttribute = baseClass.AttributeTable[_relatedAttributeId];
			_relatedAttributeName = _objectAttribute.Name;
			_createRelations = true;
		}

		internal override void SerializeToString(StringBuilder sb)
		{
			base.SerializeToString(sb);

			PrimitiveSerializer serializer = new PrimitiveSerializer();
			serializer.Serialize(sb, _baseClassId.ToString());
			serializer.Serialize(sb, _relatedAttributeId.ToString());
			serializer.Serialize(sb, _relationNo);
			serializer.Serialize(sb, _fragmentId.ToString());
			serializer.Serialize(sb, Where);
			serializer.Serialize(sb, Count);
			serializer.Serialize(sb, Start);
			// The length is written before the strings so the reader knows how many to read. A
			// null list is written as 0.
			if (OrderBy != null)
			{
				serializer.Serialize(sb, OrderBy.Length);
				serializer.Serialize(sb, OrderBy);
			}
			else
				serializer.Serialize(sb, 0);
			// Sub-requests follow their count, each serialized in full by the same method.
			if (_subRequests != null)
			{
				serializer.Serialize(sb, _subRequests.Count);
				foreach (FragmentRequestRelated fr in _subRequests.Values)
					fr.SerializeToString(sb);
			}
			else
				serializer.Serialize(sb, 0);
		}

		/// <summary>
		/// A null final filter means the load fetches no rows and builds only the table schema.
		/// This happens when DataWhereExpression yields null or when read access is denied.
		/// </summary>
		internal override bool OnlyBuildSchema
		{
			get
			{
				if (WhereExpressionFinal == null)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Called when a load fails. It drops the tables and relations that may already exist for
		/// this request and restores the RelationDataSet snapshot.
		/// </summary>
		internal override void LoadCatchHandler()
		{
			RemoveRefTables();
			_container.RelationDataSet = _tryRelationClone;
		}

		/// <summary>
		/// Relations are added last because they need the base table, the association table and the
		/// data table, and the builder creates or shapes the association table first.
		/// </summary>
		internal override void FinalizeLoad()
		{
            base.FinalizeLoad();

            _assocTableBuilder.Build();

			AddExtendedPropertiesToAssocTable();
			FinalizeObjectTable();
			FinalizeDataTable();
			AddRelationsToDataSet();
		}

		/// <summary>
		/// Computes the filter, then applies the read check. It snapshots pending changes for
		/// LoadCatchHandler, points the load at the shared BaseDataSet and clears the old tables,
		/// all before the base builds the command.
		/// </summary>
		internal override void PrepareBuildCommand()
		{
			SetFinalWhereCondition();

			_extensionOrdered.OrderBy = OrderByData;

			if (IsSecured != IsSecured.Unsecured)
			{
				if (_objectAttribute.SchemaManager.IsSecurityInitialized && _objectAttribute.SchemaManager.SecurityManager != null)
				{
					AttributeSecurityDenyRules securityDeny = _objectAttribute.SchemaManager.SecurityManager.CurrentUserRules;
					// If the current user's rules deny reading this attribute, clearing the filter
					// makes OnlyBuildSchema true, so the load returns an empty, schema-only
					// result.
					if (securityDeny != null && securityDeny.DenyRead.ContainsKey(_objectAttribute.ID))
					{
						WhereExpressionFinal = null;
					}
				}
			}

			_tryRelationClone = null;
			if (_container.RelationDataSet != null)
				_tryRelationClone = _container.RelationDataSet.Copy();
			DataSet = _container.BaseDataSet;
			// Removes the existing data and association tables and their relations for the current
			// names, so a reload does not clash with them.
			RemoveRefTables();
			base.PrepareBuildCommand();
		}

		private void SetFinalWhereCondition()
		{
			WhereExpressionFinal = DataWhereExpression;
		}

		internal override void SetColumnExpressionTable()
		{
			base.SetColumnExpressionTable();
			AddRelationAttributeToColumns();
		}

		/// <summary>
		/// The Load overloads chain downwards: the fragment ID, then the column option, then filter
		/// and paging, and finally the base Load.
		/// </summary>
		public void Load(Guid fragmentID, ColumnSelectOption columnSelectOption, string additionalColumns, string whereClause, int count, int start, params string[] orderBy)
		{
			FragmentID = fragmentID;
			Load(columnSelectOption, additionalColumns, whereClause, count, start, orderBy);
		}

		public void Load(ColumnSelectOption columnSelectOption, string additionalColumns, string whereClause, int count, int start, params string[] orderBy)
		{
			// Basic columns are always added to whatever option the caller passes.
			ColumnSelectOption = columnSelectOption | ColumnSelectOption.Basic;
			Load(additionalColumns, whereClause, count, start, orderBy);
		}

		public void Load(string additionalColumns, string whereClause, int count, int start, params string[] orderBy)
		{
			AdditionalColumns = additionalColumns;
			Where = whereClause;
			Count = count;
			Start = start;
			OrderBy = orderBy;
			Load();
		}

		/// <summary>
		/// Count, Start and OrderBy are stored only in the ordered extension, not in this class.
		/// </summary>
		public int Count { get => _extensionOrdered.Count; set => _extensionOrdered.Count = value; }
		public int Start { get => _extensionOrdered.Start; set => _extensionOrdered.Start = value; }
		public string[] OrderBy { get => _extensionOrdered.OrderBy; set => _extensionOrdered.OrderBy = value; }

		#region Public Relation Methods and properties

		/// <summary>
		/// Entfernt alle Relation-Tabellen aus dem DataSet
		/// </summary>
		public void Remove()
		{
			// Each sub-request only runs RemoveRefTables, so requests nested deeper than one level
			// are not visited.
			RemoveRefTables();
			if (_subRequests != null)
			{
				foreach (FragmentRequestRelated fragmentRequestRelated in _subRequests.Values)
					fragmentRequestRelated.RemoveRefTables();
			}
		}

		/// <summary>
		/// With Guid.Empty as fragment, the inner ID is the first base row. CheckRefArguments
		/// rejects this when the base table holds more than one row.
		/// </summary>
		public void AddRef(Guid refID)
		{
			AddRef(refID, Guid.Empty);
		}

		public void AddRef(Guid refID, Guid fragmentID)
		{
			// Throws before anything is recorded if the base table is empty, ambiguous or lacks
			// the fragment. An empty inner ID afterwards makes the call do nothing.
			CheckRefArguments(fragmentID);
			Guid innerGuid = GetInnerGuidForRefAction(fragmentID);
			if (innerGuid == Guid.Empty)
				return;
			AddRefToUpdateTable(refID, innerGuid);
		}

		public ArrayList GetRef()
		{
			return GetRef(Guid.Empty);
		}

		public ArrayList GetRef(SPSTransaction spsTransaction)
		{
			return GetRef(Guid.Empty, spsTransaction);
		}

		public ArrayList GetRef(Guid fragmentID)
		{	
			// Runs the transactional overload inside a new SPSTransactionScope that is completed
			// only when it returns normally. The whole block runs through the TransientRetry
			// executor.
			return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
			{
				using (SPSTransactionScope scope = new SPSTransactionScope())
				{
					ArrayList result = GetRef(fragmentID, SPSTransaction.Current);
					scope.Complete();
					return result;
				}
			});
		}

		/// <summary>
		/// Merges pending and stored links for one base object. Pending rows that are not Deleted
		/// come first. Stored rows follow, skipping any pair that already has a pending row.
		/// Example: stored A and B, pending Inserted C and Deleted B. The pending pass gives C; the
		/// stored pass adds A and skips B, so the result is [C, A].
		/// </summary>
		public ArrayList GetRef(Guid fragmentID, SPSTransaction spsTransaction)
		{
			ArrayList result = new ArrayList();
			Guid innerGuid = GetInnerGuidForRefAction(fragmentID);
			if (innerGuid == Guid.Empty)
				return result;
			// DataTable filter syntax; Convert is needed because the inner column is typed Guid.
			string filterExpr = string.Format(CultureInfo.InvariantCulture, "[{0}]=Convert('{1}', 'System.Guid')", new object[] { _assocTableInnerAttributeName, innerGuid });
			DataRow[] rows = UpdateTable.Select(filterExpr);
			foreach (DataRow row in rows)
			{
				if ((UpdateStatus)row["Update-Status"] == UpdateStatus.Deleted)
				{
					continue;
				}
				result.Add((Guid)row[_assocTableOuterAttributeName]);
			}
			// The scratch table is loaded only if it is not already present. FragmentID is set to
			// the requested fragment so that DataWhereExpression limits the load to that base
			// object, and it is reset in the finally block.
			if (!_container.BaseDataSet.Tables.Contains(this.BaseAssocTableName + ".255"))
			{
				Guid tmpFragID = _fragmentId;
				try
				{
					FragmentID = fragmentID;
					LoadAllCurrentDataToDBSet(spsTransaction);
				}
				finally
				{
					_fragmentId = tmpFragID;
				}
			}

			// CurrentRows leaves out stored rows that have already been marked deleted in the
			// scratch table.
			foreach (DataRow assocRow in AssocTableDBSet.Select(filterExpr, "", DataViewRowState.CurrentRows))
			{
				if (assocRow.IsNull(this._assocTableOuterAttributeName))
				{
					continue;
				}
				// A pending row of any status hides the stored pair. Deleted ones must not appear,
				// and the others were already added in the first pass.
				DataRow[] deleteRows = this.UpdateTable.Select(filterExpr + " AND [" + this._assocTableOuterAttributeName + "]=Convert('" + assocRow[this._assocTableOuterAttributeName] + "', 'System.Guid')");
				if (deleteRows.Length != 0)
				{
					continue;
				}
				result.Add((Guid)assocRow[this._assocTableOuterAttributeName]);
            }
			// Dropping the scratch table makes the next call load the stored state again.
			RemoveAssocTableDBSet();
			return result;
		}

		public void ClearRefs(SPSTransaction spsTransaction)
		{
			ClearRefs(Guid.Empty, spsTransaction);
		}

		public void ClearRefs()
		{
			ClearRefs(Guid.Empty);
		}

		public void ClearRefs(Guid fragmentID)
		{
			TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () =>
			{
				using (SPSTransactionScope scope = new SPSTransactionScope())
				{
					ClearRefs(fragmentID, SPSTransaction.Current);
					scope.Complete();
				}
			});
		}

		/// <summary>
		/// Marks every stored link of one base object for deletion and discards its pending
		/// changes. It loads the stored rows, deletes the object's pending rows, then adds a
		/// Deleted row with the stored ID for each stored association row.
		/// </summary>
		public void ClearRefs(Guid fragmentID, SPSTransaction spsTransaction)
		{
			if (ObjectClass.ClassType == ObjectClassType.ViewBasedClass)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "ViewBaseClassUpdate", new object[] { ObjectClass.Name });
			}
			Guid innerGuid = GetInnerGuidForRefAction(fragmentID);
			if (innerGuid == Guid.Empty)
				return;
			LoadAllCurrentDataToDBSet(spsTransaction);
			string filterExpr = string.Format(CultureInfo.InvariantCulture, "[{0}]=Convert('{1}', 'System.Guid')", new object[] { _assocTableInnerAttributeName, innerGuid });
			DataRow[] rows = UpdateTable.Select(filterExpr);
			foreach (DataRow row in rows)
			{
				row.Delete();
			}
			// Delete on an accepted row only marks it. AcceptChanges then removes it, so
			// UpdateTable holds only status rows and never rows in ADO.NET's Deleted state.
			UpdateTable.AcceptChanges();
			rows = AssocTableDBSet.Select(filterExpr);
			foreach (DataRow row in rows)
			{
				DataRow newRow = UpdateTable.NewRow();
				newRow[_assocTableOuterAttributeName] = row[_assocTableOuterAttributeName];
				newRow[_assocTableInnerAttributeName] = row[_assocTableInnerAttributeName];
				// The stored ID is kept so that the deletion targets that exact association
				// record.
				newRow["ID"] = row["ID"];
				newRow["Update-Status"] = UpdateStatus.Deleted;
				UpdateTable.Rows.Add(newRow);
			}
			RemoveAssocTableDBSet();
		}

		public void RemoveRef(Guid refID)
		{
			RemoveRef(refID, Guid.Empty);
		}

		/// <summary>
		/// Same checks as AddRef. The outer value is never treated as null here, so only the pair
		/// with refID is matched.
		/// </summary>
		public void RemoveRef(Guid refID, Guid fragmentID)
		{
			CheckRefArguments(fragmentID);
			Guid innerGuid = GetInnerGuidForRefAction(fragmentID);
			if (innerGuid == Guid.Empty)
				return;
			RemoveRef(refID, false, innerGuid, Guid.Empty);
		}


		public IList<Tuple<Guid, Guid>> GetAddedRefs()
		{
			return GetRefsByState(UpdateStatus.Inserted);
		}

		public IList<Tuple<Guid, Guid>> GetRemovedRefs()
		{
			return GetRefsByState(UpdateStatus.Deleted);
		}

		/// <summary>
		/// Returns (inner, outer) pairs whose status matches the argument. Rows without an outer
		/// value, or whose values do not parse as Guids, are left out.
		/// </summary>
		private IList<Tuple<Guid, Guid>> GetRefsByState(UpdateStatus state)
		{
			var list = new List<Tuple<Guid, Guid>>();
			// The enum is compared as its stored integer.
			string filterExpr = string.Format("[Update-Status]={0} AND [{1}] IS NOT NULL", (int)state, _assocTableOuterAttributeName);
			var dataRows = UpdateTable.Select(filterExpr);
			foreach (var dr in dataRows)
			{
				Guid innerGuid, outerGuid;
				if (Guid.TryParse(dr[_assocTableInnerAttributeName].ToString(), out innerGuid)
					&& Guid.TryParse(dr[_assocTableOuterAttributeName].ToString(), out outerGuid))
					list.Add(new Tuple<Guid, Guid>(innerGuid, outerGuid));
			}
			return list;
		}


		/// <summary>
		/// Entfernt alle Änderungen. Client und Datenbankdaten bleiben gegenüber einer neuerlichen Request::Load-Operation unverändert
		/// </summary>
		public void ClearRefChanges()
		{
			// Drops only the pending changes. The loaded tables and the stored data stay as they
			// are.
			UpdateTable.Clear();
			UpdateTable.AcceptChanges();
		}

		#endregion

		/// <summary>
		/// Wird nur für Vererbung verwendet, sollte IMMER die ParitalClass bereitstellen
		/// </summary>
		internal void SetAssocTableBuilder(AssocTableBuilder assocTableBuilder)
		{
			_assocTableBuilder = assocTableBuilder;
		}

		internal void RemoveRefTables()
		{
			// Attributes that implement no relation have no tables to remove.
			ObjectRelation objectRelation = _objectAttribute.ImplementedRelation;
			if (objectRelation == null)
			{
				return;
			}
			// The association table goes first; it is the child of both relations.
			RemoveRefTable(AssocTable, AssocRelation);
			RemoveRefTable(DataTable, DataRelation);
			// The count table name has no relation number, so it is removed whatever _relationNo
			// is.
			if (_container.BaseDataSet.Tables.Contains(this.BaseDataTableName + ".Count"))
			{
				_container.BaseDataSet.Tables.Remove(this.BaseDataTableName + ".Count");
			}
		}

		/// <summary>
		/// The DataSet does not let a table be removed while a relation still uses it. So the
		/// relation is removed first, then the foreign-key constraint it left on the child table,
		/// then the table.
		/// </summary>
		private void RemoveRefTable(DataTable refTable, DataRelation refRelation)
		{
			if (refRelation != null)
			{
				Constraint constraint = refRelation.ChildKeyConstraint;
				_container.BaseDataSet.Relations.Remove(refRelation);
				if (refTable != null && constraint != null)
				{
					refTable.Constraints.Remove(constraint);
				}
			}
			if (refTable != null)
			{
				DataStructureHelper.RemoveTable(_container.BaseDataSet, refTable);
			}
		}

		/// <summary>
		/// Rules for single-reference edits: the base table must have at least one row. With two or
		/// more rows a fragment must be given. A given fragment must match a row in any state,
		/// including added and deleted rows.
		/// </summary>
		private void CheckRefArguments(Guid fragmentID)
		{
			if (ObjectClassTable.Rows.Count == 0)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "RefActionClassNoElements", new object[] { _baseClassName, _relatedAttributeName });
			}
			if (ObjectClassTable.Rows.Count > 1 && fragmentID == Guid.Empty)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "RefActionClassMoreThanOneElement", new object[] { _baseClassName, _relatedAttributeName });
			}
			if (fragmentID != Guid.Empty)
			{
				DataRow[] rows = ObjectClassTable.Select("ID=Convert('" + fragmentID + "', 'System.Guid')", null, DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent | DataViewRowState.Unchanged);
				if (rows.Length == 0)
				{
					throw new SPSDataEngineException(typeof(FragmentRequestRelated), "RefActionMultifragmentNotFound", new object[] { _baseClassName, _relatedAttributeName, fragmentID });
				}
			}
		}

		/// <summary>
		/// Guid.Empty picks the first base row's ID, or Guid.Empty when there are no rows; callers
		/// treat that as nothing to do. A non-empty fragment is returned without being checked.
		/// </summary>
		internal Guid GetInnerGuidForRefAction(Guid fragmentID)
		{
			if (fragmentID == Guid.Empty)
			{
				if (ObjectClassTable.Rows.Count == 0)
					return Guid.Empty;
				return (Guid)ObjectClassTable.Rows[0]["ID"];
			}
			else
			{
				return fragmentID;
			}
		}

		/// <summary>
		/// Folds direct association-table edits into UpdateTable first, then returns the outer IDs
		/// of every pending row that is not Deleted, for all base objects. Stored links are not
		/// read.
		/// </summary>
		internal ArrayList GetCurrentRef()
		{
			PersistAssocChangesInRelationDataSet();
			ArrayList result = new ArrayList();
			foreach (DataRow row in UpdateTable.Rows)
			{
				if ((UpdateStatus)row["Update-Status"] == UpdateStatus.Deleted)
				{
					continue;
				}
				result.Add((Guid)row[_assocTableOuterAttributeName]);
			}
			return result;
		}

		/// <summary>
		/// Finding the pair again turns any pending status into Inserted. Removing and then adding
		/// the same reference therefore ends as a single Inserted row. An empty refID also matches
		/// rows whose outer value is null.
		/// </summary>
		internal virtual void AddRefToUpdateTable(Guid refID, Guid innerGuid)
		{
			if (ObjectClass.ClassType == ObjectClassType.ViewBasedClass)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "ViewBaseClassUpdate", new object[] { ObjectClass.Name });
			}
			if (innerGuid == Guid.Empty)
				return;
			StringBuilder filterExpr = new StringBuilder();
			filterExpr.AppendFormat("[{0}]=Convert('{1}', 'System.Guid')", new object[] { _assocTableInnerAttributeName, innerGuid });
			if (refID == Guid.Empty)
				filterExpr.AppendFormat(" AND ([{0}] IS NULL OR [{0}]=Convert('{1}', 'System.Guid'))", new object[] { _assocTableOuterAttributeName, refID });
			else
				filterExpr.AppendFormat(" AND [{0}]=Convert('{1}', 'System.Guid')", new object[] { _assocTableOuterAttributeName, refID });
			DataRow[] changedRows = UpdateTable.Select(filterExpr.ToString());
			if (changedRows.Length != 0)
			{
				foreach (DataRow changedRow in changedRows)
					changedRow["Update-Status"] = UpdateStatus.Inserted;
			}
			else
			{
				DataRow changedRow = UpdateTable.NewRow();
				changedRow[_assocTableInnerAttributeName] = innerGuid;
				changedRow[_assocTableOuterAttributeName] = refID;
				if (_objectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
				{
					// Many-to-many association rows have their own ID, so a new sequential one is
					// created.
					changedRow["ID"] = SequentialGuid.NewSqlGuid();
				}
				changedRow["Update-Status"] = UpdateStatus.Inserted;
				UpdateTable.Rows.Add(changedRow);
			}
			// Keeps every row Unchanged so later Select calls find it and a Delete followed by
			// AcceptChanges removes it outright.
			UpdateTable.AcceptChanges();
		}

		/// <summary>
		/// Mirror of AddRefToUpdateTable. An existing pending pair becomes Deleted; otherwise a new
		/// Deleted row is added. refIDIsNull matches a null outer value. For many-to-many the known
		/// association ID is reused, and a sequential one is generated only when none is given.
		/// </summary>
		internal virtual void RemoveRef(Guid refID, bool refIDIsNull, Guid innerGuid, Guid manyToManyID)
		{
			if (ObjectClass.ClassType == ObjectClassType.ViewBasedClass)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "ViewBaseClassUpdate", new object[] { ObjectClass.Name });
			}
			StringBuilder filterExpr = new StringBuilder();
			filterExpr.AppendFormat("[{0}]=Convert('{1}', 'System.Guid') AND [{2}]", new object[] { _assocTableInnerAttributeName, innerGuid, _assocTableOuterAttributeName });
			if (refIDIsNull)
				filterExpr.Append(" IS NULL");
			else
				filterExpr.AppendFormat("=Convert('{0}', 'System.Guid')", refID);
			DataRow[] changedRows = UpdateTable.Select(filterExpr.ToString());
			if (changedRows.Length != 0)
			{
				foreach (DataRow changedRow in changedRows)
					changedRow["Update-Status"] = UpdateStatus.Deleted;
			}
			else
			{
				DataRow changedRow = UpdateTable.NewRow();
				changedRow[_assocTableInnerAttributeName] = innerGuid;
				changedRow[_assocTableOuterAttributeName] = refID;
				if (_objectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
				{
					if (manyToManyID != Guid.Empty)
						changedRow["ID"] = manyToManyID;
					else
						changedRow["ID"] = SequentialGuid.NewSqlGuid();
				}
				changedRow["Update-Status"] = UpdateStatus.Deleted;
				UpdateTable.Rows.Add(changedRow);
			}
			UpdateTable.AcceptChanges();
		}

		/// <summary>
		/// These four look up by the current names, so they follow _relationNo and are null while
		/// the item does not exist.
		/// </summary>
		public DataRelation AssocRelation => _container.BaseDataSet.Relations[AssocRelationName];

		public DataRelation DataRelation => _container.BaseDataSet.Relations[DataRelationName];

		public DataTable DataTable => _container.BaseDataSet.Tables[DataTableName];

		public DataTable AssocTable => _container.BaseDataSet.Tables[AssocTableName];

		/// <summary>
		/// Loads the count the first time it is read and then serves the cached table.
		/// </summary>
		public DataTable CountTable
		{
			get
			{
				if (!_container.BaseDataSet.Tables.Contains(this.BaseDataTableName + ".Count"))
				{
					GetCountTable();
				}
				return _container.BaseDataSet.Tables[this.BaseDataTableName + ".Count"];
			}
		}

		/// <summary>
		/// Runs a separate request on the related class that selects a row count, using a clone of
		/// the same filter and parameters as the data load. With no filter it builds only the
		/// schema, so the table has no rows and CountAll reports 0.
		/// </summary>
		private void GetCountTable()
		{
			FragmentRequestBase request = new FragmentRequestBase(ClassID, ColumnSelectOption.List, "count(base.*) as QueryCount");
			request.SuppressSecurityColumns = true;
			request.SuppressTypeIDHelperColumn = true;
			request.SelectTableName = this.BaseDataTableName + ".Count";
			request.IsSecured = IsSecured;
			request.DataSet = _container.BaseDataSet;
			BaseExpression whereExpression = DataWhereExpression;
			if (whereExpression != null)
				request.WhereExpressionFinal = whereExpression.Clone(0);
			else
				request.WhereExpressionFinal = null;
			request.AsqlParameters.Merge(AsqlParameters);
			if (_container.BaseDataSet.Tables.Contains(request.SelectTableName))
				_container.BaseDataSet.Tables[request.SelectTableName].Clear();
			if (request.WhereExpressionFinal == null)
			{
				request.OnlyBuildSchema = true;
			}
			request.IsSecured = IsSecured;
			request.Load();
			_container.BaseDataSet.Tables[request.SelectTableName].ExtendedProperties["TableAccessType"] = Persistence.DataItemPropertyHelper.TableType.ReadOnly.ToString();
			_container.BaseDataSet.Tables[request.SelectTableName].ExtendedProperties["TableDepth"] = "1";
			_container.BaseDataSet.Tables[request.SelectTableName].ExtendedProperties["TableClassGuid"] = _objectAttribute.RelationOtherSide.ID.ToString();
			_container.BaseDataSet.Tables[request.SelectTableName].ExtendedProperties["TableClassName"] = _objectAttribute.RelationOtherSide.Name;
		}

		public int CountAll
		{
			get
			{
				if (CountTable == null || CountTable.Rows.Count == 0)
					return 0;
				// Reads the first cell of the first row, cast to int.
				return (int)CountTable.Rows[0][0];
			}
		}

		internal virtual void FinalizeObjectTable()
		{
		}

		/// <summary>
		/// For a virtual relation end the other side's class supplies the attributes; otherwise the
		/// attribute's own class does. Columns that match one of its attributes are tagged with its
		/// ID and name, and all other columns are marked read-only.
		/// </summary>
		protected virtual void AddExtendedPropertiesToAssocTableColumns()
		{
			DataTable assocTable = AssocTable;
			if (assocTable != null)
			{
				ObjectClass relatedClass;
				if (ObjectAttribute.AttributeValueType == Schema.AttributeType.VirtualRelationEnd)
					relatedClass = ObjectAttribute.RelationOtherSide;
				else
					relatedClass = ObjectAttribute.BelongsToSchemaObjectClass;
				foreach (DataColumn dc in assocTable.Columns)
				{
					if (relatedClass.AttributeTable.Contains(dc.ColumnName))
					{
						dc.ExtendedProperties["ColumnAttributeGuid"] = relatedClass.AttributeTable[dc.ColumnName].ID.ToString();
						dc.ExtendedProperties["ColumnAttributeName"] = dc.ColumnName;
					}
					else
					{
						dc.ExtendedProperties["ColumnAttributeReadOnly"] = "1";
					}
				}
			}
		}

		/// <summary>
		/// Called once when UpdateTable is created, after its Update-Status column. Both columns
		/// allow null so that links without an outer value can be recorded.
		/// </summary>
		protected virtual void AddClassColumnsToUpdateTable()
		{
			DataColumn innerColumn = UpdateTable.Columns.Add(_assocTableInnerAttributeName, typeof(Guid));
			innerColumn.AllowDBNull = true;
			DataColumn outerColumn = UpdateTable.Columns.Add(_assocTableOuterAttributeName, typeof(Guid));
			outerColumn.AllowDBNull = true;
		}

		protected void FinalizeDataTable()
		{
			DataTable dataTable = DataTable;
			if (dataTable != null)
			{
				dataTable.ExtendedProperties["TableAccessType"] = Persistence.DataItemPropertyHelper.TableType.ReadOnly.ToString();
				dataTable.ExtendedProperties["TableDepth"] = "1";
				dataTable.ExtendedProperties["TableClassGuid"] = _objectAttribute.RelationOtherSide.ID.ToString();
				dataTable.ExtendedProperties["TableClassName"] = _objectAttribute.RelationOtherSide.Name;
			}
		}

		/// <summary>
		/// Column tags are applied first. The table tags then record the names of both relations
		/// and of the inner and outer columns, so code that reads the DataSet can find the linked
		/// tables.
		/// </summary>
		protected void AddExtendedPropertiesToAssocTable()
		{
			AddExtendedPropertiesToAssocTableColumns();
			DataTable assocTable = AssocTable;
			if (assocTable != null)
			{
				assocTable.ExtendedProperties["TableAccessType"] = Persistence.DataItemPropertyHelper.TableType.Lookup.ToString();
				assocTable.ExtendedProperties["RelationClass"] = ObjectAttribute.ImplementedRelation.RelationClass.ToString();
				assocTable.ExtendedProperties["TableDepth"] = "2";
				assocTable.ExtendedProperties["TableClassGuid"] = AssocTableGuid.ToString();
				assocTable.ExtendedProperties["TableClassName"] = AssocTableClassName;
				assocTable.ExtendedProperties["LookupTableRelationObject"] = AssocRelationName;
				assocTable.ExtendedProperties["LookupTableRelationData"] = DataRelationName;
				assocTable.ExtendedProperties["LookupTableRelationAttributeName"] = ObjectAttribute.Name;
				assocTable.ExtendedProperties["LookupTableInnerClassName"] = _baseClassName;
				assocTable.ExtendedProperties["LookupTableInnerAttributeType"] = ObjectAttribute.AttributeValueType.ToString();
				assocTable.ExtendedProperties["LookupTableInnerAttribute"] = _assocTableInnerAttributeName;
				assocTable.ExtendedProperties["LookupTableOuterAttribute"] = _assocTableOuterAttributeName;
			}
		}

		/// <summary>
		/// Parent is the base table's ID and child is the inner column. It is skipped while
		/// _createRelations is false, when the inner column is missing, or when a relation of that
		/// name already exists.
		/// </summary>
		internal void AddAssocRelationToDataSet()
		{
			if (_createRelations && AssocTable != null && AssocTable.Columns.Contains(_assocTableInnerAttributeName))
			{
				if (!_container.BaseDataSet.Relations.Contains(AssocRelationName))
				{
					DataRelation relation = new DataRelation(AssocRelationName, ObjectClassTable.Columns["ID"], AssocTable.Columns[_assocTableInnerAttributeName]);
					relation.ExtendedProperties.Add("RelationClass", _objectAttribute.ImplementedRelation.RelationClass.ToString());
					_container.BaseDataSet.Relations.Add(relation);
				}
			}
		}

		/// <summary>
		/// Parent is the related objects' ID in the data table and child is the outer column of the
		/// association table.
		/// </summary>
		internal void AddDataRelationToDataSet()
		{
			if (DataTable != null && DataTable.Columns.Contains("ID") && AssocTable.Columns.Contains(_assocTableOuterAttributeName))
			{
				if (!_container.BaseDataSet.Relations.Contains(DataRelationName))
				{
					DataRelation relation = new DataRelation(DataRelationName, DataTable.Columns["ID"], AssocTable.Columns[_assocTableOuterAttributeName]);
					relation.ExtendedProperties.Add("RelationClass", _objectAttribute.ImplementedRelation.RelationClass.ToString());
					_container.BaseDataSet.Relations.Add(relation);
				}
			}
		}

		internal void AddRelationsToDataSet()
		{
			if (_createRelations)
			{
				AddAssocRelationToDataSet();
				AddDataRelationToDataSet();
			}
		}

		/// <summary>
		/// Turns ADO.NET row states in the association table into UpdateTable rows. Added rows
		/// become AddRef calls, Deleted rows become RemoveRef calls, and modified rows are matched
		/// by their original pair. Both tables are then accepted so the same edits are not applied
		/// twice. Sub-requests do the same.
		/// </summary>
		internal virtual void PersistAssocChangesInRelationDataSet()
		{
			if (AssocTable != null)
			{
				DataColumn innerColumn = AssocTable.Columns[_assocTableInnerAttributeName];
				DataColumn outerColumn = AssocTable.Columns[_assocTableOuterAttributeName];
				DataColumn idColumn = AssocTable.Columns["ID"];
				DataRow[] addedRows = AssocTable.Select(null, null, DataViewRowState.Added);
				foreach (DataRow row in addedRows)
				{
					if (!row.IsNull(innerColumn))
					{
						if (row.IsNull(outerColumn))
							AddRef(Guid.Empty, (Guid)row[innerColumn]);
						else
							AddRef((Guid)row[outerColumn], (Guid)row[innerColumn]);
					}
				}
				DataRow[] deletedRows = AssocTable.Select(null, null, DataViewRowState.Deleted);
				foreach (DataRow row in deletedRows)
				{
					Guid manyToManyId = Guid.Empty;
					if (_objectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
						manyToManyId = (Guid)row[idColumn, DataRowVersion.Original];
					if (!row.IsNull(innerColumn, DataRowVersion.Original))
					{
						if (row.IsNull(outerColumn, DataRowVersion.Original))
							RemoveRef(Guid.Empty, true, (Guid)row[innerColumn, DataRowVersion.Original], manyToManyId);
						else
							RemoveRef((Guid)row[outerColumn, DataRowVersion.Original], false, (Guid)row[innerColumn, DataRowVersion.Original], manyToManyId);
					}
				}
				DataRow[] changedRows = AssocTable.Select(null, null, DataViewRowState.ModifiedCurrent);
				foreach (DataRow row in changedRows)
				{
					StringBuilder filterString = new StringBuilder();
					filterString.AppendFormat("[{0}]", _assocTableInnerAttributeName);
					if (row.IsNull(innerColumn, DataRowVersion.Original))
						filterString.Append(" IS NULL ");
					else
						filterString.AppendFormat("=Convert('{0}', 'System.Guid')", row[innerColumn, DataRowVersion.Original]);
					filterString.AppendFormat(" AND [{0}]", _assocTableOuterAttributeName);
					if (row.IsNull(outerColumn, DataRowVersion.Original))
						filterString.Append(" IS NULL ");
					else
						filterString.AppendFormat("=Convert('{0}', 'System.Guid')", row[outerColumn, DataRowVersion.Original]);

					// Looks up the pending row by the original inner and outer values, with NULL
					// written as IS NULL.
					DataRow[] updateRows = UpdateTable.Select(filterString.ToString());
					if (updateRows.Length != 0)
					{
						DataRow updateRow = updateRows[0];
						// A pending Deleted row becomes Modified. An Inserted row keeps its
						// status, so a new link stays an insert but carries the edited values.
						if ((int)updateRow["Update-Status"] == (int)UpdateStatus.Deleted)
						{
							updateRow["Update-Status"] = UpdateStatus.Modified;
						}
						UpdateRelationDataRow(updateRow, row, DataRowVersion.Current);
					}
					else
					{
						DataRow updateRow = UpdateTable.NewRow();
						UpdateRelationDataRow(updateRow, row, DataRowVersion.Current);
						updateRow["Update-Status"] = UpdateStatus.Modified;
						UpdateTable.Rows.Add(updateRow);
					}
				}
				UpdateTable.AcceptChanges();
				AssocTable.AcceptChanges();
			}
			if (_subRequests != null)
			{
				foreach (FragmentRequestRelated fragmentRequestRelated in _subRequests.Values)
					fragmentRequestRelated.PersistAssocChangesInRelationDataSet();
			}
		}

		/// <summary>
		/// Writes pending changes into the scratch table in steps. It copies and empties
		/// UpdateTable, then loads only the affected stored rows, without security and without
		/// relations. It then applies deletes, inserts and updates, and finally relates the scratch
		/// table to the base table under relation number 255.
		/// </summary>
		internal virtual void TransferRelationChangesToDBAssoc(SPSTransaction spsTransaction)
		{
			if (UpdateTable != null && UpdateTable.Rows.Count != 0)
			{
				if (ObjectClass.ClassType == ObjectClassType.ViewBasedClass)
				{
					throw new SPSDataEngineException(typeof(FragmentRequestRelated), "ViewBaseClassUpdate", new object[] { ObjectClass.Name });
				}
				DataTable copyOfUpdateTable = UpdateTable.Copy();
				copyOfUpdateTable.AcceptChanges();
				// LoadDataToDBSet restores whatever UpdateTable held on entry. Emptying it first
				// means it is restored empty, so the changes now exist only in the copy.
				UpdateTable.Clear();
				UpdateTable.AcceptChanges();
				IsSecured tmpIsSecured = IsSecured;
				try
				{
					IsSecured = IsSecured.Unsecured;
					_createRelations = false;
					// Limits the load to related objects whose ID is the outer value of an
					// Inserted or Deleted pending row.
					BaseExpression whereExpr = ConstructWhereExpressionFromUpdateTable(copyOfUpdateTable);
					LoadDataToDBSet(whereExpr, spsTransaction);
				}
				finally
				{
					_createRelations = true;
					IsSecured = tmpIsSecured;
				}
				AssocTableDeleteRows(copyOfUpdateTable);
				AssocTableInsertRows(copyOfUpdateTable);
				AssocTableUpdateRows(copyOfUpdateTable);
				copyOfUpdateTable.Rows.Clear();
				copyOfUpdateTable.AcceptChanges();
				int tmpRelNo = _relationNo;
				try
				{
					// With 255, AssocRelationName and AssocTableName point at the scratch names,
					// so the relation is built for the scratch table.
					_relationNo = 255;
					AddAssocRelationToDataSet();
				}
				finally
				{
					_relationNo = tmpRelNo;
				}
			}
		}

		/// <summary>
		/// Rows are sorted by the outer column because BuildInExpression merges only adjacent
		/// duplicates. With a fragment set, only rows whose inner value equals it are used.
		/// </summary>
		private BaseExpression ConstructWhereExpressionFromUpdateTable(DataTable updateTable)
		{
			BaseExpression result = null;
			if (updateTable != null)
			{
				if (HasFragmentId)
				{
					result = BuildInExpression(updateTable.Select("([Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture) + " OR [Update-Status]" + "=" + ((int)UpdateStatus.Inserted).ToString(CultureInfo.InvariantCulture) + ") AND [" + _assocTableInnerAttributeName + "] = '" + _fragmentId + "'", "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
				}
				else
				{
					result = BuildInExpression(updateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture) + " OR [Update-Status]" + "=" + ((int)UpdateStatus.Inserted).ToString(CultureInfo.InvariantCulture), "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
				}
			}
			return result;
		}

		/// <summary>
		/// For each Modified row: with no stored match, a row is added, accepted, and then has
		/// column 0 written back to itself. The row then counts as edited rather than new. With one
		/// match that row is touched the same way. With several, all but the first are deleted.
		/// </summary>
		private void AssocTableUpdateRows(DataTable updateTable)
		{
			DataRow[] rows = updateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Modified).ToString(CultureInfo.InvariantCulture));
			foreach (DataRow row in rows)
			{
				DataRow[] editRows = AssocTableDBSet.Select(string.Format(CultureInfo.InvariantCulture, "[{0}]=Convert('{1}', 'System.Guid') AND [{2}]=Convert('{3}', 'System.Guid')", new[] { _assocTableOuterAttributeName, row[_assocTableOuterAttributeName], _assocTableInnerAttributeName, row[_assocTableInnerAttributeName] }));
				if (editRows.Length == 0)
				{
					DataRow newRow = AssocTableDBSet.NewRow();
					foreach (DataColumn dc in updateTable.Columns)
					{
						if (AssocTableDBSet.Columns.Contains(dc.ColumnName))
							newRow[dc.ColumnName] = row[dc];
					}
					AssocTableDBSet.Rows.Add(newRow);
					newRow.AcceptChanges();
					newRow[0] = newRow[0];
				}
				else if (editRows.Length == 1)
				{
					editRows[0][0] = editRows[0][0];
				}
				else if (editRows.Length > 1)
				{
					for (int i = 1; i < editRows.Length; i++)
						editRows[i].Delete();
					editRows[0][0] = editRows[0][0];
				}
			}
		}

		/// <summary>
		/// For each Inserted row: with no stored pair a row is added. With several, the duplicates
		/// past the first are deleted. With exactly one, nothing changes unless
		/// HasAlwaysSingleResult asks for the row to be rewritten. Select without a state argument
		/// returns current rows, so rows deleted in the earlier step are not seen.
		/// </summary>
		private void AssocTableInsertRows(DataTable updateTable)
		{
			DataRow[] rows = updateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Inserted).ToString(CultureInfo.InvariantCulture));
			foreach (DataRow row in rows)
			{
				DataRow[] nonDeletedRows = AssocTableDBSet.Select(string.Format(CultureInfo.InvariantCulture, "[{0}]=Convert('{1}', 'System.Guid') AND [{2}]=Convert('{3}', 'System.Guid')", new[] { _assocTableOuterAttributeName, row[_assocTableOuterAttributeName], _assocTableInnerAttributeName, row[_assocTableInnerAttributeName] }));
				if (nonDeletedRows.Length == 0)
				{
					DataRow newRow = AssocTableDBSet.NewRow();
					foreach (DataColumn dc in updateTable.Columns)
					{
						if (AssocTableDBSet.Columns.Contains(dc.ColumnName))
							newRow[dc.ColumnName] = row[dc];
					}
					AssocTableDBSet.Rows.Add(newRow);
				}
				else if (nonDeletedRows.Length > 1)
				{
					for (int j = 1; j < nonDeletedRows.Length; j++)
						nonDeletedRows[j].Delete();
				}
				else if (nonDeletedRows.Length == 1 && HasAlwaysSingleResult)
				{
					DataRow existingRow = nonDeletedRows[0];
					existingRow[_assocTableOuterAttributeName] = existingRow[_assocTableOuterAttributeName];
				}
			}
		}

		/// <summary>
		/// Every stored row with the same inner and outer pair is marked deleted.
		/// </summary>
		protected virtual void AssocTableDeleteRows(DataTable updateTable)
		{
			DataRow[] rows = updateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture));
			foreach (DataRow row in rows)
			{
				DataRow[] editRows = AssocTableDBSet.Select(string.Format(CultureInfo.InvariantCulture, "[{0}]=Convert('{1}', 'System.Guid') AND [{2}]=Convert('{3}', 'System.Guid')", new[] { _assocTableOuterAttributeName, row[_assocTableOuterAttributeName], _assocTableInnerAttributeName, row[_assocTableInnerAttributeName] }));
				for (int i = 0; i < editRows.Length; i++)
					editRows[i].Delete();
			}
		}

		/// <summary>
		/// Copies inner, outer, ID and, when the association table has it, TimeStamp from the
		/// chosen row version.
		/// </summary>
		private void UpdateRelationDataRow(DataRow updateRow, DataRow assocRow, DataRowVersion rowVersion)
		{
			if (ObjectClass.ClassType == ObjectClassType.ViewBasedClass)
			{
				throw new SPSDataEngineException(typeof(FragmentRequestRelated), "ViewBaseClassUpdate", new object[] { ObjectClass.Name });
			}
			updateRow[_assocTableInnerAttributeName] = assocRow[_assocTableInnerAttributeName, rowVersion];
			updateRow[_assocTableOuterAttributeName] = assocRow[_assocTableOuterAttributeName, rowVersion];
			updateRow["ID"] = assocRow["ID", rowVersion];
			if (assocRow.Table.Columns.Contains("TimeStamp"))
				updateRow["TimeStamp"] = assocRow["TimeStamp", rowVersion];
		}

		internal virtual void AddTablesToBuilderForChange(UpdateCommandBuilder builder, Guid typeId)
		{
		}

		/// <summary>
		/// Builds "conditionColumn IN (...)" from the Original values of columnName. A value equal
		/// to the one before is skipped, so duplicates merge only when adjacent. Example: sorted A,
		/// A, B gives ID IN (A, B). No rows, or Guid.Empty as the last value read, gives null.
		/// </summary>
		internal static FunctionOperatorExpression BuildInExpression(DataRow[] rows, string columnName, string conditionColumnName)
		{
			if (rows == null || rows.Length == 0)
				return null;
			FunctionOperatorExpression inExpression = new FunctionOperatorExpression(InFunctionType.In);
			inExpression.Parameter.Add(new AttributeExpression(conditionColumnName, Query.AttributeType.GuidType));
			Guid lastId = Guid.Empty;
			foreach (DataRow row in rows)
			{
				if (lastId != (Guid)row[columnName, DataRowVersion.Original])
				{
					LiteralExpression literalExpression = new LiteralExpression((Guid)row[columnName, DataRowVersion.Original], Query.AttributeType.GuidType);
					literalExpression.InternalIsParameter = true;
					inExpression.Parameter.Add(literalExpression);
					lastId = (Guid)row[columnName, DataRowVersion.Original];
				}
			}
			if (lastId != Guid.Empty)
			{
				return inExpression;
			}
			return null;
		}

		/// <summary>
		/// Loaded rows go to the data table, whose name carries the relation number.
		/// </summary>
		public override string SelectTableName => DataTableName;

		/// <summary>
		/// ID NOT IN the outer values of pending Deleted rows, limited to the fragment when one is
		/// set, so removed links are filtered out of a load.
		/// </summary>
		internal virtual BaseExpression WhereDeleteExpression
		{
			get
			{
				FunctionOperatorExpression inExpression;
				if (HasFragmentId)
				{
					inExpression = BuildInExpression(UpdateTable.Select(string.Format(CultureInfo.InvariantCulture, "[Update-Status]={0} AND [{1}] = '{2}'", (int)UpdateStatus.Deleted, _assocTableInnerAttributeName, _fragmentId), "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
				}
				else
				{
					inExpression = BuildInExpression(UpdateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Deleted).ToString(CultureInfo.InvariantCulture), "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
				}
				if (inExpression != null)
					inExpression.SetInFunctionType(InFunctionType.NotIn);
				return inExpression;
			}
		}

		/// <summary>
		/// Builds the load filter: related rows whose other-side column joins to a loaded base ID
		/// and are not pending deletes, OR rows that are pending inserts, ANDed with the caller's
		/// filter. Example: base X, pending Deleted B, Inserted C gives ((joins X) AND ID NOT IN
		/// (B)) OR ID IN (C).
		/// </summary>
		private BaseExpression DataWhereExpression
		{
			get
			{
				BaseExpression whereClause;
				if (HasFragmentId)
				{
					// OriginalRows excludes base rows added since the last accept and includes
					// rows marked deleted, so only stored base objects drive the join.
					whereClause = BuildInExpression(ObjectClassTable.Select("ID=Convert('" + _fragmentId + "', 'System.Guid')", null, DataViewRowState.OriginalRows), "ID", "ID");
				}
				else
				{
					whereClause = BuildInExpression(ObjectClassTable.Select("", "ID ASC", DataViewRowState.OriginalRows), "ID", "ID");
				}
				// Archive tables are read when the schema context is the archive or the container
				// holds archived data.
				bool useArchiveSchema = SchemaContextData.CurrentData.ArchiveContext == ArchiveContext.Archive || Container.IsArchivedData;
				AttributeExpression left = new AttributeExpression(_objectAttribute.RelationAttributeOtherSide.Name)
				{
					JoinType = JoinType.LeftJoin,
					JoinName = "B-0",
					UseArchiveSchema = useArchiveSchema
				};
				BaseExpression condition = null;
				if (whereClause != null)
				{
					left.ChildExpression = whereClause.Clone(0);
					condition = left.Clone(0);
				}
				BaseExpression deleteCondition = null;
				FunctionOperatorExpression insertedCondition = null;
				if (UpdateTable != null)
				{
					if (whereClause != null)
					{
						// The delete filter is used only together with the join. On its own it
						// would match almost every row of the related class.
						deleteCondition = WhereDeleteExpression;
					}
					if (HasFragmentId)
					{
						insertedCondition = BuildInExpression(UpdateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Inserted).ToString(CultureInfo.InvariantCulture) + " AND [" + _assocTableInnerAttributeName + "] = '" + _fragmentId + "'", "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
					}
					else
					{
						insertedCondition = BuildInExpression(UpdateTable.Select("[Update-Status]=" + ((int)UpdateStatus.Inserted).ToString(CultureInfo.InvariantCulture), "[" + _assocTableOuterAttributeName + "] ASC"), _assocTableOuterAttributeName, "ID");
					}
				}
				condition = BaseExpression.AndLogicalCombineExpressions(condition, deleteCondition);
				condition = BaseExpression.OrLogicalCombineExpressions(condition, insertedCondition);
				// When neither loaded IDs nor pending insertions exist, condition stays null and the
				// caller's filter is not applied on its own; a null condition makes the load build
				// only the schema.
				if (WhereExpression != null && condition != null)
					condition = BaseExpression.AndLogicalCombineExpressions(condition, WhereExpression.Clone(0));
				return condition;
			}
		}

		internal Dictionary<int, FragmentRequestRelated> SubRequests
		{
			get
			{
				// Created on first access, so callers never see null; the serializer and Remove
				// check the field itself instead.
				if (_subRequests == null)
					_subRequests = new Dictionary<int, FragmentRequestRelated>();
				return _subRequests;
			}
		}

		public SPSDataRelationBase Container => _container;

		internal ObjectAttribute ObjectAttribute => _objectAttribute;

		/// <summary>
		/// Created on first read inside RelationDataSet under the unsuffixed association name, so
		/// every relation number of the same attribute shares one table of pending changes.
		/// Update-Status is stored as an int. The setter replaces the table under the same name.
		/// </summary>
		internal DataTable UpdateTable
		{
			get
			{
				if (!_container.RelationDataSet.Tables.Contains(BaseAssocTableName))
				{
					DataTable relationsTable = new DataTable(BaseAssocTableName);
					relationsTable.Locale = CultureInfo.InvariantCulture;
					DataColumn action = relationsTable.Columns.Add("Update-Status", typeof(int));
					action.AllowDBNull = true;
					_container.RelationDataSet.Tables.Add(relationsTable);
					AddClassColumnsToUpdateTable();
				}
				return _container.RelationDataSet.Tables[BaseAssocTableName];
			}
			set
			{
				value.TableName = BaseAssocTableName;
				if (_container.RelationDataSet.Tables.Contains(BaseAssocTableName))
					_container.RelationDataSet.Tables.Remove(BaseAssocTableName);
				_container.RelationDataSet.Tables.Add(value);
			}
		}

		internal bool HasAlwaysSingleResult { get => _hasAlwaysSingleResult; set => _hasAlwaysSingleResult = value; }

		/// <summary>
		/// Looked up by class name, so the base class must already be loaded into BaseDataSet.
		/// </summary>
		internal DataTable ObjectClassTable => _container.BaseDataSet.Tables[_baseClassName];

		/// <summary>
		/// Example names with relation "Rel", attribute "Items" and class "Order": association
		/// table "Rel.Items", data table "Rel.ItemsData", association relation "Order.Items", data
		/// relation "Order.Items-Data".
		/// </summary>
		internal string BaseAssocTableName => _objectAttribute.ImplementedRelation.Name + "." + _objectAttribute.Name;

		internal string BaseDataTableName => _objectAttribute.ImplementedRelation.Name + "." + _objectAttribute.Name + "Data";

		internal string BaseAssocRelationName => _objectAttribute.BelongsToSchemaObjectClass.Name + "." + _objectAttribute.Name;

		internal string BaseDataRelationName => BaseAssocRelationName + "-Data";

		public string AssocTableName
		{
			get
			{
				if (_relationNo < 0)
					return BaseAssocTableName;
				else
					return BaseAssocTableName + "." + _relationNo.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal string DataTableName
		{
			get
			{
				if (_relationNo < 0)
					return BaseDataTableName;
				else
					return BaseDataTableName + "." + _relationNo.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal string AssocRelationName
		{
			get
			{
				if (_relationNo < 0)
					return BaseAssocRelationName;
				else
					return BaseAssocRelationName + "." + _relationNo.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal string DataRelationName
		{
			get
			{
				if (_relationNo < 0)
					return BaseDataRelationName;
				else
					return BaseDataRelationName + "." + _relationNo.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal Guid AssocTableGuid { get => _assocTableGuid; set => _assocTableGuid = value; }

		public string AssocTableClassName { get => _assocTableClassName; set => _assocTableClassName = value; }

		public string AssocTableInnerAttributeName { get => _assocTableInnerAttributeName; set => _assocTableInnerAttributeName = value; }

		public string AssocTableOuterAttributeName { get => _assocTableOuterAttributeName; set => _assocTableOuterAttributeName = value; }

		private string[] OrderByData => OrderBy;

		/// <summary>
		/// Loads the stored rows of the current fragment, or of all base rows, into the scratch
		/// tables, with no extra filter.
		/// </summary>
		internal void LoadAllCurrentDataToDBSet(SPSTransaction spsTransaction)
		{
			LoadDataToDBSet(null, spsTransaction);
		}

		/// <summary>
		/// Runs a bare internal load. It selects list columns plus ID and, unless the other side is
		/// a virtual end, the back-reference column. Security and type-helper columns, paging,
		/// ordering and the extension are switched off. The relation number is 255 and the filter
		/// is the given one. Every setting is restored in the finally block.
		/// </summary>
		internal void LoadDataToDBSet(BaseExpression whereExpression, SPSTransaction spsTransaction)
		{
			// UpdateTable is emptied during the load, so DataWhereExpression adds no pending
			// inserts or deletes and the load reflects only the stored state.
			DataTable tmpUpdateTable = UpdateTable.Copy();
			UpdateTable.Clear();
			UpdateTable.AcceptChanges();
			ColumnSelectOption tmpColumnSelectOption = ColumnSelectOption;
			ColumnSelectOption = ColumnSelectOption.List;
			string tmpAdditionalColumns = AdditionalColumns;
			if (_objectAttribute.RelationAttributeOtherSide.AttributeValueType != Schema.AttributeType.VirtualRelationEnd)
				AdditionalColumns = "ID, " + _objectAttribute.RelationAttributeOtherSide.Name;
			else
				AdditionalColumns = "ID";
			bool tmpSuppressSecurityColumns = SuppressSecurityColumns;
			SuppressSecurityColumns = true;
			bool tmpSuppressTypeIDHelperColumn = SuppressTypeIDHelperColumn;
			SuppressTypeIDHelperColumn = true;
			int tmpStart = Start;
			Start = 0;
			int tmpCount = Count;
			Count = 0;
			int tmpRelationNo = _relationNo;
			_relationNo = 255;
			BaseExpression tmpWhereExpressionFinal = WhereExpression;
			WhereExpression = whereExpression;
			String[] tmpOrderBy = OrderBy;
			OrderBy = null;
			FragmentRequestExtension tmpExtension = Extension;
			ExtensionInternal = null;
			RequestType = RequestType.Internal;
			try
			{
				Load(spsTransaction);
			}
			finally
			{
				SuppressSecurityColumns = tmpSuppressSecurityColumns;
				SuppressTypeIDHelperColumn = tmpSuppressTypeIDHelperColumn;
				AdditionalColumns = null;
				ColumnSelectOption = tmpColumnSelectOption;
				Start = tmpStart;
				Count = tmpCount;
				OrderBy = tmpOrderBy;
				UpdateTable = tmpUpdateTable;
				_relationNo = tmpRelationNo;
				AdditionalColumns = tmpAdditionalColumns;
				ExtensionInternal = tmpExtension;
				WhereExpression = tmpWhereExpressionFinal;
				RequestType = RequestType.External;
			}
		}

		/// <summary>
		/// Creates the scratch association table by hand: the UpdateTable columns without
		/// Update-Status, all nullable, with ID as primary key when present. It then applies the
		/// association table properties under the scratch name.
		/// </summary>
		private void AddAssocTableDBSet()
		{
			int tmpRelNo = _relationNo;
			_relationNo = 255;
			DataTable assocTableDBSet = new DataTable(AssocTableName);
			assocTableDBSet.Locale = CultureInfo.InvariantCulture;
			for (int i = 0; i < UpdateTable.Columns.Count; i++)
			{
				DataColumn column = UpdateTable.Columns[i];
				if (column.ColumnName == "Update-Status")
				{
					continue;
				}
				DataColumn newColumn = assocTableDBSet.Columns.Add(column.ColumnName, column.DataType);
				newColumn.MaxLength = column.MaxLength;
				newColumn.AllowDBNull = true;
			}
			if (assocTableDBSet.Columns.Contains("ID"))
			{
				DataColumn primaryColumn = assocTableDBSet.Columns["ID"];
				primaryColumn.Unique = true;
				assocTableDBSet.PrimaryKey = new DataColumn[] { primaryColumn };
			}
			_container.BaseDataSet.Tables.Add(assocTableDBSet);
			AddExtendedPropertiesToAssocTable();
			_relationNo = tmpRelNo;
		}

		/// <summary>
		/// The scratch association table: the load under relation number 255 uses this name, which
		/// a caller's own relation number can never produce.
		/// </summary>
		internal DataTable AssocTableDBSet => _container.BaseDataSet.Tables[this.BaseAssocTableName + ".255"];

		internal string AssocRelationDBSetName => BaseAssocRelationName + ".255";

		/// <summary>
		/// Removes the scratch tables and their relations. RemoveRefTables also drops the count
		/// table, whose name does not depend on the relation number.
		/// </summary>
		internal void RemoveAssocTableDBSet()
		{
			int tmpRelNo = _relationNo;
			_relationNo = 255;
			RemoveRefTables();
			_relationNo = tmpRelNo;
		}

		public Guid BaseClassId => _baseClassId;

		public string BaseClassName => _baseClassName;

		public Guid RelatedAttributeId => _relatedAttributeId;

		public string RelatedAttributeName => _relatedAttributeName;

		public Guid FragmentID { get => _fragmentId; set => _fragmentId = value; }

		/// <summary>
		/// True for any fragment other than Guid.Empty; it then restricts the filters to that one
		/// base object.
		/// </summary>
		internal bool HasFragmentId
		{
			get
			{
				if (_fragmentId != Guid.Empty)
					return true;
				else
					return false;
			}
		}

		public int RelationNo => _relationNo;

		/// <summary>
		/// Stored as its integer value in the Update-Status column and in filter strings: Deleted
		/// 0, Inserted 1, Modified 2.
		/// </summary>
		internal enum UpdateStatus
		{
			Deleted,
			Inserted,
			Modified
		}

	}
}
