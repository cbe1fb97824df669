namespace talnerex.SPS.DataLayer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Data;
	using System.Globalization;

	using talnerex.SPS.DataLayer.Persistence;
	using talnerex.SPS.DataLayer.Schema;
	using talnerex.SPS.DataLayer.Schema.Internal;
	using talnerex.SPS.DataLayer.Transaction;
	using talnerex.SPS.DataLayer.Security;

	/// <summary>
	/// This class provides helper methods for accessing DataStructures.
	/// </summary>
	public class DataStructureHelper
	{
		private DataSet _dataSet;
		private readonly ClassTableIndexer _classTableIndexer;
		private readonly LanguageTableIndexer _languageTableIndexer;
		private readonly AccessRightsIndexer _accessRightsIndexer;
		private SPSDataRelationBase _dataRelationBase;

		/// <summary>
		/// Moves the changes of the given columns from the corresponding rows of the source table
		/// to the unchanged, deleted and modified rows of the target table. Rows are matched by
		/// their primary key.
		///
		/// NB: Always test the change table for rows of the status <c>DataRowState.Detached</c>
		/// before calling this method.
		/// </summary>
		/// <param name="targetTable">The table containing unchanged rows.</param>
		/// <param name="sourceTable">The table containing changed rows.</param>
		/// <param name="newColumns">The columns whose values are moved from the source table to the target table.</param>
		public static void MoveChangesTableToTable(DataTable targetTable, DataTable sourceTable,
			params string[] newColumns)
		{
			// A null or empty column list moves nothing, so the target table is left as it is.
			if (newColumns == null || newColumns.Length == 0)
				return;

			// Unchanged, deleted and modified rows are handled in separate passes; added rows are
			// never matched because GetCorrespondingRow returns null for them, so new target rows
			// keep their own values.
			foreach (DataRow row in targetTable.Select("", "", DataViewRowState.Unchanged))
			{
				// Select returns a snapshot array, so changing a row's state inside the loop does
				// not alter which rows this pass visits.
				MoveChangesRowToRow(GetCorrespondingRow(row, sourceTable), row, newColumns);
			}

			// Deleted rows are found by their original key values, because a deleted row has no
			// current version.
			foreach (DataRow row in targetTable.Select("", "", DataViewRowState.Deleted))
			{
				MoveChangesRowToRow(GetCorrespondingRow(row, sourceTable), row, newColumns);
			}

			// ModifiedCurrent picks rows that were edited but not deleted; each one keeps its
			// local edits on top of the moved columns.
			foreach (DataRow row in targetTable.Select("", "", DataViewRowState.ModifiedCurrent))
			{
				MoveChangesRowToRow(GetCorrespondingRow(row, sourceTable), row, newColumns);
			}
		}

		/// <summary>
		/// Creates a new instance of a datarow with a new ID.
		/// </summary>
		/// <param name="originalRow">The row which should be copied.</param>
		/// <param name="destinationTable">The table to which the created row should be added to.</param>
		/// <param name="newId">The guid of the new Id as PK.</param>
		/// <returns>Returns a new created row which is not added to any table.</returns>
		public static DataRow GetNewInstanceOfOriginalRow(DataRow originalRow, DataTable destinationTable, Guid newId)
		{
			DataRow newRow = destinationTable.NewRow();
			foreach (DataColumn column in originalRow.Table.Columns)
			{
				// The original version is copied, so pending edits to the source row are not
				// carried into the copy; reading it throws if the row was added and has no
				// original version.
				newRow[column.ColumnName] = originalRow[column, DataRowVersion.Original];
			}
			// The table must have an "ID" column; the copy gets the new key so it cannot clash
			// with the source row's key when it is added.
			newRow["ID"] = newId;
			return newRow;
		}

		/// <summary>
		/// This method moves changes made in the source row to the target row.
		/// </summary>
		/// <param name="sourceRow">The changed row.</param>
		/// <param name="targetRow">The target row, must have the same PK as the source row.</param>
		/// <param name="newColumns">Additional column which should be moved.</param>
		public static void MoveChangesRowToRow(DataRow sourceRow, DataRow targetRow, string[] newColumns)
		{
			if (targetRow == null || sourceRow == null)
				return;

			// Added and detached targets have no stored state to keep, so values are copied
			// straight across.
			if (targetRow.RowState == DataRowState.Added || targetRow.RowState == DataRowState.Detached)
			{
				SetValues(newColumns, sourceRow, targetRow);
			}
			else if (targetRow.RowState == DataRowState.Unchanged)
			{
				// After copying, AcceptChanges makes the moved values the new original, so the row
				// stays Unchanged and is not seen as a local edit.
				SetValues(newColumns, sourceRow, targetRow);
				targetRow.AcceptChanges();
			}
			else if (targetRow.RowState == DataRowState.Deleted)
			{
				// The moved values are accepted before the row is deleted again, so they become
				// its original values.
				targetRow.RejectChanges();
				SetValues(newColumns, sourceRow, targetRow);
				targetRow.AcceptChanges();
				targetRow.Delete();
			}
			else if (targetRow.RowState == DataRowState.Modified)
			{
				//Save the original values
				object[,] originalValues = new object[2,targetRow.Table.Columns.Count];

				// Column i of the array holds the column object in slot 0 and its current value in
				// slot 1, so the edits can be put back after the reset.
				for (int c = 0; c < targetRow.Table.Columns.Count; c++)
				{
					DataColumn column = targetRow.Table.Columns[c];
					originalValues[0, c] = column;
					originalValues[1, c] = targetRow[column, DataRowVersion.Current];
				}

				//Move values, Current -> Original, Original -> Unchanged
				targetRow.RejectChanges();
				SetValues(newColumns, sourceRow, targetRow, DataRowVersion.Original);
				targetRow.AcceptChanges();

				// The saved current values are laid back over the new baseline, so the row is
				// Modified again with its local edits but with the moved columns' originals taken
				// from the source.
				targetRow.BeginEdit();

				for (int c = 0; c < targetRow.Table.Columns.Count; c++)
				{
					var originalColumn = (DataColumn)originalValues[0, c];
					// Moved columns keep the source value and read-only columns are skipped,
					// because writing to them would throw.
					if (Array.Exists(newColumns, columnName => columnName == originalColumn.ColumnName) || originalColumn.ReadOnly)
					{
						//This was moved from changes table don't over-write it.
						//OR the column is used by the code and is readonly set however the default value
						continue;
					}
					targetRow[originalColumn] = originalValues[1, c];

				}
				targetRow.EndEdit();
			}
		}

		/// <summary>
		/// Writes happen inside one BeginEdit/EndEdit, so constraints and events are checked once
		/// for the whole set of columns.
		/// </summary>
		private static void SetValues(System.Collections.Generic.IEnumerable<string> newColumns, DataRow sourceRow, DataRow targetRow, DataRowVersion sourceVersion = DataRowVersion.Default)
		{
			targetRow.BeginEdit();

			foreach (string columnName in newColumns)
			{
				// A deleted source row has no current version, and an added row has no original
				// version; when the asked-for version is missing, the default version is read
				// instead.
				if (sourceRow.HasVersion(sourceVersion))
				{
					targetRow[columnName] = sourceRow[columnName, sourceVersion];
				}
				else
				{
					targetRow[columnName] = sourceRow[columnName];
				}
			}

			targetRow.EndEdit();
		}

		private static DataRow GetCorrespondingRow(DataRow targetRow, DataTable sourceTable)
		{
			// An added row has no original key and no stored counterpart, so no match is looked
			// for.
			if (targetRow.RowState == DataRowState.Added)
				return null;

			// The original key version is used so a row whose key changed, or a deleted row, still
			// finds its counterpart; the source table must have a primary key with the same
			// columns in the same order, or Find throws.
			object[] primaryKey = new object[targetRow.Table.PrimaryKey.Length];
			for (int keyIndex = 0; keyIndex < targetRow.Table.PrimaryKey.Length; keyIndex++)
			{
				primaryKey[keyIndex] = targetRow[targetRow.Table.PrimaryKey[keyIndex], DataRowVersion.Original];
			}
			return sourceTable.Rows.Find(primaryKey);
		}

		/// <summary>
		/// Removes a table from the dataset.
		/// </summary>
		/// <param name="dataSet">The dataset.</param>
		/// <param name="table">The table to remove.</param>
		/// <remarks>This method allows to remove tables which are participating in relations.</remarks>
		internal static void RemoveTable(DataSet dataSet, DataTable table)
		{
			// CanRemove is false while the table takes part in a relation or constraint, so those
			// links are taken out first.
			if (!dataSet.Tables.CanRemove(table))
			{
				// The loop always takes index 0, because each Remove shrinks the relation
				// collection.
				while (table.ChildRelations.Count > 0)
				{
					DataTable childTable = table.ChildRelations[0].ChildTable;
					// The constraint is read before the relation is removed, because the relation
					// object is needed to find it.
					Constraint constraint = table.ChildRelations[0].ChildKeyConstraint;

					dataSet.Relations.Remove(table.ChildRelations[0]);
					if (constraint != null)
						childTable.Constraints.Remove(constraint);
				}
				// Parent relations are taken apart the same way; the constraint found here sits on
				// this table, which is the relation's child.
				while (table.ParentRelations.Count > 0)
				{
					DataTable parentTable = table.ParentRelations[0].ChildTable;
					Constraint constraint = table.ParentRelations[0].ChildKeyConstraint;

					dataSet.Relations.Remove(table.ParentRelations[0]);
					if (constraint != null)
						parentTable.Constraints.Remove(constraint);
				}
			}

			dataSet.Tables.Remove(table);
		}

		/// <summary>
		/// Constructor for DataStructureHelper
		/// </summary>
		/// <param name="dataSet">The dataset for which this DataStructureHelper is created.</param>
		public DataStructureHelper(DataSet dataSet)
		{
			_dataSet = dataSet;
			_classTableIndexer = new ClassTableIndexer(this);
			_languageTableIndexer = new LanguageTableIndexer(this);
			_accessRightsIndexer = new AccessRightsIndexer(this);
		}

		/// <summary>
		/// The dataset of this Datastructure.
		/// </summary>
		public DataSet DataSet
		{
			get
			{
				return _dataSet;
			}
			internal set
			{
				_dataSet = value;
			}
		}

		/// <summary>
		/// The DataRelationBase to the DataSet.
		/// </summary>
		internal SPSDataRelationBase DataRelationBase
		{
			get
			{
				return _dataRelationBase;
			}
			set
			{
				_dataRelationBase = value;
			}
		}

		/// <summary>
		/// This property returns a row from a classtable but only if there is exactly one row in the classTable.
		/// Otherwise it returns null.
		/// </summary>
		/// <param name="className">The name of the class.</param>
		/// <returns>Null or the row of the single selected fragment.</returns>
		public DataRow this[string className]
		{
			get
			{
				// A missing table is an error, while a table whose row count is not exactly one
				// returns null.
				if (!_dataSet.Tables.Contains(className))
				{
					throw new SPSDataEngineException(typeof(DataStructureHelper), "TableNotLoaded",
					                                 className);
				}

				// Zero rows or more than one row both give null, so callers cannot tell the two
				// apart.
				if (_dataSet.Tables[className].Rows.Count == 1)
				{
					return _dataSet.Tables[className].Rows[0];
				}
				return null;
			}
		}

		/// <summary>
		/// This property returns the row at the given index of a classtable.
		/// Returns null if the classtable has fewer rows.
		/// </summary>
		/// <param name="className">The name of the class.</param>
		/// <param name="fragmentIdx">The index of the fragment row.</param>
		/// <returns>Null or the row of the identified fragment.</returns>
		public DataRow this[string className, int fragmentIdx]
		{
			get
			{
				if (!_dataSet.Tables.Contains(className))
				{
					throw new SPSDataEngineException(typeof(DataStructureHelper), "TableNotLoaded",
					                                 className);
				}

				// A negative index passes this test and lets the row collection throw.
				if (_dataSet.Tables[className].Rows.Count > fragmentIdx)
				{
					return _dataSet.Tables[className].Rows[fragmentIdx];
				}
				return null;
			}
		}

		/// <summary>
		/// This property returns a row from a classtable filtered by the object ID.
		/// </summary>
		/// <param name="className">The name of the class.</param>
		/// <param name="fragmentID">The GUID of the fragment.</param>
		/// <returns>Null or the fragment.</returns>
		public DataRow this[string className, Guid fragmentID]
		{
			get
			{
				if (!_dataSet.Tables.Contains(className))
				{
					throw new SPSDataEngineException(typeof(DataStructureHelper), "TableNotLoaded",
					                                 className);
				}

				// Find needs the table to have a single-column Guid primary key; it returns null
				// when no row matches.
				return _dataSet.Tables[className].Rows.Find(fragmentID);
			}
		}

		/// <summary>
		/// This indexer returns the classTable for the specified class.
		/// </summary>
		public ClassTableIndexer ClassTable
		{
			get
			{
				return _classTableIndexer;
			}
		}

		/// <summary>
		/// This indexer returns the language table for the specified class.
		/// </summary>
		public LanguageTableIndexer LanguageTable
		{
			get
			{
				return _languageTableIndexer;
			}
		}

		/// <summary>
		/// This indexer returns the accessrights for the classtable and its attributes.
		/// </summary>
		public AccessRightsIndexer AccessRights
		{
			get
			{
				return _accessRightsIndexer;
			}
		}

		/// <summary>
		/// This method can be used to add a language relation to a dataset.
		/// </summary>
		/// <param name="className">The name of the class for which the relation should be added.</param>
		/// <returns>Returns the relation of the language table to the class table.</returns>
		public DataRelation AddLanguageRelation(string className)
		{
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
			ObjectClass sourceClass = schemaManager.GetClass(className);
			if (sourceClass == null)
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper), "LanguageRelationClassNotFound",
				                                 className);
			}

			if (!_dataSet.Tables.Contains(className))
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper),
				                                 "LanguageRelationClassTableNotFound", className);
			}

			// The base class must name a language class, and that class must have a table in the
			// dataset with an "Owner" column that refers to the base rows.
			if (!schemaManager.ContainsClass(sourceClass.LanguageClassID))
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper),
				                                 "LanguageRelationLanguageClassNotFound", className);
			}

			ObjectClass languageClass = schemaManager.GetClass(sourceClass.LanguageClassID);

			if (!_dataSet.Tables.Contains(languageClass.Name) ||
				!_dataSet.Tables[languageClass.Name].Columns.Contains("Owner"))
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper),
				                                 "LanguageRelationLanguageTableNotfound", className);
			}

			ObjectAttribute languageOwnerAttribute = languageClass.AttributeTable["Owner"];
			// The relation is built from the language class's "Owner" attribute, so it links the
			// language rows to their base row.
			return ObjectBroker.AddRelationToDataset(_dataSet, languageOwnerAttribute);
		}

		/// <summary>
		/// Gets the language attribute for a given row.
		/// </summary>
		/// <param name="baseRow">The base row.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The value of the attribute in the given culture.</returns>
		public string GetLanguageAttribute(DataRow baseRow, string attributeName, CultureInfo culture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException(nameof(culture));
			}
			return GetLanguageAttribute(baseRow, attributeName, culture.LCID);
		}

		private DataTable GetLanguageTable(DataRow baseRow, string attributeName)
		{
			// The row must belong to this helper's dataset, so the language table is looked up in
			// the same dataset as the row.
			if (baseRow == null || _dataSet != baseRow.Table.DataSet)
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper), "LanguageTableBaseRow");
			}

			string className = baseRow.Table.TableName;
			DataTable languageTable = LanguageTable[className];
			if (languageTable == null)
				throw new SPSDataEngineException(typeof(DataStructureHelper), "LanguageTableNotFound");

			if (!languageTable.Columns.Contains(attributeName))
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper), "LanguageTableColumnNotFound",
				                                 attributeName);
			}
			return languageTable;
		}

		/// <summary>
		/// Gets the language attribute for a given row.
		/// </summary>
		/// <param name="baseRow">The base row.</param>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="lcid">The LCID.</param>
		/// <returns>The value of the attribute for the given LCID.</returns>
		public string GetLanguageAttribute(DataRow baseRow, string attributeName, int lcid)
		{
			DataTable languageTable = GetLanguageTable(baseRow, attributeName);

			int lcidUsedToStore = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);

			// If it is an invariant culture return value set to class row
			if (lcidUsedToStore == SPSDataEngine.Instance().InvariantCulture.LCID)
				return baseRow[attributeName] as string;

			// The owner ID is put into the filter as a quoted string; rows are matched on both the
			// LCID and the owner.
			DataRow[] rows = languageTable.Select("LCID=" + lcidUsedToStore.ToString(CultureInfo.InvariantCulture) +
			                                      " AND Owner = '" +
			                                      baseRow["ID"]?.ToString() + "'",
			                                      "ID ASC"); //search using LCID and Owner

			// When no language row is found, or when there are duplicates, the base row value is
			// returned as the fallback.
			if (rows.Length == 1)
			{
				return rows[0][attributeName] as string;
			}

			return baseRow[attributeName] as string;
		}

		/// <summary>
		/// Sets the language attribute for a given row.
		/// </summary>
		/// <param name="baseRow">The base row.</param>
		/// <param name="value">The value.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="culture">The culture.</param>
		public void SetLanguageAttribute(DataRow baseRow, string value, string attributeName, CultureInfo culture)
		{
			// The culture is not checked for null here, so a null culture throws a
			// NullReferenceException.
			SetLanguageAttribute(baseRow, value, attributeName, culture.LCID);
		}

		/// <summary>
		/// Sets the language attribute for the single row of a given class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="culture">The culture.</param>
		public void SetLanguageAttribute(string value, string className, string attributeName, CultureInfo culture)
		{
			SetLanguageAttribute(value, className, attributeName, culture.LCID);
		}

		/// <summary>
		/// Sets the language attribute for a given class name.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="className">Name of the class.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="lcid">The LCID.</param>
		public void SetLanguageAttribute(string value, string className, string attributeName, int lcid)
		{
			// The single-row lookup throws if the table is missing and returns null if the row
			// count is not one, so this first check already covers the later null check.
			if (this[className] == null)
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper), "LanguageAttributeClassTableNotFound",
				                                 className);
			}

			DataRow baseRow = this[className];

			if (baseRow == null)
			{
				throw new SPSDataEngineException(typeof(DataStructureHelper),
				                                 "LanguageAttributeSingleRowNotFound", className);
			}

			SetLanguageAttribute(baseRow, value, attributeName, lcid);
		}

		/// <summary>
		/// Sets the language attribute for a given row.
		/// </summary>
		/// <param name="baseRow">The base row.</param>
		/// <param name="value">The value.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="lcid">The LCID.</param>
		public void SetLanguageAttribute(DataRow baseRow, string value, string attributeName, int lcid)
		{
			// change culture info here for exotic cultures
			int lcidAsUsedToStore = SPSDataEngine.Instance().GetLcidUsedToStore(lcid);

			// Get language table first
			DataTable languageTable = GetLanguageTable(baseRow, attributeName);

			if (languageTable == null)
			{
				return;
			}

			DataRow[] rows = languageTable.Select("LCID=" + lcidAsUsedToStore.ToString(CultureInfo.InvariantCulture) +
			                                      " AND Owner = '" +
			                                      baseRow["ID"]?.ToString() + "'",
			                                      "ID ASC"); //search using LCID and Owner

			// If it is an invariant culture set value to class row

			if (lcidAsUsedToStore == SPSDataEngine.Instance().InvariantCulture.LCID)
			{
				baseRow[attributeName] = value;
				// if class row only attribute for invariant cultures return
				if (rows.Length == 0)
				{
					// do not change language records for invariant culture
					return;
				}
			}

			DataRow row;
			if (rows.Length == 1)
			{
				row = rows[0];
			}
			else if (rows.Length == 0)
			{
				row = languageTable.NewRow();
				row["ID"] = SequentialGuid.NewSqlGuid();
				row["Owner"] = baseRow["ID"];
				row["LCID"] = lcidAsUsedToStore;
				languageTable.Rows.Add(row);
			}
			else
			{
				row = rows[0];
				for (int i = 1; i < rows.Length; i++)
					rows[i].Delete();
			}
			row[attributeName] = value;
		}

		private static T[] RowsToArray<T>(DataRowCollection rows, Func<DataRow, T> convert)
		{
			return rows.Cast<DataRow>().Select(dataRow => convert(dataRow)).ToArray();
		}

		internal void UpdateLanguageTableFromBaseTable(ObjectClass baseClass, SPSTransaction transaction)
		{
			if (baseClass == null)
				return;

			string className = baseClass.Name;
			DataTable baseClassTable = ClassTable[className];
			if (baseClassTable == null)
				return;

			DataTable languageTable = LanguageTable[className];
			if (languageTable == null)
				return;

			ObjectClass languageClass = baseClass.SchemaManager.GetClass(baseClass.LanguageClassID);
			if (languageClass == null)
				return;

			CultureInfo culture = SPSDataEngine.Instance().GetCultureUsedToStore(CultureInfo.CurrentUICulture);
			int lcidUsedToStore = culture.LCID;

			// The work is done only for a non-invariant storage culture; for the invariant culture
			// the values already sit on the base rows.
			if (!SPSDataEngine.Instance().IsInvariantCulture(lcidUsedToStore))
			{
				// The rows for the culture, and for its parent if the parent is not invariant, are
				// loaded before syncing, so rows already stored are found instead of created
				// twice.
				ReloadLanguageTable(transaction, languageTable, lcidUsedToStore, baseClassTable, languageClass);
				if (!culture.IsNeutralCulture && !SPSDataEngine.Instance().IsInvariantCulture(culture.Parent.LCID))
				{
					ReloadLanguageTable(transaction, languageTable, culture.Parent.LCID, baseClassTable, languageClass);
				}

				// The language rows are filled from the base rows before the invariant rows are
				// written back into the base rows.
				UpdateLanguageTableFromBaseTable(baseClass, culture);

				// Both the .NET invariant LCID and the engine's invariant LCID are matched; added
				// and deleted rows are included in the search.
				DataRow[] invariantLanguageRows = languageTable.Select(
					string.Format("LCID = {0} OR LCID = {1}", CultureInfo.InvariantCulture.LCID, SPSDataEngine.Instance().InvariantCulture.LCID), "",
					DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent | DataViewRowState.Unchanged);

				UpdateBaseRowsFromLanguageRows(invariantLanguageRows, className);

				// The invariant language rows are removed without a pending delete: Delete
				// followed by AcceptChanges drops them, while an added row is already detached by
				// Delete.
				foreach (DataRow invariantRow in invariantLanguageRows)
				{
					// business cult changes must be discarded because they
					// would kill validation of business cult table
					invariantRow.Delete();
					if (invariantRow.RowState != DataRowState.Detached)
						invariantRow.AcceptChanges();
				}
			}
		}

		private static void ReloadLanguageTable(SPSTransaction transaction, DataTable languageTable, int lcid,
		                                        DataTable baseTable, ObjectClass languageClass)
		{
			// The database is asked only when no row with this LCID is loaded yet and there are
			// base rows, so the owner list is never empty.
			if (languageTable.Select(string.Format("LCID ={0}", lcid)).Length == 0 && baseTable.Rows.Count > 0)
			{
				FragmentRequestBase request = new FragmentRequestBase(languageClass, ColumnSelectOption.All,
				                                                      String.Empty)
				{
					DataSet = languageTable.DataSet,
					Where =
						String.Format("LCID in ({0}) And ", lcid) +
						"Owner in ('" +
						string.Join("', '", RowsToArray(baseTable.Rows, dr => dr["Id", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default].ToString())) +
						"')",
					IsSecured = IsSecured.Unsecured,
					TableDepthForFragmentTable = DataItemPropertyHelper.GetTableDepthForDataTable(languageTable)
				};

				//NB: This adds the new rows to the dataset and load fragment adds it to the table.
				//AcceptChanges is called automatically for transaction==null and in OnAfterCommit for transactions != null
				if (transaction != null)
				{
					request.Load(transaction);
				}
				else
				{
					request.Load();
				}
			}
		}

		/// <summary>
		/// (Re)creates a language table row that corresponds to a given class row by creating a language
		/// row and copying all attributes from the base table to the new row.
		/// </summary>
		/// <param name="baseClass">The class of the base table.</param>
		/// <param name="culture">The culture of the language rows.</param>
		/// <returns>Returns a row if a new row has been defined.</returns>
		internal DataRow UpdateLanguageTableFromBaseTable(ObjectClass baseClass, CultureInfo culture)
		{
			return UpdateLanguageTableFromBaseTable(baseClass, culture, false);
		}

		/// <summary>
		/// Ensure: Preventing the update of the CIValues rows, during a loadfragment-action with a non-english culture
		/// => Language differences are not needed. In the case of a loadfragment-Action the invariant culture is loaded.
		/// </summary>
		/// <param name="baseClass">The class of the base table.</param>
		/// <param name="culture">The culture of the language rows.</param>
		/// <returns>The last language row that was updated or created.</returns>
		internal DataRow UpdateLanguageTableFromBaseTableForLoad(ObjectClass baseClass, CultureInfo culture)
		{
			return UpdateLanguageTableFromBaseTable(baseClass, culture, true);
		}

		/// <summary>
		/// When updateNeutral is true the work goes on even for the invariant culture, and a
		/// missing row is created under the neutral LCID.
		/// </summary>
		internal DataRow UpdateLanguageTableFromBaseTable(ObjectClass baseClass, CultureInfo culture, bool updateNeutral)
		{
			DataRow newLanguageRow = null;

			if (baseClass == null)
				return null;

			string className = baseClass.Name;
			DataTable baseClassTable = ClassTable[className];
			if (baseClassTable == null)
				return null;

			DataTable languageTable = LanguageTable[className];
			if (languageTable == null)
				return null;

			ObjectClass languageClass = baseClass.SchemaManager.GetClass(baseClass.LanguageClassID);
			if (languageClass == null)
				return null;

			int lcid = culture.LCID;

			if (SPSDataEngine.Instance().IsInvariantCulture(lcid) && !updateNeutral)
			{
				return null;
			}

			// For a specific culture the fallback row uses the parent culture's LCID; for example
			// a specific German culture falls back to neutral German.
			int neutralLcid = culture.IsNeutralCulture ? lcid : culture.Parent.LCID;

			// Update all rows
			foreach (DataRow row in baseClassTable.Select("", "", DataViewRowState.CurrentRows))
			{
				DataRow[] foundRows = languageTable.Select("Owner=Convert('" + row["ID"]?.ToString() + "', 'System.Guid') AND LCID=" + lcid);

				if (foundRows.Length == 0)
				{
					// The non-short-circuit | evaluates both sides, which gives the same result
					// here as ||.
					if (!SPSDataEngine.Instance().IsInvariantCulture(neutralLcid) | updateNeutral)
					{
						foundRows = languageTable.Select("Owner=Convert('" + row["ID"]?.ToString() + "', 'System.Guid') AND LCID=" + neutralLcid);
						if (foundRows.Length == 0)
						{
							// Explicit Language Fragment not exists -> Create the Fragment

							// Create a new language row
							newLanguageRow = languageTable.NewRow();
							newLanguageRow["ID"] = SequentialGuid.NewSqlGuid();
							newLanguageRow["LCID"] = neutralLcid;
							newLanguageRow["Owner"] = row["ID"];
							languageTable.Rows.Add(newLanguageRow);
						}
					}
					else
					{
						continue;
					}
				}
				// An existing single row that already has pending changes is left as it is, so
				// local edits are kept.
				if (foundRows.Length == 1)
				{
					newLanguageRow = foundRows[0];
					// When nothing matched, newLanguageRow holds the row created above for this
					// base row.
					if (newLanguageRow.RowState != DataRowState.Unchanged)
					{
						continue;
					}
				}
				else if (foundRows.Length > 1)
				{
					newLanguageRow = foundRows[0];
					for (int i = 1; i < foundRows.Length; i++)
					{
						foundRows[i].Delete();
					}
				}
				if (newLanguageRow != null)
				{
					// Copy old values to new language row

					foreach (ObjectAttribute attribute in languageClass.AttributeTable)
					{
						if ((attribute.AttributeValueType != AttributeType.StringType) && (attribute.AttributeValueType != AttributeType.TextType))
							continue;

						if (!languageTable.Columns.Contains(attribute.Name))
						{
							continue;
						}
						// Copy only if attribute exists in base table too
						if (baseClassTable.Columns.Contains(attribute.Name))
						{
							// Update only if content has changed
							if (newLanguageRow[attribute.Name] != row[attribute.Name])
								newLanguageRow[attribute.Name] = row[attribute.Name];
						}
					}
				}
			}
			return newLanguageRow;
		}

		internal void SetBaseTableValuesFromLanguageTable(ObjectClass baseClass, CultureInfo fromCultureInfo)
		{
			if (baseClass == null)
				return;

			string className = baseClass.Name;
			if (!_dataSet.Tables.Contains(className))
				return;
			ObjectClass languageClass = baseClass.SchemaManager.GetClass(baseClass.LanguageClassID);
			if (languageClass == null)
				return;

			DataTable languageTable = LanguageTable[className];
			if (languageTable == null)
				return;

			// The LCIDs are listed from the grandparent down to the culture itself, so the most
			// specific language rows are written last and win.
			int[] iCUsedToStoreLanguages = new[]
				{
					fromCultureInfo.Parent.Parent.LCID,
					fromCultureInfo.Parent.LCID,
					fromCultureInfo.LCID
				};

			for (int i = 0; i < iCUsedToStoreLanguages.Length; i++)
			{
				var invariantLanguageRows =
					languageTable.Select("LCID=" + iCUsedToStoreLanguages[i].ToString(CultureInfo.InvariantCulture),
					                     "", DataViewRowState.CurrentRows);
				UpdateBaseRowsFromLanguageRows(invariantLanguageRows, className);
			}
		}

		/// <summary>
		/// Creates a copy of a table, but instead of using the values set in ParentClass values will be
		/// used from the translation chain of the current culture if given.
		/// Example: de-DE has then the attribute will be used from neutral de culture even if it is set in the
		/// invariant culture. For details on setting the value use <code>FragmentRequestBase.CIValueChain</code>.
		/// </summary>
		/// <param name="table">The table to be copied.</param>
		/// <param name="where">The where clause based on which the table copy is generated.</param>
		/// <param name="sort">The sort based on which the table copy is generated.</param>
		/// <param name="ciColumnNames">A list of columns for CI culture calculations.</param>
		/// <returns>A data table.</returns>
		internal DataTable CopyTableWithCiValues(DataTable table, string where, string sort, List<string> ciColumnNames)
		{
			DataTable result = new DataTable();
			int[,] columnOffsets = null;
			DataTable ciTable = null;

			// columnOffsets[0, i] is the column's ordinal in the table and [1, i] is its ordinal
			// in the language table; -1 marks a column that is missing.
			if (ciColumnNames.Count > 0)
			{
				if (table.ChildRelations.Contains(table.TableName + ".CIValues"))
				{
					ciTable = table.ChildRelations[table.TableName + ".CIValues"].ChildTable;
				}

				columnOffsets = new int[2, ciColumnNames.Count];

				int i = 0;
				foreach (string columnName in ciColumnNames)
				{
					if (table.Columns.Contains(columnName))
					{
						columnOffsets[0, i] = table.Columns[columnName].Ordinal;
					}
					else
					{
						columnOffsets[0, i] = -1;
					}

					if (ciTable != null && ciTable.Columns.Contains(columnName))
					{
						columnOffsets[1, i] = ciTable.Columns[columnName].Ordinal;
					}
					else
					{
						columnOffsets[1, i] = -1;
					}

					i++;
				}
			}

			for (int i = 0; i < table.Columns.Count; i++)
			{
				DataColumn inColumn = table.Columns[i];
				DataColumn outColumn = new DataColumn(inColumn.ColumnName, inColumn.DataType);
				outColumn.Caption = inColumn.Caption;
				result.Columns.Add(outColumn);
			}

			CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;

			// The priority is 3 for the culture, 2 for its parent and 1 for the grandparent; a
			// value only replaces one of lower priority, so the order of the child rows does not
			// matter.
			Tuple<int, int>[] lcidTests = new[]
				{
					new Tuple<int, int>(ci.LCID, 3),
					new Tuple<int, int>(ci.Parent.LCID, 2),
					new Tuple<int, int>(ci.Parent.Parent.LCID, 1)
				};

			DataView dataFetch = new DataView(table, @where, sort, DataViewRowState.CurrentRows);

			foreach (DataRowView view in dataFetch)
			{
				// A fresh priority map is made for each row, starting at 0, so any matching
				// language value beats the base value.
				var ciColumnPriorities =
					ciColumnNames.Distinct().ToDictionary(k => k, v => 0);

				DataRow newRow = result.NewRow();
				newRow.ItemArray = view.Row.ItemArray;

				if (ciTable != null)
				{
					foreach (DataRow row in view.Row.GetChildRows(table.TableName + ".CIValues"))
					{
						for (int i = 0; i < ciColumnNames.Count; i++)
						{
							foreach (Tuple<int, int> lcidTest in lcidTests)
							{
								// The first LCID that matches ends the search for this column, so
								// a row is tested against one level only.
								if ((int)row["LCID"] == lcidTest.Item1)
								{
									if (columnOffsets[0, i] != -1 &&
										columnOffsets[1, i] != -1 &&
										!row.IsNull(columnOffsets[1, i]))
									{
										int originalPriority = ciColumnPriorities[ciColumnNames[i]];

										if (lcidTest.Item2 > originalPriority)
										{
											newRow[columnOffsets[0, i]] = row[columnOffsets[1, i]];
											ciColumnPriorities[ciColumnNames[i]] = lcidTest.Item2;
										}
										break;
									}
								}
							}
						}
					}
				}

				result.Rows.Add(newRow);
			}

			// AcceptChanges leaves the result with every row Unchanged.
			result.AcceptChanges();

			return result;
		}

		internal void RemoveTable(DataTable table)
		{
			RemoveTable(_dataSet, table);
		}

		private static void UpdateBaseRowsFromLanguageRows(IEnumerable<DataRow> invariantLanguageRows, string className)
		{
			foreach (DataRow invariantRow in invariantLanguageRows)
			{
				// Rows with no base parent, such as rows without the relation, are skipped.
				DataRow bRow = invariantRow.GetParentRow(className + ".CIValues");
				if (bRow == null)
				{
					continue;
				}
				try
				{
					List<string> columns = new List<string>();
					foreach (DataColumn column in invariantRow.Table.Columns)
					{
						// Only string columns that exist in both tables and hold a non-null
						// language value are copied, so a null in the language row never clears a
						// base value.
						if (column.DataType != Type.GetType("System.String"))
						{
							continue;
						}
						DataColumn sourceColumn = bRow.Table.Columns[column.ColumnName];

						// consider columns of type string present in both relation tables
						if (sourceColumn == null || invariantRow.IsNull(column))
						{
							continue;
						}
						columns.Add(column.ColumnName);
					}
					// The language row is passed as the source here, so its values go onto the
					// base row while the base row's own pending edits are kept.
					MoveChangesRowToRow(invariantRow, bRow, columns.ToArray());
				}
				catch (NoNullAllowedException)
				{
					// language table rows may have been delete, e.g. because
					// adding the einvariant rows to the language table table raised eventually
					// a NoNullAllowedException which caused deletion of that rows in order to
					// re-establish the database consistency
					bRow.CancelEdit();
				}
			}
		}

		/// <summary>
		/// Returns a datatable for a className.
		/// </summary>
		public class ClassTableIndexer
		{
			private readonly DataStructureHelper _owner;

			internal ClassTableIndexer(DataStructureHelper owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// Id access of the datastructure.
			/// </summary>
			/// <param name="className">The name of the class table.</param>
			/// <returns>The table with the given name.
			/// Null if it is not contained in the dataset.</returns>
			public DataTable this[string className]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(className))
						return _owner.DataSet.Tables[className];
					return null;
				}
			}
		}

		/// <summary>
		/// Provides access to the language tables.
		/// </summary>
		public class LanguageTableIndexer : IEnumerable<DataTable>
		{
			private readonly DataStructureHelper _owner;

			internal LanguageTableIndexer(DataStructureHelper owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// Id access of the datastructure.
			/// </summary>
			/// <param name="className">The name of the class table.</param>
			/// <returns>The table with the given name.</returns>
			public DataTable this[string className]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(className))
					{
						DataTable classTable = _owner.ClassTable[className];

						// The language table is reached only through the "<class>.CIValues" child
						// relation; without that relation the indexer returns null.
						if (!classTable.ChildRelations.Contains(className + ".CIValues"))
						{
							return null;
						}

						return classTable.ChildRelations[className + ".CIValues"].ChildTable;
					}
					return null;
				}
			}

			public IEnumerator<DataTable> GetEnumerator()
			{
				// The enumerator calls the indexer for every table in the dataset, so each
				// language table is yielded once for each class table related to it.
				return _owner.DataSet.Tables.Cast<DataTable>().Select(table => this[table.TableName]).Where(possibleResult => possibleResult != null).GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// Provides access to AccessRights.
		/// </summary>
		public class AccessRightsIndexer
		{
			private readonly DataStructureHelper _owner;

			internal AccessRightsIndexer(DataStructureHelper owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// This indexer returns the AccessRights for a classtable, but only if it has exactly one row
			/// otherwise undefined is returned.
			/// </summary>
			/// <param name="tableName">The tablename for which the right of the fragment should be returned.</param>
			public AccessRights this[string tableName]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName) && _owner.DataSet.Tables[tableName].Rows.Count == 1)
					{
						return this[tableName, 0];
					}
					return Security.AccessRights.Undefined;
				}
			}

			/// <summary>
			/// This indexer returns the AccessRights for a class attribute, but only if the classtable has exactly one row,
			/// otherwise undefined is returned.
			/// </summary>
			/// <param name="tableName">The tableName for which the right of the fragment should be returned.</param>
			/// <param name="columnName">The name of the class attribute.</param>
			public AccessRights this[string tableName, string columnName]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName) && _owner.DataSet.Tables[tableName].Rows.Count == 1)
					{
						return this[tableName, columnName, 0];
					}
					return Security.AccessRights.Undefined;
				}
			}

			/// <summary>
			/// This indexer returns the AccessRights for a class fragment.
			/// </summary>
			/// <param name="tableName">The tableName for which the right of the fragment should be returned.</param>
			/// <param name="fragmentIdx">The index of the fragment row.</param>
			public AccessRights this[string tableName, int fragmentIdx]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName) &&
					    _owner.DataSet.Tables[tableName].Rows.Count > fragmentIdx)
					{
						return GetClassAccess(_owner.DataSet.Tables[tableName].Rows[fragmentIdx]);
					}
					return Security.AccessRights.Undefined;
				}
			}

			/// <summary>
			/// This indexer returns the AccessRights for a class fragment.
			/// </summary>
			/// <param name="tableName">The tableName for which the right of the fragment should be returned.</param>
			/// <param name="fragmentID">Specifies the fragment for which the accessrights should be returned.</param>
			public AccessRights this[string tableName, Guid fragmentID]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName))
					{
						DataRow dr = _owner.DataSet.Tables[tableName].Rows.Find(fragmentID);
						if (dr != null)
						{
							return GetClassAccess(dr);
						}
					}
					return Security.AccessRights.Undefined;
				}
			}

			/// <summary>
			/// This indexer returns the AccessRights, for a class attribute/fragment.
			/// </summary>
			/// <param name="tableName">The tableName for which the right of the fragment should be returned.</param>
			/// <param name="columnName">The name of the class attribute.</param>
			/// <param name="fragmentIdx">The index of the fragment row.</param>
			public AccessRights this[string tableName, string columnName, int fragmentIdx]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName) &&
					    _owner.DataSet.Tables[tableName].Rows.Count > fragmentIdx)
					{
						return GetAttributeAccess(_owner.DataSet.Tables[tableName].Rows[fragmentIdx], columnName);
					}
					return Security.AccessRights.Undefined;
				}
			}

			/// <summary>
			/// This indexer returns the AccessRights, for a class attribute/fragment.
			/// </summary>
			/// <param name="tableName">The tableName for which the right of the fragment should be returned.</param>
			/// <param name="columnName">The name of the class attribute.</param>
			/// <param name="fragmentID">Specifies the fragment for which the accessrights should be returned.</param>
			public AccessRights this[string tableName, string columnName, Guid fragmentID]
			{
				get
				{
					if (_owner.DataSet.Tables.Contains(tableName))
					{
						DataRow dr = _owner.DataSet.Tables[tableName].Rows.Find(fragmentID);
						if (dr != null)
						{
							return GetAttributeAccess(dr, columnName);
						}
					}
					return Security.AccessRights.Undefined;
				}
			}

			private AccessRights GetClassAccess(DataRow dataRow)
			{
				// The class rights come from the master table's only row, not from the given row,
				// and new rows always get Undefined.
				if (_owner != null && _owner.DataRelationBase != null && dataRow != null &&
				    dataRow.RowState != DataRowState.Added)
				{
					DataTable baseTable = _owner.DataRelationBase.MasterTable;
					if (baseTable != null && baseTable.Columns.Contains("Base-ClassAccessControl") &&
					    baseTable.Rows.Count == 1 && !baseTable.Rows[0]["Base-ClassAccessControl", DataRowVersion.Original].Equals(DBNull.Value))
					{
						// Only the value 1 gives Write; any other non-null value gives Read.
						if ((int)baseTable.Rows[0]["Base-ClassAccessControl", DataRowVersion.Original] == 1)
						{
							return Security.AccessRights.Write;
						}

						return Security.AccessRights.Read;
					}
				}

				return Security.AccessRights.Undefined;
			}

			private AccessRights GetAttributeAccess(DataRow dataRow, string columnName)
			{
				AccessRights classRight = this.GetClassAccess(dataRow);
				if (classRight != Security.AccessRights.Undefined)
				{
					if (dataRow.Table.Columns.Contains(columnName + "-AccessControl") &&
					    !dataRow[columnName + "-AccessControl", DataRowVersion.Original].Equals(DBNull.Value))
					{
						AccessType accessControl = (AccessType)dataRow[columnName + "-AccessControl", DataRowVersion.Original];

						// A NoAccess or DenyRead setting on the attribute overrides the class
						// right.
						if (accessControl == AccessType.Undefined ||
						    (accessControl & AccessType.DenyRead) == AccessType.DenyRead)
						{
							return Security.AccessRights.NoAccess;
						}

						if (classRight == Security.AccessRights.Write &&
						    (((accessControl & AccessType.Write) == 0) ||
						     ((accessControl & AccessType.DenyWrite) == AccessType.DenyWrite)))
						{
							return Security.AccessRights.Read;
						}

						// An attribute can raise Read to Write when it allows writing and has no
						// DenyWrite flag.
						if (classRight == Security.AccessRights.Read &&
						    (((accessControl & AccessType.Write) == AccessType.Write) && ((accessControl & AccessType.DenyWrite) == 0)))
						{
							return Security.AccessRights.Write;
						}
					}
				}

				return classRight;
			}
		}
	}
}
