/*
 * Keeps security type groups and their member types in two tables of the schema manager's
 * in-memory schema data set: a group table keyed by group ID with a Name column, and a relation
 * table whose rows link a type ID (SecurityGroup column) to a group ID (Member column). Adding a
 * group writes its row plus one relation row per member, while member add and remove work on
 * single relation rows after checking the group row. All changes are made by editing DataRows in
 * that data set.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using Valnonex.Resources;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
  /// <summary>
  /// Schema Builder class which maintains the security type groups and their member types
  /// within the schema data set.
  /// </summary>
  internal class SchemaBuilderSecurityTypeGroup : SchemaBuilderPublicSchemaClass
  {
    internal SchemaBuilderSecurityTypeGroup(SchemaManager schemaManager, Transaction.SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
      : base(schemaManager, spsTransaction, schemaBuilder)
    {
    }

    internal SchemaBuilderSecurityTypeGroup(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
      : base(schemaBuilderSchemaClass)
    {
    }

    /// <summary>
    /// Throws if the type's base class has no schema object, then if the group row is missing; an
    /// existing link is left alone, so calling this twice for the same pair adds only one relation
    /// row.
    /// </summary>
    internal void AddMemberToSPSSecurityTypeGroup(SPSType newSPSType, SPSSecurityTypeGroup securityTypeGroup)
    {
      if (newSPSType.BaseClass.InternalObject == null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "ClassNotInSchema");
      }

      DataTable securityTypeGroupTable = _schemaManager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName];
      DataTable securityTypeGroupRelationTable = _schemaManager.SchemaDataSet.Tables["SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName];

      DataRow securityTypeGroupRow = securityTypeGroupTable.Rows.Find(securityTypeGroup.ID);
      if (securityTypeGroupRow == null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupNotInSchema");
      }

      // Convert turns the Guid text back into a Guid so the filter compares against the typed
      // columns; SecurityGroup holds the type ID and Member the group ID, the same way the insert
      // below fills them.
      DataRow[] rows = securityTypeGroupRelationTable.Select(string.Format("SecurityGroup=Convert('{0}', 'System.Guid') AND Member=Convert('{1}', 'System.Guid')", newSPSType.ID, securityTypeGroup.ID));
      if (rows.Length <= 0)
      {
        DataRow dataRow = securityTypeGroupRelationTable.NewRow();
        // Each relation row gets its own new sequential guid as its key, separate from the type
        // and group IDs it links.
        dataRow["ID"] = SequentialGuid.NewSqlGuid();
        dataRow["SecurityGroup"] = newSPSType.ID;
        dataRow["Member"] = securityTypeGroup.ID;
        securityTypeGroupRelationTable.Rows.Add(dataRow);
      }
    }

    public void AddSPSSecurityTypeGroup(SPSSecurityTypeGroup securityTypeGroup)
    {
      DataTable securityTypeGroupTable = _schemaManager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName];
      DataTable securityTypeGroupRelationTable = _schemaManager.SchemaDataSet.Tables["SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName];

      // Rows.Find looks up by the table's primary key, so an existing group ID is rejected before
      // the name is checked.
      DataRow securityTypeGroupRow = securityTypeGroupTable.Rows.Find(securityTypeGroup.ID);
      if (securityTypeGroupRow != null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupAlreadyInSchema");
      }

      // Quotes are doubled for the DataTable filter syntax, so a name a'b becomes Name='a''b'; a
      // null name is matched as the empty string.
      DataRow[] rows = securityTypeGroupTable.Select("Name='" + (securityTypeGroup.Name ?? string.Empty).Replace("'", "''") + "'");

      if (rows.Length != 0)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupAlreadyInSchema");
      }

      securityTypeGroupRow = securityTypeGroupTable.NewRow();
      securityTypeGroupRow["ID"] = securityTypeGroup.ID;
      securityTypeGroupRow["Name"] = securityTypeGroup.Name;
      securityTypeGroupTable.Rows.Add(securityTypeGroupRow);

      // The group was just added, so every member gets a relation row without a duplicate check.
      foreach (SPSType memberSPSType in securityTypeGroup.SPSSecurityTypeMemberCollection)
      {
        DataRow dataRow = securityTypeGroupRelationTable.NewRow();
        dataRow["ID"] = SequentialGuid.NewSqlGuid();
        dataRow["SecurityGroup"] = memberSPSType.ID;
        dataRow["Member"] = securityTypeGroup.ID;
        securityTypeGroupRelationTable.Rows.Add(dataRow);
      }
    }

    internal void RemoveMemberFromSPSSecurityTypeGroup(SPSType removeSPSType, SPSSecurityTypeGroup securityTypeGroup)
    {
      // Unlike the add method, a type whose base class has no schema object is a silent no-op
      // here.
      if (removeSPSType.BaseClass.InternalObject == null)
      {
        return;
      }
      
      DataTable securityTypeGroupTable = _schemaManager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName];
      DataTable securityTypeGroupRelationTable = _schemaManager.SchemaDataSet.Tables["SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName];

      DataRow securityTypeGroupRow = securityTypeGroupTable.Rows.Find(securityTypeGroup.ID);
      if (securityTypeGroupRow == null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupNotInSchema");
      }

      DataRow[] rows = securityTypeGroupRelationTable.Select(string.Format("SecurityGroup=Convert('{0}', 'System.Guid') AND Member=Convert('{1}', 'System.Guid')", removeSPSType.ID, securityTypeGroup.ID));
      if (rows.Length > 0)
      {
        // Delete drops rows added since the last AcceptChanges outright and marks older rows as
        // Deleted, so their removal remains pending in the data set.
        for (int i = 0; i < rows.Length; i++)
        {
          rows[i].Delete();
        }
      }
    }

    /// <summary>
    /// Unlinks the type from every group it belongs to, without checking any group row, and keeps
    /// each group's member collection in line with the relation table.
    /// </summary>
    internal void RemoveFromEachSPSSecurityTypeGroup(SPSType removeSPSType)
    {
      if (removeSPSType.BaseClass.InternalObject == null)
      {
        return;
      }

      DataTable securityTypeGroupRelationTable = _schemaManager.SchemaDataSet.Tables["SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName];
      DataRow[] rows = securityTypeGroupRelationTable.Select(string.Format("SecurityGroup=Convert('{0}', 'System.Guid')", removeSPSType.ID));
      if (rows.Length > 0)
      {
        for (int i = 0; i < rows.Length; i++)
        {
          // Member is read before Delete because reading the current values of a row marked
          // Deleted throws.
          Guid memberID = (Guid)rows[i]["Member"];
          rows[i].Delete();
          // The group's member collection is updated directly, so it no longer lists the type
          // whose relation row was just removed.
          SPSSecurityTypeGroup securityTypeGroup = this._schemaBuilder.SecurityTypeGroupCollection[memberID];
          securityTypeGroup.SPSSecurityTypeMemberCollection.RemoveOnlyFromCollection (removeSPSType.ID);
        }
      }
    }

    public void RemoveSPSSecurityTypeGroup(SPSSecurityTypeGroup securityTypeGroup)
    {
      DataTable securityTypeGroupTable = _schemaManager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName];
      DataRow securityTypeGroupRow = securityTypeGroupTable.Rows.Find(securityTypeGroup.ID);
      if (securityTypeGroupRow == null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupNotInSchema");
      }

      securityTypeGroupRow.Delete();
    }

    internal void RenameSPSSecurityTypeGroup(SPSSecurityTypeGroup securityTypeGroup, string newName)
    {
      DataTable securityTypeGroupTable = _schemaManager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName];
      DataTable securityTypeGroupRelationTable = _schemaManager.SchemaDataSet.Tables["SchemaRelation-BasicSchemaObjectType2" + SecurityConstants.SecurityTypeGroupClassName];

      DataRow securityTypeGroupRow = securityTypeGroupTable.Rows.Find(securityTypeGroup.ID);
      if (securityTypeGroupRow == null)
      {
        throw new SPSSchemaBuilderException(typeof(SchemaBuilderSecurityTypeGroup), "SecurityTypeGroupNotInSchema");
      }

      // Assigning only on a real change keeps an unchanged row from being marked Modified.
      if (securityTypeGroupRow["Name"].ToString() != newName)
      {
        securityTypeGroupRow["Name"] = newName;
      }
    }
  }
}
