/*
 * Shows a dialog's three ownership links (organisational unit, cost center and location) and
 * decides whether they can be edited. On load it obtains custom data from the base dialog control,
 * records the dialog's current action there, and subscribes to container data changes. In create
 * mode the links are editable and empty ones are filled with global defaults. In any other mode,
 * or on a page that is not a DataObjectDlg, the links are read-only. Before rendering, it writes
 * the links' client control IDs into page-level JavaScript variables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Ownership
{
    public class OwnershipSection : PropertyDialogUserControlEx
    {
        protected SpsTextBoxLink OU;
        protected SpsTextBoxLink CostCenter;
        protected SpsTextBoxLink Location;
        protected HtmlTable OwnershipContainer;

        private OwnershipCustomData _customData = null;      

		/// <summary>
		/// Runs through the Load handler wired in InitializeComponent. Custom data is registered
		/// once and fetched on later calls; the as cast leaves _customData null when the object
		/// returned is of another type.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{               
            if (IsRegisterCustomData())
                _customData = RegisterCustomData(new OwnershipCustomData()) as OwnershipCustomData;
            else
                _customData = GetCustomData() as OwnershipCustomData;

            if (_customData != null && this.DlgPage != null)
                _customData.CurrentAction = this.DlgPage.Action;


            if (Container != null)
                Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
		}

        #region Container Events

        /// <summary>
        /// Read-only state is recomputed on every data change; global defaults are reapplied only
        /// when an apply fired the change, and only into links that are still empty.
        /// </summary>
        void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            PrepareOwnershipReadOnly();
            if (e.ControlEvent == ControlEvent.ApplyFired)
                LoadGlobalData();
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {            
            InitializeComponent();
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            string class_name = "BaseDialogTableStyle";
            // A non-empty BaseDialogTableStyle query value replaces the default table class.
            if (!String.IsNullOrEmpty(Request.QueryString["BaseDialogTableStyle"]))
            {
                class_name = Request.QueryString["BaseDialogTableStyle"];
            }
            OwnershipContainer.Attributes.Add("class", class_name);
            PrepareOwnershipReadOnly();

            Dictionary<string, string> clientVariables = new Dictionary<string, string>();
            CollectCliendVariables(clientVariables);

            StringBuilder script = new StringBuilder();
            foreach (KeyValuePair<string, string> keyvalue in clientVariables)
                script.AppendFormat("var {0} = '{1}';\n",keyvalue.Key,keyvalue.Value);
            // The fixed key gives one block per page for this type, and the true flag makes
            // ASP.NET add the script tags; each entry becomes a line such as var Ownership_OU =
            // '<client id>';.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "RegisterCliendVariables", script.ToString(), true);

            base.OnPreRender(e);
        }

        protected DataObjectDlg DlgPage
        {
            get
            {
                return Page as DataObjectDlg;
            }
        }

        private void PrepareOwnershipReadOnly()
        {
            if (DlgPage != null && this.DlgPage.Action == FormAction.Create)
            {
                OU.ReadOnly = false;
                CostCenter.ReadOnly = false;
                Location.ReadOnly = false;

                // On postbacks, create mode only unlocks the links; defaults are then applied only
                // through the apply path in Container_DataObjectChanged.
                if(!Page.IsPostBack)
                    LoadGlobalData();                
            }
            else
            {
                OU.ReadOnly = true;
                CostCenter.ReadOnly = true;
                Location.ReadOnly = true;
            }
        }
        		
		#region Web Form Designer generated code
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
		}       
		#endregion
        
        /// <summary>
        /// Write-only; assigns the same type to all three links, so the child controls must already
        /// exist when it is set.
        /// </summary>
        public string SPSType
        {
           set
            {
                this.OU.SpsType = value;
                this.CostCenter.SpsType = value;
                this.Location.SpsType = value;
            }
        }

        private void LoadGlobalData()
        {
            // Guid.Empty marks an unset link; only such links receive the global default, so a
            // value already chosen is kept.
            if (this.OU.ReferencedFragmentID == Guid.Empty)
                this.OU.ReferencedFragmentID = CommonDimensions.GlobalOrgUnitID;
            if (this.CostCenter.ReferencedFragmentID == Guid.Empty)
                this.CostCenter.ReferencedFragmentID = CommonDimensions.GlobalCostCenterID;
            if (this.Location.ReferencedFragmentID == Guid.Empty)
                this.Location.ReferencedFragmentID = CommonDimensions.GlobalLocationID;        
        }

        private void CollectCliendVariables(Dictionary<string, string> variables)
        {
            // Dictionary.Add throws on a duplicate key, so each variable name can be added only
            // once per call.
            variables.Add("Ownership_OU", OU.ClientControlID);
            variables.Add("Ownership_CostCenter", CostCenter.ClientControlID);
            variables.Add("Ownership_Location", Location.ClientControlID);
        }
    }
}
