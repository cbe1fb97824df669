/*
 * Sets the status and status reason on configuration items of one named type. It resolves the
 * referenced objects to IDs and reads those of the configured type from the common class table. It
 * checks that each requested status and reason exists in its pickup list, narrowed to the type's
 * state group when it has one, then writes only the fields that differ and saves each object.
 * Nothing runs when no IDs resolve or neither value is chosen. A value that fails the pickup check
 * throws, so objects later in the loop are not updated.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Data;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public class UpdateObjectStatus : ObjectReferenceActivity
    {
        public UpdateObjectStatus()
        {
            this.DisplayName = "Update Status";
        }

        [RequiredArgument]
        [Category("Input")]
        [DisplayName("CI Type")]
        public string SchemaType { get; set; }

        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Object IDs")]
        public System.Collections.Generic.List<ObjectReference> ObjectsToUpdate { get; set; }


        [Category("Properties")]
        [DisplayName("Status")]
        [OverloadGroup("NewValue")]
        public PickupReference NewStatus { get; set; }

        [Category("Properties")]
        [DisplayName("Status Reason")]
        [OverloadGroup("NewValue")]
        public PickupReference NewStatusReason { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var executor = context.GetExtension<IExtensionExecutor>();
            var db = executor.Get<IDbProvider>();

            using (executor.CreateContextScope(context))
            {
              // Marks each reference's result as a CI before resolution; references without a
              // result schema object are left as they are.
              if (ObjectsToUpdate != null)
                  ObjectsToUpdate.ForEach(item =>
                  {
                      if (item.ResultSchemaObject != null)
                          item.ResultSchemaObject.SchemaObjectType = SchemaObjectType.CI;
                  });

              var ids = processor.GetMultipleObjectIds(ObjectsToUpdate, null);
              // A pickup that does not resolve becomes 0, which below means no change for that
              // field.
              var stateToChange = processor.GetPickupValue(NewStatus).GetValueOrDefault();
              var reasonToChange = processor.GetPickupValue(NewStatusReason).GetValueOrDefault();

              // Stops when nothing resolved or both values are 0. A status of 0 with a reason of 5
              // still goes ahead.
              if(ids.Length == 0 || (stateToChange == 0 && reasonToChange ==0 ))
                  return;

              // The type ID looked up from SchemaType is part of the filter, so referenced objects
              // of other types are left out without an error.
              DataTable dt = db.GetData(
                  "SPSCommonClassBase", 
                  "ID, State, Reason, TypeID",
                  string.Format(
                      "{0} AND T(SPSCommonClassBase).TypeID = '{1}'",
                      AsqlHelper.BuildInCondition("[Expression-ObjectID]", ids), db.TypeGetIdFromName(SchemaType)));

              // Only logs; the loop below then runs zero times.
              if (dt.Rows.Count == 0)
              {
                  LogManager.Log.Debug("UpdateStatus activity is skipped because no object with Ids = '{0}' is found with Type {1}",
                      AsqlHelper.BuildInCondition("", ids), SchemaType);
              }

              foreach (DataRow row in dt.Rows)
              {
                  var typeId = (Guid)row["TypeID"];

                  // A missing or non-numeric StateGroup becomes -1, and only a positive group
                  // narrows the pickup checks.
                  int stateGroup = ConvertHelper.ParseInt(db.TypeGetMetaInfo(typeId, "StateGroup"), -1);
                  if (stateToChange > 0)
                  {
                      // For status 3 in state group 2 the condition is "Value = 3 AND StateGroup =
                      // 2".
                      var condition = "Value = " + stateToChange;
                      if (stateGroup > 0)
                      {
                          condition += " AND StateGroup = " + stateGroup;
                      }
                      // check if state exists
                      if (db.GetPickupDataTable("SPSCommonPickupObjectStatus", condition, null).Rows.Count == 0)
                      {
                          // Objects already saved in earlier iterations keep their new values when
                          // this throws.
                          throw new WorkflowActivityRuntimeException(
                              "The Status '{0}' either not exixts or cannot be set for Object of Type Id '{1}'",
                              stateToChange, typeId);
                      }

                  }

                  if (reasonToChange > 0)
                  {
                      var condition = "Value = " + reasonToChange;
                      if (stateGroup > 0)
                      {
                          condition += " AND StateGroup = " + stateGroup;
                      }
                      // check if state reason exists
                      if (db.GetPickupDataTable("SPSCommonPickupObjectStateReason", condition, null).Rows.Count == 0)
                      {
                          throw new WorkflowActivityRuntimeException("The Status Reason '{0} either not exixts or cannot be set for Object of Type Id '{1}''",
                              reasonToChange, typeId);
                      }
                  }
                  var frag = db.GetSpsFragment("SPSCommonClassBase", (Guid)row["ID"]);
                  bool hasChanges = false;
                  // The status is written only when it is set and differs from the stored value.
                  if (stateToChange > 0 && ConvertHelper.ParseInt(frag["State"], 0) != stateToChange)
                  {
                      frag["State"] = stateToChange;
                      hasChanges = true;
                  }

                  // The reason is compared whenever either value is set. Changing only the status
                  // therefore resets a different stored reason to 0: status 3 with reason 0 on an
                  // object whose reason is 7 sets Reason to 0.
                  if ((stateToChange > 0 || reasonToChange > 0) && ConvertHelper.ParseInt(frag["Reason"], 0) != reasonToChange)
                  {
                      frag["Reason"] = reasonToChange;
                      hasChanges = true;
                  }

                  // The fragment is saved only when a field actually changed.
                  if (hasChanges)
                      frag.Update();
              }
            }

        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // Design-time check: without a type name, the type filter in Execute cannot be built.
            if (string.IsNullOrEmpty(SchemaType))
            {
                metadata.AddValidationError("Configuration Item Type is not defined");
            }

        }
    }
}
