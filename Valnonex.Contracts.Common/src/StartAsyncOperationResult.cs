/*
 * The result of starting an async operation: its id, its name and a completion flag, plus a
 * constant contract marker string.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public class StartAsyncOperationResult
    {
        public string AsyncOperationContract => "CBD32A6D-CDFC-45C2-8957-0EB09219E5DD";

        public Guid OperationId { get; set; }

        public string OperationName { get; set; }

        public bool Completed { get; set; }
    }
}
