/*
 * Runs Body once for each row the query returns, setting the output arguments from that row before
 * each run. ReadData applies the first row and RowsCount is set, the other rows wait in the
 * implementation variable _dataRows, and OnCompleted takes the next row and schedules Body again.
 * This repeats until no rows remain or cancellation is requested.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Activities;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    public sealed class GetMultipleRecordData : GetRecordData
    {
        [Browsable(false)]
        public Activity Body { get; set; }

        [Category("Output")]
        [DisplayName("Rows Count")]
        public OutArgument<int> RowsCount { get; set; }

        private readonly Variable<List<WorkflowArgument[]>> _dataRows = new Variable<List<WorkflowArgument[]>>();

        public GetMultipleRecordData()
        {
            DisplayName = "Get Multiple Records Data";
            Body = new System.Activities.Statements.Flowchart();
        }

        protected override void Execute(NativeActivityContext context)
        {
            var dataRows = ReadData(context);
            RowsCount.Set(context, dataRows.Length);

            if (Body == null || dataRows.Length == 0)
            {
                return;
            }


            // With three rows, row 1 is already applied, so _dataRows holds rows 2 and 3. Each
            // completion applies the next row; after row 3 the variable is set to null, and the
            // third completion stops.
            if (dataRows.Length > 1)
            {
                var leftRows = dataRows.ToList();
                leftRows.RemoveAt(0);
                _dataRows.Set(context, leftRows);
            }

            context.ScheduleActivity(Body, OnCompleted);
        }

        private void OnCompleted(NativeActivityContext context, ActivityInstance completedInstance)
        {
            if (context.IsCancellationRequested) return;

            var leftDataRows = _dataRows.Get(context);

            if (leftDataRows != null && leftDataRows.Count > 0)
            {
                SetContextVariables(leftDataRows[0], context);
                leftDataRows.RemoveAt(0);

                if (leftDataRows.Count == 0)
                {
                    _dataRows.Set(context, null);
                }

                context.ScheduleActivity(Body, OnCompleted);
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // _dataRows must be registered as an implementation variable and Body as a child
            // before they can be read or scheduled at run time.
            metadata.AddImplementationVariable(_dataRows);

            metadata.AddChild(Body);

            base.CacheMetadata(metadata);
        }
    }

}
