/*
 * Server control that shows one transaction's details grid inside a single div and hands that div
 * to client script. During init it emits the stylesheet link, and on load it registers the script
 * file. In pre-render it registers the Ajax proxy for TransactionDetailsAjax, creates the
 * client-side HistoryTransactionDetails object, and fills the div with an empty grid from
 * TransactionDetailsAjax.RenderTransactionGrid. The same empty markup is also published as
 * DetailsGridEmptyHtml.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using HtmlGenericControl = System.Web.UI.HtmlControls.HtmlGenericControl;

namespace talnerex.SPS.WebUI.Components.Controls.History
{
    public class TransactionDetails : Control, INamingContainer
    {
        #region Internal structures

        // Fields
        private HtmlGenericControl _layout = new HtmlGenericControl("DIV");

        // Properties
        public Unit Width
        {
            // Width and Height live in view state, so a value set before a postback survives it;
            // when unset, each defaults to 100 percent.
            get
            {
                if (ViewState["Width"] == null)
                    return new Unit(100, UnitType.Percentage);
                else
                    return (Unit)ViewState["Width"];
            }
            set
            {
                ViewState["Width"] = value;
            }
        }

        public Unit Height
        {
            get
            {
                if (ViewState["Height"] == null)
                    return new Unit(100, UnitType.Percentage);
                else
                    return (Unit)ViewState["Height"];
            }
            set
            {
                ViewState["Height"] = value;
            }
        }

        public Guid FilterByObjectID
        {
            // When unset, the filter is Guid.Empty, which is passed to the client object like any
            // other id.
            get
            {
                if (ViewState["FilterByObjectID"] == null)
                    return Guid.Empty;
                else
                    return (Guid)ViewState["FilterByObjectID"];
            }
            set
            {
                ViewState["FilterByObjectID"] = value;
            }
        }

        #endregion

        #region Control handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/History/TransactionDetails.js", true);
        }

        /// <summary>
        /// The div is the only child; INamingContainer prefixes its ClientID with this control's
        /// ID, and the client object receives that ClientID.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Add(_layout);
            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Init Ajax methods
            Ajax.Utility.RegisterTypeForAjax(typeof(TransactionDetailsAjax), Page);

            // Register the javascript & initialize variables
            Page.ClientScript.RegisterStartupScript(this.GetType(),
                "BoundControlsHistoryTransactionDetailsScript",
                string.Format(
                    "<script>" +
                    "var {0} = new HistoryTransactionDetails(\"{1}\", \"{2}\", \"{3}\");" +
                    "</script>", ClientID + "Instance", ClientID, _layout.ClientID, FilterByObjectID));

            // Set layout properties
            _layout.Attributes["ID"] = _layout.ClientID;
            _layout.Attributes["class"] = "TransactionDetailsContainer";

            // The placeholder is one row spanning all four columns with the localized empty text.
            // The grid markup uses single-quoted attributes, so it can sit inside the
            // double-quoted JavaScript string below.
            string initialreply =
                TransactionDetailsAjax.RenderTransactionGrid("<tr valign='top'><td height='100%' colspan='4'>" +
                    GetHistoryPageString("DetailsGrid.Empty") + "</td></tr>");

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "DetailsGridEmpty",
                string.Format("<script>var DetailsGridEmptyHtml = \"{0}\"</script>", initialreply));

            // The div starts with the same empty grid that is kept client-side in
            // DetailsGridEmptyHtml.
            _layout.InnerHtml = initialreply;

            base.OnPreRender(e);
        }

        protected override void OnInit(EventArgs e)
        {
            // The three-argument overload adds no script tags, so the link element is emitted as
            // written; the per-type key registers it once per page.
            Page.ClientScript.RegisterStartupScript(this.GetType(),
                        "TransactionDetailsStyles",
                         "<link href='/SPS/Controls/History/TransactionDetails.css' type='text/css' rel='stylesheet' />");
            base.OnInit(e);
        }


        #endregion


        /// <summary>
        /// Looks up a string by id in the History namespace resources of the executing assembly.
        /// </summary>
        private static string GetHistoryPageString(string id)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            return GRM.GetString(asm, "talnerex.SPS.WebUI.Components.Controls.History", id);
        }


    }
}
