/*
 * Rejects adding or saving an easy recovery order form while its EasyRecoveryTemplate attribute
 * still equals the schema's default value, throwing a localized error that asks for a template to
 * be selected. Other events do nothing, and so do the commit, rollback and post hooks.
 */
using System;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.Portal.WebUI.DlgControls.CustomForms.SVCEasyRecoveryOrderFormType
{
    /// <summary>
    /// Handles the events for the EasyRecoveryOrderForm property page
    /// </summary>
    public class EasyRecoveryOrderFormCustomData : ICustomData
    {
        private const string _className = "SVCEasyRecoveryOrderFormClassBase";
        private const string _attrName = "EasyRecoveryTemplate";
        private static readonly Type _thisType = typeof(EasyRecoveryOrderFormCustomData);
        /// <summary>
        /// Shared by all instances and filled from the schema on the first validation. A null
        /// default is read again on every call, because null also marks the cache as empty.
        /// </summary>
        private static object _defaultValue = null;

        private static void ValidateData(SPSObject data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (_defaultValue == null)
            {
                var readerAttribute = SPSDataEngineSchemaReader.ClassGetReaderAttribute(_className, _attrName);
                _defaultValue = readerAttribute.DefaultValue;
            }
            // The static Equals compares through the value's own Equals and treats two nulls as
            // equal.
            if (Equals(_defaultValue, data[_className][_attrName]))
            {
                throw new Exception(talnerex.SPS.WebUI.Resources.GRM.GetString(_thisType, "Error.SelectTemplate"));
            }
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
            if (eventInfo.FireEvent == ControlEvent.Add || eventInfo.FireEvent == ControlEvent.Save)
            {
                ValidateData(eventInfo.SpsObject);
            }
        }
        #endregion
    }
}
