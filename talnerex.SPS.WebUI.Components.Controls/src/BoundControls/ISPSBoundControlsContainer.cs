using System;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// A container (dialog, user control) that holds the data object its bound controls show and write.
    /// </summary>
    public interface ISPSBoundControlsContainer
    {
        event DataObjectChangedEventHandler DataObjectChanged;

        string Key { get; }

        SPSObject SpsObject { get; }

        SPSObject AttachedObject { get; }

        Guid ObjectID { get; }

        Guid ObjectTypeID { get; }

        int FragmentIndex { get; }

        bool ReadOnly { get; set; }

        bool CheckSecurity(ISPSAttributeControl control);

        void LoadSpsObject();

        void WriteSpsObject();
    }
}
