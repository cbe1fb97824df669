/*
 * Looks up a service level agreement's agreed availability and exposes it to client script.
 * OnPreRender registers the type for Ajax so the client can call GetAgreedAvailability, which
 * formats GetSLAAgreedAvailability's result as text. OnLoad handles the shared object under the
 * "PortalDisplayCustomData" key before the base load runs.
 */
using System;
using System.Data;
using System.Web.UI;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Objects.DlgControls.Common.Dependency;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
    public partial class Dependencies : DependencyCommon
    {
        private ServiceCommon.ServiceCustomData _customData;

        [Ajax.AjaxMethodAttribute()]
        public static string GetAgreedAvailability(string serviceObjectId)
        {
            string agreedAvailability = string.Empty;
            // Input that isn't a GUID skips the lookup and returns an empty string; a null result
            // also formats as empty, because a null Nullable<decimal> gives an empty string from
            // ToString.
            if (ConvertHelper.IsGuid(serviceObjectId))
            {
                decimal? sla = GetSLAAgreedAvailability(new Guid(serviceObjectId));
                agreedAvailability = (sla.ToString() ?? "");
            }
            return agreedAvailability;
        }

        protected override void OnLoad(EventArgs e)
        {
            // When IsRegisterCustomData reports true for the key, this control's _customData is
            // registered under it; otherwise the object stored under that key is read back, and
            // _customData becomes null if that object isn't a ServiceCustomData.
            if (IsRegisterCustomData("PortalDisplayCustomData"))
            {
                RegisterCustomData("PortalDisplayCustomData", _customData);
            }
            else
            {
                _customData = GetCustomData("PortalDisplayCustomData") as ServiceCommon.ServiceCustomData;
            }

            base.OnLoad(e);
        }

        public static decimal? GetSLAAgreedAvailability(Guid slaId)
        {
            decimal? slaAgreedAvailability = null;
            DataTable result = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceLevelAgreementClassBase"),
                "AgreedAvailability",
                string.Format("ID = '{0}'", slaId));

            // A value is returned only when exactly one row comes back and its AgreedAvailability
            // holds a decimal; no match or a DBNull column gives null.
            if (result.Rows.Count == 1 && result.Rows[0]["AgreedAvailability"] is decimal)
            {
                slaAgreedAvailability = (decimal)result.Rows[0]["AgreedAvailability"];
            }

            return slaAgreedAvailability;
        }

        protected override void OnPreRender(EventArgs e)
        {
            Ajax.Utility.RegisterTypeForAjax(typeof(Dependencies), this.Page);
            base.OnPreRender(e);
        }
    }
}
