/*
 * Creates view-based classes. It registers the class in the database instead of adding it, and it
 * requires every attribute to map to a stored schema data attribute. If any attribute lacks that
 * mapping, creation throws ViewBaseAttributeNotFound with the attribute and class names. No
 * TimeStamp attribute is ever added, whatever hasTimeStamp says.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdCreatorViewBasedClass : DdCreator
    {
        public DdCreatorViewBasedClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
        }

        #region 'Overriden Protected Methods'

        protected override void AddClassSchemaToDb(SPSClass newSPSClass, ObjectClass schemaObjectClass)
        {
            SchemaBuilderDb.RegisterClassInDb(schemaObjectClass);
            foreach (var oA in schemaObjectClass.AttributeTable)
            {
                if (oA.StoredInSchemaDataAttribute == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectClass), "ViewBaseAttributeNotFound",
                                                        oA.Name,
                                                        schemaObjectClass.Name);
                }
            }
        }

        /// <summary>
        /// Left empty so that view-based classes never get a TimeStamp attribute.
        /// </summary>
        protected override void AddTimestampAttribute(SPSClass newSPSClass, bool hasTimeStamp)
        {

        }

        #endregion 'Overriden Protected Methods'
    }
}
