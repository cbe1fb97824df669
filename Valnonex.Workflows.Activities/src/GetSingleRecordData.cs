/*
 * Reads records through the inherited ReadData and fails the workflow when none are found, unless
 * IgnoreMissingRecord is set.
 */
using System.ComponentModel;
using System.Activities;

namespace Valnonex.Workflows.Activities
{
    public class GetSingleRecordData : GetRecordData
    {
        public GetSingleRecordData() : base()
        {
            this.DisplayName = "Get Single Record Data";
        }

        [Category("Properties")]
        [DisplayName("Proceed on empty result")]
        public bool IgnoreMissingRecord { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ServiceRepository.Contracts.WorkflowArgument[][] searchResult = ReadData(context);

            // An empty result with IgnoreMissingRecord true simply completes; more than one record
            // is not rejected here.
            if (searchResult.Length == 0 && !this.IgnoreMissingRecord)
            {
                throw new Common.WorkflowActivityRuntimeException("No Data Record found");
            }
        }

    }
}
