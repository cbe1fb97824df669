/*
 * Blocks adding or saving a provisioning record while a required attribute is empty. The
 * attributes to check are class and attribute pairs, grouped by installation, repair and
 * uninstallation tab, and a derived class supplies them through ValidationItems. The owning dialog
 * sets the repair and uninstallation modes and the tab control before any save. PreActions always
 * checks the installation group, and checks the other two groups only when their mode is nonzero.
 * The first empty value switches the tab control to the failing tab and throws an exception with a
 * localized message, which stops the operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Tabs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.Portal.WebUI.DlgControls.Common
{
    public abstract class BaseProvisioningCustomData : ICustomData
    {
        /// <summary>
        /// Member order matters because each kind's numeric value is used as the tab index:
        /// Installation is tab 0, Repair is 1 and Uninstallation is 2.
        /// </summary>
        protected enum TabKind
        {
            Installation,
            Repair,
            Uninstallation
        }

        protected class SPSValidationItem
        {
            public SPSValidationItem(string spsClass, string spsAttrubute, string errorMessageId)
            {
                SpsClass = spsClass;
                SpsAttribute = spsAttrubute;
                ErrorMessageId = errorMessageId;
            }
            public string SpsClass { get; }
            public string SpsAttribute { get; }
            public string ErrorMessageId { get; }
        }

        /// <summary>
        /// Returning null turns off all validation. Otherwise every tab that gets validated needs a
        /// key here, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        protected abstract Dictionary<TabKind, IEnumerable<SPSValidationItem>> ValidationItems { get; }

        /// <summary>
        /// Zero means the mode is off and its tab is not validated; any other value turns it on.
        /// </summary>
        private int _repairMode;
        private int _uninstallationMode;
        private BaseTab _tabControl;

        internal void SetRepairMode(int mode)
        {
            _repairMode = mode;
        }
        internal void SetUninstallationMode(int mode)
        {
            _uninstallationMode = mode;
        }

        internal void SetTabControl(BaseTab tabControl)
        {
            _tabControl = tabControl;
        }

        protected virtual void ValidateTab(TabKind tab, SPSObject data)
        {
            Dictionary<TabKind, IEnumerable<SPSValidationItem>> validationItems = ValidationItems;
            if (validationItems == null)
            {
                return;
            }
            // An attribute counts as missing only when its value is DBNull. The query is lazy and
            // runs in the loop below.
            IEnumerable<SPSValidationItem> spsValidationItems = validationItems[tab].Where(item => data[item.SpsClass][item.SpsAttribute] is DBNull);
            foreach (SPSValidationItem itm in spsValidationItems)
            {
                // Only the first missing attribute is reported, because the throw leaves the loop.
                // Switching the tab depends on SetTabControl having been called first.
                SetActiveTab(tab);
                Exception ex = new Exception(talnerex.SPS.WebUI.Resources.GRM.GetString(GetType(), itm.ErrorMessageId));
                throw ex;
            }
        }

        private void SetActiveTab(TabKind tab)
        {
            _tabControl.SelectedTabIndex = (int)tab;
        }

        #region ICustomData Members
        public void OnCommit(ControlEventInfo eventInfo)
        {
        }

        public void OnRollback(ControlEventInfo eventInfo)
        {
        }

        public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
        }

        public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
        {
            switch (eventInfo.FireEvent)
            {
                case ControlEvent.Add:
                case ControlEvent.Save:
                    SPSObject data = eventInfo.SpsObject;
                    ValidateTab(TabKind.Installation, data);
                    if (_repairMode != 0)
                    {
                        ValidateTab(TabKind.Repair, data);
                    }

                    if (_uninstallationMode != 0)
                    {
                        ValidateTab(TabKind.Uninstallation, data);
                    }
                    break;
            }
        }
        #endregion
    }
}
