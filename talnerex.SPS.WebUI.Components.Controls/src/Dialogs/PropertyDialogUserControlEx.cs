/*
 * Property dialog user control that stores and fetches its ICustomData in the nearest ancestor
 * ICustomDataContainer, through SPSCustomDataContainerHelper. Data is kept either under the
 * control's ClientID or under an explicit key.
 */
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class PropertyDialogUserControlEx : PropertyDialogUserControl
    {
        #region Control CustomData
        protected virtual ICustomData GetCustomData(string key)
        {
            return SPSCustomDataContainerHelper.GetCustomData(this, key);
        }

        protected virtual ICustomData RegisterCustomData(string key, ICustomData cstmData)
        {
            return SPSCustomDataContainerHelper.SetCustomData(this, key, cstmData);
        }

        protected virtual ICustomData GetCustomData()
        {
            return SPSCustomDataContainerHelper.GetCustomData(this);
        }

        protected virtual ICustomData RegisterCustomData(ICustomData cstmData)
        {
            return SPSCustomDataContainerHelper.SetCustomData(this, cstmData);
        }
        #endregion

        /// <summary>
        /// Returns true when nothing is stored yet, meaning registration is still needed. It also
        /// returns true when no ancestor container exists.
        /// </summary>
        protected bool IsRegisterCustomData()
        {
            return GetCustomData() == null;
        }

        protected bool IsRegisterCustomData(string key)
        {
            return GetCustomData(key) == null;
        }
    }
}
