/*
 * Sets up a dialog that lets the user browse and pick data objects from a tree. On each load it
 * copies query-string parameters onto the embedded StructureTree: tree builder type, classes, name
 * and filter expressions, fragment IDs and selection mode. It then wires client-side handlers.
 * Postback arguments set per-request flags, and OnPreRender reads them to set the dialog's return
 * value and close the window. It also registers the page script and the global variables that
 * script reads.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using Valnonex.Web.UI.Controls.Utility;
using System.Linq;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer.Common;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
    public class BrowseTreeDataObjects : Dialogs.DlgBase
    {
        protected System.Web.UI.WebControls.Button Select;
        protected System.Web.UI.WebControls.Button Cancel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Container;
        protected System.Web.UI.WebControls.TextBox Keyword;
        protected System.Web.UI.WebControls.Button Search;
        protected System.Web.UI.HtmlControls.HtmlTableRow SearchPlaceholder;
        protected Controls.BoundControls.DynamicStructureTree StructureTree;
        protected System.Web.UI.WebControls.CheckBox SelectAllCheckBox;
        protected System.Web.UI.HtmlControls.HtmlTableRow SelectAllRow;

        #region Local variables

        private string _currentKeyword;              // a field for current keyword
        private bool _okPressed;                     // a flag when Applied button was pressed
        private bool _deletePressed;                 // a flag when Delete button was pressed

        #endregion

        /// <summary>
        /// Kept in ViewState, so the value survives postbacks even when later requests omit the
        /// MultiSelect parameter; it reads false until it is first set.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                return ViewState[_multiSelectViewStateKey] != null ? (bool)ViewState[_multiSelectViewStateKey] : false;
            }
            set
            {
                ViewState[_multiSelectViewStateKey] = value;
            }
        }

        private string _multiSelectViewStateKey = "MultiSelect";

        public BrowseTreeDataObjects()
        {
			
        }

        #region Event handlers overrides

        /// <summary>
        /// Each parameter is applied only when present and non-empty, so the tree keeps its
        /// markup-defined value otherwise.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            /******************************/
            /*  Init StructureTree params */

            string treeName = Request["TreeBuilderFullTypeName"];

            if (!string.IsNullOrEmpty(treeName))
            {
                StructureTree.TreeBuilderFullTypeName = treeName;
            }
            
            string ident = Request["SpsClass"];
            
            if (!string.IsNullOrEmpty(ident))
            {
                StructureTree.SpsClass = ident;
            }

            string identStruct = Request["SpsClassStruct"];
            
            if (!string.IsNullOrEmpty(identStruct))
            {
                StructureTree.SpsClassStruct = identStruct;
            }
            
            string nodeName = Request["NodeNameExpression"];
            
			if (!string.IsNullOrEmpty(nodeName))
            {
                StructureTree.NodeNameExpression = nodeName;
            }

            string parentName = Request["ParentNameExpression"];
            
			if (!string.IsNullOrEmpty(parentName))
            {
                StructureTree.ParentNameExpression = parentName;
            }

            string filterExpression = Request["FilterExpression"];
            
			if (!string.IsNullOrEmpty(filterExpression))
            {
                StructureTree.FilterExpression = filterExpression;
            }

            string nodeFilterExpression = Request["NodeFilterExpression"];
            Guid classId;

            // NodeFilterExpression is always assigned. A structure class wins over a class ID, and
            // the protected-item filter is added only in those two cases. Otherwise the raw
            // expression passes through ConvertToNull.
            if (!String.IsNullOrEmpty(identStruct))
            {
                StructureTree.NodeFilterExpression = ProtectedCIHelper.AddProtectedItemFilter(identStruct, nodeFilterExpression);
            }
            else if ((classId = ConvertHelper.ParseGuid(ident, Guid.Empty)) != Guid.Empty)
            {
                StructureTree.NodeFilterExpression = ProtectedCIHelper.AddProtectedItemFilter(classId, nodeFilterExpression);
            }
            else
            {
                StructureTree.NodeFilterExpression = ConvertHelper.ConvertToNull(nodeFilterExpression);
            }

            // Invalid GUIDs parse to Guid.Empty and are ignored rather than raising an error.
            string fragmentid = Request["FragmentID"];
            
			if (!string.IsNullOrEmpty(fragmentid))
            {
                Guid fragId = ConvertHelper.ParseGuid(fragmentid, Guid.Empty);
                
                if (fragId != Guid.Empty)
                {
                    StructureTree.FragmentIDs = new Guid[] { fragId };
                }
                
            }

            // Processed after FragmentID, so when both are given this list replaces the single ID.
            // For example, "a,,b" splits into two entries, and each entry that fails to parse is
            // dropped. If every entry is invalid, the tree gets an empty array.
            string fragmentids = Request["FragmentIDs"];
            
			if (!string.IsNullOrEmpty(fragmentids))
            {
                List<Guid> guids = new List<Guid>();
                string[] fragmentIDs = fragmentids.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < fragmentIDs.Length; i++ )
                {
                    Guid fragId = ConvertHelper.ParseGuid(fragmentIDs[i], Guid.Empty);
                    if (fragId != Guid.Empty)
                    {
                        guids.Add(fragId);
                    }
                }

                StructureTree.FragmentIDs = guids.ToArray();
            }

            // A missing parameter leaves the ViewState value from earlier requests in place.
            string multiSelect = Request["MultiSelect"];
            if (!string.IsNullOrEmpty(multiSelect))
            {
                MultiSelect = ConvertHelper.ParseBool(multiSelect, false);
            }

            StructureTree.MultiSelect = MultiSelect;
       
            if (MultiSelect)
            {
                string allSelected = Request["AllSelected"];
                if (!string.IsNullOrEmpty(allSelected))
                {
                    StructureTree.AllSelected = ConvertHelper.ParseBool(allSelected, false);
                    // Marks the checkbox whenever AllSelected is present, whatever value it parses
                    // to.
                    SelectAllCheckBox.Checked = true;
                }
            }

            SearchPlaceholder.Visible = false;
            if (MultiSelect)
            {
                SelectAllCheckBox.Text = GetPageString("SelectAll");
                SelectAllCheckBox.Attributes["onclick"] = "OnSelectAllClick(this);";
            }

            // Runs after MultiSelect is pushed to the tree, so the client-side handlers are
            // registered for both selection modes.
            InitStructureTree();

            SelectAllRow.Visible = MultiSelect;

            base.OnLoad(e);
        }

        private void InitStructureTree()
        {
            StructureTree.DefaultSelectedImage = StructureTree.DefaultImage;
            StructureTree.ClientSideEvents.NodeChecked = "BrowseTreeDataObjectsNodeChecked";
            StructureTree.ClientSideEvents.BeforeBeginNodeEdit = "LeftNavigationTreeNodeBeforeBeginEdit";
        }

        /// <summary>
        /// The two flags are plain fields that start false on every request. Postback events are
        /// raised before OnPreRender, which reads the flags later in the same request.
        /// </summary>
        public override void RaisePostBackEvent(string eventArgument)
        {

            if (!string.IsNullOrEmpty(eventArgument) && eventArgument == "OkPressed")
            {
                _okPressed = true;
            }
            if (!string.IsNullOrEmpty(eventArgument) && eventArgument == "DeleteAllPressed")
            {
                _deletePressed = true;
            }

            base.RaisePostBackEvent(eventArgument);

        }

        /// <summary>
        /// Both flags can be set at once. Delete is checked second, so its return value overwrites
        /// the apply value.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {

            if (_okPressed)
            {
                // A JSON-style array string handed back to the opener when the dialog closes; its
                // third element names the action.
                ClientSideReturnValue = "[null,\"True\",\"ApplyFired\"]";
                RegisterWindowClose(true);
            }
            if (_deletePressed)
            {
                ClientSideReturnValue = "[null,\"True\",\"DeleteFired\"]";
                RegisterWindowClose(true);
            }

            // Loads the page script with two localized prompt strings, passed as the variables
            // _resLookupSelect and _resLookupSelectList.
            RegisterScriptFile("/SPS/Controls/BrowseObjects/BrowseTreeDataObjects.js", false, 
                new string[] { "_resLookupSelect", "_resLookupSelectList" }, 
                new string[] { GetPageString("Please.Select.Object"), GetPageString("Please.Select.Object.From.List") });

            // bool.ToString() gives "True" or "False", and lowering it yields a valid JavaScript
            // boolean literal.
            RegisterGlobalVariable("multiSelect", MultiSelect.ToString().ToLower());
            // ClientID is the rendered element id, so the script can find the checkbox even inside
            // naming containers.
            RegisterGlobalVariable("selectAllCheckBoxId", SelectAllCheckBox.ClientID);

            base.OnPreRender(e);
        }

        /// <summary>
        /// The Click handler is attached during init so it is in place before postback events are
        /// raised.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            Search.Click += Search_Click;

            base.OnInit(e);
        }

        /// <summary>
        /// Stores the typed keyword for the current request only, since the field is not persisted
        /// across postbacks.
        /// </summary>
        private void Search_Click(object sender, EventArgs e)
        {
            _currentKeyword = Keyword.Text;
        }

        #endregion


    }

}
