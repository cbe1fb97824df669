/*
 * JSON-friendly copy of RecordDetails; the optional text fields and Variables are left out of the
 * JSON when null.
 */
using System;
using Newtonsoft.Json;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class RecordDetailsDto
    {
        /// <summary>
        /// Parameterless constructor for deserializers.
        /// </summary>
        public RecordDetailsDto()
        {
        }

        /// <summary>
        /// Copies every field; Variables are kept only when the serializer can render them.
        /// </summary>
        public RecordDetailsDto(RecordDetails details, ITrackingObjectSerializer serializer)
        {
            TimeCreated = details.TimeCreated;
            RecordNumber = details.RecordNumber;
            EventType = details.EventType;
            State = details.State;
            ActivityName = details.ActivityName;
            ActivityId = details.ActivityId;
            FaultSrcId = details.FaultSrcId;
            Exception = details.Exception;
            Fault = details.Fault;
            // Null Variables stay null without calling the serializer.
            if (details.Variables != null)
            {
                // The serialized text is only a check: the original array is kept, not the string.
                // A null result, which TrackingObjectJsonSerializer gives for output at or over
                // its limit or on a failed write, drops the variables.
                var trackingObject = serializer.Serialize(details.Variables);
                Variables = trackingObject != null ? details.Variables : null;
            }
        }

        public DateTime TimeCreated { get; set; }

        public long RecordNumber { get; set; }

        public EventType EventType { get; set; }

        public State State { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ActivityName { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ActivityId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FaultSrcId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Exception { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Fault { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Variable[] Variables { get; set; }
    }
}
