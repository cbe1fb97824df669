/*
 * Registers an event for a compliance rule against a set of objects. Inside a context scope it
 * resolves the rule to one ID and the context objects to many. It reads each object's type from
 * the common class table and sends the compliance rule service one event with an item per found
 * object. Each item is stamped with the current time in UTC.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Linq;
using Valnonex.ComplianceRules.Contracts.DataContracts;
using Valnonex.ComplianceRules.Contracts.ServiceContracts;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public sealed class TriggerComplianceRule : ObjectReferenceActivity
    {
        public TriggerComplianceRule()
        {
            DisplayName = "Trigger Compliance Rule";
        }

        [Category("Properties")]
        [RequiredArgument]
        [DisplayName("Compliance Rule")]
        public ObjectReference ComplianceRule { get; set; }

        [Category("Properties")]
        [RequiredArgument]
        [DisplayName("Context Objects")]
        public ObjectReference ContextObjects { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();

            using (extensionExecutor.CreateContextScope(context))
            {
                ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
                Guid ruleId = processor.GetSingleObjectId(ComplianceRule);
                var objIds = processor.GetMultipleObjectIds(ContextObjects, null);
                IDataReaderProvider dp = extensionExecutor.Get<IDataReaderProvider>();
                // Each ID is quoted into the IN list, so IDs A and B give [Expression-ObjectID] IN
                // ('A', 'B'); IDs with no row produce no item.
                var res = dp.GetDataList(
                    "SPSCommonClassBase", 
                    "[Expression-ObjectID] AS ObjectID, TypeID AS TypeID", 
                    $"[Expression-ObjectID] IN ({string.Join(", ", objIds.Select(id=>$"'{id}'"))})");
                // The item list starts empty, so if no rows come back the event is still
                // registered with zero items.
                var data = new EventContext
                {
                    ComplianceRuleId = ruleId,
                    Items = new System.Collections.Generic.List<EventItem>()
                };
                foreach(var row in res)
                {
                    // TypeID and ObjectID come from the aliases named in the select list above,
                    // and the casts require both columns to hold Guids.
                    data.Items.Add(new EventItem
                    {
                        TypeId = (System.Guid)row["TypeID"],
                        ObjectId = (System.Guid)row["ObjectID"],
                        Date = System.DateTime.Now.ToUniversalTime(),
                    });
                }

                extensionExecutor.Execute<IComplianceRuleService>(svc => svc.RegisterEvent(data));
            }
        }
    }
}
