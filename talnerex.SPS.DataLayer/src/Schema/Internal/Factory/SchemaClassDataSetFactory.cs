/*
 * Builds in-memory schema objects from database rows. These cover classes, attributes, relations,
 * types, groups, tree structures, indexes, meta info, culture values and the data-layer
 * connectors, tables, attributes and rules. Each row arrives either as a DataRow or as a value
 * array with a parallel array of column names. The array creators switch on the column name and
 * pass unmatched columns to FillFromDataRowElement, which sets only Name, IsSchemaObject and ID.
 * The DataRow overloads for classes, attributes and relations first turn the row into arrays
 * through CreateItem, then add meta info, culture rows and flags through
 * ReadPublicSchemaClassInfo. Some creators resolve GUIDs against the SchemaManager's collections,
 * so the items they refer to must be loaded first, and a few creators delete rows from the source
 * DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
  /// <summary>
  /// Holds no state apart from the schema manager, so one instance can build any number of items;
  /// each created object gets the same manager.
  /// </summary>
  internal class SchemaClassDataSetFactory
  {

    /// <summary>
    /// Passed to the constructor of every created schema object and used for the lookups of
    /// attributes, classes and types.
    /// </summary>
    protected SchemaManager _schemaManager = null;

    /// <summary>
    /// The manager is stored without a null check; with a null manager, SetRelationAttributes and
    /// the group and data-attribute creators throw NullReferenceException on their first lookup.
    /// </summary>
    internal SchemaClassDataSetFactory(SchemaManager schemaManager)
    {
      _schemaManager = schemaManager;
    }

    /// <summary>
    /// itemArray and columns are parallel: columns[i] names itemArray[i], and itemArray must be at
    /// least as long as columns. Columns absent from the arrays leave the index properties at their
    /// defaults.
    /// </summary>
    internal SchemaDataIndex CreateSchemaDataIndex(object[] itemArray, string[] columns)
    {
      SchemaDataIndex newIndex = new SchemaDataIndex(_schemaManager);

      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "IndexType":
            // This is an unbox, so the boxed value must be the enum or its underlying integer
            // type; a DBNull here throws InvalidCastException.
            newIndex.IndexType = (AttributeIndexType)itemArray[i];
            break;
          case "DBName":
            // No DBNull check, so a null DBName in the row throws InvalidCastException instead of
            // producing null.
            newIndex.DBName = (string)itemArray[i];
            break;
          default:
            // Only Name, IsSchemaObject and ID are taken from the remaining columns; anything else
            // is dropped silently.
            FillFromDataRowElement(newIndex, columns[i], itemArray[i]);
            break;
        }
      }
      return newIndex;
    }

    /// <summary>
    /// Reads the invariant-culture display name from the same arrays before the main loop, then
    /// maps the class columns. Integer flag columns become booleans, and nullable enums fall back
    /// to NotSet. Reference and language classes are stored as GUIDs only and are not resolved
    /// here.
    /// </summary>
    internal ObjectClass CreateObjectClass(object[] itemArray, string[] columns)
    {
      ObjectClass newObjectClass = new ObjectClass(_schemaManager);
      ReadInvariantCultureInfo(newObjectClass, itemArray, columns);

      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "Description":
            // A DBNull Description leaves the property untouched rather than setting it to null.
            if (!(itemArray[i] is System.DBNull)) newObjectClass.Description = itemArray[i].ToString();
            break;
          case "ClassType":
            newObjectClass.ClassType = (ObjectClassType)itemArray[i];
            break;
          case "ReferenceClass":
            // Only the ID is kept; the referenced class object is looked up elsewhere.
            if (!(itemArray[i] is System.DBNull)) newObjectClass.ReferenceClassID = (System.Guid)itemArray[i];
            break;
          case "LanguageClass":
            if (!(itemArray[i] is System.DBNull)) newObjectClass.LanguageClassID = (System.Guid)itemArray[i];
            break;
          case "DisableHistory":
            // Any non-zero integer counts as true, so a stored 2 gives DisableHistory = true. The
            // attribute creator compares against "1" instead, so the same 2 gives false there.
            if (!(itemArray[i] is System.DBNull) && (int)itemArray[i] != 0) newObjectClass.DisableHistory = true; else newObjectClass.DisableHistory = false;
            break;
          case "ProtectionLevel":
            if (itemArray[i] is System.DBNull)
            {
              newObjectClass.ProtectionLevel = ProtectionLevel.NotSet;
            }
            else
            {
              newObjectClass.ProtectionLevel = (ProtectionLevel)itemArray[i];
            }
            break;
          case "ArchiveSchema":
            // DBNull and 0 both mean false and every other integer means true, for example 5 gives
            // true. A value boxed as anything other than int throws on the unbox.
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newObjectClass.HasArchiveSchema = false;
            }
            else
            {
              newObjectClass.HasArchiveSchema = true;
            }
            break;
          case "Obsolete":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newObjectClass.Obsolete = false;
            }
            else
            {
              newObjectClass.Obsolete = true;
            }
            break;
          case "Staging":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newObjectClass.Staging = false;
            }
            else
            {
              newObjectClass.Staging = true;
            }
            break;
          default:
            FillFromDataRowElement(newObjectClass, columns[i], itemArray[i]);
            break;
        }
      }
      return newObjectClass;
    }

    /// <summary>
    /// Maps one attribute row and validates it. DefaultValue, Scale and Precision are collected
    /// during the loop and applied only after it. A row that yields no ID is rejected with
    /// SPSDataEngineException.
    /// </summary>
    internal ObjectAttribute CreateObjectAttribute(object[] itemArray, string[] columns)
    {
      ObjectAttribute newAttribute = new ObjectAttribute(_schemaManager);
      ReadInvariantCultureInfo(newAttribute, itemArray, columns);

      // Locals keep the defaults null, 0 and 0 when the column is missing or DBNull, and let the
      // loop finish before these values are applied.
      string defaultValue = null;
      int scale = 0; int precision = 0;
      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "Description":
            if (!(itemArray[i] is System.DBNull)) newAttribute.Description = itemArray[i].ToString();
            break;
          case "ValueType":
            newAttribute.AttributeValueType = (AttributeType)itemArray[i];
            break;
          case "UsedForProxy":
            // UsedForProxy, PrimaryKey, IsTimeStamp, AttributeLength and AllowNull are unboxed
            // without a DBNull check, so each of these columns must hold a value.
            newAttribute.UseForProxy = (AttributeProxyRole)itemArray[i];
            break;
          case "DataProtectionIgnored":
            if (itemArray[i] is System.DBNull)
            {
              // A DBNull here maps to NotIgnored.
              newAttribute.DataProtectionIgnored = AttributeDataProtection.NotIgnored;
            }
            else
            {
              newAttribute.DataProtectionIgnored = (AttributeDataProtection)itemArray[i];
            }
            break;
          case "ProtectionLevel":
            if (itemArray[i] is System.DBNull)
            {
              newAttribute.ProtectionLevel = ProtectionLevel.NotSet;
            }
            else
            {
              newAttribute.ProtectionLevel = (ProtectionLevel)itemArray[i];
            }
            break;
          case "PrimaryKey":
            newAttribute.PrimaryKey = (AttributePrimaryKey)itemArray[i];
            break;
          case "IsTimeStamp":
            newAttribute.IsTimeStamp = (AttributeTimeStamp)itemArray[i];
            break;
          case "AttributeLength":
            newAttribute.AttributeLength = (int)itemArray[i];
            break;
          case "Precision":
            if (!(itemArray[i] is System.DBNull))
            {
              precision = (int)itemArray[i];
            }
            break;
          case "Scale":
            if (!(itemArray[i] is System.DBNull))
            {
              scale = (int)itemArray[i];
            }
            break;
          case "LanguageDependent":
            if (!(itemArray[i] is System.DBNull))
            {
              newAttribute.LanguageDependent = (LanguageDependent)itemArray[i];
            }
            else
            {
              newAttribute.LanguageDependent = LanguageDependent.NotSupported;
            }
            break;
          case "DisableHistory":
            // Compares the string form with "1", so only the value 1 turns history off. For
            // example, 1 gives true while 2 or 0 give false.
            if (!(itemArray[i] is System.DBNull) && itemArray[i].ToString() == "1")
            {
              newAttribute.DisableHistory = true;
            }
            else
            {
              newAttribute.DisableHistory = false;
            }
            break;

          case "AllowNull":
            newAttribute.AllowNull = (AttributeAllowNull)itemArray[i];
            break;
          case "ReadOnly":
            // Uses the same "1" rule: 1 gives ReadOnly and any other value or DBNull gives
            // AllowWrite.
            if (!(itemArray[i] is System.DBNull) && itemArray[i].ToString() == "1")
            {
              newAttribute.ReadOnly = AttributeReadOnly.ReadOnly;
            }
            else
            {
              newAttribute.ReadOnly = AttributeReadOnly.AllowWrite;
            }
            break;
          case "DefaultValue":
            if (!(itemArray[i] is System.DBNull))
            {
              // Kept as raw text; ObjectAttribute.GetDefaultFromString converts it once the value
              // type is known.
              defaultValue = (string)itemArray[i];
            }
            else
            {
              defaultValue = null;
            }
            break;
          case "BelongsToSchemaObjectClass":
            if (!(itemArray[i] is System.DBNull))
            {
              // Only the owning class ID is stored. The DataRow overload of CreateObjectAttribute
              // sets the class object when one is passed.
              newAttribute.BelongsToSchemaObjectClassId = (System.Guid)itemArray[i];
            }
            break;
          case "IDForVirtualRelation":
            if (!(itemArray[i] is System.DBNull))
            {
              newAttribute.IDForVirtualRelationId = (System.Guid)itemArray[i];
            }
            break;
          case "Obsolete":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newAttribute.Obsolete = false;
            }
            else
            {
              newAttribute.Obsolete = true;
            }
            break;
          case "Staging":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newAttribute.Staging = false;
            }
            else
            {
              newAttribute.Staging = true;
            }
            break;
          default:
            FillFromDataRowElement(newAttribute, columns[i], itemArray[i]);
            break;
        }
      }

      // Checked after the loop because ID comes through the default branch at whatever position
      // its column has. A missing ID column also leaves Guid.Empty and lands here.
      if (newAttribute.ID == Guid.Empty)
      {
        throw new SPSDataEngineException(typeof(ObjectAttribute), "EmptyGuidNotAllowed");
      }

      // Parsed last because the conversion needs AttributeValueType, whose column may come after
      // DefaultValue in the column order.
      newAttribute.DefaultValue = ObjectAttribute.GetDefaultFromString(defaultValue, newAttribute.AttributeValueType);
      newAttribute.Scale = scale;
      newAttribute.Precision = precision;
      return newAttribute;
    }


    /// <summary>
    /// Rebuilds the class's MetaInfo dictionary from the child rows of the relation named
    /// "&lt;InstanceClassName&gt;.MetaInfo". The dictionary is cleared first, so entries not
    /// present in the rows are lost.
    /// </summary>
    internal void ReadMetaInfo(BasicSchemaPublicClass schemaClass, DataRow dataRow)
    {
      ArrayList rowList = new ArrayList();
      schemaClass.MetaInfo.Clear();
      foreach (DataRow miRow in dataRow.GetChildRows(schemaClass.InstanceClassName + ".MetaInfo"))
      {
        SchemaMetaInfo newItem = CreateMetaInfo(miRow, schemaClass);

        // The first row with a given name wins. With two child rows both named "Color", the first
        // goes into MetaInfo and the second is queued for deletion.
        if (schemaClass.MetaInfo.ContainsKey(newItem.Name))
        {
          rowList.Add(miRow);
        }
        else
        {
          schemaClass.MetaInfo.Add(newItem.Name, newItem);
        }
      }

      // Deletion runs after the loop. DataRow.Delete removes a newly added row outright and only
      // marks other rows Deleted, so the duplicates disappear from the table when changes are
      // accepted or saved.
      foreach (object row in rowList)
      {
        ((DataRow)row).Delete();
      }
    }

    /// <summary>
    /// Reads every column of the row's table, so the result depends on which columns that table
    /// has. The owning class is fixed by the parameter rather than by a column.
    /// </summary>
    internal SchemaMetaInfo CreateMetaInfo(DataRow dataRow, BasicSchemaPublicClass usedInSchemaClass)
    {
      SchemaMetaInfo newIndex = new SchemaMetaInfo(usedInSchemaClass, _schemaManager);
      foreach (DataColumn column in dataRow.Table.Columns)
      {
        switch (column.ColumnName)
        {
          case "Value":
            // Empty or whitespace-only text counts as no value, so "  " becomes null. Other text
            // is stored untrimmed, so " a " stays " a ".
            if (dataRow.IsNull(column) || ((string)dataRow[column]).Trim() == "")
            {
              newIndex.OriginalValue = null;
            }
            else
            {
              newIndex.OriginalValue = (string)dataRow[column];
            }
            break;
          case "CustomValue":
            if (dataRow.IsNull(column))
            {
              newIndex.CustomValue = null;
            }
            else
            {
              newIndex.CustomValue = (string)dataRow[column];
            }
            break;
          case "Deleted":
            // DBNull or 0 means not deleted; any other integer means deleted.
            if (dataRow.IsNull(column) || (int)dataRow[column] == 0)
            {
              newIndex.IsDeleted = false;
            }
            else
            {
              newIndex.IsDeleted = true;
            }
            break;
          default:
            // Uses the DataColumn overload, which forwards the column name and the row's value for
            // that column.
            FillFromDataRowElement(newIndex, column, dataRow);
            break;
        }
      }
      return newIndex;
    }

    /// <summary>
    /// The array form creates the meta info with no owning class object. Ownership is recorded
    /// instead as a GUID plus a BelongsTo kind.
    /// </summary>
    internal SchemaMetaInfo CreateMetaInfo(object[] itemArray, string[] columns)
    {
      SchemaMetaInfo newIndex = new SchemaMetaInfo(null, _schemaManager);
      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "Value":
            if (itemArray[i] is System.DBNull || ((string)itemArray[i]).Trim() == "")
            {
              newIndex.OriginalValue = null;
            }
            else
            {
              newIndex.OriginalValue = (string)itemArray[i];
            }
            break;
          case "CustomValue":
            if (itemArray[i] is System.DBNull)
            {
              newIndex.CustomValue = null;
            }
            else
            {
              newIndex.CustomValue = (string)itemArray[i];
            }
            break;
          case "BelongsToRelation":
            // Each non-null BelongsTo column overwrites both BelongsToId and BelongsToItem, so the
            // last one in column order wins. If BelongsToAttribute and BelongsToClass are both
            // filled and come in that order, the item ends as Class.
            if (!(itemArray[i] is System.DBNull))
            {
              newIndex.BelongsToId = (System.Guid)itemArray[i];
              newIndex.BelongsToItem = SchemaMetaInfo.BelongsTo.Relation;
            }
            break;
          case "BelongsToAttribute":
            if (!(itemArray[i] is System.DBNull))
            {
              newIndex.BelongsToId = (System.Guid)itemArray[i];
              newIndex.BelongsToItem = SchemaMetaInfo.BelongsTo.Attribute;
            }
            break;
          case "BelongsToType":
            if (!(itemArray[i] is System.DBNull))
            {
              newIndex.BelongsToId = (System.Guid)itemArray[i];
              newIndex.BelongsToItem = SchemaMetaInfo.BelongsTo.Type;
            }
            break;
          case "BelongsToClass":
            if (!(itemArray[i] is System.DBNull))
            {
              newIndex.BelongsToId = (System.Guid)itemArray[i];
              newIndex.BelongsToItem = SchemaMetaInfo.BelongsTo.Class;
            }
            break;
          case "BelongsToGroup":
            if (!(itemArray[i] is System.DBNull))
            {
              newIndex.BelongsToId = (System.Guid)itemArray[i];
              newIndex.BelongsToItem = SchemaMetaInfo.BelongsTo.Group;
            }
            break;
          case "Deleted":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newIndex.IsDeleted = false;
            }
            else
            {
              newIndex.IsDeleted = true;
            }
            break;
          default:
            FillFromDataRowElement(newIndex, columns[i], itemArray[i]);
            break;
        }
      }
      return newIndex;
    }

    /// <summary>
    /// Unknown columns fall through the switch with no default branch, so Name and ID are not read
    /// here. A column that is absent leaves its field at the CultureValue default.
    /// </summary>
    internal CultureValue CreateCultureValue(object[] itemArray, string[] columns)
    {
      CultureValue newCultureValue = new CultureValue();
      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "DisplayName":
            // The "as string" cast gives null for a value that is not a string, rather than
            // throwing.
            if (!(itemArray[i] is System.DBNull)) newCultureValue.OriginalDisplayName = itemArray[i] as string;
            break;
          case "DisplayNameCustom":
            if (!(itemArray[i] is System.DBNull)) newCultureValue.CustomDisplayName = itemArray[i] as string;
            break;
          case "LCID":
            if (!(itemArray[i] is System.DBNull)) newCultureValue.Lcid = (int)itemArray[i];
            break;
          case "DeletedDisplayName":
            // Only exactly 1 marks the display name deleted; 0, 2 and DBNull all give false.
            if (!(itemArray[i] is System.DBNull) && (int)itemArray[i] == 1)
            {
              newCultureValue.IsDeleted = true;
            }
            else
            {
              newCultureValue.IsDeleted = false;
            }
            break;
          case "Owner":
            // No DBNull check here, so an Owner column holding DBNull throws InvalidCastException.
            newCultureValue.UsedInSchemaClassId = (System.Guid)itemArray[i];
            break;
        }
      }

      return newCultureValue;
    }

    /// <summary>
    /// Each column is first checked for existence because this method reads both the CIValues child
    /// rows and the main schema row in ReadPublicSchemaClassInfo, and these tables differ. LCID is
    /// not read here; ReadCultureTables reads it separately.
    /// </summary>
    internal CultureValue CreateCultureValue(DataRow ciRow, BasicSchemaPublicClass usedInSchemaClass)
    {
      CultureValue newCultureValue = new CultureValue(usedInSchemaClass);
      if (ciRow.Table.Columns.Contains("DisplayName"))
      {
        if (!ciRow.IsNull("DisplayName"))
        {
          newCultureValue.OriginalDisplayName = ciRow["DisplayName"].ToString();
        }
      }
      if (ciRow.Table.Columns.Contains("DisplayNameCustom"))
      {
        if (!ciRow.IsNull("DisplayNameCustom"))
        {
          newCultureValue.CustomDisplayName = ciRow["DisplayNameCustom"].ToString();
        }
      }
      if (ciRow.Table.Columns.Contains("DeletedDisplayName"))
      {
        // When the DeletedDisplayName column is missing, IsDeleted keeps its constructor default.
        if (!ciRow.IsNull("DeletedDisplayName") && (int)ciRow["DeletedDisplayName"] == 1)
        {
          newCultureValue.IsDeleted = true;
        }
        else
        {
          newCultureValue.IsDeleted = false;
        }
      }

      return newCultureValue;
    }


    /// <summary>
    /// Resolves the relation's stored attribute IDs to objects, so every attribute must already be
    /// in _schemaManager.ObjectAttributes. An ID that is not found leaves that side unset without
    /// any error.
    /// </summary>
    internal void SetRelationAttributes(ObjectRelation relation)
    { // left attribute
      if (_schemaManager.ObjectAttributes.Contains(relation.LeftAttributeId))
      {
        relation.LeftAttribute = _schemaManager.ObjectAttributes[relation.LeftAttributeId];
        // The role is set only after LeftAttribute is assigned, since that call acts on the
        // resolved attribute.
        relation.SetLeftAttributeRelationRole();
      }

      // right attribute
      if (_schemaManager.ObjectAttributes.Contains(relation.RightAttributeId))
      {
        relation.RightAttribute = _schemaManager.ObjectAttributes[relation.RightAttributeId];
        relation.SetRightAttributeRelationRole();
      }

      // left n:m attribute
      if (relation.LeftNmAttributeId != Guid.Empty && _schemaManager.ObjectAttributes.Contains(relation.LeftNmAttributeId))
      {
        // The n:m attributes are optional, and Guid.Empty means none. When found, each gets a
        // back-reference to this relation and its side set directly, instead of through the
        // Set...RelationRole methods.
        relation.LeftNMAttribute = _schemaManager.ObjectAttributes[relation.LeftNmAttributeId];
        relation.LeftNMAttribute.ImplementedRelation = relation;
        relation.LeftNMAttribute.RoleInRelation = AttributeRelationRole.LeftSide;
      }

      // right n:m attribute
      if (relation.RightNmAttributeId != Guid.Empty && _schemaManager.ObjectAttributes.Contains(relation.RightNmAttributeId))
      {
        relation.RightNMAttribute = _schemaManager.ObjectAttributes[relation.RightNmAttributeId];
        relation.RightNMAttribute.ImplementedRelation = relation;
        relation.RightNMAttribute.RoleInRelation = AttributeRelationRole.RightSide;
      }
    }

    internal ObjectRelation CreateObjectRelation(object[] itemArray, string[] columns)
    {
      // TypeRelation starts as NoTypeRelation, and no column in the loop below changes it.
      ObjectRelation newRelation = new ObjectRelation(_schemaManager);
      newRelation.TypeRelation = TypeRelation.NoTypeRelation;

      ReadInvariantCultureInfo(newRelation, itemArray, columns);
      for (int i = 0; i < columns.Length; i++)
      {
        switch (columns[i])
        {
          case "Description":
            if (!(itemArray[i] is System.DBNull)) newRelation.Description = itemArray[i].ToString();
            break;
          case "RelationClass":
            newRelation.RelationClass = (ObjectRelationType)itemArray[i];
            break;
          case "DBRelation":
            // A DBNull DBRelation falls back to AddRelation, and a DBNull cascade further down
            // falls back to NoCascade.
            if (itemArray[i] is System.DBNull) newRelation.DBRelation = DBRelation.AddRelation; else newRelation.DBRelation = (DBRelation)itemArray[i];
            break;
          case "RelationCascade":
            if (itemArray[i] is System.DBNull) newRelation.RelationCascade = RelationCascade.NoCascade; else newRelation.RelationCascade = (RelationCascade)itemArray[i];
            break;
          case "ProtectionLevel":
            if (itemArray[i] is System.DBNull)
            {
              newRelation.ProtectionLevel = ProtectionLevel.NotSet;
            }
            else
            {
              newRelation.ProtectionLevel = (ProtectionLevel)itemArray[i];
            }
            break;
          case "LeftAttribute":
            // LeftAttribute and RightAttribute are required: DBNull throws. Only the IDs are
            // stored; SetRelationAttributes turns them into objects later.
            newRelation.LeftAttributeId = (System.Guid)itemArray[i];
            break;
          case "RightAttribute":
            newRelation.RightAttributeId = (System.Guid)itemArray[i];
            break;
          case "LeftNMAttribute":
            if (!(itemArray[i] is System.DBNull))
            {
              newRelation.LeftNmAttributeId = (System.Guid)itemArray[i];
            }
            break;
          case "RightNMAttribute":
            if (!(itemArray[i] is System.DBNull))
            {
              newRelation.RightNmAttributeId = (System.Guid)itemArray[i];
            }
            break;
          case "DBRelationName":
            if (!(itemArray[i] is System.DBNull))
            {
              newRelation.DBRelationName = (string)itemArray[i];
            }
            break;
          case "DBLeftRelationName":
            if (!(itemArray[i] is System.DBNull))
            {
              newRelation.DBLeftRelationName = (string)itemArray[i];
            }
            break;
          case "DBRightRelationName":
            if (!(itemArray[i] is System.DBNull))
            {
              newRelation.DBRightRelationName = (string)itemArray[i];
            }
            break;
          case "Obsolete":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newRelation.Obsolete = false;
            }
            else
            {
              newRelation.Obsolete = true;
            }
            break;
          case "Staging":
            if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
            {
              newRelation.Staging = false;
            }
            else
            {
              newRelation.Staging = true;
            }
            break;
          default:
            FillFromDataRowElement(newRelation, columns[i], itemArray[i]);
            break;
        }
      }
      return newRelation;
    }

    /// <summary>
    /// Builds a group and wires up its members in both directions. All classes and types named in
    /// the member rows must be loaded first, because unknown members are skipped. Culture and meta
    /// info are read before the column loop sets Name and ID.
    /// </summary>
    internal ObjectGroup CreateObjectGroup(DataRow dataRow)
    {
      ObjectGroup newGroup = new ObjectGroup(_schemaManager);

      ReadPublicSchemaClassInfo(newGroup, dataRow);

      foreach (DataColumn column in dataRow.Table.Columns)
        FillFromDataRowElement(newGroup, column, dataRow);


      // Index 0 of both arrays pairs the class member relations and index 1 the type member
      // relations. The loop below relies on this order to decide which lookup to use.
      string[] secondaryChildRelationNames = new string[] { "SchemaObjectGroup.SecondaryClassMembers", "SchemaObjectGroup.SecondaryTypeMembers" };
      string[] primaryChildRelationNames = new string[] { "SchemaObjectGroup.PrimaryClassMembers", "SchemaObjectGroup.PrimaryTypeMembers" };
      for (int itemsIndex = 0; itemsIndex < 2; itemsIndex++)
      {
        DataRow[] children = dataRow.GetChildRows(secondaryChildRelationNames[itemsIndex]);

        foreach (DataRow childRow in children)
        {
          // In secondary member rows the "SecondaryGroups" column holds the member's ID.
          System.Guid memberID = (System.Guid)childRow["SecondaryGroups"];
          IObjectGroupMemberWrite newObjGrpMember = null;
          if (itemsIndex == 0)
          {
            newObjGrpMember = _schemaManager.GetClass(memberID);
          }
          else
          {
            // Types are fetched only when present. Classes go through GetClass, and a null result
            // skips the row.
            if (_schemaManager.ObjectTypes.Contains(memberID))
            {
              newObjGrpMember = _schemaManager.ObjectTypes[memberID];
            }
          }
          if (newObjGrpMember != null)
          {
            // The Contains check by ID keeps a member from being added twice to the same group.
            if (!newGroup.SecondaryMembers.Contains(memberID))
            {
              newGroup.SecondaryMembers.Add(newObjGrpMember);
            }
            // Removing by group ID before adding replaces any object already registered under this
            // ID with the new instance, so reloading a group updates its members' back-references.
            newObjGrpMember.SecondaryGroups.Remove(newGroup.ID);
            newObjGrpMember.SecondaryGroups.Add(newGroup);
          }
        }

        DataRow[] primaryChildren = dataRow.GetChildRows(primaryChildRelationNames[itemsIndex]);
        foreach (DataRow childRow in primaryChildren)
        {
          // Primary member rows use their own "ID" column as the member ID.
          Guid primaryGroupMemberID = (Guid)childRow["ID"];
          IObjectGroupMemberWrite newObjGrpMember = null;
          if (itemsIndex == 0)
            newObjGrpMember = _schemaManager.GetClass(primaryGroupMemberID);
          else
          if (_schemaManager.ObjectTypes.Contains(primaryGroupMemberID))
            newObjGrpMember = _schemaManager.ObjectTypes[primaryGroupMemberID];

          if (newObjGrpMember != null)
          {
            // Unlike the secondary branch, there is no Contains check here, and each member gets
            // this group as its PrimaryGroupSet.
            newGroup.PrimaryMembers.Add(newObjGrpMember);
            newObjGrpMember.PrimaryGroupSet = newGroup;
          }
        }
      }

      return newGroup;
    }

    /// <summary>
    /// The three ID columns ForObjectType, ParentObjectAttribute and PathClass map DBNull to
    /// Guid.Empty explicitly. ParentChildClass, RootAsql and LostAndFoundAsql keep their previous
    /// values when DBNull.
    /// </summary>
    internal ObjectTreeStructure CreateObjectTreeStructure(DataRow dataRow)
    {
      ObjectTreeStructure objTreeStructure = new ObjectTreeStructure(_schemaManager);

      foreach (DataColumn column in dataRow.Table.Columns)
      {
        switch (column.ColumnName)
        {
          case "ForObjectType":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.ForObjectTypeId = (System.Guid)dataRow[column];
            }
            else
            {
              objTreeStructure.ForObjectTypeId = System.Guid.Empty;
            }
            break;
          case "ParentObjectAttribute":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.ParentObjectAttributeId = (System.Guid)dataRow[column];
            }
            else
            {
              objTreeStructure.ParentObjectAttributeId = System.Guid.Empty;
            }
            break;
          case "PathClass":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.PathClassId = (System.Guid)dataRow[column];
            }
            else
            {
              objTreeStructure.PathClassId = System.Guid.Empty;
            }
            break;
          case "ParentChildClass":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.ParentChildClassId = (System.Guid)dataRow[column];
            }
            break;
          case "RootAsql":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.RootAsql = dataRow[column].ToString();
            }
            break;
          case "LostAndFoundAsql":
            if (!dataRow.IsNull(column))
            {
              objTreeStructure.LostAndFoundAsql = dataRow[column].ToString();
            }
            break;
          default:
            FillFromDataRowElement(objTreeStructure, column, dataRow);
            break;
        }
      }

      return objTreeStructure;
    }

    /// <summary>
    /// Maps a data-layer attribute row and links it both ways to its schema object attribute. The
    /// row's own StoredInSchemaDataTable column is ignored, and the table comes from the newTable
    /// parameter.
    /// </summary>
    internal SchemaDataAttribute CreateSchemaDataAttribute(DataRow dataRow, SchemaDataTable newTable)
    {
      SchemaDataAttribute newAttribute = new SchemaDataAttribute(_schemaManager);
      foreach (DataColumn column in dataRow.Table.Columns)
      {
        switch (column.ColumnName)
        {
          case "DataValueType":
            // DataValueType and DataValueTypeLength are unboxed without DBNull checks, so both
            // must hold values.
            newAttribute.DataValueType = (string)dataRow[column];
            break;
          case "DataValueTypeLength":
            newAttribute.DataValueTypeLength = (int)dataRow[column];
            break;
          case "Precision":
            if (dataRow[column] is System.DBNull)
            {
              newAttribute.Precision = 0;
            }
            else
            {
              newAttribute.Precision = (int)dataRow[column];
            }
            break;
          case "Scale":
            if (dataRow[column] is System.DBNull)
            {
              newAttribute.Scale = 0;
            }
            else
            {
              newAttribute.Scale = (int)dataRow[column];
            }
            break;
          case "BelongsToSchemaObjectAttribute":
            // This column is required. If the ID is unknown to the manager, no link is made in
            // either direction and no error is raised.
            System.Guid belongsToSchemaObjectAttributeId = (System.Guid)dataRow[column];
            if (_schemaManager.ObjectAttributes.Contains(belongsToSchemaObjectAttributeId))
            {
              _schemaManager.ObjectAttributes[belongsToSchemaObjectAttributeId].StoredInSchemaDataAttribute = newAttribute;
              newAttribute.StoresSchemaObjectAttribute = _schemaManager.ObjectAttributes[belongsToSchemaObjectAttributeId];
            }
            break;
          case "StoredInSchemaDataTable":
            // Skipped on purpose; the owning table is taken from newTable after the loop.
            break;
          default:
            FillFromDataRowElement(newAttribute, column, dataRow);
            break;
        }
      }
      // The table is assigned and registered only after every column has been read, so
      // AddDataAttribute sees the final ID and Name.
      newAttribute.StoredInSchemaDataTable = newTable;
      newTable.AddDataAttribute(newAttribute);
      return newAttribute;
    }

    internal SchemaDataConnector CreateSchemaDataConnector(DataRow dataRow)
    {
      SchemaDataConnector newConnector = new SchemaDataConnector(_schemaManager);
      foreach (DataColumn column in dataRow.Table.Columns)
      {
        switch (column.ColumnName)
        {
          case "ConnectorType":
            if (dataRow[column] is System.DBNull)
            {
              // A DBNull ConnectorType is set to null explicitly, while a DBNull DatabaseName or
              // CompatibilityLevel leaves the property untouched.
              newConnector.ConnectorType = null;
            }
            else
            {
              newConnector.ConnectorType = (string)dataRow[column];
            }
            break;
          case "DatabaseName":
            if (!(dataRow[column] is System.DBNull))
            {
              newConnector.DatabaseName = (string)dataRow[column];
            }
            break;
          case "CompatibilityLevel":
            if (!(dataRow[column] is System.DBNull))
            {
              newConnector.CompatibilityLevel = (SqlCompatibilityLevel)dataRow[column];
            }
            break;
          default:
            FillFromDataRowElement(newConnector, column, dataRow);
            break;
        }
      }
      return newConnector;
    }

    /// <summary>
    /// Runs only when the row's table has a "&lt;InstanceClassName&gt;.CIValues" child relation.
    /// Without it, the existing culture info is neither cleared nor replaced.
    /// </summary>
    private void ReadCultureTables(BasicSchemaPublicClass schemaClass, DataRow dataRow)
    {
      if (dataRow.Table.ChildRelations.Contains(schemaClass.InstanceClassName + ".CIValues"))
      {
        schemaClass.ClearCultureInfo();
        foreach (DataRow ciRow in dataRow.GetChildRows(schemaClass.InstanceClassName + ".CIValues"))
        {
          // LCID must be present in every culture row: DBNull throws.
          int lcid = (int)ciRow["LCID"];

          CultureValue cv = CreateCultureValue(ciRow, schemaClass);
          // A culture value whose IsNull is true is not added to the class.
          if (!cv.IsNull)
          {
            schemaClass.AddCultureValue(lcid, cv);
          }
          // After the add, a row whose LCID still has no display name on the class is deleted from
          // the DataSet, for example a row skipped above because its value was null.
          if (!schemaClass.ContainsDisplayName(lcid))
          {
            ciRow.Delete();
          }
        }
      }
    }



    /// <summary>
    /// Adapts a DataColumn to the name-and-value overload by reading the row's value for that
    /// column.
    /// </summary>
    private void FillFromDataRowElement(BasicSchemaClass schemaClass, DataColumn column, DataRow dataRow)
    {
      FillFromDataRowElement(schemaClass, column.ColumnName, dataRow[column]);
    }

    /// <summary>
    /// Handles only Name, IsSchemaObject and ID. This is the catch-all for every creator, so any
    /// other unmatched column is ignored rather than reported.
    /// </summary>
    private void FillFromDataRowElement(BasicSchemaClass schemaClass, string columnName, object columnValue)
    {
      switch (columnName)
      {
        case "Name":
          // These casts have no DBNull checks, so a null Name, IsSchemaObject or ID throws
          // InvalidCastException.
          schemaClass.Name = (string)columnValue;
          break;
        case "IsSchemaObject":
          schemaClass.IsSchemaObject = (InternalType)columnValue;
          break;
        case "ID":
          schemaClass.ID = (System.Guid)columnValue;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Adds the parts of a public schema item that come from the DataRow itself: meta info, then
    /// the culture child rows, then the invariant culture and flags from the main row. The
    /// invariant value is added after ReadCultureTables, which calls ClearCultureInfo before adding
    /// its rows.
    /// </summary>
    private void ReadPublicSchemaClassInfo(BasicSchemaPublicClass schemaClass, DataRow dataRow)
    {
      ReadMetaInfo(schemaClass, dataRow);
      ReadCultureTables(schemaClass, dataRow);

      // The main schema row doubles as the invariant-culture row, which is why CreateCultureValue
      // checks each column for existence.
      CultureValue invariantCulture = CreateCultureValue(dataRow, schemaClass);
      schemaClass.OriginalDisplayName = invariantCulture.OriginalDisplayName;
      schemaClass.CustomDisplayName = invariantCulture.CustomDisplayName;
      schemaClass.IsDeletedDisplayName = invariantCulture.IsDeleted;
      // The invariant entry is keyed by the LCID of SPSDataEngine.Instance().InvariantCulture.
      schemaClass.AddCultureValue(SPSDataEngine.Instance().InvariantCulture.LCID, invariantCulture);

      // Hidden, Obsolete and Staging are set only when their columns exist; otherwise the values
      // set by the array creator are kept.
      if (dataRow.Table.Columns.Contains("Hidden"))
      {
        if (dataRow.IsNull("Hidden") || (int)dataRow["Hidden"] == 0)
        {
          schemaClass.IsHidden = false;
        }
        else
        {
          schemaClass.IsHidden = true;
        }
      }

      if (dataRow.Table.Columns.Contains("Description"))
      {
        // Here a DBNull sets Description to null. The array creators skip DBNull, so this
        // overwrites any value they left.
        schemaClass.Description = dataRow.IsNull("Description") ?
            null : dataRow["Description"].ToString();
      }
      if (dataRow.Table.Columns.Contains("Obsolete"))
      {
        if (dataRow.IsNull("Obsolete") || (int)dataRow["Obsolete"] == 0)
        {
          schemaClass.Obsolete = false;
        }
        else
        {
          schemaClass.Obsolete = true;
        }
      }
      if (dataRow.Table.Columns.Contains("Staging"))
      {
        if (dataRow.IsNull("Staging") || (int)dataRow["Staging"] == 0)
        {
          schemaClass.Staging = false;
        }
        else
        {
          schemaClass.Staging = true;
        }
      }
    }

    /// <summary>
    /// Fills the display-name properties from the same arrays used to build the item. The creators
    /// call this before their column loop.
    /// </summary>
    private void ReadInvariantCultureInfo(BasicSchemaPublicClass schemaClass, object[] itemArray, string[] columns)
    {
      CultureValue invariantCulture = CreateCultureValue(itemArray, columns);
      schemaClass.OriginalDisplayName = invariantCulture.OriginalDisplayName;
      schemaClass.CustomDisplayName = invariantCulture.CustomDisplayName;
      schemaClass.IsDeletedDisplayName = invariantCulture.IsDeleted;
      invariantCulture.UsedInSchemaClassId = schemaClass.ID;
      invariantCulture.UsedInSchemaClass = schemaClass;
      schemaClass.AddCultureValue(SPSDataEngine.Instance().InvariantCulture.LCID, invariantCulture);
    }

    internal SchemaDataTableRule CreateSchemaDataTablerule(DataRow dataRow, SchemaDataTable belongsToDataTable)
    {
      // Builds a rule that belongs to a known data table, resolving its attribute within that
      // table and registering the rule with both the attribute and the table.
      SchemaDataTableRule newRule = new SchemaDataTableRule(_schemaManager);
      foreach (DataColumn column in dataRow.Table.Columns)
      {
        switch (column.ColumnName)
        {
          case "BelongsToDataTable":
            // Ignored; the owning table comes from the belongsToDataTable parameter.
            break;
          case "BelongsToDataAttribute":
            if (!dataRow.IsNull("BelongsToDataAttribute"))
            {
              Guid bNewGuid = (Guid)dataRow["BelongsToDataAttribute"];
              // The attribute is looked up only within the given table. If it is not found, the
              // rule keeps no attribute and is registered with the table only.
              if (belongsToDataTable.ContainsDataAttribute(bNewGuid))
              {
                newRule.BelongsToDataAttribute = belongsToDataTable.GetDataAttribute(bNewGuid);
                // The key is newRule.ID as it stands at this point in the column loop, so it is
                // the row's ID only if the ID column comes earlier in the table.
                newRule.BelongsToDataAttribute.DataTableRules.TryAdd(newRule.ID, newRule);
              }
            }
            break;
          case "RuleType":
            newRule.RuleType = (RuleType)dataRow[column];
            break;
          case "SchemaRuleType":
            newRule.SchemaRuleTarget = (SchemaRuleTarget)dataRow[column];
            break;
          case "DbName":
            newRule.DbName = dataRow[column].ToString();
            break;
          default:
            FillFromDataRowElement(newRule, column, dataRow);
            break;
        }
      }
      // Set after the loop, when ID has its final value.
      newRule.BelongsToDataTable = belongsToDataTable;
      belongsToDataTable.DataTableRules.TryAdd(newRule.ID, newRule);

      return newRule;
    }

    /// <summary>
    /// Reads one class-index key row into a tuple of attribute ID, index ID and ordinal. A column
    /// that is absent yields Guid.Empty or 0, and a DBNull in any of them throws
    /// InvalidCastException.
    /// </summary>
    public (Guid CAttribID, Guid CindexID, int Ordinal) CreateClassIndexKeys(object[] itemArray, string[] columns)
    {
      Guid cAttribId = default;
      Guid cIndexId = default;
      int ordinal = default;

      for (int c = 0; c < columns.Length; c++)
      {
        switch (columns[c])
        {
          case "ContainsAttribute":
            cAttribId = (Guid)itemArray[c];
            break;
          case "UsedInIndex":
            cIndexId = (Guid)itemArray[c];
            break;
          case "Ordinal":
            ordinal = (int)itemArray[c];
            break;
        }
      }
      return (cAttribId, cIndexId, ordinal);
    }


    /// <summary>
    /// Same pattern for index include rows: absent columns yield Guid.Empty, and DBNull throws.
    /// </summary>
    public (Guid IndexId, Guid CAttribID) CreateIndexIncludes(object[] itemArray, string[] columns)
    {
      Guid cAttribId = default;
      Guid indexId = default;

      for (int c = 0; c < columns.Length; c++)
      {
        switch (columns[c])
        {
          case "IncludedInIndex":
            indexId = (Guid)itemArray[c];
            break;
          case "IncludedAttribute":
            cAttribId = (Guid)itemArray[c];
            break;
        }
      }
      return (indexId, cAttribId);
    }

  /// <summary>
  /// The array counterpart of CreateSchemaDataConnector, with the same DBNull rules: ConnectorType
  /// is set to null, while DatabaseName and CompatibilityLevel are left unchanged.
  /// </summary>
  public SchemaDataConnector CreateDataConnector(object[] itemArray, string[] columns)
  {
    SchemaDataConnector newConnector = new SchemaDataConnector(_schemaManager);
    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "ConnectorType":
          if (itemArray[i] is System.DBNull)
          {
            newConnector.ConnectorType = null;
          }
          else
          {
            newConnector.ConnectorType = (string)itemArray[i];
          }
          break;
        case "DatabaseName":
          if (!(itemArray[i] is System.DBNull))
          {
            newConnector.DatabaseName = (string)itemArray[i];
          }
          break;
        case "CompatibilityLevel":
          if (!(itemArray[i] is System.DBNull))
          {
            newConnector.CompatibilityLevel = (SqlCompatibilityLevel)itemArray[i];
          }
          break;
        default:
          FillFromDataRowElement(newConnector, columns[i], itemArray[i]);
          break;
      }
    }
    return newConnector;
  }

  /// <summary>
  /// Stores only the connector ID, which is required (DBNull throws). No connector object is
  /// resolved and no collection is updated here.
  /// </summary>
  internal SchemaDataTable CreateDataTable(object[] itemArray, string[] columns)
  {
    SchemaDataTable newTable = new SchemaDataTable(_schemaManager);
    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "StoredInSchemaDataConnector":
          newTable.StoredInId = (System.Guid)itemArray[i];
          break;
        default:
          FillFromDataRowElement(newTable, columns[i], itemArray[i]);
          break;
      }
    }
    return newTable;
  }

  /// <summary>
  /// Unlike CreateSchemaDataAttribute, this keeps only the schema-object-attribute ID and the table
  /// ID, with no cross-links and no registration with a table.
  /// </summary>
  public SchemaDataAttribute CreateDataAttribute(object[] itemArray, string[] columns)
  {
    SchemaDataAttribute newAttribute = new SchemaDataAttribute(_schemaManager);
    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "DataValueType":
          newAttribute.DataValueType = (string)itemArray[i];
          break;
        case "DataValueTypeLength":
          newAttribute.DataValueTypeLength = (int)itemArray[i];
          break;
        case "Precision":
          if (itemArray[i] is System.DBNull)
          {
            newAttribute.Precision = 0;
          }
          else
          {
            newAttribute.Precision = (int)itemArray[i];
          }
          break;
        case "Scale":
          if (itemArray[i] is System.DBNull)
          {
            newAttribute.Scale = 0;
          }
          else
          {
            newAttribute.Scale = (int)itemArray[i];
          }
          break;
        case "BelongsToSchemaObjectAttribute":
          newAttribute.StoresSchemaObjectAttributeId = (System.Guid)itemArray[i];
          break;
        case "StoredInSchemaDataTable":
          newAttribute.StoredInSchemaDataTableId = (System.Guid)itemArray[i];
          break;
        default:
          FillFromDataRowElement(newAttribute, columns[i], itemArray[i]);
          break;
      }
    }
    return newAttribute;
  }

  /// <summary>
  /// Keeps the owning table, attribute and object type as optional IDs, with no lookups and no
  /// registration, unlike CreateSchemaDataTablerule.
  /// </summary>
  internal SchemaDataTableRule CreateDataTableRule(object[] itemArray, string[] columns)
  {
    SchemaDataTableRule newRule = new SchemaDataTableRule(_schemaManager);
    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "BelongsToDataTable":
          if (!(itemArray[i] is System.DBNull))
            newRule.BelongsToDataTableId = (System.Guid)itemArray[i];
          break;
        case "BelongsToDataAttribute":
          if (!(itemArray[i] is System.DBNull))
            newRule.BelongsToDataAttributeId = (System.Guid)itemArray[i];
          break;
        case "BelongsToObjectType":
          if (!(itemArray[i] is System.DBNull))
            newRule.BelongsToObjectTypeId = (System.Guid)itemArray[i];
          break;
        case "RuleType":
          newRule.RuleType = (RuleType)itemArray[i];
          break;
        case "SchemaRuleType":
          newRule.SchemaRuleTarget = (SchemaRuleTarget)itemArray[i];
          break;
        case "DbName":
          newRule.DbName = itemArray[i].ToString();
          break;
        default:
          FillFromDataRowElement(newRule, columns[i], itemArray[i]);
          break;
      }
    }
    return newRule;
  }

  /// <summary>
  /// Maps an object type row after reading its invariant culture from the same arrays. Nullable
  /// auto-number columns fall back to 0, null and Guid.Empty, and ProtectionLevel falls back to
  /// NotSet.
  /// </summary>
  public ObjectType CreateObjectType(object[] itemArray, string[] columns)
  {
    ObjectType newObjectType = new ObjectType(_schemaManager);
    ReadInvariantCultureInfo(newObjectType, itemArray, columns);

    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "Description":
          if (!(itemArray[i] is System.DBNull)) newObjectType.Description = itemArray[i].ToString();
          break;
        case "DefiningSchemaObjectClass":
          // The defining class is required and stored as an ID only; DBNull throws.
          newObjectType.SchemaObjectClassId = (System.Guid)itemArray[i];
          break;
        case "AutoNumberDigit":
          if (!(itemArray[i] is System.DBNull))
          {
            newObjectType.AutoNumberDigits = (int)itemArray[i];
          }
          else
          {
            newObjectType.AutoNumberDigits = 0;
          }
          break;
        case "AutoNumberPrefix":
          if (!(itemArray[i] is System.DBNull))
          {
            newObjectType.AutoNumberPrefix = itemArray[i] as string;
          }
          else
          {
            newObjectType.AutoNumberPrefix = null;
          }
          break;
        case "AutoNumberAttribute":
          if (!(itemArray[i] is System.DBNull))
          {
            newObjectType.AutoNumberAttributeId = (System.Guid)itemArray[i];
          }
          else
          {
            newObjectType.AutoNumberAttributeId = Guid.Empty;
          }
          break;
        case "ProtectionLevel":
          if (itemArray[i] is System.DBNull)
          {
            newObjectType.ProtectionLevel = ProtectionLevel.NotSet;
          }
          else
          {
            newObjectType.ProtectionLevel = (ProtectionLevel)itemArray[i];
          }
          break;
        case "ArchiveSchema":
          if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
          {
            newObjectType.HasArchiveSchema = false;
          }
          else
          {
            newObjectType.HasArchiveSchema = true;
          }
          break;
        case "Obsolete":
          if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
          {
            newObjectType.Obsolete = false;
          }
          else
          {
            newObjectType.Obsolete = true;
          }
          break;
        case "Staging":
          if (itemArray[i] is System.DBNull || (int)itemArray[i] == 0)
          {
            newObjectType.Staging = false;
          }
          else
          {
            newObjectType.Staging = true;
          }
          break;
        default:
          FillFromDataRowElement(newObjectType, columns[i], itemArray[i]);
          break;
      }
    }
    return newObjectType;
  }

  internal ObjectTypeToClass CreateObjectTypeToClass(object[] itemArray, string[] columns)
  {
    // Cardinality and the three class and type IDs are unboxed without DBNull checks and must hold
    // values. Only ProtectionLevel and OnDemandLoad have fallbacks.
    ObjectTypeToClass newTypeToClass = new ObjectTypeToClass(_schemaManager);
    for (int i = 0; i < columns.Length; i++)
    {
      switch (columns[i])
      {
        case "Cardinality":
          newTypeToClass.RelatedClassCardinality = (Cardinality)itemArray[i];
          break;
        case "RelatedSchemaObjectClass":
          newTypeToClass.RelatedClassId = (System.Guid)itemArray[i];
          break;
        case "RelatedSchemaObjectType":
          newTypeToClass.ContainingTypeId = (System.Guid)itemArray[i];
          break;
        case "DefiningSchemaObjectClass":
          newTypeToClass.SchemaObjectClassId = (System.Guid)itemArray[i];
          break;
        case "ProtectionLevel":
          if (itemArray[i] is System.DBNull)
          {
            newTypeToClass.ProtectionLevel = ProtectionLevel.NotSet;
          }
          else
          {
            newTypeToClass.ProtectionLevel = (ProtectionLevel)itemArray[i];
          }
          break;
        case "OnDemandLoad":
          if (itemArray[i] is System.DBNull)
          {
            // A DBNull maps to OnDemandLoad.Disabled.
            newTypeToClass.OnDemandLoad = OnDemandLoad.Disabled;
          }
          else
          {
            newTypeToClass.OnDemandLoad = (OnDemandLoad)itemArray[i];
          }
          break;
        default:
          FillFromDataRowElement(newTypeToClass, columns[i], itemArray[i]);
          break;
      }
    }
    return newTypeToClass;

  }


  /// <summary>
  /// Builds the relation from the row's arrays, then adds meta info, culture rows and flags from
  /// the DataRow, and finally resolves attribute IDs. All attributes the relation names must
  /// already be in the manager, or those sides stay unset.
  /// </summary>
  internal ObjectRelation CreateObjectRelation(DataRow dataRow)
  {
    // The method group binds to the array overload because only that one matches Func<object[],
    // string[], ObjectRelation>.
    ObjectRelation newRelation = CreateItem(dataRow, CreateObjectRelation);
    
    ReadPublicSchemaClassInfo(newRelation, dataRow);
    SetRelationAttributes(newRelation);

    return newRelation;
  }

  /// <summary>
  /// Without an owning class, the attribute is returned unattached. With one, it gets a
  /// back-reference and is added to that class's AttributeTable.
  /// </summary>
  internal ObjectAttribute CreateObjectAttribute(DataRow dataRow, ObjectClass belongsToSchemaObjectClass = null)
  {
    ObjectAttribute newAttribute = CreateItem(dataRow, CreateObjectAttribute);
    ReadPublicSchemaClassInfo(newAttribute, dataRow);
    if (belongsToSchemaObjectClass == null)
    {
      return newAttribute;
    }

    newAttribute.BelongsToSchemaObjectClass = belongsToSchemaObjectClass;
    belongsToSchemaObjectClass.AttributeTable.Add(newAttribute);

    return newAttribute;
  }


  /// <summary>
  /// Same two-step build as the relation, without the attribute resolution.
  /// </summary>
  internal ObjectClass CreateObjectClass(DataRow dataRow)
  {
    ObjectClass newObjectClass = CreateItem(dataRow, CreateObjectClass);
    ReadPublicSchemaClassInfo(newObjectClass, dataRow);

    return newObjectClass;
  }

  /// <summary>
  /// Converts a DataRow into the value and name arrays that the array creators expect. The names
  /// are placed by column Ordinal so that columns[i] names ItemArray[i]; for example, columns ID at
  /// 0 and Name at 1 give ["ID", "Name"].
  /// </summary>
  private static T CreateItem<T>(DataRow dataRow, Func<object[], string[], T> creator)
  {
    var itemArray = dataRow.ItemArray;
    var columns = new string[itemArray.Length];
    foreach (DataColumn column in dataRow.Table.Columns)
      columns[column.Ordinal] = column.ColumnName;

    return creator(itemArray, columns);
  }
  }
}
