namespace talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates
{
    /// <summary>
    /// A wizard page that carries the wizard's user data (custom data contract, selected objects, session).
    /// </summary>
    public interface IWizardDataContainer<WizardData> where WizardData : new()
    {
        UserDataInfo<WizardData> UserData { get; set; }
    }
}
