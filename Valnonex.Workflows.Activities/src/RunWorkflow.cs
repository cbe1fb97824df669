/*
 * Starts another workflow named by an object reference and, unless NotWaitResult is set, waits on
 * a bookmark until a callback resumes this instance with result arguments. Execute resolves the
 * reference to an ID and reads the target's name, version, debug flag and engine flags. It then
 * collects the non-Out arguments and any related object references and hands them, with a callback
 * definition, to ExecuteWorkflow. OnReadComplete later turns reported failures into exceptions or
 * into the IsFailed and ErrorMessage outputs, and copies returned values into Out and InOut
 * arguments. Finally it calls ProcessResumedData, a virtual hook that, like ExecuteWorkflow,
 * derived classes may override.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.Workflows;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Models;
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Not sealed: derived classes may replace ExecuteWorkflow to change how the target is started,
    /// and override ProcessResumedData to read the returned arguments.
    /// </summary>
    public class RunWorkflow : ObjectReferenceActivity
    {
        [RequiredArgument]
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Workflow")]
        public ObjectReference Workflow { get; set; }

        /// <summary>
        /// Backing field for Arguments; derived classes can read it directly, but it stays null
        /// until Arguments is first read.
        /// </summary>
        protected Dictionary<string, Argument> _arguments;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Properties")]
        public IDictionary<string, Argument> Arguments
        {
            get { return _arguments ?? (_arguments = new Dictionary<string, Argument>()); }
        }

        /// <summary>
        /// The activity can only go idle when it waits for the sub-workflow's bookmark.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get
            { return !NotWaitResult; }
        }

        /// <summary>
        /// When true, no bookmark name is put in the callback and no bookmark is created, so the
        /// activity completes at once and OnReadComplete never runs; Out arguments, IsFailed and
        /// ErrorMessage are then not set by the called workflow.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Do not wait")]
        public bool NotWaitResult { get; set; }

        [System.ComponentModel.DisplayName("Is Failed")]
        [System.ComponentModel.Category("Output")]
        public OutArgument<bool> IsFailed { get; set; }

        [System.ComponentModel.DisplayName("Error Message")]
        [System.ComponentModel.Category("Output")]
        public OutArgument<string> ErrorMessage { get; set; }

        /// <summary>
        /// Only affects OnReadComplete: reported failures set IsFailed and ErrorMessage instead of
        /// throwing, except when the reported value is an Exception.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Ignore Failure")]
        public bool IgnoreFailure { get; set; }

        /// <summary>
        /// Optional; each entry is resolved to an object ID and then to a reference with its type,
        /// which is passed to the started workflow.
        /// </summary>
        [System.ComponentModel.Category("Properties")]
        [System.ComponentModel.DisplayName("Related Objects")]
        public List<ObjectReference> RelatedObjects { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            var objReferenceProcessor = CreateObjectReferenceProcessor(context);
            // The single resolved ID is used both in the descriptor query filter and as WorkflowId
            // in the activation data.
            var objectId = objReferenceProcessor.GetSingleObjectId(Workflow);

            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            var dataProvider = extensionExecutor.Get<IDataReaderProvider>();
            var objectsCreator = extensionExecutor.Get<IObjectsCreator>();

            using (extensionExecutor.CreateContextScope(context))
            {
                const string columnName = "Name";
                const string columnExecuteOnCloudWorker = "allowCloudWorker";
                const string columnUseWorkflowWorker = "UseWorkflowWorker";
                const string debugMode = "DebugMode";
                const string versionId = "VersionId";
                // Reads the target's descriptor in one query; the aliases in the select list are
                // the names used to read each column below.
                var descriptorRows = dataProvider.GetDataList(
                    "PLSLComponentClassBase",
                    "Name as Name, T(PLSLXamlComponentClassBase).UseWorkflowWorker as UseWorkflowWorker, T(PLSLXamlComponentClassBase).AllowCloudWorker as AllowCloudWorker, T(PLSLXamlComponentClassBase).DebugMode as DebugMode, T(PLSLXamlComponentClassBase).CurrentVersion as VersionId",
                    string.Format("[Expression-ObjectID] = '{0}'", objectId));

                // Only the first descriptor row is used; an unknown ID fails the activity.
                if (descriptorRows.Length == 0)
                {
                    throw new Exception(string.Format("Workflow with ID='{0}' not found.", objectId));
                }

                var wfDataDescriptorRow = descriptorRows[0];
                var calledWorkflowName = (string)wfDataDescriptorRow[columnName];
                // Missing or unparsable values fall back to the defaults given: false for debug
                // mode and an empty Guid for the version.
                var isDebugMode = ConvertHelper.ParseBool(wfDataDescriptorRow[debugMode], false);
                var versionGuid = ConvertHelper.ParseGuid(wfDataDescriptorRow[versionId], Guid.Empty);
                // The worker flag chooses the repository controller, and only then does the cloud
                // flag decide between the cloud engine and the controller.
                var executeOnWorkflowRepositoryController = ConvertHelper.ParseInt(wfDataDescriptorRow[columnUseWorkflowWorker], 0) != 0;
                var executeOnCloudWorker = ConvertHelper.ParseInt(wfDataDescriptorRow[columnExecuteOnCloudWorker], 0) != 0;

                // A new Guid suffix gives each call a unique bookmark name, so repeated or
                // parallel calls to the same workflow do not collide.
                var callbackName = string.Format("{0}.{1}", calledWorkflowName, Guid.NewGuid());
                // The current instance ID goes into the callback so the finished sub-workflow can
                // address this instance when resuming its bookmark.
                var instanceId = context.WorkflowInstanceId;

                var args = new List<IWorkflowArgument>();

                if (Arguments.Count > 0)
                {
                    // Argument names are deduplicated case-insensitively; the first entry wins and
                    // later ones differing only in case are skipped. Out-only arguments are never
                    // sent.
                    var argNames = new HashSet<string>();
                    foreach (var param in Arguments.Where(param => param.Value.Direction != ArgumentDirection.Out))
                    {
                        if (argNames.Contains(param.Key.ToLower()))
                        {
                            continue;
                        }

                        argNames.Add(param.Key.ToLower());
                        // Values are read from the Argument at execution time, so In and InOut
                        // arguments send their current values.
                        args.Add(objectsCreator.CreateArgument(param.Key, param.Value.Get(context)));
                    }
                }

                // Supplies the calling workflow's name, process ID and current context, which feed
                // the callback and the engine settings.
                var actualContextScopeData = context.GetExtension<IWorkflowContextExtention>();
                if (actualContextScopeData == null)
                {
                    throw new InvalidOperationException("Unable to get workflow name. Activity requires extension WorkflowContextExtension");
                }
                // Stays null when no related objects are configured or none resolve to IDs.
                IObjectReference[] relatedObjectsReferences = null;
                if (RelatedObjects != null)
                {
                    var relatedObjIds = objReferenceProcessor.GetMultipleObjectIds(RelatedObjects.ToArray(), null);
                    if (relatedObjIds.Length != 0)
                    {
                        // Each resolved ID becomes a reference carrying its TypeID from the query;
                        // IDs with no matching row are left out of the array.
                        relatedObjectsReferences = dataProvider.GetDataList(
                            "SPSCommonClassBase",
                            "TypeID, [Expression-ObjectID] as ObjId",
                            AsqlHelper.BuildInCondition("[Expression-ObjectID]", relatedObjIds))
                            .Select(row => objectsCreator.CreateObjectReference(null, (Guid)row["TypeID"],
                                (Guid)row["ObjId"], 1))
                            .ToArray();
                    }
                }

                // BookmarkName is null when not waiting, so the callee has nothing to resume;
                // otherwise it equals the bookmark created below.
                var callbackDefinition = new WorkflowActivationCallback
                {
                    WorkflowName = actualContextScopeData.ComponentDescriptor.Name,
                    BookmarkName = NotWaitResult ? null : callbackName,
                    InstanceId = instanceId,
                    ProcessId = actualContextScopeData.ProcessId
                };

                // The as-cast yields null when the current context is not a worker context, and
                // MonitoringLevel and BinariesHash are then passed as null.
                var wfContext = actualContextScopeData.CurrentContext as IWorkflowWorkerContext;
                // Engine choice, e.g. UseWorkflowWorker 1 with AllowCloudWorker 0 gives Worker, 1
                // with 1 gives CloudWorker, and UseWorkflowWorker 0 gives AppFabric whatever the
                // cloud flag is.
                var activationData = new ExecuteWorkflowData
                {
                    WorkflowName = calledWorkflowName,
                    WorkflowId = objectId,
                    VersionId = versionGuid,
                    Arguments = args.ToArray(),
                    RelatedObjects = relatedObjectsReferences,
                    Callback = callbackDefinition,
                    IsDebugMode = isDebugMode,
                    MonitoringLevel = wfContext?.MonitoringLevel,
                    Engine = executeOnWorkflowRepositoryController ? (executeOnCloudWorker ? WorkflowEngine.CloudWorker : WorkflowEngine.Worker) : WorkflowEngine.AppFabric,
                    BinariesHash = wfContext?.BinariesHash
                };

                // The workflow is started before the bookmark exists. The bookmark is created in
                // the same execution pulse, so the resume is only processed after this method
                // returns.
                ExecuteWorkflow(activationData, context);

                if (!this.NotWaitResult)
                {
                    // Only while waiting: the activity stays open until the callback resumes this
                    // bookmark with the results.
                    context.CreateBookmark(callbackName, this.OnReadComplete);
                }
            }
        }

        /// <summary>
        /// Builds an activation proxy from the name, version, ID, monitoring level, engine and
        /// binaries hash, then starts the sub-workflow with the arguments, related objects and
        /// callback. Execute does not use the returned Guid.
        /// </summary>
        protected virtual Guid ExecuteWorkflow(ExecuteWorkflowData data, NativeActivityContext context)
        {
            var activationProxyFactory = context.GetExtension<IExtensionExecutor>().Get<IWorkflowFactoryActivator>();
            var activationProxy = activationProxyFactory.Create(data.WorkflowName, data.VersionId, data.WorkflowId, data.MonitoringLevel, data.Engine, data.BinariesHash);
            return activationProxy.StartSubWorkflow(data.Arguments, data.RelatedObjects, data.Callback);
        }

        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object state)
        {
            // Resumed data that is not an IWorkflowArgument array becomes null, so no outputs are
            // copied and only IsFailed false is written.
            var resultArguments = state as IWorkflowArgument[];
            // Starts as not failed; set to true only when a failure is reported and IgnoreFailure
            // is on.
            this.IsFailed.Set(context, false);

            if (resultArguments != null)
            {
                foreach (var resultArgument in resultArguments)
                {
                    if (String.Compare(resultArgument.Name, "ThrowExceptionParam", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // An exception object is always rethrown even with IgnoreFailure; only
                        // string messages can be ignored.
                        switch (resultArgument.Value)
                        {
                            // A value that is neither an Exception nor a string, including null,
                            // matches no case and is ignored.
                            case Exception ex:
                                throw ex;
                            case string message when IgnoreFailure:
                                this.IsFailed.Set(context, true);
                                this.ErrorMessage.Set(context, message);
                                break;
                            case string message:
                                throw new WorkflowActivityRuntimeException(message);
                        }
                    }

                    // A terminate request follows the same ignore rule as a string failure but
                    // throws TerminateException; a null value gives a null message.
                    if (String.Compare(resultArgument.Name, "ThrowTerminateException", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        var messageObject = resultArgument.Value;

                        var message = messageObject == null ? null : messageObject.ToString();
                        if (IgnoreFailure)
                        {
                            IsFailed.Set(context, true);
                            ErrorMessage.Set(context, message);
                        }
                        else
                        {
                            throw new TerminateException(message);
                        }
                    }

                    // Returned values are only applied to Out or InOut arguments; names are
                    // matched with the dictionary's comparer.
                    if (Arguments.ContainsKey(resultArgument.Name))
                    {
                        var arg = Arguments[resultArgument.Name];
                        if (arg.Direction == ArgumentDirection.Out ||
                            arg.Direction == ArgumentDirection.InOut)
                        {
                            arg.Set(context, resultArgument.Value);
                        }
                    }
                }
            }

            // Derived classes get the raw resumed data, which may be null.
            ProcessResumedData(context, resultArguments);
        }

        /// <summary>
        /// Empty hook called after every resume, once the outputs have been set; overriding it
        /// leaves the handling above unchanged.
        /// </summary>
        protected virtual void ProcessResumedData(NativeActivityContext context, IWorkflowArgument[] args){}

        /// <summary>
        /// Carries everything gathered by Execute in one object, so an overriding ExecuteWorkflow
        /// receives the same values the default one uses.
        /// </summary>
        protected class ExecuteWorkflowData
        {
            public string WorkflowName { get; set; }

            public Guid VersionId { get; set; }

            public IEnumerable<IWorkflowArgument> Arguments { get; set; }

            public bool IsDebugMode { get; set; }

            public IEnumerable<Contracts.IObjectReference> RelatedObjects { get; set; }

            public WorkflowActivationCallback Callback { get; set; }

            public Guid WorkflowId { get; set; }

            public WorkflowMonitoringLevel? MonitoringLevel { get; set; }

            public WorkflowEngine? Engine { get; set; }

            public string BinariesHash { get; set; }
        }
    }
}
