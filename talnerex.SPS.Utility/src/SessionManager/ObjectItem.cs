/*
 * Mutable holder pairing a type id and an object id with an optional integer state and a current
 * tab name. The constructor sets everything except CurrentTab, which starts null.
 */
using System;
namespace talnerex.SPS.Utility.SessionManager
{
  public class ObjectItem
  {
    private Guid _typeId;
    private Guid _objectId;
    /// <summary>
    /// Null when the caller supplied no state.
    /// </summary>
    private int? _state;
    private string _currentTab;

    public ObjectItem(Guid typeId, Guid objectId, int? state)
    {
      TypeId = typeId;
      ObjectId = objectId;
      State = state;
    }

    public Guid TypeId
    {
      get
      {
        return _typeId;
      }
      set
      {
        _typeId = value;
      }
    }

    public Guid ObjectId
    {
      get
      {
        return _objectId;
      }
      set
      {
        _objectId = value;
      }
    }

    public int? State
    {
      get
      {
        return _state;
      }
      set
      {
        _state = value;
      }
    }

    public string CurrentTab
    {
      get
      {
        return _currentTab;
      }
      set
      {
        _currentTab = value;
      }
    }
  }
}
