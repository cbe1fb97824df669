using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
    /// <summary>
    /// Summary description for AssocObjAttribs.
    /// </summary>
    public class AssocObjAttribs : BaseUserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTableRow AccountSelector;
        protected System.Web.UI.HtmlControls.HtmlTableRow ComputerSelector;
        protected System.Web.UI.WebControls.DropDownList Accounts;
        protected System.Web.UI.WebControls.DropDownList Computers;

        private System.Guid _UserAssocID;

        /// <summary>
        /// Gets or sets the user assoc ID.
        /// </summary>
        /// <value>The user assoc ID.</value>
        public System.Guid UserAssocID
        {
            get
            {
                return _UserAssocID;
            }
            set
            {
                _UserAssocID = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Both rows start hidden on first load; on postbacks their visibility comes from
                // view state.
                AccountSelector.Visible = false;
                ComputerSelector.Visible = false;
            }
        
        }

        /// <summary>
        /// Fills the computer selector by assigned user.
        /// </summary>
        public void FillComputerSelectorByAssignedUser()
        {
        }

        /// <summary>
        /// Fills the account selector by assigned user.
        /// </summary>
        public void FillAccountSelectorByAssignedUser()
        {
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent must run before base.OnInit so that the Load handler is attached
        /// before the Load event fires.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
