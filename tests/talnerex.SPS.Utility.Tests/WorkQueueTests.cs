/*
 * Tests the persisted work queue and the engine controller with in-memory helpers. NamedItem adds
 * its tag to the static Ran list when it runs. MemoryPersistance keeps serialized items and each
 * item's state history, and ManualPool holds dispatched callbacks until a test calls RunAll, so
 * dispatching and running can be checked apart. NewQueue clears Ran and wires a fresh queue to new
 * helpers; a queue only dispatches after WorkExecutionProvider.RegisterQueue. EngineLifecycleTests
 * checks controller initialization and run overlap, and ProcessProgressTests checks how tracked
 * steps become progress chain items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using Valnonex.ServiceRepository.BizLogic.Components;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.WorkProcess.Core.Execution;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
    public class WorkQueueTests
    {
        /// <summary>
        /// Static and shared by every NamedItem; NewQueue clears it, so a test sees only its own
        /// runs.
        /// </summary>
        internal static readonly List<string> Ran = new List<string>();

        /// <summary>
        /// Serializable because MemoryPersistance stores items with Serialize and LoadPending
        /// rebuilds them with Deserialize; the tag and fail flag must survive that round trip.
        /// </summary>
        [Serializable]
        private class NamedItem : ObjectWorkItem
        {
            private readonly string _tag;
            private readonly bool _fail;

            public NamedItem(string tag, WorkItemPriority priority = WorkItemPriority.Normal, bool fail = false)
            {
                _tag = tag;
                _fail = fail;
                Priority = priority;
            }

            /// <summary>
            /// The tag is recorded before the optional throw, so a failing item still appears in
            /// Ran; the exception message is the tag.
            /// </summary>
            protected override void PerformWork()
            {
                lock (Ran) Ran.Add(_tag);
                if (_fail)
                    throw new InvalidOperationException(_tag);
            }
        }

        /// <summary>Keeps the stored items in memory, serialized as the database manager does.</summary>
        private class MemoryPersistance : ObjectPersistanceManager
        {
            /// <summary>
            /// Data holds each saved item's bytes by item ID; States holds, by item ID, every state
            /// the item was set to in order, starting with the Waiting that Save writes.
            /// </summary>
            public readonly Dictionary<Guid, byte[]> Data = new Dictionary<Guid, byte[]>();
            public readonly Dictionary<Guid, List<WorkItemState>> States = new Dictionary<Guid, List<WorkItemState>>();

            public MemoryPersistance() : base(Guid.NewGuid())
            {
            }

            /// <summary>
            /// Saving an item again replaces both its bytes and its state history with a new list
            /// starting at Waiting.
            /// </summary>
            public override void Save(IWorkItem workItem)
            {
                Data[workItem.Id] = Serialize(workItem);
                States[workItem.Id] = new List<WorkItemState> { WorkItemState.Waiting };
            }

            /// <summary>
            /// States are appended, not replaced, so tests can check the whole sequence; an ID that
            /// was never saved makes the dictionary lookup throw KeyNotFoundException.
            /// </summary>
            public override void SetState(Guid workItemId, WorkItemState state)
            {
                States[workItemId].Add(state);
            }

            /// <summary>
            /// Returns fresh deserialized copies of every stored item whose last state is not
            /// Processed; processed items stay in Data and are only filtered by their state.
            /// </summary>
            public override IList<IWorkItem> LoadPending()
            {
                return Data.Where(d => States[d.Key].Last() != WorkItemState.Processed).Select(d => Deserialize(d.Value)).ToList();
            }
        }

        /// <summary>Holds dispatched items until the test runs them.</summary>
        private class ManualPool : ProcessQueue
        {
            public readonly Queue<WaitCallback> Dispatched = new Queue<WaitCallback>();

            /// <summary>
            /// The callback is queued instead of run on a thread, so nothing executes until RunAll.
            /// </summary>
            protected override void Process(WaitCallback workItem)
            {
                Dispatched.Enqueue(workItem);
            }

            /// <summary>
            /// Runs the callbacks on the calling thread in dispatch order; Count is checked again
            /// after each one, so callbacks dispatched while running are run too.
            /// </summary>
            public void RunAll()
            {
                while (Dispatched.Count > 0)
                    Dispatched.Dequeue()(null);
            }
        }

        /// <summary>
        /// limit becomes the queue's ConcurrentLimit; in these tests a limit of 1 lets a single
        /// item be dispatched at a time. Ran is cleared here because it is static.
        /// </summary>
        private static (PersistedWorkQueue queue, MemoryPersistance store, ManualPool pool) NewQueue(int limit = 1)
        {
            lock (Ran) Ran.Clear();
            var store = new MemoryPersistance();
            var pool = new ManualPool();
            var queue = new PersistedWorkQueue(store) { WorkerPool = pool, ConcurrentLimit = limit };
            return (queue, store, pool);
        }

        [Fact]
        public void ItemsAreStoredAndRunOnlyOnceTheQueueIsRegistered()
        {
            var (queue, store, pool) = NewQueue();
            var item = new NamedItem("a");
            queue.Add(item);
            // Before registration Add only stores the item; nothing is dispatched yet.
            Assert.Empty(pool.Dispatched);
            Assert.True(store.Data.ContainsKey(item.Id));

            new WorkExecutionProvider().RegisterQueue(queue);
            pool.RunAll();

            Assert.Equal(new[] { "a" }, Ran);
            // Waiting comes from Save; Running and Processed are then set by the queue around the
            // run.
            Assert.Equal(new[] { WorkItemState.Waiting, WorkItemState.Running, WorkItemState.Processed }, store.States[item.Id].ToArray());
            // Count is zero once the only item has run.
            Assert.Equal(0, queue.Count);
        }

        [Fact]
        public void HigherPriorityRunsFirstAndTheLimitHoldsTheRestBack()
        {
            var (queue, _, pool) = NewQueue(limit: 1);
            new WorkExecutionProvider().RegisterQueue(queue);
            queue.Add(new NamedItem("low1", WorkItemPriority.Low));
            queue.Add(new NamedItem("low2", WorkItemPriority.Low));
            queue.Add(new NamedItem("high", WorkItemPriority.High));
            queue.Add(new NamedItem("normal"));

            // With limit 1, low1 is dispatched as soon as it is added and the other three wait in
            // the queue.
            Assert.Single(pool.Dispatched);
            pool.RunAll();

            // Once low1 finishes, the waiting items are taken highest priority first, High then
            // Normal then Low, giving low1, high, normal, low2.
            Assert.Equal(new[] { "low1", "high", "normal", "low2" }, Ran);
        }

        [Fact]
        public void AFailingItemIsMarkedProcessedAndTheQueueGoesOn()
        {
            var (queue, store, pool) = NewQueue();
            new WorkExecutionProvider().RegisterQueue(queue);
            var failing = new NamedItem("bad", fail: true);
            queue.Add(failing);
            queue.Add(new NamedItem("next"));
            // The exception from bad does not stop the queue: next still runs after it.
            pool.RunAll();

            Assert.Equal(new[] { "bad", "next" }, Ran);
            // The failing item's last state is Processed, so LoadPending will not offer it again.
            Assert.Equal(WorkItemState.Processed, store.States[failing.Id].Last());
        }

        [Fact]
        public void ResumeTakesUpStoredItemsOnceFromAFreshQueue()
        {
            var (oldQueue, store, _) = NewQueue();
            var left = new NamedItem("left over");
            oldQueue.Add(left); // never registered: stays stored, as after a stop

            var pool = new ManualPool();
            // The new queue shares the old store, as a restart would read the same saved items;
            // ConcurrentLimit is left at its default.
            var queue = new PersistedWorkQueue(store) { WorkerPool = pool };
            new WorkExecutionProvider().RegisterQueue(queue);
            // Resume takes up left over from the store; the second Resume finds nothing because
            // the item's last state is now Processed, so it runs only once.
            queue.Resume();
            pool.RunAll();
            queue.Resume();
            pool.RunAll();

            Assert.Equal(new[] { "left over" }, Ran);
            Assert.Equal(WorkItemState.Processed, store.States[left.Id].Last());
        }
    }

    public class EngineLifecycleTests
    {
        /// <summary>
        /// Static counters written by the nested worker and controller and read after every thread
        /// has finished.
        /// </summary>
        internal static int Initializations;
        internal static int Running;
        internal static int MaxRunning;
        internal static readonly List<string> Seen = new List<string>();

        /// <summary>
        /// Running is raised on entry and lowered after a 50 ms sleep, and MaxRunning keeps the
        /// highest count seen, so any two activations overlapping would push MaxRunning above 1.
        /// </summary>
        private class CountingWorker : SingletonWorkerEngine<DTO>
        {
            protected override void ActivateCore(DTO activationParms)
            {
                var now = Interlocked.Increment(ref Running);
                lock (Seen)
                {
                    MaxRunning = Math.Max(MaxRunning, now);
                    // Records the run parameter, or - when there is none, as for the activation
                    // passed null.
                    Seen.Add(activationParms.Parameters.TryGetValue("run", out var run) ? run : "-");
                }
                Thread.Sleep(50);
                Interlocked.Decrement(ref Running);
            }
        }

        /// <summary>
        /// Counts every InitializeEngine call and throws while FailInit is true, so the test can
        /// check that a failed initialization is tried again on the next Activate.
        /// </summary>
        private class FlakyController : EngineController
        {
            public bool FailInit = true;

            protected override Type WorkerType => typeof(CountingWorker);

            protected override void InitializeEngine()
            {
                Initializations++;
                if (FailInit)
                    throw new InvalidOperationException("not ready");
            }
        }

        [Fact]
        public void ControllerInitializesOnceRetriesAFailedInitAndNeverOverlapsRuns()
        {
            var controller = new FlakyController();
            // The first Activate fails inside InitializeEngine and the exception reaches the
            // caller.
            Assert.Throws<InvalidOperationException>(() => controller.Activate(null));
            controller.FailInit = false;

            // Three threads activate at the same time, each passing its index as run; the worker's
            // sleep gives them time to overlap if the controller let them.
            var threads = Enumerable.Range(0, 3).Select(i => new Thread(() =>
                controller.Activate(new DTO { Parameters = { { "run", i.ToString() } } }))).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            controller.Activate(null);

            // 2 is the failed attempt plus one successful initialization shared by all four later
            // activations; MaxRunning of 1 shows the runs never overlapped, and Seen is sorted
            // because thread order varies.
            Assert.Equal(2, Initializations);
            Assert.Equal(1, MaxRunning);
            Assert.Equal(new[] { "-", "0", "1", "2" }, Seen.OrderBy(s => s));
        }
    }

    public class ProcessProgressTests
    {
        [Theory]
        [InlineData(ProcessTrackingState.Completed, "done", false)]
        [InlineData(ProcessTrackingState.Executing, "running", true)]
        [InlineData(ProcessTrackingState.Failed, "waiting", false)]
        public void EachTrackedStepBecomesAChainItemWithItsStatusText(ProcessTrackingState state, string text, bool active)
        {
            var info = new ProcessTrackingInfo
            {
                ProgressSteps = new[] { new ProcessStepRecord { Name = "Approve", Summary = "by manager", State = state } }
            };

            // Single also checks that the one recorded step yields exactly one chain item.
            var item = ProcessProgress.BuildProgressChainForProcess(info, "done", "waiting", "running").Single();

            Assert.Equal("Approve", item.Title);
            Assert.Equal(text, item.Text1);
            Assert.Equal("by manager", item.Text2);
            Assert.Equal(active, item.IsActiveStep);
        }
    }
}
