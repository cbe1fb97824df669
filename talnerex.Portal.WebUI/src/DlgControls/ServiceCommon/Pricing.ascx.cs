/*
 * Binds a service's amount and payment cycle fields. The amount editor takes its precision from
 * the schema and is refreshed from the data object when an entry is modified or inserted. The
 * payment cycle arrives through a hidden form field "HiddenID" that is registered empty on each
 * load. In PreRender that value is copied into the data object and the dropdown, then a startup
 * script calls PaymentOnChange.
 */
using System;
using System.Web.UI;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
    public class Pricing : ServiceBaseUserControl
    {
        #region protected control
        protected SpsDropDown SPSArticleClassBasePaymentCycle;
        protected SPSCurrencyEditor SPSArticleClassBaseAmount;
        #endregion


        protected override void OnInit(EventArgs e)
        {
            Container.DataObjectChanged += ContainerDataObjectChanged;
            SPSArticleClassBaseAmount.Load += SPSArticleClassBaseAmount_Load;
            base.OnInit(e);
        }

        private void SPSArticleClassBaseAmount_Load(object sender, EventArgs e)
        {
            var attribute = DataLayerHelper.GetSchemaAttribute(SPSArticleClassBaseAmount.SpsClass, SPSArticleClassBaseAmount.SpsAttribute);

            // Shows two fewer digits than the schema attribute's precision. For example, a
            // precision of 10 gives 8. The editor keeps its own precision when the attribute is
            // not found.
            if (attribute != null) SPSArticleClassBaseAmount.Precision = attribute.Precision - 2;
        }

        private void ContainerDataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            if (e.ControlEvent == ControlEvent.EntryModified || e.ControlEvent == ControlEvent.EntryInserted)
            {
                // A DBNull amount leaves the editor's current value unchanged.
                if (DataObject["SPSArticleClassBase"]["Amount"] != DBNull.Value)
                {
                    SPSArticleClassBaseAmount.Value = DataObject["SPSArticleClassBase"]["Amount"];
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            Page.ClientScript.RegisterHiddenField("HiddenID", "");
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (!String.IsNullOrEmpty(Page.Request.Form["HiddenID"]))
            {
                // The field is checked in PreRender, after the load-time events, so a posted cycle
                // overrides what was bound earlier.
                DataObject["SPSArticleClassBase"]["PaymentCycle"] = ConvertHelper.ParseInt(Page.Request.Form["HiddenID"]);
                SPSArticleClassBasePaymentCycle.SelectedValue = Page.Request.Form["HiddenID"];
            }

            // The readyState check makes PaymentOnChange run only once the document has fully
            // loaded.
            Page.ClientScript.RegisterStartupScript(GetType(), "startup", "<script type=\"text/javascript\">\r\n\t\t\t\t\t\tSys.Application.add_load(function(){if(document.readyState=='complete') PaymentOnChange();});\r\n\t\t\t\t\t</script>");
            base.OnPreRender(e);
        }
    }
}
