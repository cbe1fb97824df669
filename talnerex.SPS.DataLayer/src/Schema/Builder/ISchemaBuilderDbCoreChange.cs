/*
 * Expresses database-core schema changes on ObjectAttribute and ObjectClass instances instead of
 * raw table and column names. It covers adding, removing, renaming and resizing attributes,
 * switching a string attribute to text, and adding, renaming or dropping classes.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
  internal interface ISchemaBuilderDbCoreChange
  {
    void AddAttribute(ObjectAttribute objectAttribute);
    void RemoveAttribute(ObjectAttribute objectAttribute);
    void DropTable(ObjectClass objectClass, string tableName);
    void RenameAttribute(ObjectAttribute objectAttribute, string newName);
    void ResizeDecimalAttribute(ObjectAttribute attribute, int newScale, int newPrecision);
    void ResizeAttribute(ObjectAttribute attribute, int newSize);
    void ChangeStringAttributeToTextInDb(ObjectAttribute objectAttribute);
    void RenameClass(ObjectClass objectClass, string newName);
    void AddClass(ObjectClass objectClass);
  }
}
