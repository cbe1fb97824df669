/*
 * Public group membership is read-only. The internal IObjectGroupMemberWrite adds a setter for the
 * primary group and SaveSelf into a SchemaDataSet.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IObjectGroupMember : ISchemaClassTableMember
  {
    ObjectGroup PrimaryGroup { get; }
    SchemaClassTable<ObjectGroup> SecondaryGroups { get; }
  }

  internal interface IObjectGroupMemberWrite : IObjectGroupMember, ISchemaClassTableMember
  {
    ObjectGroup PrimaryGroupSet { set; }
    void SaveSelf(SchemaDataSet dataSet);
  }
}
