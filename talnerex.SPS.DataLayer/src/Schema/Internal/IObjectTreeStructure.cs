/*
 * Tree structure settings: instance class, parent-child data definition, and whether it is a self
 * join.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IObjectTreeStructure
  {
    string InstanceClassName { get; }
    IDataDefinition ParentChildDataDefinition { get; }
    bool IsSelfJoin { get;  }
  }
}
