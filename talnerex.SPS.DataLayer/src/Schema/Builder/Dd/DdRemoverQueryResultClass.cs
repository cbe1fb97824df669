/*
 * Removes a query-result class and, through the hook, takes its ID out of its reference class's
 * ResultSetClasses list.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdRemoverQueryResultClass : DdRemover
    {
        public DdRemoverQueryResultClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(
            schemaBuilderSchemaClass)
        {
        }

        protected override void AdditionalSchemaChanges(ObjectClass objectClass)
        {
            // If the reference class no longer exists, there is no list to update.
            if ((!Manager.ContainsClass(objectClass.ReferenceClassID)))
                return;

            {
                var referenceClass = Manager.GetClass(objectClass.ReferenceClassID);

                if (referenceClass.ResultSetClasses.Contains(objectClass.ID))
                {
                    referenceClass.ResultSetClasses.Remove(objectClass.ID);
                }
            }
        }
    }
}
