/*
 * Names one log set and lists its files; Files starts null.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	#endregion

	public class LogInfo
	{
		public string Name { get; set; }

		public FileInfo[] Files { get; set; }
	}
}
