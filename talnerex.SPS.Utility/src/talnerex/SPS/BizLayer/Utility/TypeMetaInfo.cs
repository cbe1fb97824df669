using System;

namespace talnerex.SPS.BizLayer.Utility
{
  /// <summary>
  /// What the UI needs to know about an object type to offer "new" for it: its display name and
  /// the dialog/wizard it is created with (read from the type's schema meta info).
  /// </summary>
  public class TypeMetaInfo
  {
    public Guid TypeID { get; set; }

    public string TypeDisplayName { get; set; }

    /// <summary>Meta info DisableUINew: the type is not offered for creation in the UI.</summary>
    public bool DisableUINew { get; set; }

    /// <summary>Meta info DisplaySPSWizard: new objects are created through a wizard.</summary>
    public bool IsDisplayWizard { get; set; }

    /// <summary>Meta info SPSWizardID; Guid.Empty when none is set.</summary>
    public Guid WizardID { get; set; }

    /// <summary>Meta info EnableExtendedDialog.</summary>
    public bool IsExtendedDialog { get; set; }

    /// <summary>Meta info IsMultipleObjects: the dialog creates several objects at once.</summary>
    public bool IsMultipleObjects { get; set; }

    /// <summary>Meta info IsNoDialog: objects are created without opening a dialog.</summary>
    public bool IsNoDialog { get; set; }
  }
}
