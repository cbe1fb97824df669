/*
 * Builds one journal entry for a resolved object and submits it through the activity service.
 * Inside a workflow context scope, an ObjectReferenceProcessor resolves the object, the entry type
 * pickup, the creator, the comments and the portal flag. Each configured parameter then becomes a
 * pickup-value, data-object or plain-value journal parameter before the single AddJournalEntry
 * call.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public sealed class AddJournalEntry : ObjectReferenceActivity
    {
        public AddJournalEntry()
        {
            DisplayName = "Add Journal Entry";
        }

        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Object ID")]
        public ObjectReference Object { get; set; }

        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Entry Type")]
        public PickupReference EntryType { get; set; }

        [Category("Input")]
        public ObjectReference Creator { get; set; }

        [Category("Properties")]
        public ResourceDescriptor Comments { get; set; }

        [Category("Properties")]
        public List<ObjectExpressionParameter> Parameters { get; set; }

        [Category("Properties")]
        [DisplayName("Visible In Portal")]
        public YesNo VisibleInPortal { get; set; }

        [Browsable(false)]
        public ParametersState ParametersState { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            // All resolution and the final service call run inside this scope.
            using (extensionExecutor.CreateContextScope(context))
            {
                var objectId = processor.GetSingleObjectId(Object);
                int? pickupValue = processor.GetPickupValue(EntryType);
                // An entry type that resolves to no pickup value is stored as 0, and the second
                // constructor argument is Guid.Empty.
                var journalEntry = new JournalEntry((objectId), Guid.Empty, pickupValue ?? 0);

                journalEntry.Creator = processor.GetSingleObjectId(Creator);
                journalEntry.Comments = processor.GenerateStringFromResourceDescriptor(Comments, "Comments");
                // Only YesNo.Yes gives true; every other value gives false.
                journalEntry.VisibleInPortal = VisibleInPortal == YesNo.Yes;

                // A null list sends the entry with no extra parameters.
                if (Parameters != null)
                {
                    foreach (var prm in Parameters)
                    {
                        // Parameters typed as ObjectReference are resolved through the schema;
                        // parameters of any other type are read from the activity's internal
                        // arguments.
                        if (prm.VariableType == typeof(ObjectReference))
                        {
                            var objRef = prm.ObjectReference;

                            // A null or empty reference list adds no parameter for that name.
                            if (objRef != null && objRef.Any())
                            {
                                var schRdrPrv = extensionExecutor.Get<ISchemaReaderProvider>();

                                // Only the first reference's result schema object decides between
                                // pickup handling and data-object handling, even when the list
                                // holds several references.
                                if (schRdrPrv.IsPickup(objRef[0].ResultSchemaObject.SchemaObjectName))
                                {
                                    // The first reference must be a DynamicObjectReference or the
                                    // cast throws InvalidCastException. Its where expression
                                    // selects the pickup value.
                                    int? pVal = processor.GetPickupValueForJournalParam(objRef[0].ResultSchemaObject.SchemaObjectName, ((DynamicObjectReference)objRef[0]).WhereExpression);
                                    // When no pickup value is found, this parameter is left out of
                                    // the entry.
                                    if (pVal != null)
                                    {
                                        journalEntry.Parameters.Add(new JournalEntryPickupValueParameter(
                                            prm.Name, objRef[0].ResultSchemaObject.SchemaObjectName, (int)pVal));
                                    }
                                }
                                else
                                {
                                    // Here every reference in the list is resolved, not just the
                                    // first, and all the resulting IDs go into one data-object
                                    // parameter.
                                    var ObjectIds = processor.GetMultipleObjectIds(objRef);

                                    journalEntry.Parameters.Add(new JournalEntryDataObjectParameter(
                                        prm.Name, objRef[0].ResultSchemaObject.SchemaObjectName, ObjectIds.ToArray()));
                                }
                            }
                        }
                        else
                        {
                            var param = new JournalEntryParameter(prm.Name, null);
                            // This looks up the key "Parameters_" plus the parameter name; if that
                            // argument is missing, ActivityBase throws
                            // WorkflowActivityRuntimeException.
                            param.Value = GetParameterValue(prm.Name, "Parameters", context);

                            journalEntry.Parameters.Add(param);
                        }
                    }
                }

                // The entry is sent once, after all of its parameters have been added.
                context.GetExtension<IExtensionExecutor>()
                    .Execute<IActivityService>(svc => svc.AddJournalEntry(journalEntry));
            }
        }
    }
}
