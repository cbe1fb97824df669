namespace talnerex.Portal.Common.Utility
{
	/// <summary>
	/// String helpers of the portal.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Cuts the text to <paramref name="maxLength"/> characters and appends <paramref name="endingSymbol"/>
		/// when something was cut off; a shorter text (or null) comes back as it is.
		/// </summary>
		public static string Truncate(this string value, int maxLength, string endingSymbol)
		{
			if (value == null || maxLength < 0 || value.Length <= maxLength)
				return value;
			return value.Substring(0, maxLength) + endingSymbol;
		}
	}
}
