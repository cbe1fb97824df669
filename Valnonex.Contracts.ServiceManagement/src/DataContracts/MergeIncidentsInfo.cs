using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	/// <summary>
	/// Merge request fixed to one ticket type. TypeId overrides the base data member, so the fixed
	/// type is the TypeId that is serialized and that the base class reads.
	/// </summary>
	[DataContract]
	public class MergeIncidentsInfo : MergeTicketsInfo
	{
		public override Guid TypeId { get; set; }

		public MergeIncidentsInfo() { SetDefaults(); }

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) { SetDefaults(); }

		private void SetDefaults()
		{
			// Set in both the constructor and the deserialization path; a TypeId present in the
			// message replaces it.
			TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
		}
	}
}
