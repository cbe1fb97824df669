/*
 * Adds the id of the announcement to update to the fields of AnnouncementBaseInfo.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class UpdateAnnouncementInfo : AnnouncementBaseInfo
	{
		[DataMember]
		public Guid ObjectId { get; set; }
	}
}
