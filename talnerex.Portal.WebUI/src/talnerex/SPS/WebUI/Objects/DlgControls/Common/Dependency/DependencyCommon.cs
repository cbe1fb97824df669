using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Objects.DlgControls.Common.Dependency
{
    /// <summary>
    /// Common base of the "Dependencies" dialog tabs; the type-specific tabs derive from it and
    /// keep their custom data through the property dialog.
    /// </summary>
    public class DependencyCommon : PropertyDialogUserControlEx
    {
    }
}
