using System;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Custom data an object dialog keeps for its controls: the currency its amounts are shown in.
    /// Writes nothing with the object.
    /// </summary>
    [Serializable]
    public class ObjectDialogCustomData : ICustomData
    {
        public ObjectDialogCustomData(string currencyCode)
        {
            CurrencyCode = currencyCode;
        }

        public string CurrencyCode { get; set; }

        public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void OnCommit(ControlEventInfo eventInfo)
        {
        }

        public void OnRollback(ControlEventInfo eventInfo)
        {
        }
    }

    /// <summary>
    /// Custom data shared by all controls of an object dialog: the object session the dialog edits.
    /// Writes nothing with the object.
    /// </summary>
    [Serializable]
    public class GlobalObjectDialogCustomData : ICustomData
    {
        public GlobalObjectDialogCustomData(Guid objectSessionID)
        {
            ObjectSessionID = objectSessionID;
        }

        public Guid ObjectSessionID { get; private set; }

        public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void OnCommit(ControlEventInfo eventInfo)
        {
        }

        public void OnRollback(ControlEventInfo eventInfo)
        {
        }
    }
}
