/*
 * User control with no logic: OnInit attaches an empty Page_Load handler to Load, then runs the
 * base OnInit.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards
{
    public class WizardPageGeneral : BaseUserControl
    {
        #region Event Handlers
        private void Page_Load(object sender, EventArgs e)
        {

        }
        #endregion

        #region OnInit, OnLoad and OnPreRender
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }
        #endregion

    }   
}
