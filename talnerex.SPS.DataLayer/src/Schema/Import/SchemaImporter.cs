using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Import
{
	/// <summary>
	/// Base class for importers that update the schema from xml.
	/// </summary>
	public class SchemaImporter
	{
		private const string ActionOnUpdateColumnName = "ActionOnUpdate";

		/// <summary>
		/// Holds the current DataSet that is used to import data
		/// </summary>
		protected DataSet DataSet;

		/// <summary>
		/// Holds the SchemaBuilder object, that is the owner of the importer
		/// </summary>
		protected readonly SchemaBuilder SchemaBuilder;

		//*****************************************************************************************
		/// <summary>
		/// Creates a new importer for the given SchemaBuilder.
		/// </summary>
		/// <param name="schemaBuilder">The SchemaBuilder instance</param>
		//*****************************************************************************************
		protected SchemaImporter(SchemaBuilder schemaBuilder)
		{
			SchemaBuilder = schemaBuilder;
		}

		//*****************************************************************************************

		/// <summary>
		/// Sets whether the schema in in "merge" mode. In merge mode there are different strategys for checking the update strings
		/// </summary>
		public bool MergeMode { get; set; }

		//*****************************************************************************************

		/// <summary>
		/// Sets if the schema should be prepared for the installation of all hidden schema elements
		/// </summary>
		public bool IsPrePhase { get; set; }

		//*****************************************************************************************

		/// <summary>
		/// Update this schema from xml.
		/// </summary>
		/// <param name="xmlReader">xml reader</param>
		/// <param name="spsTransaction">The SPS transaction that is used for the import. May not be null.</param>
		public virtual void UpdateSchemaFromXml(XmlReader xmlReader, SPSTransaction spsTransaction)
		{
		}

		//*****************************************************************************************

		/// <summary>
		/// Set attribute flag.
		/// </summary>
		/// <param name="spsAttribute"></param>
		/// <param name="flag"></param>
		protected void SetFlag(SPSAttribute spsAttribute, SchemaObjectFlag flag)
		{
			// Outside the pre-phase a Hidden flag is ignored entirely; every other flag is applied
			// in both phases.
			if (!IsPrePhase && flag == SchemaObjectFlag.Hidden)
				return;
			var manager = SchemaBuilder.SchemaManager;
			// The attribute is flagged only if it is already an object attribute, if its class has
			// no data definition yet, or if that definition's attribute table already holds a
			// column of this name.
			if (manager.ObjectAttributes.Contains(spsAttribute.ID) || !manager.DataDefinitions.Contains(spsAttribute.BelongsToClass.ID)
					|| manager.DataDefinitions[spsAttribute.BelongsToClass.ID].AttributeTable.Contains(spsAttribute.Name))
			{
				spsAttribute.SetFlag(flag);
				if (spsAttribute.Relation != null)
				{
					spsAttribute.Relation.SetFlag(flag);
					// An end attribute that is both used in a type attribute and a multi relation
					// is left unflagged, so one type's flag does not spread to a column shared by
					// several types.
					if (!spsAttribute.Relation.LeftAttribute.SchemaObjectAttribute.IsUsedInTypeAttribute ||
						spsAttribute.Relation.LeftAttribute.SchemaObjectAttribute.RoleInRelation != AttributeRelationRole.MultiRelation)
					{
						spsAttribute.Relation.LeftAttribute.SetFlag(flag);
					}
					if (!spsAttribute.Relation.RightAttribute.SchemaObjectAttribute.IsUsedInTypeAttribute ||
						spsAttribute.Relation.RightAttribute.SchemaObjectAttribute.RoleInRelation != AttributeRelationRole.MultiRelation)
					{
						spsAttribute.Relation.RightAttribute.SetFlag(flag);
					}
				}
			}

		}

		//*****************************************************************************************

		/// <summary>
		/// Set relation flag
		/// </summary>
		/// <param name="spsRelation"></param>
		/// <param name="flag"></param>
		protected void SetFlag(SPSRelation spsRelation, SchemaObjectFlag flag)
		{
			if (!IsPrePhase && flag == SchemaObjectFlag.Hidden)
				return;
			spsRelation.SetFlag(flag);
			spsRelation.LeftAttribute.SetFlag(flag);
			spsRelation.RightAttribute.SetFlag(flag);
			if (spsRelation.RelationClass == ObjectRelationType.ManyToMany)
			{
				// A many-to-many relation is backed by its own class, reached through the left NM
				// attribute, so that class and all its attributes take the same flag.
				Guid n = spsRelation.SchemaObjectRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID;
				SetFlag(SchemaBuilder.Classes.FromKey(n), flag);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Set classs flag.
		/// </summary>
		/// <param name="spsClass"></param>
		/// <param name="flag"></param>
		protected void SetFlag(SPSClass spsClass, SchemaObjectFlag flag)
		{
			if (!IsPrePhase && flag == SchemaObjectFlag.Hidden)
				return;
			spsClass.SetFlagSchemaObject(flag);
			// The attributes are copied into a list first, so the loop is not walking the live
			// collection while the per-attribute calls run.
			var attributes = new List<SPSAttribute>(spsClass.AttributeCollection.Values.Cast<SPSAttribute>());
			foreach (SPSAttribute attribute in attributes)
			{
				SetFlag(attribute, flag);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Set flags for this, its attributes and all referenced classes
		/// </summary>
		protected void SetFlag(SPSType spsType, SchemaObjectFlag flag)
		{
			if (!IsPrePhase && flag == SchemaObjectFlag.Hidden)
				return;
			spsType.SetFlag(flag);
			ObjectClass mainClass = spsType.SchemaObjectType.SchemaObjectClass;
			foreach (ObjectClass relatedClass in spsType.SchemaObjectType.RelatedClasses)
			{
				SetFlagTypeRelatedAttributes(spsType, relatedClass, flag);
			}
			// The main class is flagged last, after the related classes' columns, and this flags
			// all of its attributes in turn.
			var spsMainClass = SchemaBuilder.Classes[mainClass.ID];
			SetFlag(spsMainClass, flag);
		}

		//*****************************************************************************************
		/// <summary>
		/// Set all necessary flags in scenario where an type is being changed (adding new class).
		/// </summary>
		/// <param name="updatedType">All necessary flags are set for.</param>
		/// <param name="addedClass">The new added class that is added to the given type.</param>
		/// <param name="flag">the flags that should be set.</param>
		protected void SetFlag(SPSType updatedType, SPSClass addedClass, SchemaObjectFlag flag)
		{
			ObjectClass oClass = addedClass.SchemaObjectClass;
			// speedup system: found new hidden class in an not hidden type. because update info has to be
			// reloaded, that's an really expensive operation and should only when necessary.
			if (flag != SchemaObjectFlag.Hidden || IsPrePhase && (updatedType.SchemaObjectType.IsHidden || oClass.IsHidden))
			{
				// If the added class already carries the flag, its expression and UsedInType
				// columns are handled as for any related class.
				if (oClass.HasFlag(flag))
				{
					SetFlagTypeRelatedAttributes(updatedType, oClass, flag);
				}
				else
				{
					// hidden class exists in a non hidden type. This class has been added during prephase (because of a hidden attribute).
					// Because the class itself isn't hidden a install should be possible while the hidden attribute is still there,
					// so this attribute is replaced by an expression attribute
					if (oClass.UsedInTypeTable.All(t => t.HasFlag(flag)) && addedClass.AttributeCollection.Contains("Expression-ObjectID"))
					{
						var expressionID = addedClass.AttributeCollection.FromName("Expression-ObjectID");
						SetFlag(expressionID, flag);
					}
					SetFlagUsedInTypeColumn(updatedType, addedClass, flag);
				}
			}
		}

		//*****************************************************************************************
		/// <summary>
		/// Set flags of all involved classes in a flag role.
		/// </summary>
		/// <param name="spsType">instance of the type that is set flag for.</param>
		/// <param name="relatedClass">class that is related to {paramref name="spsType"/></param>
		/// <param name="flag">Flag that will be set for involved classes in flag role.</param>
		private void SetFlagTypeRelatedAttributes(SPSType spsType, ObjectClass relatedClass, SchemaObjectFlag flag)
		{
			SPSClass spsTypeClass = SchemaBuilder.Classes.FromKey(relatedClass.ID);
			// expression id could be a non hidden column if the relation used both hidden and not hidden classes for that column
			if (relatedClass.IsHidden && spsTypeClass.AttributeCollection.Contains("Expression-ObjectID"))
			{
				var sExID = spsTypeClass.AttributeCollection.FromName("Expression-ObjectID");
				SetFlag(sExID, flag);
			}
			SetFlagUsedInTypeColumn(spsType, spsTypeClass, flag);
		}

		//*****************************************************************************************
		/// <summary>
		/// Set flags of all attributes "UsedInType-{T}" in the given class in a flag role (if the class is just multi related to types objects through it's
		/// "UsedInType" attribute and it was not valid before).
		/// </summary>
		/// <param name="updatedType">instance of the type that is added to the relation.</param>
		/// <param name="addedClass">class that is added to the relation.</param>
		/// <param name="flag">Flag that will be set for involved classes in flag role.</param>
		// edit the "UsedInType" attribute of the added class for speedup system reasons, this atttibute can be found
		// in all classes the the specific type is related to, they exists for every type, but not all columns should
		// get refreshed, only these specific columns which contains attribute values
		private void SetFlagUsedInTypeColumn(SPSType updatedType, SPSClass addedClass, SchemaObjectFlag flag)
		{
			ObjectClass oClass = addedClass.SchemaObjectClass;
			// Only common-schema or simple custom type classes have UsedInType columns per type.
			// If every other type using the class already carries the flag, no column is flagged;
			// with no other type, All is true and the step is skipped.
			if ((oClass.HasCommonClassSchema || oClass.ClassType == ObjectClassType.SimpleCustomTypeClass) // only classes that are multi related to types can be edited
					&& !oClass.UsedInTypeTable.Where(t => t.ID != updatedType.ID).All(t => t.HasFlag(flag))) // classes already related to another type can ignore this step
			{
				// The column name depends on the type, so only the column for this type is
				// flagged, not those of the other types.
				string usedInTypeColumnName = oClass.GetUsedInTypeColumnName(updatedType.SchemaObjectType);
				SetFlag(addedClass.AttributeCollection.FromName(usedInTypeColumnName), flag);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Set missing default values for columns. For example "ID" is needed as "Primary key"  and
		/// can't be defined as not null in database and null value in any column is depricated.
		/// Wihtout this values in case no value is set in the petrificate fir example clones or
		/// some history operations will fail.
		/// </summary>
		protected void SetMissingDefaultValues()
		{
			// Runs over every table of the working DataSet; tables without the column are left as
			// they are.
			foreach (DataTable workingCopy in DataSet.Tables)
			{
				if (workingCopy.Columns.Contains("ID"))
				{
					foreach (DataRow info in workingCopy.Rows)
					{
						// Only null IDs are replaced, so IDs given in the xml are kept and each
						// missing row gets its own new Guid.
						if (info.IsNull("ID"))
						{
							info["ID"] = Guid.NewGuid();
						}
					}
				}
				// add default values for "IsSchemaObject" column if missing
				SetMissingValue(workingCopy, "IsSchemaObject", 0);
			}
			// Runs after the generic defaults, so a derived importer can rely on the ID and
			// IsSchemaObject values being filled.
			SetImportSpecificMissingDefaultValues();
		}

		//*****************************************************************************************

		/// <summary>
		/// Set a missing value for a specific column. If the value is not set an the value is missing.
		/// Wihtout this value in case null value is set in the petrificate for example. The database itself will
		/// handle it with an default value too. But the import itself will have a problem with that
		/// </summary>
		protected void SetMissingValue(DataTable table, string columnName, object newValue)
		{
			if (table.Columns.Contains(columnName))
			{
				foreach (DataRow info in table.Rows)
				{
					if (info.IsNull(columnName))
					{
						info[columnName] = newValue;
					}
				}
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Used to set missing default values that are specific to a type of import. should be implemented if needed.
		/// </summary>
		protected virtual void SetImportSpecificMissingDefaultValues()
		{
		}

		//*****************************************************************************************

		/// <summary>
		/// Update groupmembershipds from xml data loaded in datatables.
		/// </summary>
		/// <param name="member">SPS group member.</param>
		/// <param name="tableObject">Current data table</param>
		/// <param name="objectRow">Current data row</param>
		protected void UpdateGroupMemberShip(SPSGroupMember member, DataTable tableObject, DataRow objectRow)
		{
			//-- modify the group memberships

			if (tableObject.Columns.Contains("PrimaryGroup") && !objectRow.IsNull("PrimaryGroup"))
			{
				// An unknown primary group ID throws instead of being skipped, so the import stops
				// at the first bad reference.
				if (SchemaBuilder.Groups.Contains((Guid) objectRow["PrimaryGroup"]))
				{
					SPSGroup primaryGroup = SchemaBuilder.Groups[(Guid) objectRow["PrimaryGroup"]];
					primaryGroup.PrimaryMembers.Add(member);
				}
				else
					throw new SPSSchemaBuilderException(
							typeof(SchemaImporter),
							"PrimaryGroupWithIDNotExists",
							objectRow["PrimaryGroup"],
							member.Name
					);
			}

			//Check if user contains relation
			if (tableObject.DataSet.Relations.Contains(member.InternalObject.InstanceClassName + ".SecondaryGroups")
					&& objectRow.GetChildRows(member.InternalObject.InstanceClassName + ".SecondaryGroups").Length > 0)
			{
				ArrayList originalGroupIDs = new ArrayList(objectRow.GetChildRows(member.InternalObject.InstanceClassName + ".SecondaryGroups").Length);
				foreach (DataRow dataRow in objectRow.GetChildRows(member.InternalObject.InstanceClassName + ".SecondaryGroups"))
				{
					originalGroupIDs.Add((Guid) dataRow["GroupID"]);
				}

				ArrayList groupsToRemove = new ArrayList();

				// Groups the member is in but that the xml no longer lists are gathered first and
				// removed afterwards, so the membership collection is not changed while it is
				// looped.
				foreach (SPSGroup group in member.SecondaryGroups)
				{
					if (!originalGroupIDs.Contains(group.ID))
						groupsToRemove.Add(group.ID);
				}

				foreach (Guid groupID in groupsToRemove)
				{
					SPSGroup group = SchemaBuilder.Groups[groupID];
					group.SecondaryMembers.Remove(member.ID);
				}

				//add new groups to user
				foreach (Guid originalGroupID in originalGroupIDs)
				{
					// A member already in the group is skipped; an unknown group ID throws.
					if (SchemaBuilder.Groups.Contains(originalGroupID))
					{
						SPSGroup tempGroup = SchemaBuilder.Groups[originalGroupID];
						if (!tempGroup.SecondaryMembers.Contains(member.ID))
						{
							tempGroup.SecondaryMembers.Add(member);
						}
					}
					else
						throw new SPSSchemaBuilderException(
								typeof(SchemaImporter),
								"SecondaryGroupWithIDNotExists",
								originalGroupID,
								member.Name
						);
				}
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update the culture values, description and display names of the object that was updated, with the latest values from
		/// the xml.
		/// </summary>
		/// <param name="rowAction">Impoert action to update xx</param>
		/// <param name="spsUpdateObject">Stringpreserving schema object to be updated</param>
		protected void UpdateCultureValuesFromXML(DataRow rowAction, SPSBase spsUpdateObject)
		{
			UpdateCultureValuesFromXML(rowAction, spsUpdateObject, spsUpdateObject.InternalObject.InstanceClassName + ".CIValues");
		}

		//*****************************************************************************************

		/// <summary>
		/// Update the culture values, description and display names of the object that was updated, with the latest values from
		/// the xml.
		/// </summary>
		/// <param name="rowAction">Impoert action to update</param>
		/// <param name="spsUpdateObject">Stringpreserving schema object to be updated</param>
		/// <param name="relationName">Relationname in the tables.</param>
		protected void UpdateCultureValuesFromXML(DataRow rowAction, SPSBase spsUpdateObject, string relationName)
		{
			foreach (DataRow row in rowAction.GetChildRows(relationName))
			{
				if (row.IsNull("LCID"))
				{
					continue;
				}
				int cultureID = (int) row["LCID"];
				// Values are stored under the LCID the data engine maps the xml culture to, so two
				// xml cultures mapping to one LCID overwrite each other, the last row winning.
				int cultureIDToUseToStore = SPSDataEngine.Instance().GetLcidUsedToStore(cultureID);
				string displayName = row.IsNull("DisplayName") ? null : (string) row["DisplayName"];
				var actualCICulture = new CultureInfo(cultureIDToUseToStore);
				var matchedCICulture = new CultureInfo(cultureID);

				// A null action counts as insert, so rows without ActionOnImport set the display
				// name, which may be null.
				if ((row.IsNull("ActionOnImport") || row["ActionOnImport"].ToString() == "insert")
						|| row["ActionOnImport"].ToString() == "update")
				{
					spsUpdateObject.DisplayNameIndexer[cultureIDToUseToStore] = displayName;
				}

				// The delete check runs on its own and removes only an existing entry; an unknown
				// action text changes nothing.
				if (row["ActionOnImport"].ToString() == "delete")
				{
					if (spsUpdateObject.DisplayNameIndexer.Contains(cultureIDToUseToStore))
					{
						spsUpdateObject.DisplayNameIndexer.Remove(cultureIDToUseToStore);
					}
				}
			}

			//  handle DisplayName Attribute -> Invariant Culture
			if (rowAction.Table.Columns.Contains("Description") && !rowAction.IsNull("Description"))
			{
				var descriptionValue = rowAction["Description"].ToString();
				spsUpdateObject.Description = descriptionValue;
			}

			if (rowAction.Table.Columns.Contains("DisplayName") && !rowAction.IsNull("DisplayName"))
			{
				var myDisplayName = rowAction["DisplayName"].ToString();
				spsUpdateObject.DisplayNameIndexer[SPSDataEngine.Instance().InvariantCulture.LCID] = myDisplayName;
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update the culture values, description and display names of the object that was updated, with the latest values from
		/// the old xml format.
		/// </summary>
		/// <param name="rowAction">Impoert action to update xx</param>
		/// <param name="spsUpdateObject">Stringpreserving schema object to be updated</param>
		protected void UpdateCIFromOldXML(DataRow rowAction, SPSBase spsUpdateObject)
		{
			// The old format keeps the display name in the Value column of the CultureInfo
			// relation; there is no Description or DisplayName step here.
			foreach (DataRow row in rowAction.GetChildRows(spsUpdateObject.InternalObject.InstanceClassName + ".CultureInfo"))
			{
				if (row.IsNull("LCID"))
				{
					continue;
				}
				int cultureID = (int) row["LCID"];
				int cultureIDToUseToStore = SPSDataEngine.Instance().GetLcidUsedToStore(cultureID);
				string displayName = row.IsNull("Value") ? null : (string) row["Value"];
				var actualCICulture = new CultureInfo(cultureIDToUseToStore);
				var matchedCICulture = new CultureInfo(cultureID);

				if ((row.IsNull("ActionOnImport") || row["ActionOnImport"].ToString() == "insert")
						|| row["ActionOnImport"].ToString() == "update")
				{
					spsUpdateObject.DisplayNameIndexer[cultureIDToUseToStore] = displayName;
				}

				if (row["ActionOnImport"].ToString() == "delete")
				{
					if (spsUpdateObject.DisplayNameIndexer.Contains(cultureIDToUseToStore))
					{
						spsUpdateObject.DisplayNameIndexer.Remove(cultureIDToUseToStore);
					}
				}
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update the metainfo of the object that was updated, with the latest values from the xml.
		/// </summary>
		/// <param name="rowAction"></param>
		/// <param name="updateObject"></param>
		protected void UpdateMetaInfoFromXML(DataRow rowAction, SPSBase updateObject)
		{
			foreach (DataRow dataRow in rowAction.GetChildRows(updateObject.InternalObject.InstanceClassName + ".MetaInfo"))
			{
				UpdateSingleMetaInfoFromXML(dataRow, updateObject);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update a MetaInfo row of an object that was updated, with the latest values from the xml.
		/// </summary>
		/// <param name="rowMetaInfo"></param>
		/// <param name="updateObject"></param>
		/// <returns></returns>
		protected void UpdateSingleMetaInfoFromXML(DataRow rowMetaInfo, SPSBase updateObject)
		{
			// Rows without a Name are skipped, as the name is the key.
			if (rowMetaInfo.IsNull("Name"))
				return;

			string name = (string) rowMetaInfo["Name"];
			// A null Value is stored as an empty string, not as null.
			string value = rowMetaInfo.IsNull("Value") ? "" : (string) rowMetaInfo["Value"];

			// A null action counts as insert; insert and update both add a missing key or replace
			// a changed value.
			if ((rowMetaInfo.IsNull("ActionOnImport") || (string) rowMetaInfo["ActionOnImport"] == "insert")
					|| (string) rowMetaInfo["ActionOnImport"] == "update")
			{
				//Insert or Update
				if (!updateObject.SPSMetaInfo.ContainsKey(name))
				{
					updateObject.SPSMetaInfo.Add(name, value);
				}
				else if (updateObject.SPSMetaInfo.ContainsKey(name) && updateObject.SPSMetaInfo[name] != value)
				{
					updateObject.SPSMetaInfo[name] = value;
				}
			}
			else if ((string) rowMetaInfo["ActionOnImport"] == "delete")
			{
				if (updateObject.SPSMetaInfo.ContainsKey(name))
				{
					updateObject.SPSMetaInfo.Remove(name);
				}
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Adds a new ActionOnUpdate column to the table with <paramref name="tableName" /> in the working dataset
		/// </summary>
		/// <param name="tableName">The name of the table to add the column to</param>
		/// <returns>The ActionOnUpdate column</returns>
		//*****************************************************************************************
		protected DataColumn AddActionOnUpdateColumn(string tableName)
		{
			DataColumn rColumn = null;
			// Returns null when the table does not exist. Column values can hold several actions
			// separated by '|', hence the length of 200.
			if (DataSet.Tables.Contains(tableName))
			{
				// Adding this to a table that already has the column throws, so call it once per
				// table.
				rColumn = new DataColumn(ActionOnUpdateColumnName, typeof(string));
				rColumn.MaxLength = 200;
				rColumn.AllowDBNull = true;
				DataSet.Tables[tableName].Columns.Add(rColumn);
			}
			return rColumn;
		}

		//*****************************************************************************************

		/// <summary>
		/// Whether the passed row has a certain ActionOnUpdate
		/// </summary>
		/// <param name="row">The row to test for the ActionOnUpdate</param>
		/// <param name="actionName">The action name to test for (separate multiple actions with '|')</param>
		/// <returns></returns>
		protected bool ContainsActionOnUpdate(DataRow row, string actionName)
		{
			// A missing column or a null value counts as not containing the action.
			if (!row.Table.Columns.Contains(ActionOnUpdateColumnName) || row.IsNull(ActionOnUpdateColumnName))
			{
				return false;
			}
			else
			{
				var actionOnUpdate = row[ActionOnUpdateColumnName].ToString();
				// Empty parts are dropped and each part must match exactly, case included; "a||b"
				// holds "a" and "b".
				var actionTable = actionOnUpdate.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				return actionTable.Any(a => a == actionName);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Adds a new ActionOnImport column to the table with <paramref name="tableName" /> in the working dataset
		/// </summary>
		/// <param name="tableName">The name of the table to add the column to</param>
		/// <returns>The ActionOnImport column</returns>
		protected DataColumn AddActionOnImportColumn(string tableName)
		{
			DataColumn rColumn = null;
			// Returns null when the table does not exist; adding the column twice throws.
			if (!DataSet.Tables.Contains(tableName))
				return rColumn;
			rColumn = new DataColumn("ActionOnImport", typeof(string));
			rColumn.MaxLength = 20;
			rColumn.AllowDBNull = true;

			DataSet.Tables[tableName].Columns.Add(rColumn);

			return rColumn;
		}

		//*****************************************************************************************

		/// <summary>
		/// Adds the Schema-CultureInfo table if it didn't exists
		/// </summary>
		/// <param name="schemaDataSet"></param>
		protected static void AddCultureDataTable(DataSet schemaDataSet)
		{
			// Does nothing if the table already exists, so the relations below are added only
			// once.
			var cultureInfoTable = schemaDataSet.Tables["Schema-CultureInfo"];
			if (cultureInfoTable != null)
				return;

			cultureInfoTable = new DataTable("Schema-CultureInfo");
			cultureInfoTable.Columns.Add("ID", typeof(Guid));
			DataColumn belongsToRelationColumn = cultureInfoTable.Columns.Add("BelongsToRelation", typeof(Guid));
			DataColumn belongsToTypeColumn = cultureInfoTable.Columns.Add("BelongsToType", typeof(Guid));
			DataColumn belongsToAttributeColumn = cultureInfoTable.Columns.Add("BelongsToAttribute", typeof(Guid));
			DataColumn belongsToAttributeLeftColumn = cultureInfoTable.Columns.Add("BelongsToAttributeLeft", typeof(Guid));
			DataColumn belongsToAttributeRightColumn = cultureInfoTable.Columns.Add("BelongsToAttributeRight", typeof(Guid));
			DataColumn belongsToClassColumn = cultureInfoTable.Columns.Add("BelongsToClass", typeof(Guid));
			DataColumn belongsToGroupColumn = cultureInfoTable.Columns.Add("BelongsToGroup", typeof(Guid));
			cultureInfoTable.Columns.Add("Value", typeof(string));
			cultureInfoTable.Columns.Add("LCID", typeof(int));
			cultureInfoTable.Columns.Add("Description", typeof(string));
			cultureInfoTable.Columns.Add("IsSchemaObject", typeof(int));
			schemaDataSet.Tables.Add(cultureInfoTable);
			// Add the relations
			if (schemaDataSet.Tables.Contains("BasicSchemaObjectRelation"))
			{
				schemaDataSet.Relations.Add("BasicSchemaObjectRelation.CultureInfo", schemaDataSet.Tables["BasicSchemaObjectRelation"].Columns["ID"], belongsToRelationColumn);
			}
			if (schemaDataSet.Tables.Contains("BasicSchemaObjectType"))
			{
				schemaDataSet.Relations.Add("BasicSchemaObjectType.CultureInfo", schemaDataSet.Tables["BasicSchemaObjectType"].Columns["ID"], belongsToTypeColumn);
			}
			if (schemaDataSet.Tables.Contains("BasicSchemaAttributeClass"))
			{
				schemaDataSet.Relations.Add("BasicSchemaAttributeClass.CultureInfo", schemaDataSet.Tables["BasicSchemaAttributeClass"].Columns["ID"], belongsToAttributeColumn);
			}
			if (schemaDataSet.Tables.Contains("BasicSchemaAttributeClass-Left"))
			{
				schemaDataSet.Relations.Add("BasicSchemaAttributeClass-Left.CultureInfo", schemaDataSet.Tables["BasicSchemaAttributeClass-Left"].Columns["ID"], belongsToAttributeLeftColumn);
			}
			if (schemaDataSet.Tables.Contains("BasicSchemaAttributeClass-Right"))
			{
				schemaDataSet.Relations.Add("BasicSchemaAttributeClass-Right.CultureInfo", schemaDataSet.Tables["BasicSchemaAttributeClass-Right"].Columns["ID"], belongsToAttributeRightColumn);
			}
			if (schemaDataSet.Tables.Contains("BasicSchemaObjectClass"))
			{
				schemaDataSet.Relations.Add("BasicSchemaObjectClass.CultureInfo", schemaDataSet.Tables["BasicSchemaObjectClass"].Columns["ID"], belongsToClassColumn);
			}
			if (schemaDataSet.Tables.Contains("SchemaObjectGroup"))
			{
				schemaDataSet.Relations.Add("SchemaObjectGroup.CultureInfo", schemaDataSet.Tables["SchemaObjectGroup"].Columns["ID"], belongsToGroupColumn);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update values without spro Update
		/// </summary>
		/// <param name="importedClass"></param>
		/// <param name="spsClass"></param>
		protected static void UpdateCultureValues(BasicSchemaPublicClass importedClass, SPSBase spsClass)
		{
			// Only LCIDs present in the import are set; display names for other LCIDs stay as they
			// are.
			foreach (int currentLCID in importedClass.CultureValueLCIDs)
			{
				spsClass.DisplayNameIndexer[currentLCID] = importedClass.GetDisplayName(currentLCID);
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Update metainfo without spro Update
		/// </summary>
		/// <param name="importedClass"></param>
		/// <param name="spsClass"></param>
		protected static void UpdateMetaInfo(BasicSchemaPublicClass importedClass, SPSBase spsClass)
		{
			foreach (SchemaMetaInfo metaInfo in importedClass.MetaInfo)
			{
				// Keys missing in the import are left unchanged; nothing is removed here.
				if (!spsClass.SPSMetaInfo.ContainsKey(metaInfo.Name))
				{
					spsClass.SPSMetaInfo.Add(metaInfo.Name, metaInfo.Value);
				}
				else if (spsClass.SPSMetaInfo.ContainsKey(metaInfo.Name)
						&& spsClass.SPSMetaInfo[metaInfo.Name] != metaInfo.Value)
				{
					spsClass.SPSMetaInfo[metaInfo.Name] = metaInfo.Value;
				}
			}
		}

		//*****************************************************************************************

		/// <summary>
		/// Merge basic descriptions to a strng preserving object
		/// </summary>
		/// <param name="schemaObject"></param>
		/// <param name="spsBase"></param>
		protected void MergeCommonProperties(BasicSchemaPublicClass schemaObject, SPSBase spsBase)
		{
			// The description is always overwritten, also with a null or empty one from the
			// import.
			spsBase.Description = schemaObject.Description;
			UpdateCultureValues(schemaObject, spsBase);
			UpdateMetaInfo(schemaObject, spsBase);
		}
	}
}
