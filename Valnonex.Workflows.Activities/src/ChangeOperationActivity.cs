/*
 * Adds change-specific fields to a ticket creation activity. FillTaskInfo overrides the base step.
 * When the info object is a ChangeTicketInfo, it resolves pickups, text descriptors and related
 * object lists through the processor. It then always calls the base FillTaskInfo so the common
 * ticket fields are filled too.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities
{
    public abstract class ChangeOperationActivity : CreateTicketActivity
    {
        /// <summary>
        /// TypeOfChange For Change
        /// </summary>
        [Category("Properties")]
        [DisplayName("Type of Change")]
        public PickupReference TypeOfChange { get; set; }

        [Category("Properties")]
        [DisplayName("Reported Per")]
        public PickupReference ReportedPer { get; set; }

        [Category("Properties")]
        [DisplayName("Known Risks")]
        public ResourceDescriptor KnownRisks { get; set; }

        [Category("Properties")]
        [DisplayName("Counteractions")]
        public ResourceDescriptor Counteractions { get; set; }

        [Category("Properties")]
        [DisplayName("Roll-back Strategy")]
        public ResourceDescriptor RollbackStrategy { get; set; }

        [Category("Properties")]
        [DisplayName("Cost Estimation")]
        public ResourceDescriptor CostEstimation { get; set; }

        [Category("Properties")]
        [DisplayName("Timeline")]
        public ResourceDescriptor Timeline { get; set; }

        [Category("Properties")]
        [DisplayName("Required Resources")]
        public ResourceDescriptor RequiredResources { get; set; }

        /// <summary>
        /// This list and the related-object lists below are resolved to object IDs in FillTaskInfo
        /// and written to the matching ChangeTicketInfo lists.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Reviewers")]
        public List<ObjectReference> Reviewers { get; set; }

        [Category("Properties")]
        [DisplayName("Related Incidents")]
        public List<ObjectReference> RelatedIncidents { get; set; }

        [Category("Properties")]
        [DisplayName("Related Problems")]
        public List<ObjectReference> RelatedProblems { get; set; }

        [Category("Properties")]
        [DisplayName("Related Assets")]
        public List<ObjectReference> RelatedAssets { get; set; }

        [Category("Properties")]
        [DisplayName("Related Services")]
        public List<ObjectReference> RelatedServices { get; set; }

        [Category("Properties")]
        [DisplayName("Classification")]
        public PickupReference Classification { get; set; }

        protected override void FillTaskInfo(TicketBaseInfo taskInfo, ObjectReferenceProcessor processor, ActivityContext context)
        {
            // Any other TicketBaseInfo type skips all change fields and goes straight to the base
            // call.
            var changeTicketInfo = taskInfo as ChangeTicketInfo;
            if (changeTicketInfo != null)
            {
                // Each of these resolves to null when the reference yields no pickup value.
                var typeOfChange = processor.GetPickupValue(TypeOfChange);
                var reportedPer = processor.GetPickupValue(ReportedPer);
                var classification = processor.GetPickupValue(Classification);
                // EntryBy is set for a new ticket (Id still Guid.Empty) or whenever Reported Per
                // resolves. A new ticket with no Reported Per gets 3; an existing ticket whose
                // Reported Per resolves to 2 gets 2. An existing ticket with no Reported Per keeps
                // its current EntryBy.
                if (changeTicketInfo.Id.Equals(default(Guid)) || reportedPer.HasValue)
                {
                    changeTicketInfo.EntryBy = reportedPer ?? 3;
                }
                // Each text field is written every time with whatever the processor generates,
                // replacing any value the info already held.
                changeTicketInfo.KnownRisks = processor.GenerateStringFromResourceDescriptor(KnownRisks, "KnownRisks");
                changeTicketInfo.Counteractions = processor.GenerateStringFromResourceDescriptor(Counteractions, "Counteractions");
                changeTicketInfo.RollbackStrategy = processor.GenerateStringFromResourceDescriptor(RollbackStrategy, "RollbackStrategy");
                changeTicketInfo.CostEstimation = processor.GenerateStringFromResourceDescriptor(CostEstimation, "CostEstimation");
                changeTicketInfo.Timeline = processor.GenerateStringFromResourceDescriptor(Timeline, "Timeline");
                changeTicketInfo.RequiredResources = processor.GenerateStringFromResourceDescriptor(RequiredResources, "RequiredResources");

                // The reviewer and related lists are likewise replaced on every run with the
                // resolved IDs.
                changeTicketInfo.Reviewers = processor.GetMultipleObjectIds(Reviewers);
                changeTicketInfo.RelatedIncidents = processor.GetMultipleObjectIds(RelatedIncidents);
                changeTicketInfo.RelatedProblems = processor.GetMultipleObjectIds(RelatedProblems);
                changeTicketInfo.RelatedServices = processor.GetMultipleObjectIds(RelatedServices);
                changeTicketInfo.RelatedAssets = processor.GetMultipleObjectIds(RelatedAssets);

                // Unlike the text and list fields, TypeOfChange and Classification are written
                // only when their pickup resolves, so existing values survive an unset reference.
                if (typeOfChange.HasValue)
                {
                    changeTicketInfo.TypeOfChange = typeOfChange.Value;
                }
                if (classification.HasValue) changeTicketInfo.Classification = classification.Value;
            }

            // The base step runs after the change fields in every case, including when the cast
            // gave null.
            base.FillTaskInfo(taskInfo, processor, context);
        }
    }
}
