/*
 * Configures a structure tree control from request values on each load, and passes a set of
 * selected fragment IDs from one request to the next through session state. The static Ajax method
 * stores the client's selection as a comma-joined string under the shared session key. The next
 * OnLoad reads that string, clears the key and turns the string into the tree's fragment list.
 * Tree settings, the node filter, multi-select mode and client event wiring are all applied before
 * the base load runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.Utility;
using Ajax;

namespace talnerex.Portal.UI.SecurePages {
    public class BrowseTreeViewDataPage : BasePage {
        protected DynamicStructureTree StructureTree;
        public static string SelectedFragmentIdsSessionKey = "TreeViewDataPageSelectedFragmentIds";

        protected override void OnLoad(EventArgs e) {
            var treeBuilderTypeName = Request["TreeBuilderFullTypeName"];
            // A tree setting is overwritten only when the request supplies a non-empty value;
            // otherwise the control keeps its markup value.
            if(!String.IsNullOrEmpty(treeBuilderTypeName)) {
                StructureTree.TreeBuilderFullTypeName = treeBuilderTypeName;
            }

            var classGuidStr = Request["SpsClass"];
            if(!String.IsNullOrEmpty(classGuidStr)) {
                StructureTree.SpsClass = classGuidStr;
            }

            var structGuidStr = Request["SpsClassStruct"];
            if(!string.IsNullOrEmpty(structGuidStr)) {
                StructureTree.SpsClassStruct = structGuidStr;
            }

            var nodeNameExpression = Request["NodeNameExpression"];
            if(!String.IsNullOrEmpty(nodeNameExpression)) {
                StructureTree.NodeNameExpression = nodeNameExpression;
            }

            var parentNameExpression = Request["ParentNameExpression"];
            if(!string.IsNullOrEmpty(parentNameExpression)) {
                StructureTree.ParentNameExpression = parentNameExpression;
            }

            var filterExpression = Request["FilterExpression"];
            if(!string.IsNullOrEmpty(filterExpression)) {
                StructureTree.FilterExpression = filterExpression;
            }

            var nodeFilterExpr = Request["NodeFilterExpression"];
            Guid objClassGuid;
            // The filter source is chosen in order. A structure value wins and is passed as an
            // unparsed string. Otherwise a class value that parses to a non-empty GUID is used.
            // Otherwise the raw expression goes through ConvertToNull with no protected-item
            // filter.
            if(!string.IsNullOrEmpty(structGuidStr)) {
                StructureTree.NodeFilterExpression = ProtectedCIHelper.AddProtectedItemFilter(structGuidStr, nodeFilterExpr);
            } else if((objClassGuid = ConvertHelper.ParseGuid(classGuidStr, Guid.Empty)) != Guid.Empty) {
                StructureTree.NodeFilterExpression = ProtectedCIHelper.AddProtectedItemFilter(objClassGuid, nodeFilterExpr);
            } else {
                StructureTree.NodeFilterExpression = ConvertHelper.ConvertToNull(nodeFilterExpr);
            }

            var fragmentIdStr = Request["FragmentID"];
            // A FragmentID that does not parse yields Guid.Empty and is ignored.
            if(!string.IsNullOrEmpty(fragmentIdStr)) {
                var fragmentGuid = ConvertHelper.ParseGuid(fragmentIdStr, Guid.Empty);
                if(fragmentGuid != Guid.Empty) {
                    StructureTree.FragmentIDs = new Guid[]{fragmentGuid};
                }
            }

            var fragmentIdsStr = Session[SelectedFragmentIdsSessionKey] as string;
            // The key is cleared before parsing, so a stored selection applies to this load only,
            // even when it holds no usable IDs.
            Session[SelectedFragmentIdsSessionKey] = null;
            // Session data replaces any FragmentID set above, and if every entry is invalid the
            // tree gets an empty array. Example: "g1,,bad,g2" splits into three entries because
            // the empty one is dropped. "bad" parses to Guid.Empty and is skipped, which leaves
            // two GUIDs.
            if(!string.IsNullOrEmpty(fragmentIdsStr)) {
                var resultList = new List<Guid>();
                var fragmentIdStrings = fragmentIdsStr.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                for(int i = 0; i < fragmentIdStrings.Length; i++) {
                    var fragmentGuid = ConvertHelper.ParseGuid(fragmentIdStrings[i], Guid.Empty);
                    if(fragmentGuid != Guid.Empty) {
                        resultList.Add(fragmentGuid);
                    }
                }
                StructureTree.FragmentIDs = resultList.ToArray();
            }

            var multiSelectStr = Request["MultiSelect"];
            var multiSelect = false;

            if(!string.IsNullOrEmpty(multiSelectStr)) {
                multiSelect = ConvertHelper.ParseBool(multiSelectStr, false);
            }

            StructureTree.MultiSelect = multiSelect;
            // AllSelected is read only in multi-select mode.
            if(multiSelect) {
                var allSelectedStr = Request["AllSelected"];
                if(!string.IsNullOrEmpty(allSelectedStr)) {
                    StructureTree.AllSelected = ConvertHelper.ParseBool(allSelectedStr, false);
                }
            }

            InitTree(multiSelect);
            base.OnLoad(e);
        }

        /// <summary>
        /// Every tree reports checks to the client handler. Single-select trees also get a
        /// before-edit hook, while multi-select trees are made read-only.
        /// </summary>
        private void InitTree(bool multiSelect) {
            StructureTree.CssClass = "treeViewTopDiv";

            StructureTree.ClientSideEvents.NodeChecked = "PortalTreeNodeChecked";
            if(!multiSelect) {
                StructureTree.ClientSideEvents.BeforeBeginNodeEdit = "PortalTreeNodeBeforeEdit";
            } else {
                StructureTree.Editable = false;
            }
        }

        protected override void RegisterScripts() {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/Portal/SecurePages/BrowseTreeViewDataPage.js"));
        }

        /// <summary>
        /// ReadWrite session access is required because the method writes to session. A null or
        /// empty array stores null, which clears any pending selection. The array ["a","b"] is
        /// stored as "a,b" for OnLoad to split again.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void SaveSelectedFragmentIdsToSession(string[] fragmentIds) {
            var resultFragmentIds = fragmentIds != null && fragmentIds.Length > 0
                                      ? string.Join(",", fragmentIds)
                                      : null;
            HttpContext.Current.Session[SelectedFragmentIdsSessionKey] = resultFragmentIds;
        }
    }
}
