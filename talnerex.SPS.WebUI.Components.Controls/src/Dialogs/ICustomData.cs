using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Extra data of a dialog that is written with the dialog's object, in the same transaction.
    /// </summary>
    public interface ICustomData
    {
        void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction);

        void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction);

        void OnCommit(ControlEventInfo eventInfo);

        void OnRollback(ControlEventInfo eventInfo);
    }
}
