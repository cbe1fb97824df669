/*
 * Holds one SLA duration in three forms, as text, as minutes and as a DateTime; nothing here keeps
 * them consistent.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class SLATimeDurationInfo
	{
		[DataMember]
		public string Duration { get; set; }

		[DataMember]
		public int Minutes { get; set; }

		[DataMember]
		public DateTime DateDuration { get; set; }
	}
}
