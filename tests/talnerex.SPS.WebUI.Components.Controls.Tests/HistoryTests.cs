/*
 * Registers a history engine whose worker returns two affected objects for one transaction and
 * filter, then checks that TransactionDetailsAjax renders that transaction by asking for the logs
 * of each affected object. The static constructor registers the controller with EngineProxy once,
 * before any test in the class runs.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using talnerex.SPS.Engines.Workers.History.Report;
using talnerex.SPS.WebUI.Components.Controls.History;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class HistoryTests
    {
        private static readonly Guid Transaction = Guid.NewGuid(), Filter = Guid.NewGuid();

        // a history engine with two objects changed by Transaction, neither with a logged attribute
        private class History : EngineWorker, IHistory
        {
            /// <summary>
            /// Every affected object ID whose logs were asked for, so the test can check that both
            /// objects were queried.
            /// </summary>
            public static readonly List<long> Queried = new List<long>();

            /// <summary>
            /// Only the Transaction and Filter pair gets objects 7 and 8; any other pair gets none,
            /// and affected is 2 either way.
            /// </summary>
            public AffectedObject[] QueryTransactionAffectedObjects(Guid transactionID, Guid objectID, int maxCount, out int affected)
            {
                affected = 2;
                return transactionID == Transaction && objectID == Filter ? new[] { new AffectedObject { ID = 7 }, new AffectedObject { ID = 8 } } : new AffectedObject[0];
            }

            public Log[] QueryTransactionLogs(long affectedObjectID)
            {
                lock (Queried) Queried.Add(affectedObjectID);
                return new Log[0];
            }
        }

        private class HistoryEngine : EngineController
        {
            protected override Type WorkerType => typeof(History);
        }

        static HistoryTests()
        {
            EngineProxy.Register(new HistoryEngine());
        }

        [Fact]
        public void TransactionDetails_RendersTheLogsOfEachAffectedObjectOfTheTransaction()
        {
            // The engine counts as available once its controller is registered.
            Assert.True(new HistoryAsyncHandler().IsEngineAvailable());

            string grid = TransactionDetailsAjax.RenderTransaction(Transaction.ToString(), Filter.ToString()).GridContent;

            Assert.Contains(7L, History.Queried);
            Assert.Contains(8L, History.Queried);
            Assert.StartsWith("<table", grid);
            // Splitting on the start of a colspan 4 row gives one more piece than there are such
            // rows, so 2 means two rows, one per affected object.
            Assert.Equal(2, grid.Split(new[] { "<tr><td colspan=\"4\">" }, StringSplitOptions.None).Length - 1);
            // A transaction ID that is not a GUID is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => TransactionDetailsAjax.RenderTransaction("no id", Filter.ToString()));
        }
    }
}
