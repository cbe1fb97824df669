/*
 * Holds the configuration and log settings plus a sequence of attachments, and can be copied
 * through ICloneable.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	using System;
	using System.Collections.Generic;

	#endregion

	public class ClientReportSettings : ICloneable
	{
		#region Public Properties

		public KnownConfiguration ConfigurationSettings { get; set; }

		public KnownLog LogSettings { get; set; }
		public IEnumerable<AttachmentInfo> Attachments { get; set; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone and the original share the same
		/// Attachments sequence instance.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
