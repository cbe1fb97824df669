using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;
using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.Persistence.Contracts
{
    /// <summary>
    /// The object store of the data layer behind IDbProvider: queries, schema lookups, objects,
    /// fragments, transactions and the system data context are those of talnerex.SPS.DataLayer.
    /// </summary>
    public class DbProvider : IDbProvider
    {
        public DataTable GetData(string tableName, string columns, string whereExpression = null)
        {
            return FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(tableName), columns, whereExpression);
        }

        /// <summary>
        /// The data set holds the class table and its language table with the texts of all cultures.
        /// </summary>
        public DataSet GetDataAndLocalization(string tableName, string columns, string whereExpression = null)
        {
            var request = new FragmentRequestBase(tableName, ColumnSelectOption.List, columns) { Where = whereExpression };
            request.AddExtension(new FragmentRequestExtensionLanguage { GetAllCultures = true });
            request.Load();
            return request.DataSet;
        }

        /// <summary>
        /// Deletes the object with all its fragments; an object that does not exist is left alone.
        /// </summary>
        public void Delete(Guid typeId, Guid objectId)
        {
            ObjectBroker.GetObject(typeId, objectId)?.Delete();
        }

        public void Delete(string table, string whereExpression)
        {
            new DeleteQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName(table), whereExpression).Execute();
        }

        public Guid ClassGetIdFromName(string name) => SPSDataEngineSchemaReader.ClassGetIDFromName(name);

        public Guid TypeGetIdFromName(string name) => SPSDataEngineSchemaReader.TypeGetIDFromName(name);

        /// <summary>
        /// The column is read from the row of the type's own class, which carries the object ID;
        /// a where expression narrows it further.
        /// </summary>
        public object GetValue(Guid typeId, Guid objectId, string column, string where = null)
        {
            return GetScalar(SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId), column, IdCondition(where), objectId);
        }

        public void Update(Guid classId, string columns, string sourceColumns, string where)
        {
            new UpdateQueryCommand(classId, columns, sourceColumns, where).Execute();
        }

        public void Update(string tableName, string columns, string sourceColumns, string where)
        {
            Update(SPSDataEngineSchemaReader.ClassGetIDFromName(tableName), columns, sourceColumns, where);
        }

        /// <summary>
        /// One value per row the column expression yields for the object, read under the column's alias.
        /// </summary>
        public object[] GetValues(Guid typeId, Guid objectId, ColumnInfo column, string where)
        {
            var request = new FragmentRequestBase(SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId), ColumnSelectOption.List, column.ToString())
            {
                SuppressSecurityColumns = true,
                SuppressTypeIDHelperColumn = true,
                Where = IdCondition(where)
            };
            request.AsqlParameters.Add("@Id", objectId);
            request.Load();
            return request.DataSet.Tables[request.SelectTableName].Rows.Cast<DataRow>().Select(row => row[column.Alias]).ToArray();
        }

        public object GetClassValue(Guid classId, Guid fragmentId, string column)
        {
            return GetScalar(classId, column, IdCondition(null), fragmentId);
        }

        public string GetMetaInfo(string tableName, string metaInfo) => SPSDataEngineSchemaReader.ClassGetMetaInfo(tableName, metaInfo);

        public string TypeGetMetaInfo(Guid id, string metaInfoName) => SPSDataEngineSchemaReader.TypeGetMetaInfo(id, metaInfoName);

        /// <summary>
        /// The stored fragment when there is one, else a new fragment with that ID, which the
        /// caller saves with Update.
        /// </summary>
        public IDbFragment CreateFragment(Guid classId, Guid fragmentId)
        {
            IDbFragment fragment = GetSpsFragment(classId, fragmentId);
            return fragment.ID != Guid.Empty ? fragment : new DbFragment(FragmentRequest.CreateFragment(classId, fragmentId));
        }

        public IDbFragment CreateFragment(string className, Guid fragmentId)
        {
            return CreateFragment(SPSDataEngineSchemaReader.ClassGetIDFromName(className), fragmentId);
        }

        /// <summary>
        /// A fragment that does not exist comes back with the ID Guid.Empty.
        /// </summary>
        public IDbFragment GetSpsFragment(Guid classId, Guid fragmentId) => LoadFragment(new FragmentRequest(classId, fragmentId), false);

        public IDbFragment GetSpsFragment(string className, Guid fragmentId) => LoadFragment(new FragmentRequest(className, fragmentId), false);

        /// <summary>
        /// Locks the fragment's row until the caller's transaction ends.
        /// </summary>
        public IDbFragment GetSpsFragmentForUpdate(Guid classId, Guid fragmentId) => LoadFragment(new FragmentRequest(classId, fragmentId), true);

        public IDbFragment GetSpsFragmentForUpdate(string className, Guid fragmentId) => LoadFragment(new FragmentRequest(className, fragmentId), true);

        /// <summary>
        /// An object that does not exist comes back with the ID Guid.Empty.
        /// </summary>
        public IDbObject GetSpsObject(Guid typeId, Guid objectId) => LoadObject(new ObjectRequest(typeId, objectId), false);

        public IDbObject GetSpsObject(string typeName, Guid objectId) => LoadObject(new ObjectRequest(typeName, objectId), false);

        /// <summary>
        /// Locks the object's rows until the caller's transaction ends.
        /// </summary>
        public IDbObject GetSpsObjectForUpdate(Guid typeId, Guid objectId) => LoadObject(new ObjectRequest(typeId, objectId), true);

        public IDbObject GetSpsObjectForUpdate(string typeName, Guid objectId) => LoadObject(new ObjectRequest(typeName, objectId), true);

        /// <summary>
        /// Joins the transaction already running, or starts one.
        /// </summary>
        public IDbTransactionScope GetTransactionScope()
        {
            return new DbTransactionScope(new SPSTransactionScope());
        }

        /// <summary>
        /// The isolation level applies when the scope starts the transaction; disableHistory
        /// writes no history entries until the scope ends.
        /// </summary>
        public IDbTransactionScope GetTransactionScope(bool disableHistory, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            var scope = new SPSTransactionScope(SPSTransactionScopeOption.Required, new SPSTransactionOptions(isolationLevel));
            scope.DisableHistory = disableHistory;
            return new DbTransactionScope(scope);
        }

        /// <summary>
        /// The business logic context, in which the data layer does not restrict reads and writes
        /// to the user's rights.
        /// </summary>
        public IDisposable SetSystemDataContext()
        {
            return new SpsBizLogicSecurityContext();
        }

        /// <summary>
        /// The new object gets a sequential ID.
        /// </summary>
        public IDbObject CreateSpsObject(string typeName)
        {
            return new DbObject(ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(typeName)));
        }

        public IDbObject CreateSpsObject(string typeName, Guid objectId)
        {
            return new DbObject(ObjectBroker.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(typeName), objectId));
        }

        public DataTable GetPickupDataTable(string tableName, string where = null, string sort = null)
        {
            return PickupBroker.Instance.GetPickupDataTable(tableName, where, sort);
        }

        /// <summary>
        /// The class with its plain attributes and its relation attributes, as the schema of the
        /// data layer describes them in the current culture.
        /// </summary>
        public SchemaDataDefinition GetSchemaDataDefinition(string className)
        {
            Guid id = SPSDataEngineSchemaReader.ClassGetIDFromName(className);
            var attributes = SPSDataEngineSchemaReader.ClassAttributeCollection(id).ToArray();
            return new SchemaDataDefinition
            {
                Id = id,
                Name = className,
                DisplayName = SPSDataEngineSchemaReader.ClassGetCultureInfo(id),
                Description = SPSDataEngineSchemaReader.ClassGetDescription(id),
                Version = SPSDataEngineSchemaReader.SchemaVersionDate,
                DataDefinitionType = (int)SPSDataEngineSchemaReader.ClassType(id),
                Attributes = attributes.Where(a => a.RelationRole == AttributeRelationRole.NoRelation).Select(a => new SchemaAttribute
                {
                    Id = a.ID,
                    Name = a.Name,
                    DisplayName = a.CultureInfo(),
                    Description = a.Description,
                    AllowNull = a.AllowNull == AttributeAllowNull.AllowNull,
                    Length = a.AttributeLength,
                    IsPickup = a.PickupAttribute != null,
                    PickupAttributeName = a.PickupAttributeName
                }).ToArray(),
                RelationAttributes = attributes.Where(a => a.RelationRole != AttributeRelationRole.NoRelation).Select(a => new SchemaRelationAttribute
                {
                    Id = a.ID,
                    Name = a.Name,
                    DisplayName = a.CultureInfo(),
                    Description = a.Description,
                    AllowNull = a.AllowNull == AttributeAllowNull.AllowNull,
                    Target = new SchemaEntryDescriptor { Id = a.ReferencedClassID, Name = a.ReferencedClassName }
                }).ToArray()
            };
        }

        private static string IdCondition(string where) => where == null ? "ID = @Id" : "ID = @Id AND (" + where + ")";

        private static object GetScalar(Guid classId, string column, string where, Guid id)
        {
            var command = new ScalarQueryCommand(classId, column, where);
            command.AsqlParameters.Add("@Id", id);
            command.Execute();
            return command.Result;
        }

        private static IDbFragment LoadFragment(FragmentRequest request, bool forUpdate)
        {
            request.LockForUpdate = forUpdate;
            request.Load();
            return new DbFragment(request.SpsFragment);
        }

        private static IDbObject LoadObject(ObjectRequest request, bool forUpdate)
        {
            request.LockForUpdate = forUpdate;
            request.Load();
            return new DbObject(request.SpsObject);
        }
    }

    /// <summary>
    /// A transaction scope of the data layer: disposing without Complete rolls the transaction back.
    /// </summary>
    internal sealed class DbTransactionScope : IDbTransactionScope
    {
        private readonly SPSTransactionScope _scope;

        internal DbTransactionScope(SPSTransactionScope scope)
        {
            _scope = scope;
        }

        public void Complete() => _scope.Complete();

        public void Dispose() => _scope.Dispose();
    }
}
