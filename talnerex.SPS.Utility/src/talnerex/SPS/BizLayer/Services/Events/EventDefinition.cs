using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using talnerex.SPS.BizLayer.Objects;

namespace talnerex.SPS.BizLayer.Services.Events
{
  /// <summary>
  /// A defined event: the type of its event object and the handlers bound to it.
  /// </summary>
  public class EventDefinition
  {
    private readonly List<Action<SpsEvent>> _handlers = new List<Action<SpsEvent>>();

    public EventDefinition(GenericObjectEvents key, Type eventType)
    {
      if (!typeof (SpsEvent).IsAssignableFrom(eventType))
        throw new ArgumentException("An event type must derive from SpsEvent.", nameof (eventType));
      this.Key = key;
      this.EventType = eventType;
    }

    public GenericObjectEvents Key { get; }

    public Type EventType { get; }

    /// <summary>A new, empty event object of this definition, ready to be filled and sent.</summary>
    public SpsEvent CreateInstance()
    {
      SpsEvent instance = (SpsEvent) Activator.CreateInstance(this.EventType);
      instance.Event = this.Key;
      return instance;
    }

    internal IList<Action<SpsEvent>> Handlers => this._handlers;
  }

  public class EventDefinitionCollection : KeyedCollection<GenericObjectEvents, EventDefinition>
  {
    protected override GenericObjectEvents GetKeyForItem(EventDefinition item)
    {
      return item.Key;
    }
  }
}
