using System;

namespace talnerex.SPS.BizLayer.Services.Events
{
    /// <summary>
    /// Marks a static code-behind method as the handler of an SPS event: the event's id, the object type it
    /// handles, its name and description, the id of the event definition and optional parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SpsEventCodeBehindMethodAttribute : Attribute
    {
        public SpsEventCodeBehindMethodAttribute(string eventId, string objectTypeId, string name, string description, string eventDefinitionId, string parameters)
        {
            EventId = new Guid(eventId);
            ObjectTypeId = new Guid(objectTypeId);
            Name = name;
            Description = description;
            EventDefinitionId = new Guid(eventDefinitionId);
            Parameters = parameters;
        }

        public Guid EventId { get; private set; }

        public Guid ObjectTypeId { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Guid EventDefinitionId { get; private set; }

        public string Parameters { get; private set; }
    }
}
