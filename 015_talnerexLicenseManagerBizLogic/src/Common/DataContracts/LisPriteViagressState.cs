namespace Valnonex.DataProcessing.Contracts
{
	public enum LisPriteViagressState
	{
		Running = 0,
		Completed = 1,
		ErrorOccured = 2
	}
}
