/*
 * Carries a time-tracking entry for the tickets in ObjectIds: minutes, description, activity type
 * code and the Begin and End times, each linked to a time-tracking schema attribute.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class TrackTimeTicketsInfo
	{
		/// <summary>
		/// Virtual but not a data member, so it is never serialized and holds Guid.Empty after
		/// deserialization.
		/// </summary>
		public virtual Guid TypeId { get; set; }

		[DataMember]
		public Guid[] ObjectIds { get; set; }

		[DataMember]
		[AssociatedSchemaAttribute("SPSActivityClassTimeTracking", "Minutes")]
		[Required]
		public int Minutes { get; set; }

		[DataMember]
		[AssociatedSchemaAttribute("SPSActivityClassTimeTracking", "Description")]
		public string Description { get; set; }

		[DataMember]
		[SchemaRelation(Name = "SVMActivityPickupActivityType", Type = SchemaRelationType.ObjectDefinition)]
		[AssociatedSchemaAttribute("SPSActivityClassTimeTracking", "ActivityType")]
		[Required]
		public int ActivityType { get; set; }

		[DataMember]
		[AssociatedSchemaAttribute("SPSActivityClassTimeTracking", "Begin")]
		[Required]
		public DateTime Begin { get; set; }

		/// <summary>
		/// Minutes is a separate member; nothing here derives it from Begin and End.
		/// </summary>
		[DataMember]
		[AssociatedSchemaAttribute("SPSActivityClassTimeTracking", "End")]
		[Required]
		public DateTime End { get; set; }
	}
}
