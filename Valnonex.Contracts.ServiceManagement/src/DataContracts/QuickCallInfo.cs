/*
 * Describes a quick call entry: its ids and name, the summary, the description and solution in
 * both plain and HTML form, and a category with that category's default priority, urgency and
 * impact. The plain and HTML variants are separate members, and nothing here keeps them in step.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class QuickCallInfo
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid ObjectId { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Summary { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string DescriptionHtml { get; set; }

		[DataMember]
		public string Solution { get; set; }

		[DataMember]
		public string SolutionHtml { get; set; }

		[DataMember]
		public Guid CategoryId { get; set; }

		[DataMember]
		public string CategoryName { get; set; }

		[DataMember]
		public int CategoryDefaultPriority { get; set; }

		[DataMember]
		public int CategoryDefaultUrgency { get; set; }

		[DataMember]
		public int CategoryDefaultImpact { get; set; }
	}
}
