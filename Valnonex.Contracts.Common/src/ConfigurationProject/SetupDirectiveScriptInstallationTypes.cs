namespace Valnonex.Contracts.Common.ConfigurationProject
{
    /// <summary>
    /// Point at which a script runs relative to install or uninstall; values start at 1.
    /// </summary>
    public enum SetupDirectiveScriptInstallationTypes
    {
        /// <summary>
        /// Script executed before installation.
        /// </summary>
        PreInstallation = 1,

        /// <summary>
        /// Script executed after installation.
        /// </summary>
        PostInstallation = 2,

        /// <summary>
        /// Script executed before uninstallation.
        /// </summary>
        PreUninstallation = 3,

        /// <summary>
        /// Script executed after uninstallation.
        /// </summary>
        PostUninstallation = 4,
    }
}
