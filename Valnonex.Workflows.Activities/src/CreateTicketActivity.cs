/*
 * Holds the designer-set properties shared by ticket-creating activities and copies them into a
 * TicketBaseInfo. A derived activity gets an ObjectReferenceProcessor, for example from
 * CreateObjectReferenceProcessor in the base class, creates the ticket data and calls FillTaskInfo
 * during execution. It must run then, because the Resubmission argument can only be read through a
 * live ActivityContext. Text properties are rendered through the processor, and single references
 * become one id. The related-user, topic and service-form lists become id collections.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Common.Html;

namespace Valnonex.Workflows.Activities
{
    public abstract class CreateTicketActivity : ObjectReferenceActivity
    {
        [Category("Properties")]
        public virtual ResourceDescriptor Summary { get; set; }

        [Category("Properties")]
        public ResourceDescriptor Description { get; set; }

        [Category("Properties")]
        public ResourceDescriptor Solution { get; set; }

        [Category("Properties")]
        public virtual ObjectReference Category { get; set; }

        [Category("Properties")]
        [DisplayName("Resubmission")]
        public InArgument<DateTime> Resubmission { get; set; }

        [Category("Properties")]
        public ObjectReference SLA { get; set; }

        [Category("Properties")]
        public virtual ObjectReference Creator { get; set; }

        [Category("Properties")]
        public ObjectReference User { get; set; }

        [Category("Properties")]
        [DisplayName("Responsible User")]
        public ObjectReference ResponsibleUser { get; set; }

        [Category("Properties")]
        [DisplayName("Responsible Role")]
        public ObjectReference ResponsibleRole { get; set; }

        [Category("Properties")]
        [DisplayName("Notify Responsible")]
        public UndefinedBool NotifyResponsible { get; set; }

        [Category("Properties")]
        [DisplayName("Notify Related Users")]
        public UndefinedBool NotifyRelatedUsers { get; set; }

        [Category("Properties")]
        [DisplayName("Notification Mode")]
        public PickupReference NotificationMode { get; set; }

        [Category("Properties")]
        [DisplayName("Related Users")]
        public List<ObjectReference> RelatedUsers { get; set; }

        [Category("Properties")]
        [DisplayName("Related Topics")]
        public List<ObjectReference> RelatedTopics { get; set; }

        [Category("Properties")]
        [DisplayName("Related Simple Service Forms")]
        public List<ObjectReference> RelatedSimpleServiceForms { get; set; }

        /// <summary>
        /// Virtual so a derived ticket type can add its own fields after calling this base version.
        /// Every field set here is overwritten without condition, except the two notify flags and
        /// NotificationMode, which keep whatever taskInfo already held when left unset.
        /// </summary>
        protected virtual void FillTaskInfo(TicketBaseInfo taskInfo, ObjectReferenceProcessor processor, ActivityContext context)
        {
            // Only the subject is reduced to plain text; Description and Solution below keep the
            // processor's output as returned. Each call passes the property's own name as a
            // string.
            var summaryWithHtml = processor.GenerateStringFromResourceDescriptor(Summary, "Summary", false);
            taskInfo.Subject = HtmlConverter.ConvertHtmlToPlainText(summaryWithHtml);
            taskInfo.Description = processor.GenerateStringFromResourceDescriptor(Description, "Description", false);
            taskInfo.Solution = processor.GenerateStringFromResourceDescriptor(Solution, "Solution", false);
            taskInfo.Category = processor.GetSingleObjectId(Category);
            // Resubmission is an InArgument, so its value is read from the running context and
            // stored as the ticket's Deadline.
            taskInfo.Deadline = Resubmission.Get(context);
            taskInfo.Creator = processor.GetSingleObjectId(Creator);
            taskInfo.SLA = processor.GetSingleObjectId(SLA);
            taskInfo.User = processor.GetSingleObjectId(User);
            taskInfo.ResponsibleUser = processor.GetSingleObjectId(ResponsibleUser);
            taskInfo.ResponsibleRole = processor.GetSingleObjectId(ResponsibleRole);
            taskInfo.ConfigurationItems = processor.GetReferencedObjectIds(RelatedTopics);
            taskInfo.SimpleServiceForms = processor.GetReferencedObjectIds(RelatedSimpleServiceForms);
            taskInfo.RelatedUsers = processor.GetReferencedObjectIds(RelatedUsers);
            // NotSet leaves the flag in taskInfo untouched. True writes true and any other value
            // writes false, so an explicit False overrides a default of true.
            if (NotifyResponsible != UndefinedBool.NotSet)
            {
                taskInfo.NotifyResponsible = NotifyResponsible == UndefinedBool.True;
            }
            if (NotifyRelatedUsers != UndefinedBool.NotSet)
            {
                taskInfo.NotifyRelatedUsers = NotifyRelatedUsers == UndefinedBool.True;
            }
            // The pickup value is applied only when the processor returns one, and the number is
            // cast straight to ActivityNotificationMode.
            var mo = processor.GetPickupValue(NotificationMode);
            if (mo.HasValue)
            {
                taskInfo.NotificationMode = (ActivityNotificationMode)mo.Value;
            }
        }
    }
}
