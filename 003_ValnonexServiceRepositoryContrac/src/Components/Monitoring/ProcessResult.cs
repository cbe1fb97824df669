namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	/// <summary>
	/// Values start at 0, so Success is also the default value.
	/// </summary>
	public enum ProcessResult
	{
		Success = 0,
		Error = 1,
		Terminate = 2,
		Cancel = 3
	}
}
