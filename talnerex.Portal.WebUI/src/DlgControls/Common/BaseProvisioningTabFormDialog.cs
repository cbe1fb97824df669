/*
 * Connects a provisioning dialog to its validation logic. On every load it creates a new T, gives
 * it the repair and uninstallation modes read from the request along with the dialog's tab
 * control, and registers it under a fixed key so that its PreActions run on add and save.
 */
using System;
using System.Web;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Tabs;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.WebUI.DlgControls.Common
{
    public abstract class BaseProvisioningTabFormDialog<T> : PropertyDialogUserControlEx
        where T : BaseProvisioningCustomData, new()
    {
        #region Constants
        private const string _customDataKey = "ProvisioningControlCustomData";

        private const string _repairModeKey = "RepairModeHidden";
        private const string _uninstallModeKey = "UninstallationModeHidden";
        #endregion Constants

        protected abstract BaseTab TabControl { get; }
        #region
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            T customData = new T();
            customData.SetRepairMode(GetModeValue(Request, _repairModeKey));
            customData.SetUninstallationMode(GetModeValue(Request, _uninstallModeKey));
            customData.SetTabControl(TabControl);
            RegisterCustomData(_customDataKey, customData);
        }

        /// <summary>
        /// A posted form value wins over the query string. A missing, empty or non-numeric value
        /// yields 0, so "2" gives 2 while "on" gives 0 and leaves the mode off.
        /// </summary>
        private static int GetModeValue(HttpRequest request, string modeName)
        {
            string modeString = request.Form[modeName];
            if (String.IsNullOrEmpty(modeString))
            {
                modeString = request.QueryString[modeName];
            }

            int mode;
            if (String.IsNullOrEmpty(modeString) || !Int32.TryParse(modeString, out mode))
            {
                mode = 0;
            }

            return mode;
        }

        protected override SPSObject OnDataObjectChanged(SPSObject spsObject)
        {
            string objectValue = GetCustomData(_customDataKey).ToString();

            return base.OnDataObjectChanged(spsObject);
        }
        #endregion
    }
}
