/*
 * Declares two internal contracts for writing schema data: a context that inserts, updates and
 * deletes schema objects and relation-table rows or columns, and a row writer that checks for and
 * sets named columns.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
    interface ISchemaWriteContext
    {
        void Insert(BasicSchemaClass schemaObject);
        void Update(BasicSchemaClass schemaObject);
        void Update(BasicSchemaClass schemaObject, string columnName, object value);
        void Delete(BasicSchemaClass schemaObject);

        void InsertRelationRow(string tableName, DictionaryWriter columns);
        void DeleteRelationRows(string tableName, string columnName, System.Guid value);
        void ClearColumn(string tableName, string columnName, System.Guid value);

        /// <summary>
        /// Takes a parent key, a member column with its ids, and a factory mapping each member id
        /// to that row's columns.
        /// </summary>
        void SyncRelationRows(
            string tableName,
            string parentColumn,
            System.Guid parentId,
            string memberColumn,
            System.Collections.Generic.IEnumerable<System.Guid> memberIds,
            System.Func<System.Guid, DictionaryWriter> rowFactory);
    }

    interface ISchemaRowWriter
    {
        bool HasColumn(string columnName);
        void Write(string columnName, object value);
    }
}
