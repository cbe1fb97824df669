using System;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Services.Events
{
  /// <summary>An event sent through EventService; Event tells which definition it belongs to.</summary>
  public abstract class SpsEvent
  {
    public GenericObjectEvents Event { get; internal set; }
  }

  /// <summary>An event about one data object (created, updated, deleted, reloaded).</summary>
  public class EventObject : SpsEvent
  {
    public Guid ObjectID { get; set; }

    public Guid ObjectTypeID { get; set; }

    public SPSObject SpsObject { get; set; }
  }

  /// <summary>Sent once after a delete run, with the IDs and type IDs of all deleted objects.</summary>
  public class EventOnDeleteCompleted : SpsEvent
  {
    public Guid[] ObjectID { get; set; }

    public Guid[] ObjectTypeID { get; set; }
  }
}
