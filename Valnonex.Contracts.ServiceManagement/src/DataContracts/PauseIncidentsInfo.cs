/*
 * Pins the ticket type GUID on pause requests from the constructor and from OnDeserializing; this
 * TypeId hides the base one and is no data member, so the wire carries the base TypeId.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class PauseIncidentsInfo : PauseTicketsInfo
	{
		public Guid TypeId { get; private set; }

		public PauseIncidentsInfo() { SetDefaults(); }

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) { SetDefaults(); }

		private void SetDefaults()
		{
			TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
		}
	}
}
