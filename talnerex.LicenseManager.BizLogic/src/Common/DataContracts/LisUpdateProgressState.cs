namespace Valnonex.DataProcessing.Contracts
{
	public enum LisUpdateProgressState
	{
		Running = 0,
		Completed = 1,
		ErrorOccured = 2
	}
}

namespace Valnonex.DataProcessing.Contracts
{
	/// <summary>
	/// Progress of the catalog update as it is sent to the notification of the users.
	/// </summary>
	public class LisUpdateProgressChangedInfo
	{
		public LisUpdateProgressState State { get; set; }

		public string Details { get; set; }

		public int ProgressPercentage { get; set; }
	}
}
