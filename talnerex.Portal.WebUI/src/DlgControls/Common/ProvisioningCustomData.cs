using System;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.WebUI.DlgControls.Common
{
    /// <summary>
    /// Custom data of the provisioning dialog: the service form the service had when the dialog
    /// was first loaded.
    /// </summary>
    public class ProvisioningCustomData : ICustomData
    {
        public Guid ServiceFormID { get; set; }

        #region ICustomData Members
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
        #endregion
    }
}
