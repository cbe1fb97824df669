/*
 * An ApplicationException that carries only a message text.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	public class SPSObjectLoadException : System.ApplicationException
	{
		public SPSObjectLoadException(string message) : base(message)
		{

		}
	}
}
