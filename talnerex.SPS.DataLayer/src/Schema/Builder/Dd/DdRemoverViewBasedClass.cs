using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    /// <summary>
    /// Remover for view based classes. The schema entries are removed, but no database table is
    /// dropped.
    /// </summary>
    internal class DdRemoverViewBasedClass : DdRemover
    {
        public DdRemoverViewBasedClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(
            schemaBuilderSchemaClass)
        {
        }

        protected override void DbDrop(ObjectClass objectClass, string tableName, SchemaDataConnector dataConnector)
        {
            //Nothing to do, view based class not persistet in DB
        }
    }
}
