/*
 * Closing options for a change ticket: the generic close data, plus how approvals, tasks and
 * related problems and incidents are closed with it. Most integer members are pickup values tied
 * to a schema field through AssociatedSchema and SchemaRelation attributes, and Required marks
 * those that must carry a value. SetDefaults runs from the constructor and again before
 * deserialization. It fills Reason and the problem and incident closing reasons and error types,
 * so these keep their values when a payload omits them instead of arriving as 0.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class CloseChangeInfo : CloseTicketInfo
{
    /// <summary>
    /// Applies the same defaults as the deserialization callback, so a new object and one read from
    /// a payload start out alike.
    /// </summary>
    public CloseChangeInfo()
    {
        SetDefaults();
    }

    [DataMember]
    public bool RetireAnnouncement { get; set; }

    /// <summary>
    /// Still a data member, so it stays part of the serialized shape; Obsolete only makes the
    /// compiler warn when code uses it.
    /// </summary>
    [Obsolete]
    [DataMember]
    public bool CreateKbArticle { get; set; }

    [DataMember]
    public bool TerminateWorkflow { get; set; }

    /// <summary>
    /// DefaultValue here and on the members below is attribute metadata and assigns nothing.
    /// SetDefaults does not set this member or TasksClosingReason, so both hold 0 on a new object
    /// until a caller assigns them.
    /// </summary>
    [DataMember]
    [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
    [SchemaRelationAttribute(Name = "SPSCommonPickupObjectStateReason", Type = SchemaRelationType.Pickup)]
    [DefaultValue(10001)]
    [Required]
    public int ApprovalsClosingReason { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
    [SchemaRelationAttribute(Name = "SPSCommonPickupObjectStateReason", Type = SchemaRelationType.Pickup)]
    [DefaultValue(10013)]
    [Required]
    public int TasksClosingReason { get; set; }

    [DataMember]
    public bool InformApprovalsDecisionMakers { get; set; }

    [DataMember]
    public bool InformTasksResponsibles { get; set; }

    /// <summary>
    /// An object relation rather than a pickup: the Guid holds the id of an object of the
    /// SPSScCategoryClassBase schema, and an unset value reads as Guid.Empty.
    /// </summary>
    [DataMember]
    [SchemaRelationAttribute(Name = "SPSScCategoryClassBase", Type = SchemaRelationType.Object)]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "Category")]
    [Required]
    public Guid ProblemsCategory { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
    [SchemaRelationAttribute(Name = "SPSCommonPickupObjectStateReason", Type = SchemaRelationType.Pickup)]
    [DefaultValue(408)]
    [Required]
    public int ProblemsClosingReason { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "ErrorType")]
    [SchemaRelationAttribute(Name = "SVMActivityPickupErrorType", Type = SchemaRelationType.Pickup)]
    [DefaultValue(1)]
    [Required]
    public int ProblemsErrorType { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "AssetAvailability")]
    [SchemaRelationAttribute(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.Pickup)]
    [DefaultValue(10)]
    [Required]
    public int ProblemsAssetsAvailability { get; set; }

    [DataMember]
    [SchemaRelationAttribute(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.Pickup)]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "ServiceAvailability")]
    [DefaultValue(10)]
    [Required]
    public int ProblemsServicesAvailability { get; set; }

    /// <summary>
    /// Nullable, so a payload can leave the choice unset as null, apart from an explicit true or
    /// false.
    /// </summary>
    [DataMember]
    public bool? CloseRelatedProblems { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyAttachedUsersOnClose")]
    public bool SendMailToProblemsUsers { get; set; }

    /// <summary>
    /// Carries no Required attribute, unlike ProblemsCategory.
    /// </summary>
    [DataMember]
    [SchemaRelationAttribute(Name = "SPSScCategoryClassBase", Type = SchemaRelationType.Object)]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "Category")]
    public Guid IncidentsCategory { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
    [SchemaRelationAttribute(Name = "SPSCommonPickupObjectStateReason", Type = SchemaRelationType.Pickup)]
    [DefaultValue(408)]
    [Required]
    public int IncidentsClosingReason { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "ErrorType")]
    [SchemaRelationAttribute(Name = "SVMActivityPickupErrorType", Type = SchemaRelationType.Pickup)]
    [DefaultValue(1)]
    [Required]
    public int IncidentsErrorType { get; set; }

    /// <summary>
    /// These incident availability members declare default 0 where the problem ones declare 10.
    /// Because the attribute only records this, a new object holds 0 in both cases.
    /// </summary>
    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "AssetAvailability")]
    [SchemaRelationAttribute(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.Pickup)]
    [DefaultValue(0)]
    [Required]
    public int IncidentsAssetsAvailability { get; set; }

    /// <summary>
    /// This is linked to the ServiceAvailability schema field.
    /// </summary>
    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "ServiceAvailability")]
    [SchemaRelationAttribute(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.Pickup)]
    [DefaultValue(0)]
    [Required]
    public int IncidentsServicesAvailability { get; set; }

    [DataMember]
    public bool? CloseRelatedIncidents { get; set; }

    [DataMember]
    [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyAttachedUsersOnClose")]
    public bool SendMailToIncidentsUsers { get; set; }

    /// <summary>
    /// Runs before a payload's members are read, because the serializer skips the constructor;
    /// without it, an omitted Reason or error type would arrive as 0.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    /// <summary>
    /// After this runs, an object reads Reason 10010, ProblemsClosingReason 408, ProblemsErrorType
    /// 1, IncidentsClosingReason 408 and IncidentsErrorType 1. Every other int member stays 0,
    /// every bool false and each bool? null until set.
    /// </summary>
    private void SetDefaults()
    {
        Reason = 10010;
        ProblemsClosingReason = 408;
        ProblemsErrorType = 1;
        IncidentsClosingReason = 408;
        IncidentsErrorType = 1;
    }
}
