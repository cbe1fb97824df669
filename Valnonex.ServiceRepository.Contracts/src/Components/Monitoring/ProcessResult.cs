/*
 * Process outcome codes; Successful, Unsuccessful, Aborted and Rejected are aliases sharing values
 * 0 to 3.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	public enum ProcessResult
	{
		Success = 0,
		Error = 1,
		Terminate = 2,
		Cancel = 3,
		Successful = Success,
		Unsuccessful = Error,
		Aborted = Terminate,
		Rejected = Cancel,
		NotStarted = 4,
		Rework = 5,
		Undefined = 6
	}
}
