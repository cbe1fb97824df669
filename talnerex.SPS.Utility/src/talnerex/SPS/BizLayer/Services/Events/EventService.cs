using System;
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.BizLayer.Services.Events
{
  /// <summary>
  /// Sends the events of data objects to the handlers bound to them. Initialize defines the
  /// generic object events; handlers are bound with Subscribe. A handler's exception reaches the
  /// sender (the dialogs show it).
  /// </summary>
  public sealed class EventService
  {
    private static readonly EventService _instance = new EventService();
    private readonly object _sync = new object();
    private readonly EventDefinitionCollection _eventDefinitions = new EventDefinitionCollection();

    private EventService()
    {
    }

    public static EventService Instance => EventService._instance;

    public EventDefinitionCollection EventDefinitions => this._eventDefinitions;

    /// <summary>Defines the generic object events; calling it again changes nothing.</summary>
    public void Initialize()
    {
      lock (this._sync)
      {
        this.Define(GenericObjectEvents.OnCreate, typeof (EventObject));
        this.Define(GenericObjectEvents.OnUpdate, typeof (EventObject));
        this.Define(GenericObjectEvents.OnDelete, typeof (EventObject));
        this.Define(GenericObjectEvents.OnExternalReload, typeof (EventObject));
        this.Define(GenericObjectEvents.OnDeleteCompleted, typeof (EventOnDeleteCompleted));
      }
    }

    /// <summary>Binds a handler to an event, defining the generic object events first if needed.</summary>
    public void Subscribe(GenericObjectEvents key, Action<SpsEvent> handler)
    {
      if (handler == null)
        throw new ArgumentNullException(nameof (handler));
      lock (this._sync)
      {
        if (!this._eventDefinitions.Contains(key))
          this.Initialize();
        this._eventDefinitions[key].Handlers.Add(handler);
      }
    }

    /// <summary>Hands the event to every handler bound to its definition, in the order bound.</summary>
    public void SendEvent(SpsEvent eventObject)
    {
      if (eventObject == null)
        throw new ArgumentNullException(nameof (eventObject));
      Action<SpsEvent>[] handlers;
      lock (this._sync)
      {
        if (!this._eventDefinitions.Contains(eventObject.Event))
          return;
        handlers = new List<Action<SpsEvent>>(this._eventDefinitions[eventObject.Event].Handlers).ToArray();
      }
      foreach (Action<SpsEvent> handler in handlers)
        handler(eventObject);
    }

    /// <summary>Sends OnDelete for the object about to be deleted; nothing when there is no object.</summary>
    public void SendOnDeleteEvent(SPSObject spsObject)
    {
      if (spsObject == null || !this._eventDefinitions.Contains(GenericObjectEvents.OnDelete))
        return;
      EventObject eventObject = (EventObject) this._eventDefinitions[GenericObjectEvents.OnDelete].CreateInstance();
      eventObject.ObjectID = spsObject.ObjectID;
      eventObject.ObjectTypeID = spsObject.TypeID;
      eventObject.SpsObject = spsObject;
      this.SendEvent(eventObject);
    }

    private void Define(GenericObjectEvents key, Type eventType)
    {
      if (!this._eventDefinitions.Contains(key))
        this._eventDefinitions.Add(new EventDefinition(key, eventType));
    }
  }
}
