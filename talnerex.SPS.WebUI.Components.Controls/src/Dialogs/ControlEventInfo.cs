/*
 * Holds one dialog control event: who started it, which event fired, an optional source action id
 * and an optional SPSObject. Serialization is custom, so only Initiator, FireEvent and
 * SourceAction are written and read back. SpsObject is marked NonSerialized and the
 * deserialization constructor never sets it, so it is always null after a round trip. The shorter
 * constructors fill the missing values with Guid.Empty and null. ReInit lets a caller reuse an
 * instance: it resets the first three fields through Init and leaves SpsObject as it was.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    [Serializable]
    public class ControlEventInfo : ISerializable
    {
        public ControlInitiator Initiator;
        public ControlEvent FireEvent;
        public Guid SourceAction;
        [NonSerialized]
        public SPSObject SpsObject;

        public ControlEventInfo(ControlInitiator initiator, ControlEvent fireEvent, Guid sourceAction, SPSObject spsObject)
        {
            Initiator = initiator;
            FireEvent = fireEvent;
            SourceAction = sourceAction;
            SpsObject = spsObject;
        }
        public ControlEventInfo(ControlInitiator initiator, ControlEvent fireEvent, Guid sourceAction)
        {
            Initiator = initiator;
            FireEvent = fireEvent;
            SourceAction = sourceAction;
            SpsObject = null;
        }
        public ControlEventInfo(ControlInitiator initiator, ControlEvent fireEvent)
        {
            Initiator = initiator;
            FireEvent = fireEvent;
            SourceAction = Guid.Empty;
            SpsObject = null;
        }

        /// <summary>
        /// Reads back the three keys that GetObjectData writes, so the key strings in both methods
        /// must stay identical. SpsObject is not restored and keeps its default of null.
        /// </summary>
        protected ControlEventInfo(SerializationInfo info, StreamingContext context)
        {
            Initiator = (ControlInitiator)info.GetValue("Initiator", typeof(ControlInitiator));
            FireEvent = (ControlEvent)info.GetValue("FireEvent", typeof(ControlEvent));
            SourceAction = (Guid)info.GetValue("SourceAction", typeof(Guid));
        }

        /// <summary>
        /// Callers must hold serialization formatter permission. An override in a derived type must
        /// still write these three keys, because the protected constructor reads them and fails on
        /// a missing key.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Initiator", Initiator);
            info.AddValue("FireEvent", FireEvent);
            info.AddValue("SourceAction", SourceAction);
        }


        /// <summary>
        /// Without a source action this overload resets SourceAction to Guid.Empty rather than
        /// keeping the previous value.
        /// </summary>
        public void ReInit(ControlInitiator initiator, ControlEvent fireEvent)
        {
            Init(initiator, fireEvent, Guid.Empty);
        }
        public void ReInit(ControlInitiator initiator, ControlEvent fireEvent, Guid sourceAction)
        {
            Init(initiator, fireEvent, sourceAction);
        }

        /// <summary>
        /// Shared by both ReInit overloads; SpsObject is deliberately left untouched.
        /// </summary>
        private void Init(ControlInitiator initiator, ControlEvent fireEvent, Guid sourceAction)
        {
            Initiator = initiator;
            FireEvent = fireEvent;
            SourceAction = sourceAction;
        }
    }
}
