/*
 * Pins the ticket type GUID on time-tracking requests from the constructor and from
 * OnDeserializing; this TypeId hides the base one, and neither of them is a data member.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class TrackTimeIncidentsInfo : TrackTimeTicketsInfo
	{
		public Guid TypeId { get; private set; }

		public TrackTimeIncidentsInfo() { SetDefaults(); }

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) { SetDefaults(); }

		private void SetDefaults()
		{
			TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
		}
	}
}
