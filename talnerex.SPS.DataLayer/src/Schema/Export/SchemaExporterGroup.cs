/*
 * Exports an object group by writing it into the schema DataSet and then reshaping that DataSet so
 * that DataSet.WriteXml produces the group layout. SaveGroupSchemaToXML saves the group's primary
 * members, inserts the group, its meta info and its culture values, then calls
 * ChangeGroupMemberDataSet and writes the data without an inline schema. ChangeGroupMemberDataSet
 * renames member tables and columns, nests the member relations and hides columns the group export
 * does not need. ResetGroupMemberDataSet restores the class and type table names, the renamed
 * columns and the nesting. ChangeMemberOfGroupDataSet reshapes an item's own SecondaryGroups
 * relation in the same way.
 */
using System;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Export
{
    internal class SchemaExporterGroup
    {
        public static void ChangeMemberOfGroupDataSet(System.Data.DataSet newDataSet, String instanceName, String childTableColumn, out String oldTableName)
        {
            // Stays null when the item has no SecondaryGroups relation, and then the DataSet is
            // left untouched.
            oldTableName = null;

            if (newDataSet.Relations.Contains(instanceName + ".SecondaryGroups"))
            {
                // The child table's name from before the rename is passed out, because the rename
                // on the next line changes the DataSet itself.
                oldTableName = newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.TableName;

                newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.TableName = "SecondaryGroup";
                newDataSet.Relations[instanceName + ".SecondaryGroups"].Nested = true;
                // ID and SecondaryGroups are hidden, so each row is written as a nested
                // SecondaryGroup element whose only visible value is the group column.
                newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.Columns["ID"].ColumnMapping = System.Data.MappingType.Hidden;
                newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.Columns["SecondaryGroups"].ColumnMapping = System.Data.MappingType.Hidden;

                newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.Columns[childTableColumn].ColumnMapping = System.Data.MappingType.Attribute;
                // The mapping is set before the rename because the column is still looked up under
                // its old name, childTableColumn.
                newDataSet.Relations[instanceName + ".SecondaryGroups"].ChildTable.Columns[childTableColumn].ColumnName = "GroupID";
            }
        }

        public static void ResetGroupMemberDataSet(System.Data.DataSet newDataSet)
        {
            var secondaryMembers = new[] { "SecondaryClassMembers", "SecondaryTypeMembers" };
            var additionalColumns = new[] { "ClassID", "TypeID" };
            var primaryMembers = new[] { "PrimaryClassMembers", "PrimaryTypeMembers" };

            // i = 0 handles class members and i = 1 handles type members; the three arrays are
            // indexed in parallel.
            for (int i = 0; i < 2; i++)
            {
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].Nested = false;
                // Here IDSec and the secondary member column are mapped back to elements, and
                // further down they are renamed to the names they had before
                // ChangeGroupMemberDataSet.
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["IDSec"].ColumnMapping = System.Data.MappingType.Element;
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns[secondaryMembers[i]].ColumnMapping = System.Data.MappingType.Element;

                newDataSet.Relations["SchemaObjectGroup." + primaryMembers[i]].Nested = false;
                // Selects the column by its changed name, ClassID or TypeID, so this works only
                // after ChangeGroupMemberDataSet has renamed it.
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns[additionalColumns[i]].ColumnMapping = System.Data.MappingType.Element;
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns[additionalColumns[i]].ColumnName = "SecondaryGroups";
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["IDSec"].ColumnName = "ID";
            }

            // Expects the tables to still carry the names ChangeGroupMemberDataSet gave them; the
            // next line already looks the table up under its restored name.
            newDataSet.Tables["PrimaryClassMember"].TableName = "BasicSchemaObjectClass";
            newDataSet.Tables["BasicSchemaObjectClass"].Columns["ClassID"].ColumnMapping = System.Data.MappingType.Attribute;
            // The ID column is left mapped as an attribute, as ChangeGroupMemberDataSet set it.
            newDataSet.Tables["BasicSchemaObjectClass"].Columns["ClassID"].ColumnName = "ID";

            newDataSet.Tables["PrimaryTypeMember"].TableName = "BasicSchemaObjectType";
            newDataSet.Tables["BasicSchemaObjectType"].Columns["TypeID"].ColumnMapping = System.Data.MappingType.Attribute;
            newDataSet.Tables["BasicSchemaObjectType"].Columns["TypeID"].ColumnName = "ID";
        }

        public static void ChangeGroupMemberDataSet(System.Data.DataSet newDataSet)
        {
            var secondaryMembers = new[] { "SecondaryClassMembers", "SecondaryTypeMembers" };
            var newNode = new[] { "SecondaryClassMember", "SecondaryTypeMember" };
            var additionalColumns = new[] { "ClassID", "TypeID" };
            var primaryMembers = new[] { "PrimaryClassMembers", "PrimaryTypeMembers" };

            // The tables are held in locals, so their columns can still be reached after the
            // renames on the next lines.
            var basicClass = newDataSet.Tables["BasicSchemaObjectClass"];
            basicClass.TableName = "PrimaryClassMember";

            var basicType = newDataSet.Tables["BasicSchemaObjectType"];
            basicType.TableName = "PrimaryTypeMember";

            for (int i = 0; i < 2; i++)
            {
                // For i = 0 the child table of SchemaObjectGroup.SecondaryClassMembers becomes
                // SecondaryClassMember; its ID column is hidden and renamed IDSec, and its
                // SecondaryGroups column becomes the ClassID attribute.
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.TableName = newNode[i];
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].Nested = true;
                // Mappings are set while the columns still have their old names; the renames come
                // at the end of the loop.
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["ID"].ColumnMapping = System.Data.MappingType.Hidden;
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns[secondaryMembers[i]].ColumnMapping = System.Data.MappingType.Hidden;

                newDataSet.Relations["SchemaObjectGroup." + primaryMembers[i]].Nested = true;
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["SecondaryGroups"].ColumnMapping = System.Data.MappingType.Attribute;
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["ID"].ColumnName = "IDSec";
                newDataSet.Relations["SchemaObjectGroup." + secondaryMembers[i]].ChildTable.Columns["SecondaryGroups"].ColumnName = additionalColumns[i];
            }

            // Class rows written under PrimaryClassMember keep only the ID, as the ClassID
            // attribute, plus any columns not hidden here.
            basicClass.Columns["DisableHistory"].ColumnMapping = System.Data.MappingType.Hidden;
            basicClass.Columns["Name"].ColumnMapping = System.Data.MappingType.Hidden;
            basicClass.Columns["ClassType"].ColumnMapping = System.Data.MappingType.Hidden;
            basicClass.Columns["IsSchemaObject"].ColumnMapping = System.Data.MappingType.Hidden;
            basicClass.Columns["PrimaryGroup"].ColumnMapping = System.Data.MappingType.Hidden;
            basicClass.Columns["ID"].ColumnMapping = System.Data.MappingType.Attribute;
            basicClass.Columns["ID"].ColumnName = "ClassID";

            // Type rows get the same treatment, except that the type table has no DisableHistory
            // or ClassType column in this list.
            basicType.Columns["Name"].ColumnMapping = System.Data.MappingType.Hidden;
            basicType.Columns["IsSchemaObject"].ColumnMapping = System.Data.MappingType.Hidden;
            basicType.Columns["PrimaryGroup"].ColumnMapping = System.Data.MappingType.Hidden;
            basicType.Columns["ID"].ColumnMapping = System.Data.MappingType.Attribute;
            basicType.Columns["ID"].ColumnName = "TypeID";
        }

        public void SaveGroupSchemaToXML(Guid groupGuid, XmlWriter writer, SchemaManager schemaManager)
        {
            // An unknown group ID throws SPSSchemaBuilderException before the DataSet is touched.
            if (!schemaManager.ObjectGroups.Contains(groupGuid))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaExporter), "GroupIDNotFound", groupGuid);
            }

            var dataSet = schemaManager.SchemaDataSetSchema;
            // Constraint checks are turned off for the whole DataSet before rows are added, and
            // this method does not turn them back on.
            dataSet.DataSet.EnforceConstraints = false;
            var metaInfoTable = dataSet.Tables["Schema-MetaInfo"];

            var objectGroup = schemaManager.ObjectGroups[groupGuid];

            // Every primary member writes its own rows into the same DataSet before the group row
            // and its meta info are inserted.
            foreach (IObjectGroupMemberWrite instance in objectGroup.PrimaryMembers)
            {
                instance.SaveSelf(dataSet);
            }

            objectGroup.InsertSelf(new DataSetWriteContext(dataSet));
            foreach (SchemaMetaInfo metaInfo in objectGroup.MetaInfo)
            {
                metaInfo.InsertSelf(new DataSetWriteContext(dataSet));
            }
            objectGroup.UpdateDataSetCultureValues(dataSet);

            // Reshaping runs after all rows are in place, because WriteXml follows the table
            // names, nesting and column mappings in effect when it is called.
            ChangeGroupMemberDataSet(dataSet.DataSet);
            // IgnoreSchema writes only the data, with no inline XSD.
            dataSet.WriteXml(writer, System.Data.XmlWriteMode.IgnoreSchema);
        }
    }
}
