// Stand-in for the workflow host's services (bookmarks, process manager, process tracking, instance
// control): the host that runs workflow instances is not on these machines (Mono has no
// System.Activities at run time). It keeps bookmarks and process progress and state in memory for
// the running process; resuming an instance is recorded on its bookmark, no workflow runs on.
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Contracts.Common;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>
    /// Serves five workflow host contracts from one pair of static dictionaries, so every instance,
    /// whichever contract it was resolved as, sees the same bookmarks and processes. Every read and
    /// write of that data happens under Sync. A bookmark moves from Active to Closing on close or
    /// resume, and from Closing to Closed on FinaliseBookmarkResuming; Canceled and Terminated end
    /// it from Active. Members not served here throw NotSupportedException.
    /// </summary>
    public class WorkflowHostStandIn : IWorkflowBookmark, IWorkflowProcessManager, IProcessTrackingService, IWorkflowInstanceService, IProcessTrackingManager
    {
        /// <summary>
        /// One store entry per bookmark id. InstanceId stays Guid.Empty until
        /// WorkflowProcessResumeBookmark names an instance; after that, CloseBookmark prefers it
        /// over Info.WorkflowProcessInstanceId.
        /// </summary>
        private sealed class BookmarkEntry
        {
            public CreateWorkflowBookmarkInfo Info;
            public WorkflowBookmarkState State;
            public Guid InstanceId;
        }

        // One store for the process, whichever contract the caller resolved.
        private static readonly Dictionary<Guid, BookmarkEntry> Bookmarks = new Dictionary<Guid, BookmarkEntry>();
        /// <summary>
        /// Tracked processes, keyed by process id. ProcessStepStart and the instance control
        /// methods add entries, and nothing here removes them.
        /// </summary>
        private static readonly Dictionary<Guid, ProcessTrackingInfo> Processes = new Dictionary<Guid, ProcessTrackingInfo>();
        /// <summary>
        /// Guards both dictionaries and the states of their entries. C# lock is reentrant on the
        /// same thread, which EndProcesses relies on when it calls TerminateInstanceOpenBookmarks
        /// inside its own lock.
        /// </summary>
        private static readonly object Sync = new object();

        #region Bookmarks

        public Guid CreateBookmark(CreateWorkflowBookmarkInfo task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            lock (Sync)
            {
                // Only a non-empty Key must be unique. It is checked against every stored
                // bookmark, including closed and canceled ones, so a key stays taken while the
                // process lives; empty keys may repeat.
                if (task.Key != Guid.Empty && Bookmarks.Values.Any(b => b.Info.Key == task.Key))
                    throw new InvalidOperationException($"A bookmark with the key {task.Key} already exists.");
                // The id is always newly generated and never taken from the info, and the info
                // object is stored as given.
                var bookmarkId = Guid.NewGuid();
                Bookmarks.Add(bookmarkId, new BookmarkEntry { Info = task, State = WorkflowBookmarkState.Active });
                return bookmarkId;
            }
        }

        public void CloseBookmark(Guid bookmarkId, string inputData)
        {
            // The cast to object selects the other overload; without it this call would bind to
            // itself and recurse.
            CloseBookmark(bookmarkId, (object)inputData);
        }

        /// <summary>
        /// Hands the input on to the instance waiting on the bookmark (its bookmark name is the
        /// bookmark id); the bookmark stays Closing until the instance finalises the resuming.
        /// </summary>
        public void CloseBookmark(Guid bookmarkId, object inputData = null)
        {
            Guid instanceId;
            lock (Sync)
            {
                // Throws for a bookmark that is not Active, so a second close of the same id
                // fails; an unknown id is added first and then closed.
                var bookmark = GetActive(bookmarkId);
                bookmark.State = WorkflowBookmarkState.Closing;
                // An instance named by an earlier resume takes precedence over the one the
                // bookmark was created for.
                instanceId = bookmark.InstanceId != Guid.Empty ? bookmark.InstanceId : bookmark.Info.WorkflowProcessInstanceId;
            }
            WorkflowProcessResumeBookmark(instanceId, bookmarkId.ToString(), inputData);
        }

        public void CancelBookmark(Guid bookmarkId)
        {
            // Only an Active bookmark can be canceled; one that is Closing or already ended
            // throws.
            lock (Sync)
                GetActive(bookmarkId).State = WorkflowBookmarkState.Canceled;
        }

        public void FinaliseBookmarkResuming(Guid bookmarkId)
        {
            lock (Sync)
            {
                // Unknown ids, and bookmarks in any state other than Closing, are left alone
                // without an error.
                if (Bookmarks.TryGetValue(bookmarkId, out var bookmark) && bookmark.State == WorkflowBookmarkState.Closing)
                    bookmark.State = WorkflowBookmarkState.Closed;
            }
        }

        public void TerminateInstanceOpenBookmarks(Guid instanceId)
        {
            lock (Sync)
            {
                // Matches bookmarks by the resumed instance id or by the one given at creation.
                // Closing bookmarks are not touched, so they can still be finalised to Closed.
                foreach (var bookmark in Bookmarks.Values.Where(b => b.State == WorkflowBookmarkState.Active
                    && (b.InstanceId == instanceId || b.Info.WorkflowProcessInstanceId == instanceId)))
                    bookmark.State = WorkflowBookmarkState.Terminated;
            }
        }

        public void CloseObjectRelatedBookmarks(Guid objectId, string inputData = null)
        {
            Guid[] bookmarkIds;
            // Ids are collected under the lock and closed after it is released. A bookmark that
            // leaves Active in between makes CloseBookmark throw, and the bookmarks after it in
            // the list stay open.
            lock (Sync)
                bookmarkIds = Bookmarks.Where(b => b.Value.State == WorkflowBookmarkState.Active && b.Value.Info.ExternalObjectId == objectId).Select(b => b.Key).ToArray();
            foreach (var bookmarkId in bookmarkIds)
                CloseBookmark(bookmarkId, inputData);
        }

        public Guid[] GetObjectsActiveBookmark(Guid[] objectIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads and may add to Bookmarks, so callers must hold Sync; an added entry carries a
        /// freshly constructed CreateWorkflowBookmarkInfo.
        /// </summary>
        private static BookmarkEntry GetActive(Guid bookmarkId)
        {
            // The store lives only as long as this process: a bookmark the callers hold from
            // before is taken as active.
            if (!Bookmarks.TryGetValue(bookmarkId, out var bookmark))
                Bookmarks.Add(bookmarkId, bookmark = new BookmarkEntry { Info = new CreateWorkflowBookmarkInfo(), State = WorkflowBookmarkState.Active });
            if (bookmark.State != WorkflowBookmarkState.Active)
                throw new InvalidOperationException($"Bookmark {bookmarkId} is not active ({bookmark.State}).");
            return bookmark;
        }

        #endregion

        #region Process manager

        /// <summary>
        /// No instance runs here, so the value goes nowhere; a name that is the id of a bookmark
        /// of this store marks that bookmark Closing.
        /// </summary>
        public void WorkflowProcessResumeBookmark(Guid instanceId, string bookmarkName, object bookmarkValue)
        {
            // An empty name throws ArgumentNullException, just as a null one does.
            if (string.IsNullOrEmpty(bookmarkName))
                throw new ArgumentNullException(nameof(bookmarkName));
            lock (Sync)
            {
                // A name that does not parse as a Guid, or a Guid not in the store, changes
                // nothing and raises no error.
                if (Guid.TryParse(bookmarkName, out var bookmarkId) && Bookmarks.TryGetValue(bookmarkId, out var bookmark))
                {
                    // Closing is accepted because CloseBookmark marks the bookmark Closing before
                    // it calls here; a canceled, terminated or closed bookmark throws.
                    if (bookmark.State != WorkflowBookmarkState.Active && bookmark.State != WorkflowBookmarkState.Closing)
                        throw new InvalidOperationException($"Bookmark {bookmarkId} is not active ({bookmark.State}).");
                    bookmark.State = WorkflowBookmarkState.Closing;
                    // Records the instance so that later closes and TerminateInstanceOpenBookmarks
                    // find the bookmark by it.
                    bookmark.InstanceId = instanceId;
                }
            }
        }

        public void ProcessStart(CommonProcessRecord record, WorkflowProcessTrackingState state = WorkflowProcessTrackingState.Active) => throw new NotSupportedException();

        public void AddRelatedObjects(Guid processId, IObjectReference[] objects) => throw new NotSupportedException();

        public void UpdateProcessState(UpdateProcessStateInfo processState) => throw new NotSupportedException();

        public void SetWorkflowInstance(UpdateWorkflowProcessInstance updateInstance) => throw new NotSupportedException();

        public void NotifyProcessPersisted(Guid processId) => throw new NotSupportedException();

        public Guid GetProcessIdByInstanceId(Guid instanceId) => throw new NotSupportedException();

        public (Guid processId, bool deleted) GetProcessInfoByInstanceId(Guid instanceId) => throw new NotSupportedException();

        public Guid GetWorkflowVersionIdByProcessId(Guid processId) => throw new NotSupportedException();

        #endregion

        #region Process tracking

        /// <summary>
        /// Ends the running step of the process and starts the new one.
        /// </summary>
        public void ProcessStepStart(ProcessStepStartRecord record)
        {
            if (record == null)
                throw new ArgumentNullException(nameof(record));
            // An unset EventTime (DateTime.MinValue) is replaced by the current UTC time. That one
            // value then serves as the end of the old steps and the start of the new one.
            var time = record.EventTime == default(DateTime) ? DateTime.UtcNow : record.EventTime;
            lock (Sync)
            {
                // The first step of an unknown process creates its entry, Active and started at
                // that time.
                if (!Processes.TryGetValue(record.ProcessId, out var process))
                {
                    process = new ProcessTrackingInfo { ProcessId = record.ProcessId, State = ProcessTrackingState.Active, Start = time, ProgressSteps = new ProcessStepRecord[0] };
                    Processes.Add(record.ProcessId, process);
                }
                // Example: with step A Active, starting B sets A to Completed with End set to the
                // event time and appends B as Active. After the call, exactly one step, the new
                // one, is Active.
                foreach (var running in process.ProgressSteps.Where(s => s.State == ProcessTrackingState.Active))
                {
                    running.State = ProcessTrackingState.Completed;
                    running.End = time;
                }
                // A new array replaces the old one and keeps the steps in the order they started.
                // A caller holding the old array does not see the new step, though it shares the
                // step records, whose states do change.
                process.ProgressSteps = process.ProgressSteps.Concat(new[]
                {
                    new ProcessStepRecord { ProcessId = record.ProcessId, EventTime = time, Name = record.Name, Summary = record.Summary, VisualStep = record.VisualStep, State = ProcessTrackingState.Active, Start = time }
                }).ToArray();
                process.LastUpdate = time;
            }
        }

        /// <summary>
        /// A process this host has not tracked has no state and no steps.
        /// </summary>
        public ProcessTrackingInfo GetProcessInfo(Guid processId)
        {
            lock (Sync)
            {
                // A tracked process is returned as the stored object, so later steps and state
                // changes show through it; an untracked one gets a new object that is not stored.
                return Processes.TryGetValue(processId, out var process)
                    ? process
                    : new ProcessTrackingInfo { ProcessId = processId, State = ProcessTrackingState.NotSet, ProgressSteps = new ProcessStepRecord[0] };
            }
        }

        /// <summary>
        /// Related objects are given at process start, which only the host's own runtime records.
        /// </summary>
        public ProcessRelatedObject[] GetProcessRelatedObjects(Guid processId)
        {
            return new ProcessRelatedObject[0];
        }

        /// <summary>
        /// Newest first; a related-object filter finds none (see GetProcessRelatedObjects).
        /// </summary>
        public ProcessBasicInfo[] FindProcesses(ProcessTrackingSearchCreteria criteria)
        {
            if (criteria == null)
                throw new ArgumentNullException(nameof(criteria));
            lock (Sync)
            {
                // A non-empty RelatedObjectId excludes every process. A null or empty States or
                // WorkflowInstanceIds array matches all processes, and Guid.Empty as
                // ParentProcessId applies no filter.
                var found = Processes.Values.Where(p => criteria.RelatedObjectId == Guid.Empty
                        && (criteria.States == null || criteria.States.Length == 0 || criteria.States.Contains(p.State))
                        && (!criteria.OnlyRootProcess || p.ParentProcessId == Guid.Empty)
                        && (criteria.ParentProcessId == Guid.Empty || p.ParentProcessId == criteria.ParentProcessId)
                        && (criteria.WorkflowInstanceIds == null || criteria.WorkflowInstanceIds.Length == 0 || criteria.WorkflowInstanceIds.Contains(p.WorkflowInstanceId)))
                    .OrderByDescending(p => p.Start);
                // OnlyLatest keeps only the process with the latest Start; the results are the
                // stored objects, typed as ProcessBasicInfo.
                return (criteria.OnlyLatest ? found.Take(1) : found).ToArray<ProcessBasicInfo>();
            }
        }

        public void WorkflowProcessStart(ProcessStartRecord record) => throw new NotSupportedException();

        public void ProcessStart(ProcessStartRecord record, ProcessTrackingState state = ProcessTrackingState.Active) => throw new NotSupportedException();

        public void UpdateProcessWorker(Guid processId, string workerName) => throw new NotSupportedException();

        public Guid WorkflowProcessEnd(Guid workflowInstanceId, ProcessEndRecord record) => throw new NotSupportedException();

        public void ProcessEnd(ProcessEndRecord record) => throw new NotSupportedException();

        public void ProcessSuspend(ProcessSuspendRecord record) => throw new NotSupportedException();

        public void ProcessResume(ProcessResumeRecord record) => throw new NotSupportedException();

        public void UpdateProcessState(Guid processId, ProcessTrackingState targetState, string details, DateTime eventTime, bool processEnd,
            ProcessTrackingState initialState = ProcessTrackingState.NotSet,
            WorkflowProcessTrackingStateReason reason = WorkflowProcessTrackingStateReason.ApplicationStateChange) => throw new NotSupportedException();

        public ProcessHierarchyInfo GetProcessHierarchy(Guid processId) => throw new NotSupportedException();

        public WfProcessStateInfo[] GetProcessesStateInfo(Guid[] wfProcessIds) => throw new NotSupportedException();

        #endregion

        #region Instance control

        /// <summary>
        /// Ends the processes as canceled; their open bookmarks are terminated.
        /// </summary>
        public void Cancel(Guid[] selectedObjects) => EndProcesses(selectedObjects, ProcessTrackingState.Canceled);

        /// <summary>
        /// Same as Cancel, but with Terminated as the end state of the process and of its running
        /// steps.
        /// </summary>
        public void Terminate(Guid[] selectedObjects) => EndProcesses(selectedObjects, ProcessTrackingState.Terminated);

        /// <summary>
        /// Suspends the active processes; others are left as they are.
        /// </summary>
        public void Suspend(Guid[] selectedObjects) => SetProcessState(selectedObjects, ProcessTrackingState.Active, ProcessTrackingState.Suspended);

        /// <summary>
        /// Resumes the suspended processes; others are left as they are.
        /// </summary>
        public void Resume(Guid[] selectedObjects) => SetProcessState(selectedObjects, ProcessTrackingState.Suspended, ProcessTrackingState.Active);

        public ProgressStep[] GetSteps(Guid processId) => throw new NotSupportedException();

        public ProcessRelatedObject[] GetRelationObjects(Guid processId) => throw new NotSupportedException();

        public Guid[] GetInstances(Guid[] workflowIds) => throw new NotSupportedException();

        /// <summary>
        /// A process that has ended stays as it is; one this store has not tracked (it lives only as
        /// long as this process) is taken as active.
        /// </summary>
        private void EndProcesses(Guid[] processIds, ProcessTrackingState state)
        {
            if (processIds == null)
                throw new ArgumentNullException(nameof(processIds));
            var time = DateTime.UtcNow;
            lock (Sync)
            {
                // Duplicate ids are ended once, and any state other than Active or Suspended is
                // skipped. An unknown id is added as Active and then ended; for example, Terminate
                // on an untracked id leaves an entry in the Terminated state with Start and End
                // both set to now.
                foreach (var process in processIds.Distinct().Select(id => GetTracked(id, time))
                    .Where(p => p.State == ProcessTrackingState.Active || p.State == ProcessTrackingState.Suspended))
                {
                    // Running steps take the end state itself, Canceled or Terminated, not
                    // Completed as they would in ProcessStepStart.
                    foreach (var running in process.ProgressSteps.Where(s => s.State == ProcessTrackingState.Active))
                    {
                        running.State = state;
                        running.End = time;
                    }
                    process.State = state;
                    process.End = time;
                    process.LastUpdate = time;
                    // Only Active bookmarks matching this id are terminated; bookmarks still
                    // Closing are left as they are.
                    TerminateInstanceOpenBookmarks(process.ProcessId);
                }
            }
        }

        private static void SetProcessState(Guid[] processIds, ProcessTrackingState from, ProcessTrackingState to)
        {
            if (processIds == null)
                throw new ArgumentNullException(nameof(processIds));
            var time = DateTime.UtcNow;
            lock (Sync)
            {
                // No Distinct is needed, because once a process reaches the target state it no
                // longer matches the from state. An unknown id is added as Active, so Suspend
                // suspends it and Resume only leaves it stored. Step states and End are not
                // changed.
                foreach (var process in processIds.Select(id => GetTracked(id, time)).Where(p => p.State == from))
                {
                    process.State = to;
                    process.LastUpdate = time;
                }
            }
        }

        private static ProcessTrackingInfo GetTracked(Guid processId, DateTime time)
        {
            // Callers must hold Sync; the entry is added even when the caller then skips it
            // because of its state.
            if (!Processes.TryGetValue(processId, out var process))
                Processes.Add(processId, process = new ProcessTrackingInfo { ProcessId = processId, State = ProcessTrackingState.Active, Start = time, ProgressSteps = new ProcessStepRecord[0] });
            return process;
        }

        #endregion
    }
}
