/*
 * Enumerates four ways a browse selection can be transferred.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
    public enum BrowseObjSelectTransferMode
    {
        ClientArray,
        ClientReturnValue,
        ServerTicket,
        Custom
    }
}
