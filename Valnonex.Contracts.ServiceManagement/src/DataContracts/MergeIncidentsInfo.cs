using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	/// <summary>
	/// Merge request fixed to one ticket type. TypeId here is a separate property with a private
	/// setter and no DataMember. It is not the serialized TypeId of the base class.
	/// </summary>
	[DataContract]
	public class MergeIncidentsInfo : MergeTicketsInfo
	{
		public Guid TypeId { get; private set; }

		public MergeIncidentsInfo() { SetDefaults(); }

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) { SetDefaults(); }

		private void SetDefaults()
		{
			// Set in both the constructor and the deserialization path, so it never holds
			// Guid.Empty.
			TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
		}
	}
}
