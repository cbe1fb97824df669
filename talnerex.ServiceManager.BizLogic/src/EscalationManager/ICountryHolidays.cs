using System;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
	/// <summary>
	/// Returns whether a specified date is a national holiday of the specified country or not.
	/// </summary>
	public interface ICountryHolidays
	{
		/// <summary>
		/// Country code this holiday set belongs to.
		/// </summary>
		int Country { get; }

		/// <summary>
		/// Only the date part is expected to matter when checking a holiday.
		/// </summary>
		bool IsHoliday(DateTime date);
	}
}
