/*
 * Names one configuration set and lists its files; Files starts null.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	#endregion

	public class ConfigurationInfo
	{
		public string Name { get; set; }

		public FileInfo[] Files { get; set; }
	}
}
