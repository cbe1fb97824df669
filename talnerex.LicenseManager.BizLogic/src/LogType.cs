namespace talnerex.LicenseManager.BizLogic
{
	/// <summary>
	///   DO NOT CHANGE VALUES !!!!!
	/// </summary>
	public enum LogType
	{
		/// <summary>Debug information.</summary>
		DEBUG = 0,

		/// <summary>Process information.</summary>
		INFO = 1,

		/// <summary>Process error information.</summary>
		ERROR = 2,

		/// <summary>Warning.</summary>
		WARNING = 3
	}
}
