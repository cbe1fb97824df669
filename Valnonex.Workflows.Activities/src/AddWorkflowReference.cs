/*
 * Adds child object references from the current workflow to a list of referenced objects, each
 * tagged with a relation type. The references are resolved to IDs, and one query reads their type
 * IDs from SPSCommonClassBase. AddChildObjectReference is then called once for each row found,
 * naming the reference after that type's display name.
 */
using Valnonex.Common;
using Valnonex.Common.Extensions;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Add Workflow Reference")]
    public sealed class AddWorkflowReference : ObjectReferenceActivity
    {
        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Reference Objects")]
        public List<ObjectReference> ReferenceObjectIds { get; set; }

        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("Relation Type")]
        public PickupReference RelationType { get; set; }

        public AddWorkflowReference()
        {
            DisplayName = "Add Workflow Reference";
        }

        protected override void Execute(NativeActivityContext context)
        {
            // A null or empty list ends the activity before any processor or context scope is
            // created.
            if (ReferenceObjectIds == null || ReferenceObjectIds.Count == 0)
            {
                return;
            }

            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            using (extensionExecutor.CreateContextScope(context))
            {
                var idList = processor.GetMultipleObjectIds(ReferenceObjectIds);

                // References that resolve to no IDs also end the activity, without running the
                // query.
                if (idList.Length == 0)
                    return;

                var reader = extensionExecutor.Get<IDataReaderProvider>();
                // A single IN condition covers all IDs, so rows come back only for objects that
                // exist; IDs with no row are skipped without a warning.
                var rows = reader.GetDataList("SPSCommonClassBase", "[Expression-ObjectID] as ObjId, TypeID"
                                              , AsqlHelper.BuildInCondition("[Expression-ObjectID]", idList));

                // A warning is logged only when none of the IDs match.
                if (rows.Length == 0)
                {
                    LogManager.Log.Warning("Object with IDs '{0}' does not exist. References will not be created.", idList);
                    return;
                }

                // The relation type is resolved once and reused for every row; when it yields no
                // pickup value, 3 is used.
                int? relTypeVal = processor.GetPickupValue(RelationType);
                var schemaReader = extensionExecutor.Get<ISchemaReaderProvider>();

                foreach (DataRow row in rows)
                {
                    Guid typeId = ConvertHelper.ParseGuid(row["TypeID"]);
                    Guid objId = ConvertHelper.ParseGuid(row["ObjId"]);

                    // Each call passes one object ID with its own type ID, so objects of different
                    // types each get a reference named after their type.
                    AddChildObjectReference(context, new[] { objId }, typeId, false, new ObjectReferenceConfiguration
                    {
                        Name = schemaReader.TypeGetDisplayNameFromId(typeId)
                        ,
                        RelationType = relTypeVal ?? 3
                    });
                }
            }
        }
    }
}
