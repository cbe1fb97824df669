namespace talnerex.Empirum.Api.ServiceTestStubs
{
	partial class CoreService
	{
		/// <summary>
		/// Start values of the task counters in trackingIds: a new task reports Unknown first.
		/// </summary>
		internal static class ErrorCode
		{
			public const int NoError = 0;
		}
	}
}
