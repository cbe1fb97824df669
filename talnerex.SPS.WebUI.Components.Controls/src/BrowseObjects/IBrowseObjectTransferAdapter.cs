using System.Collections.Generic;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
    /// <summary>
    /// Custom transfer of the browse dialog (named by the TransferAdapter parameter): turns the
    /// selected objects into the script value handed back to the opener.
    /// </summary>
    public interface IBrowseObjectTransferAdapter
    {
        string CreateTransferObject(IEnumerable<SelectedObjectInfo> selectedObjects);
    }
}
