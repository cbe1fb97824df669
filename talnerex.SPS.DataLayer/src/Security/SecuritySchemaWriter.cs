/*
 * Writes a SecuritySchema back to the database by rebuilding the rows of its DataSet and passing
 * every table to UpdateCommandBuilder.UpdateUnsecure within the given transaction. Existing rows
 * are deleted first, then attribute definitions, views and view-attribute links are added anew.
 * SafeSchemaDefinition fills the tables by name, so it expects the DataSet layout that
 * SecuritySchemaReader loaded.
 */
namespace talnerex.SPS.DataLayer.Security
{
    using System.Data;

    using talnerex.SPS.DataLayer.Persistence;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Transaction;

    internal class SecuritySchemaWriter
    {
        private readonly SchemaManager _schemaManager;
        private readonly SecuritySchema _securitySchema;
        private readonly SPSTransaction _transaction;

        internal SecuritySchemaWriter(SchemaManager schemaManager, SPSTransaction transaction, SecuritySchema securitySchema)
        {
            this._schemaManager = schemaManager;
            this._transaction = transaction;
            this._securitySchema = securitySchema;
        }

        internal void SafeSchemaDefinition()
        {
            // Loeschen der alten Definitionen im DataSet
            foreach (DataTable table in this._securitySchema.SecurityDataSet.Tables)
            {
                // Rows loaded from the database are marked Deleted rather than removed, so the
                // later update can delete the stored definitions.
                foreach (DataRow row in table.Rows)
                    row.Delete();
            }

            // Anlegen der Attributdefinitionen im DataSet
            foreach (SecurityAttribute current in this._securitySchema.SecurityAttributes)
            {
                DataRow row = this._securitySchema.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaDefinitionClassName].NewRow();

                // Each save gives every attribute a new sequential GUID and writes it back to the
                // attribute, so attribute Ids change with every save.
                current.Id = SequentialGuid.NewSqlGuid();
                row["ID"] = current.Id;
                row[SecurityConstants.SecuritySchemaDefinitionAttributeNameClassId] =
                    this._securitySchema.SecurityBaseClassId;
                row[SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeId] = current.AttributeId;
                row[SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeType] = (int)current.AttributeType;
                // Stored as 1 or 0, which matches the reader's test for the value 1.
                row[SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeHasStructure] =
                    current.IsStructure ? 1 : 0;
                this._securitySchema.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaDefinitionClassName].Rows.Add(
                    row);
            }

            // Views and links are written only when the cover relation exists; the view table and
            // the N:M table must then be present in the DataSet.
            if (this._schemaManager.ObjectRelations.Contains(SecurityConstants.SecuritySchemaRelationIdCover))
            {
                // Anlegen der Sichten und Verknuepfungen im DataSet
                ObjectClass nmClass = this._schemaManager.ObjectRelations[SecurityConstants.SecuritySchemaRelationIdCover]
                            .LeftNMAttribute.BelongsToSchemaObjectClass;

                foreach (SecurityView view in this._securitySchema.SecurityViews.Values)
                {
                    DataRow viewRow = this._securitySchema.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaViewClassName].NewRow();
                    // Views keep their existing Id, unlike attributes.
                    viewRow["ID"] = view.Id;
                    viewRow[SecurityConstants.SecuritySchemaViewAttributeNameViewName] = view.Name;
                    if (view.Deny)
                    {
                        viewRow[SecurityConstants.SecuritySchemaViewAttributeNameDeny] = 1;
                    }
                    else
                    {
                        viewRow[SecurityConstants.SecuritySchemaViewAttributeNameDeny] = 0;
                    }

                    this._securitySchema.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaViewClassName].Rows.Add(viewRow);

                    foreach (var coveredAttribute in view.CoversAttribute.Values)
                    {
                        DataRow relationRow = this._securitySchema.SecurityDataSet.Tables[nmClass.Name].NewRow();
                        relationRow["ID"] = SequentialGuid.NewSqlGuid();
                        // The left side gets the covered attribute's Id, which is the new one from
                        // the loop above when the view holds the same SecurityAttribute instances;
                        // the right side gets the view Id.
                        relationRow[SecurityConstants.SecuritySchemaRelationLeftName] = coveredAttribute.Id;
                        relationRow[SecurityConstants.SecuritySchemaRelationRightName] = view.Id;
                        this._securitySchema.SecurityDataSet.Tables[nmClass.Name].Rows.Add(relationRow);
                    }
                }
            }

            // Aktualisieren der Definition in der Datenbank.
            var updateCommandBuilder = new UpdateCommandBuilder(this._schemaManager,this._transaction);
            // All tables, including the rows marked Deleted, go to a single unsecured update.
            updateCommandBuilder.UpdateUnsecure(this._securitySchema.SecurityDataSet.Tables);
        }
    }
}
