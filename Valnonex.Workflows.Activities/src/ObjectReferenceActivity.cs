/*
 * Base for workflow activities that work with object references. It gives each activity object a
 * fixed id for building ObjectReferenceProcessor instances, runs activity validation while
 * metadata is cached, and links objects to the workflow process record. AddChildObjectReference
 * and GetWfProcessId both look up the process instance row for the current WorkflowInstanceId
 * through the IExtensionExecutor extension. Linking stops quietly when no row or no process object
 * id is found.
 */
using System;
using System.Activities;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Validation;
using Valnonex.Workflows.Contracts;
using System.Reflection;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.Workflows.Activities
{
    public abstract class ObjectReferenceActivity : ActivityBase
    {
        #region Constructor
        /// <summary>
        /// Created once per activity object in the constructor, so every execution of this activity
        /// definition hands the same id to its processors.
        /// </summary>
        private readonly Guid _activityId;
        protected ObjectReferenceActivity() : base()
        {
            _activityId = Guid.NewGuid();
        }
        #endregion

        /// <summary>
        /// Optional settings for AddChildObjectReference; one instance applies the same Name and
        /// RelationType to every referenced id.
        /// </summary>
        public class ObjectReferenceConfiguration
        {
            public string Name { get; set; }

            public int RelationType { get; set; }
        }

        protected ObjectReferenceProcessor CreateObjectReferenceProcessor(ActivityContext context)
        {
            return new ObjectReferenceProcessor(context, InternalArguments, _activityId);
        }

        /// <summary>
        /// Add object references to the workflow process.
        /// </summary>
        /// <param name="objectsId">Id list of objects to be referenced</param>
        /// <param name="typeId">Type id of the referenced objects</param>
        protected virtual void AddChildObjectReference(NativeActivityContext context, Guid[] objectsId, Guid typeId, bool verifyExistingRecords = true, ObjectReferenceConfiguration configuration = null)
        {
            // A null array adds nothing. An empty array still reaches AddRelatedObjects with no
            // references if the process is found.
            if (objectsId == null)
                return;

            var executor = context.GetExtension<IExtensionExecutor>();
            var dataProvider = executor.Get<IDataReaderProvider>();
            var objCreator = executor.Get<IObjectsCreator>();

            using (executor.CreateContextScope(context))
            {
                bool instanceMissing = false;
                // With verification on, a missing instance row ends the method silently. With it
                // off, GetWfProcessId runs the same lookup and logs a warning before returning
                // Guid.Empty.
                if (verifyExistingRecords)
                {
                    var rows = dataProvider.GetDataList("PLSLWorkflowProcessInstanceClassBase", "InstanceID", string.Format("InstanceID = '{0}'", context.WorkflowInstanceId));
                    instanceMissing = rows.Length == 0;
                }

                if (!instanceMissing)
                {
                    Guid processId = GetWfProcessId(context);
                    if (processId == Guid.Empty)
                        return;

                    var objectReferences = new IObjectReference[objectsId.Length];

                    for (int i = 0; i < objectsId.Length; i++)
                    {
                        // Without a configuration each reference gets RelationType 3 and a null
                        // Name. For example, two ids and no configuration give two references of
                        // type 3 that share typeId.
                        var curConfig = configuration ?? new ObjectReferenceConfiguration() { RelationType = 3 };

                        var objectReference = objCreator.CreateObjectReference();
                        objectReference.ObjectId = objectsId[i];
                        objectReference.TypeId = typeId;
                        objectReference.Type = curConfig.RelationType;
                        objectReference.Name = curConfig.Name;

                        objectReferences[i] = objectReference;
                    }

                    // All references are sent in a single AddRelatedObjects call, still inside the
                    // context scope opened above.
                    context.GetExtension<IExtensionExecutor>().Execute<IWorkflowProcessTrackingManager>(svc => svc.AddRelatedObjects(processId, objectReferences));
                }
            }
        }

        protected void CheckVareables(NativeActivityMetadata metadata, PropertyInfo propertyToValidate, object activityProperty, object activityPropertyExpression)
        {
            var variableValidation = new VariableValidation(metadata, propertyToValidate, activityProperty, activityPropertyExpression);

            variableValidation.Validate();
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Base metadata is registered before ValidateActivity runs on this activity.
            base.CacheMetadata(metadata);


            // Validate activity
            ValidationBase.ValidateActivity(this, metadata);
        }

        internal static Guid GetWfProcessId(ActivityContext context)
        {
            var provider = context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();

            var rows = provider.GetDataList(
               "PLSLWorkflowProcessInstanceClassBase", "[Expression-ObjectID] as ObjId", string.Format("InstanceID = '{0}'", context.WorkflowInstanceId));
            if (rows.Length == 0)
            {
                LogManager.Log.Warning(string.Format("Process with WF Instance Id '{0}' not found", context.WorkflowInstanceId));
                return Guid.Empty;
            }

            // Only the first matching row is used. A missing or non-Guid ObjId also yields
            // Guid.Empty, which AddChildObjectReference treats as nothing to link.
            return Guid.TryParse(Convert.ToString(rows[0]["ObjId"]), out var wfProcessId) ? wfProcessId : Guid.Empty;
        }
    }
}
