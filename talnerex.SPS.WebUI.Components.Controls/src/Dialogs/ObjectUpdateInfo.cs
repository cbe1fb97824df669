/*
 * Serializable record of one pending object update within a global session: the session IDs, the
 * update order, the pending control event, a result and an optional custom data container. Custom
 * ISerializable code writes and reads each field under a fixed key, and stores the container
 * through a holder object.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{ 
	[Serializable()]
	public class ObjectUpdateInfo : ISerializable
	{
		public Guid GlobalSessionId;
		public Guid SessionId;
		public int UpdateOrder;
		public ControlEventInfo PendingControlEvent;
		public ResInfo Result;

		/// <summary>
		/// Stores the container through a holder so that the holder is what gets serialized.
		/// </summary>
		private CustomDataContainerHolder _customDataHolder;

		#region Constructors, Destructors

		public ObjectUpdateInfo(Guid globalSessionId, Guid sessionId, int updateOrder, ControlEventInfo pendingControlEvent
			, CustomDataContainer customDataContainer)
		{
			GlobalSessionId = globalSessionId;
			SessionId = sessionId;
			UpdateOrder = updateOrder;
			PendingControlEvent = pendingControlEvent;
			CustomDataContainer = customDataContainer;
			// Each new update starts with a ResInfo built from false.
			Result = new ResInfo(false);
		}

		#endregion

		#region Persitency Code

		/// <summary>
		/// The key names must match those written by GetObjectData. The as casts yield null if a
		/// stored value has a different type.
		/// </summary>
		protected ObjectUpdateInfo(SerializationInfo info, StreamingContext context)
		{
			GlobalSessionId = (Guid) info.GetValue("GlobalSessionId", typeof(Guid));
			SessionId = (Guid) info.GetValue("SessionId", typeof(Guid));
			UpdateOrder = info.GetInt32("UpdateOrder");
			PendingControlEvent = (ControlEventInfo) info.GetValue("PendingControlEvent", typeof(ControlEventInfo));
			_customDataHolder = info.GetValue("_customDataHolder", typeof (CustomDataContainerHolder)) as CustomDataContainerHolder;
			Result = info.GetValue("Result", typeof(ResInfo)) as ResInfo;
		}

		/// <summary>
		/// Demands serialization formatter permission from callers before exposing the field
		/// values.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("GlobalSessionId", GlobalSessionId);
			info.AddValue("SessionId", SessionId);
			info.AddValue("UpdateOrder", UpdateOrder);
			info.AddValue("PendingControlEvent", PendingControlEvent);
			info.AddValue("_customDataHolder", _customDataHolder);
			info.AddValue("Result", Result);
		}
		#endregion

		public CustomDataContainer CustomDataContainer
		{
			get
			{
				return _customDataHolder == null ? null : _customDataHolder.CustomDataContainer;
			}
			set
			{
				// Wraps every assigned value, including null, so after construction the holder
				// always exists and the getter returns whatever was assigned.
				_customDataHolder = new CustomDataContainerHolder(value);
			}
		}
	}
}
