/*
 * Base dialog page built around the standard control bar. OnInit adds a MsgSender to the bar and
 * wires Page_Load before calling the base. Page_Load subscribes to the toolbar's ButtonClicked,
 * which forwards the clicked button's key to DialogsActionRequested, and reads the
 * EnableCreateNewObject and EnableApplyNewObject request parameters. OnPreRender then applies
 * those two flags to the New and Apply buttons.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebToolbar;
using Infragistics.WebUI.Shared;

using talnerex.SPS.WebUI.Components.Controls.MsgExchange;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class DlgBase : PropDlgBase
    {
        protected DlgControlBar stdDlgControlBar;
        protected HtmlInputHidden ProcessConfirmation;

        public DlgControlBar dlgControlBar
        {
            get { return stdDlgControlBar; }
        }

        public DlgControlBar DialogBar {
            get { return stdDlgControlBar; }
        }

        /// <summary>
        /// Both default to true and change only when the matching request parameter is present and
        /// not empty.
        /// </summary>
        protected bool EnableCreateNewObject = true;
        protected bool EnableApplyNewObject = true;


        private void Page_Load(object sender, System.EventArgs e)
        {
            this.stdDlgControlBar.Toolbar.ButtonClicked +=new Infragistics.WebUI.UltraWebToolbar.UltraWebToolbar.ButtonClickedEventHandler(ToolbarDlgControl_ButtonClicked);

            // Only "true", in any letter case, enables the button. Any other non-empty value, such
            // as "1" or "yes", disables it.
            if (!string.IsNullOrEmpty(Request["EnableCreateNewObject"]))
                EnableCreateNewObject = (Request["EnableCreateNewObject"].ToLower() == "true" ? true : false);
            if (!string.IsNullOrEmpty(Request["EnableApplyNewObject"]))
                EnableApplyNewObject = (Request["EnableApplyNewObject"].ToLower() == "true" ? true : false);
        }

        protected override void OnInit(EventArgs e)
        {
            // Relies on stdDlgControlBar already being non-null at this point.
            this.stdDlgControlBar.Controls.Add(new MsgSender());
            InitializeComponent();
            base.OnInit(e);
        }
        private void ToolbarDlgControl_ButtonClicked(object sender, Infragistics.WebUI.UltraWebToolbar.ButtonEvent e)
        {
            // The toolbar button is cast to KeyedObjectBase to get its key, such as "New" or
            // "Apply", which is the action name passed on.
            DialogsActionRequested((((KeyedObjectBase)(e.Button))).Key);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs after base.OnPreRender, so these flags override any enabled state set earlier.
            // A button that is missing from the toolbar, for example because it was hidden, is
            // skipped.
            ITBarButton newButton = DialogBar.Toolbar.Items.FromKeyIButton("New");
            if (newButton != null)
                newButton.Button.Enabled = EnableCreateNewObject;

            ITBarButton applyButton = DialogBar.Toolbar.Items.FromKeyIButton("Apply");
            if (applyButton != null)
                applyButton.Button.Enabled = EnableApplyNewObject;


        }

        #region Vom Web Form-Designer generierter Code
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
