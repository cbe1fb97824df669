/*
 * Data contract for creating an announcement; it adds nothing to AnnouncementBaseInfo.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class CreateAnnouncementInfo : AnnouncementBaseInfo
{
}
