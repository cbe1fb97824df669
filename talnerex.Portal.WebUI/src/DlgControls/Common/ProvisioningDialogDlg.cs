namespace talnerex.Portal.WebUI.DlgControls.Common
{
	/// <summary>
	/// Modes in which a service's provisioning dialog opens its provisioning form, by the service's
	/// ManagedBy value: New for a service managed in the catalog (0), Existing for a service item
	/// whose repair and uninstallation modes stay editable (10); any other value opens it read-only.
	/// </summary>
	public static class ProvisioningDialogDlg
	{
		public enum ProvisioningMode
		{
			New = 0,
			Existing = 10
		}
	}
}
