/*
 * Deletes the objects chosen by a list of object references, each one through the database
 * provider with its type ID. The references are resolved to IDs first. A single query then finds
 * which of them exist and gets each one's type, either from the fixed SchemaType or from the
 * TypeID column of a common base table when no type is set. IDs the query does not return are
 * logged and skipped rather than failing the activity. Design-time validation rejects an empty
 * reference list and warns about dynamic references with no filter.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Activities;
using System.Activities.Presentation.Metadata;
using System.Activities.Presentation.PropertyEditing;

using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.Components;

using Valnonex.Workflows.Contracts;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities
{


    [DisplayName("Delete Objects")]
    public sealed class DeleteObject : ObjectReferenceActivity
    {
        [Category("Input")]
        [DisplayName("Object IDs")]
        public List<ObjectReference> ObjectReferences { get; set; }

        [Category("Input")]
        [DisplayName("CI Type")]
        public string SchemaType { get; set; }

        public DeleteObject() : base()
        {
            this.DisplayName = "Delete Objects";
            // Starts with an empty list, which CacheMetadata still reports as an error until
            // references are added.
            this.ObjectReferences = new List<ObjectReference>();
        }

        protected override void Execute(NativeActivityContext context)
        {
            this.DeleteObjects(context);
        }

        private void DeleteObjects(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

            var objectIds = processor.GetReferencedObjectIds(this.ObjectReferences);
            // Nothing resolved means nothing to delete, so no query runs.
            if (objectIds.Length == 0)
                return;

            IDbProvider dbProvider = context.GetExtension<IExtensionExecutor>().Get<IDbProvider>();
            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();
            using (extentionExecutor.CreateContextScope(context))
            {
                ISchemaReaderProvider schemaReader = extentionExecutor.Get<ISchemaReaderProvider>();

                String tableName, objectIdField;
                Guid typeId;
                Boolean readTypeId;
                Boolean checkTypeId;

                // Concrete type or a common root table
                if (!String.IsNullOrEmpty(this.SchemaType))
                {
                    typeId = schemaReader.TypeGetIdFromName(this.SchemaType);

                    // When the type has a base data definition, that table is queried and rows are
                    // also filtered by TypeID; otherwise the table named after the type itself is
                    // queried without a type filter. In both cases every found object is deleted
                    // with the type ID looked up from SchemaType.
                    tableName = schemaReader.GetSimpleTypeBaseDataDefinition(this.SchemaType);
                    if (!String.IsNullOrEmpty(tableName))
                    {
                        checkTypeId = true;
                    }
                    else
                    {
                        tableName = this.SchemaType;
                        checkTypeId = false;
                    }
                    objectIdField = "ID";
                    readTypeId = false;
                }
                else
                {
                    // With no type given, the type of each object is not known up front, so the
                    // common base table is searched by its object ID expression and each row's own
                    // TypeID is read for the delete.
                    tableName = "SPSCommonClassBase";
                    objectIdField = "[Expression-ObjectID]";
                    typeId = Guid.Empty;
                    readTypeId = true;
                    checkTypeId = false;
                }

                Dictionary<Guid, Guid> dbObjects = this.GetObjectsList(dbProvider, tableName, objectIdField,
                    objectIds, readTypeId, checkTypeId, typeId);

                // Deletes follow the order of the resolved IDs; an ID missing from the query
                // result, for example one of another type when the TypeID filter applies, only
                // produces a warning.
                foreach (Guid objectId in objectIds)
                {
                    Guid curTypeId;
                    if (dbObjects.TryGetValue(objectId, out curTypeId))
                    {
                        dbProvider.Delete(curTypeId, objectId);
                    }
                    else
                    {
                        LogManager.Log.Warning("Can not find object '{0}' to delete.", objectId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a map from object ID to the type ID to delete it with. The select list is "field
        /// AS ObjID", plus TypeID when readTypeId is set, and the where clause is an IN condition
        /// over the given IDs. With readTypeId false and field ID, every found ID maps to the
        /// passed typeId; with readTypeId true, each maps to its row's TypeID. A repeated ObjID in
        /// the rows makes ToDictionary throw.
        /// </summary>
        private Dictionary<Guid, Guid> GetObjectsList(IDbProvider dbProvider, string tableName, string objectIdField,
            Guid[] objectIds, Boolean readTypeId, Boolean checkTypeId, Guid typeId)
        {
            String sql = objectIdField + " AS ObjID";
            if (readTypeId)
            {
                sql += ",  TypeID AS TypeID";
            }

            String whereClause = AsqlHelper.BuildInCondition(objectIdField, objectIds);
            if (checkTypeId)
            {
                whereClause += String.Format("AND TypeID = '{0}'", typeId);
            }

            var rows = dbProvider.GetData(tableName, sql, whereClause).Rows.Cast<DataRow>();
            Dictionary<System.Guid, System.Guid> result = rows.ToDictionary(
                row => (Guid)row["ObjID"],
                row => readTypeId ? (Guid)row["TypeID"] : typeId);

            return result;
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            if (this.ObjectReferences == null || this.ObjectReferences.Count == 0)
            {
                String fragmentsProperty = GetFragmentsPropertyName();
                var error = new System.Activities.Validation.ValidationError(
                        String.Format("Property '{0}' not set.", fragmentsProperty),
                        false,
                        fragmentsProperty);

                metadata.AddValidationError(error);
            }
            // Check if the ResultObjectReference contains an empty where Expression
            else if (this.ObjectReferences.Where(r => r is DynamicObjectReference
                    && (((DynamicObjectReference)r).WhereExpression == null || string.IsNullOrEmpty(((DynamicObjectReference)r).WhereExpression.ExpressionTemplate)))
                .Any())
            {
                // This check raises a warning, not an error, and runs only when the list is
                // non-empty; a dynamic reference with no where template may select every object of
                // its type.
                String fragmentsProperty = GetFragmentsPropertyName();
                var error = new System.Activities.Validation.ValidationError(
                        String.Format("Filter Expression for property '{0}' is not set and could lead to removal of all Objects of the selected CI", fragmentsProperty),
                        true,
                        fragmentsProperty);

                metadata.AddValidationError(error);
            }
        }

        private String GetFragmentsPropertyName()
        {
            // Uses the DisplayName of ObjectReferences so messages show "Object IDs", falling back
            // to the property name when the attribute is absent.
            var p = this.GetType().GetProperty("ObjectReferences");
            DisplayNameAttribute attribute = p.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
            return attribute == null ? p.Name : attribute.DisplayName;
        }
    }
}
