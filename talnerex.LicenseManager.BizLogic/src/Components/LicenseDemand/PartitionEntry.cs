/*
 * Holds one partition record as eight text properties, with no conversion or validation of their
 * values.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	class PartitionEntry
	{
		public string PartId { get; set; }
		public string Total { get; set; }
		public string Number { get; set; }
		public string Type { get; set; }
		public string User { get; set; }
		public string Name { get; set; }
		public string LastUsage { get; set; }
		public string InstallData { get; set; }
	}
}
