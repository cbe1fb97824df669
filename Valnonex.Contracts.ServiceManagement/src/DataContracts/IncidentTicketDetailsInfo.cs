/*
 * Detailed view of an incident that adds display data to the incident ticket. It covers dates,
 * names and photos of user, owner and responsible, organisational names, HTML texts, SLA, rating
 * values and three quick filter flags. Most members are plain values filled by whoever builds the
 * view. Only Owner and Asset contain logic, and each forwards to Creator or ComputerId. Because
 * this class derives from IncidentTicketInfo, a new instance also starts with that class's EntryBy
 * and Priority defaults.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class IncidentTicketDetailsInfo : IncidentTicketInfo
{
    [DataMember]
    public Guid ObjectId { get; set; }

    /// <summary>
    /// DateTime is a value type, so a date that was never set, such as ClosedDate on an open
    /// ticket, reads as DateTime.MinValue.
    /// </summary>
    [DataMember]
    public DateTime CreatedDate { get; set; }

    [DataMember]
    public DateTime ClosedDate { get; set; }

    [DataMember]
    public DateTime AcceptedDate { get; set; }

    [DataMember]
    public bool AllowRate { get; set; }

    [DataMember]
    public string UserFullName { get; set; }

    [DataMember]
    public string UserPhoto { get; set; }

    [DataMember]
    public string ResponsibleUserFullName { get; set; }

    [DataMember]
    public string ResponsibleUserPhoto { get; set; }

    [DataMember]
    public string ResponsibleRoleName { get; set; }

    /// <summary>
    /// Alias with no storage of its own: reading Owner returns Creator, and setting it overwrites
    /// Creator. Because Owner is a data member, the Creator value also travels under this name. If
    /// Creator is serialized as well, whichever of the two is read last on deserialization decides
    /// the value.
    /// </summary>
    [DataMember]
    public Guid Owner
    {
        get { return Creator; }
        set { Creator = value; }
    }

    [DataMember]
    public string OwnerFullName { get; set; }

    [DataMember]
    public string OwnerPhoto { get; set; }

    [DataMember]
    public Guid ParentCategory { get; set; }

    [DataMember]
    public string CategoryName { get; set; }

    [DataMember]
    public string PriorityString { get; set; }

    [DataMember]
    public string StateString { get; set; }

    [DataMember]
    public int Reason { get; set; }

    [DataMember]
    public string ReasonString { get; set; }

    [DataMember]
    public string ReachableAt { get; set; }

    [DataMember]
    public Guid UserOU { get; set; }

    [DataMember]
    public string UserOUName { get; set; }

    [DataMember]
    public Guid UserLocation { get; set; }

    [DataMember]
    public string UserLocationName { get; set; }

    [DataMember]
    public Guid UserCostCenter { get; set; }

    [DataMember]
    public string UserCostCenterName { get; set; }

    [DataMember]
    public string UserEmail { get; set; }

    [DataMember]
    public decimal Rate { get; set; }

    [DataMember]
    public string DescriptionHtml { get; set; }

    [DataMember]
    public string SolutionHtml { get; set; }

    [DataMember]
    public string ImpactString { get; set; }

    [DataMember]
    public string UrgencyString { get; set; }

    [DataMember]
    public string SLAName { get; set; }

    [DataMember]
    public string NotificationModeName { get; set; }

    /// <summary>
    /// Same aliasing as Owner: Asset reads and writes the inherited ComputerId, which is itself a
    /// data member. A payload carrying both names ends with the value set last; for example,
    /// ComputerId A followed by Asset B leaves ComputerId B.
    /// </summary>
    [DataMember]
    public Guid Asset
    {
        get { return ComputerId; }
        set { ComputerId = value; }
    }

    [DataMember]
    public string AssetName { get; set; }

    [DataMember]
    public string AffectedAssetName { get; set; }

    [DataMember]
    public string ServiceName { get; set; }

    [DataMember]
    public string AffectedServiceName { get; set; }

    [DataMember]
    public Guid QuickCall { get; set; }

    [DataMember]
    public string QuickCallName { get; set; }

    [DataMember]
    public int ReportedPer { get; set; }

    [DataMember]
    public string ReportedPerString { get; set; }

    [DataMember]
    public string Accounts { get; set; }

    [DataMember]
    public Boolean QuickFilterGreenFlagSet { get; set; }

    [DataMember]
    public Boolean QuickFilterYellowFlagSet { get; set; }

    [DataMember]
    public Boolean QuickFilterRedFlagSet { get; set; }

    [DataMember]
    public string Phone { get; set; }
}
