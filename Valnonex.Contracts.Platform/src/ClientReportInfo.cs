/*
 * Carries two independent flags, AttachLogs and AttachConfiguration, with no logic; both default
 * to false.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	using System;

	#endregion

	[Serializable]
	public class ClientReportInfo
	{
		public bool AttachLogs { get; set; }

		public bool AttachConfiguration { get; set; }
	}
}
