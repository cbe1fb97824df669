/*
 * User control hosted in StructureTreeNodeEditDlg that edits one row of the
 * SPSContentClassStructureNodeStatic table in the dialog's SPSObject. Page_Load turns the dialog's
 * Action into a command. For Edit it finds the selected row; for New it adds a row once and
 * remembers its id in view state; for Delete it removes the selected node. The text boxes'
 * TextChanged handlers, which run after Load on postback, write into that row, and OnPreRender
 * copies the row's values back into the boxes.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
	public class StructureTreeNodeEdit : BaseUserControl
    {
        protected TextBox tbNodeName;
        protected TextBox tbPosition;
        protected TextBox tbWhereClause;

        protected DataRow dataRow;

		public enum Command {Edit, New, Delete, MoveDown, MoveUp};

		protected string action;
        
        protected const string virtAttribute = "ChildNodes";
		protected Command command;

        /// <summary>
        /// The cast yields null when the control sits on another page, and SelectedNodeID and
        /// Action then throw NullReferenceException.
        /// </summary>
        protected StructureTreeNodeEditDlg DlgPage
        {
            get
            {
                return Page as StructureTreeNodeEditDlg;
            }
        }

        protected Guid SelectedNodeID
        {
            get
            {
                return DlgPage.SelectedNodeID;
            }
        }

        protected string Action
        {
            get
            {
                return DlgPage.Action;
            }
        }

        protected SPSObject SpsObject
        {
            get
            {
                SPSObject spsObject = null;

                // Returns the SpsObject of the container found by SPSBoundControlsContainerHelper,
                // or null when no container is found.
                var container = BoundControls.SPSBoundControlsContainerHelper.GetContainer(this);

                if (container != null && (spsObject == null || spsObject.ID == Guid.Empty))
                    spsObject = container.SpsObject;

                return spsObject;
            }
        }

        public DataTable StructureNodesDataTable
        {
            get
            {
                DataTable structureNodesDT = null;

                if (this.SpsObject != null)
                {
                    structureNodesDT = this.SpsObject.ObjectDataSet.Tables["SPSContentClassStructureNodeStatic"];
                }

                return structureNodesDT;
            }
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
            // An Action other than these three leaves command at its default value, Edit, the
            // first enum member.
            if (Action == "Edit") command = Command.Edit;
            else if (Action == "New") command = Command.New;
            else if (Action == "Delete") command = Command.Delete;

            if (command == Command.Edit)
            {
                dataRow = StructureNodesDataTable.Rows.Find(this.SelectedNodeID);
            }
            else if (command == Command.New)
            {
                Guid newNodeID = Guid.Empty;

                // On postbacks the id saved in view state finds the row added on the first
                // request, so the node is not added a second time.
                if (ViewState["NewNodeID"] != null)
                {
                    newNodeID = (Guid)ViewState["NewNodeID"];
                    dataRow = StructureNodesDataTable.Rows.Find(newNodeID);
                }
                
                if (newNodeID == Guid.Empty)
                {
                    newNodeID = DataLayer.SequentialGuid.NewSqlGuid();

                    StructureTree tree = new StructureTree();
                    tree.SpsObject = this.SpsObject;

                    // The row is added through a temporary StructureTree bound to the same
                    // SpsObject, so the change lands in the dialog's data set.
                    dataRow = tree.AddNodeToSPSObject("new node name", newNodeID, this.SelectedNodeID, "", 0);

                    this.ViewState["NewNodeID"] = newNodeID;
                }
            }
            else if (command == Command.Delete)
            {
                StructureTree tree = new StructureTree();
                tree.SpsObject = this.SpsObject;
                tree.DeleteNodeFromSPSObject(SelectedNodeID);
            }
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
            this.tbNodeName.TextChanged += new System.EventHandler(tbNodeName_TextChanged);
            this.tbPosition.TextChanged += new System.EventHandler(tbPosition_TextChanged);
            this.tbWhereClause.TextChanged += new System.EventHandler(tbWhereClause_TextChanged);
            this.Load += new System.EventHandler(this.Page_Load);
		}

        private void tbNodeName_TextChanged(object sender, System.EventArgs e)
        {
            if (dataRow != null)
            {
                dataRow["Name"] = this.tbNodeName.Text;
            }		
        }

        private void tbPosition_TextChanged(object sender, System.EventArgs e)
        {
            if (dataRow != null)
            {
                int position;
                // Empty or non-numeric text leaves the stored position unchanged; "12" stores 12.
                if (this.tbPosition.Text != "" && int.TryParse(this.tbPosition.Text, out position)) dataRow["Position"] = position;
            }
        }

        private void tbWhereClause_TextChanged(object sender, System.EventArgs e)
        {
            if (dataRow != null)
            {
                dataRow["WhereClause"] = this.tbWhereClause.Text;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (this.dataRow != null)
            {
                // A DBNull column leaves the matching box's text as it already was.
                if (this.dataRow["Name"] != System.DBNull.Value) this.tbNodeName.Text = (string)this.dataRow["Name"];
                if (this.dataRow["Position"] != System.DBNull.Value) this.tbPosition.Text = dataRow["Position"].ToString();
                if (this.dataRow["WhereClause"] != System.DBNull.Value) this.tbWhereClause.Text = (string)this.dataRow["WhereClause"];
            }

            base.OnPreRender(e);
        }
    }
}
