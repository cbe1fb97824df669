namespace talnerex.Portal.WebUI.DlgControls
{
	/// <summary>
	/// Class names the dialog tabs read their object's fragments by.
	/// </summary>
	public static class Consts
	{
		public const string ClassNameSPSCommonClassBase = "SPSCommonClassBase";
	}
}
