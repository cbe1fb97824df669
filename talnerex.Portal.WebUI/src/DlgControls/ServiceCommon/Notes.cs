using talnerex.SPS.WebUI.Components;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	/// <summary>
	/// Summary description for Notes.
	/// </summary>
	public class Notes : ServiceBaseUserControl
	{
	}
}
