/*
 * Lists the five wizard buttons and declares handler delegates for button clicks and help clicks.
 */
namespace talnerex.SPS.Utility.Wizards
{
	public enum WizardButtons
	{
		Next,
		Back,
		Finish,
		Cancel,
		Help
	}

	public delegate void ButtonClickedEventHandler(object sender, ButtonClickedEventArgs e);

	public delegate void HelpClickedEventHandler(object sender, HelpClickedEventArgs e);
}
