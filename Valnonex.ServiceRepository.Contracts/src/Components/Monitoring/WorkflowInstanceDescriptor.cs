namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Valnonex.Workflows.Contracts;
    using Valnonex.Workflows.Contracts.Monitoring;
    using Valnonex.Workflows.Contracts.Process;

    #region Process Related

    [DataContract]
    public class RelatedObjectInfo
    {
        #region Public Properties

        /// <summary>Gets or sets the id of the relation</summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>Gets or sets the object id.</summary>
        [DataMember]
        public Guid ObjectId { get; set; }

        /// <summary>Gets or sets the entity class name</summary>
        [DataMember]
        public string EntityClassName { get; set; }

        /// <summary>Gets or sets the type name of the entity</summary>
        [DataMember]
        public string EntityType { get; set; }

        /// <summary>Gets or sets the name of the entity</summary>
        [DataMember]
        public string EntityName { get; set; }

        /// <summary>Gets or sets the display name of the entity</summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the display string of the entity</summary>
        [DataMember]
        public string DisplayString { get; set; }

        #endregion
    }


    /// <summary>Represents a related object to a monitored process</summary>
    [DataContract]
    public class ProcessRelatedObject
    {
        #region Public Properties

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid CI { get; set; }

        [DataMember]
        public ProcessObjectRelationType RelationType { get; set; }

        [DataMember]
        public RelatedObjectInfo ObjectInfo { get; set; }

        #endregion
    }

    #endregion

    #region Process Events Records

    /// <summary>
    /// This information is used to retrieve aggregated/mixed information of processes and their sub descriptions
    /// </summary>
    [DataContract]
    public class ProcessHierarchyInfo : ProcessBasicInfo
    {
        #region Public Properties

        [DataMember]
        public ProcessHierarchyInfo[] ChildProcesses { get; set; }

        #endregion
    }

    public class ProcessResumeRecord : ProcessRecord
    {
        #region Public Properties

        public string Details { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents a step/progress information written as child of an executing process with the start and the end date of the step
    /// </summary>
    [DataContract]
    public class ProcessStepRecord : ProcessStepStartRecord
    {
        #region Public Properties

        [DataMember]
        public ProcessTrackingState State { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime Start { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime End { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents a step/progress information which is written as child of executing process to indicate the start of an execution step
    /// </summary>
    [DataContract]
    public class ProcessStepStartRecord : ProcessRecord
    {
        #region Public Properties
        /// <summary>
        /// The name of the processs step
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The summary of the processs step
        /// </summary>
        [DataMember]
        public string Summary { get; set; }

        /// <summary>
        /// The id of the visual component, i.e. used by workflows, for edit and navigation purpose
        /// </summary>
        [DataMember]
        public Guid VisualStep { get; set; }

        #endregion
    }

    /// <summary>
    /// End record for an tracked processs which contains information about the ending time, the result and an hint to
    /// indicate if the process was only a worker for a parent process
    /// </summary>
    public class ProcessEndRecord : ProcessRecord
    {
        #region Creation

        public ProcessEndRecord()
        {
        }

        public ProcessEndRecord(ProcessEndRecord record) : this()
        {
            ProcessId = record.ProcessId;
            Result = record.Result;
            Details = record.Details;
            EventTime = record.EventTime;
            IsWorker = record.IsWorker;
        }

        #endregion

        #region Public Properties

        public ProcessResult Result { get; set; }

        public bool IsWorker { get; set; }

        public string Details { get; set; }

        #endregion
    }

    /// <summary>
    /// This information is used to retrieve detailed informations about a processs
    /// </summary>
    [DataContract]
    public class ProcessTrackingInfo : ProcessBasicInfo
    {
        #region Public Properties

        /// <summary>
        /// The summary of the tracked processs
        /// </summary>
        [DataMember]
        public string Summary { get; set; }

        /// <summary>
        /// The recorded progress information about the process
        /// </summary>
        [DataMember]
        public ProcessStepRecord[] ProgressSteps { get; set; }

        /// <summary>
        /// The id of the workflow version (if the processs was executed by the workflow engine)
        /// </summary>
        [DataMember]
        public Guid WorkflowVersionId { get; set; }

        /// <summary>
        /// The id of the workflow unit (if the processs was executed by the workflow engine)
        /// </summary>
        [DataMember]
        public Guid WorkflowId { get; set; }

        #endregion
    }

    /// <summary>
    /// This information is used to retrieve basic informations about a processs and its source
    /// </summary>
    [DataContract]
    public class ProcessBasicInfo
    {
        #region Public Properties

        /// <summary>
        /// The processs Id
        /// </summary>
        [DataMember]
        public Guid ProcessId { get; set; }

        /// <summary>
        /// The name of the processs
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The state of the tracked processs
        /// </summary>
        [DataMember]
        public ProcessTrackingState State { get; set; }

        /// <summary>
        /// The id of the parent process if exists
        /// </summary>
        [DataMember]
        public Guid ParentProcessId { get; set; }

        /// <summary>
        /// The start time of the tracked processs
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime Start { get; set; }

        /// <summary>
        /// The end time of the tracked processs
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime End { get; set; }

        /// <summary>
        /// The time of the last written event/progress or change record
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// If the tracked process was executed by the workflow engine, this is the name of the workflow
        /// </summary>
        [DataMember]
        public string WorkflowName { get; set; }

        /// <summary>
        /// If the tracked process was executed by the workflow engine, then this is the id of the workflow instance
        /// </summary>
        [DataMember]
        public Guid WorkflowInstanceId { get; set; }

        /// <summary>
        /// The ingtegration API which executed this process
        /// </summary>
        [DataMember]
        public int Engine { get; set; }

        #endregion
    }

    /// <summary>Contains informations about an executed workflow instance</summary>
    public class WorkflowInstanceDescriptor
    {
        #region Public Properties

        /// <summary>Gets or sets the unit Id</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the unit name</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the instance id</summary>
        /// <value>The unique instance Id.</value>
        public Guid InstanceId { get; set; }

        /// <summary>Gets or sets the workflow runtime engine which executes the workflow</summary>
        public WorkflowEngine Engine;

        /// <summary>Gets or sets the previous state of the workflow instance</summary>
        public ProcessTrackingState State { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents an workflow instance record containg informations about ending time and final result including output arguments
    /// </summary>
    public class WorkflowInstanceEndRecord : ProcessEndRecord
    {
        #region Creation

        public WorkflowInstanceEndRecord()
        {
        }

        public WorkflowInstanceEndRecord(ProcessEndRecord record) : base(record)
        {
        }

        #endregion

        #region Public Properties

        public Guid WorklowInstanceId { get; set; }

        public IDictionary<string, object> Outputs { get; set; }

        #endregion
    }

    /// <summary>Represents tracking informations about an executed workflow activity</summary>
    public class WorkflowTrackingRecord : ProcessRecord, IWorkflowTrackingRecord
    {
        #region Public Properties

        /// <summary>the worklow instance id</summary>
        public Guid InstanceId { get; set; }

        /// <summary>The workflow unit id</summary>
        public Guid WorkflowId { get; set; }

        /// <summary>The workflow processs id</summary>
        public Guid WorkflowProcessId
        {
            get { return ProcessId; }
        }

        /// <summary>the inputs assigned at start</summary>
        public IWorkflowArgument[] InputArguments { get; set; }

        /// <summary>the workflow runtime engine which executes the workflow</summary>
        public WorkflowEngine Engine { get; set; }

        /// <summary>the output data of the workflow unit if any</summary>
        public object Value { get; set; }

        #endregion
    }

    #endregion

    #region Event Records

    /// <summary>Represents an Suspend record for an executed process</summary>
    public class ProcessSuspendRecord : ProcessRecord
    {
        #region Public Properties

        public string Details { get; set; }

        #endregion
    }

    /// <summary>Represents and base end record for an executed process</summary>
    [DataContract]
    public class ProcessRecord
    {
        #region Public Properties

        [DataMember]
        public Guid ProcessId { get; set; }

        #endregion

        #region Data Members

        /// <summary>The time of the recorded event</summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime EventTime { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents a processs start record which contains informations of the start time
    /// </summary>
    [DataContract]
    public class ProcessStartRecord : ProcessRecord
    {
        #region Public Properties

        /// <summary>
        /// The name of the processs
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// An optional id of the parent processs
        /// </summary>
        [DataMember]
        public Guid ParentProcessId { get; set; }

        /// <summary>
        /// An array of related objects like subscription
        /// </summary>
        [DataMember]
        public Valnonex.Workflows.Contracts.IObjectReference[] RelatedObjects { get; set; }

        #endregion
    }

    /// <summary>
    /// Search criteria for the ProcessTracking service to find related objets and workflow instances, etc.
    /// </summary>
    [DataContract]
    public class ProcessTrackingSearchCreteria
    {
        #region Public Properties

        /// <summary>
        /// A related object id
        /// </summary>
        [DataMember]
        public Guid RelatedObjectId { get; set; }

        /// <summary>
        /// An array of related object types for filter
        /// </summary>
        [DataMember]
        public int[] RelatedObjectTypes { get; set; }

        /// <summary>
        /// An array of states as filter
        /// </summary>
        [DataMember]
        public ProcessTrackingState[] States { get; set; }

        /// <summary>
        /// To search only for root processes (without any parent processs).
        /// </summary>
        [DataMember]
        public bool OnlyRootProcess { get; set; }

        /// <summary>
        /// To search only for the lastest version of an workflow.  If the engine of the processs is not workflow 
        /// engine isn't set this value will be ignored.
        /// </summary>
        [DataMember]
        public bool OnlyLatest { get; set; }

        /// <summary>
        /// The id of an integration context if any
        /// </summary>
        [DataMember]
        public int IntergrationContext { get; set; }

        /// <summary>
        /// To search only childprocesses of an parentprocess.  
        /// </summary>
        [DataMember]
        public Guid ParentProcessId { get; set; }

        /// <summary>
        /// An array of workflow instance ids for filtering
        /// </summary>
        [DataMember]
        public Guid[] WorkflowInstanceIds { get; set; }

        #endregion
    }

    #endregion
}
