/*
 * Shows a stored structure as a navigable web tree and edits the node rows behind it. The
 * structure is held as an SPSObject, which is built on first use from the StructureID kept in
 * ViewState. LoadTree makes sure the node class and its ChildNodes relation are present, then
 * rebuilds the tree. Static structures are built from node rows linked through the association
 * relation and sorted by Position. Dynamic structures are built by querying another class and
 * grouping the result by a parent expression. Adding, deleting, importing and moving nodes keep
 * three tables in step: the node table, the parent table of DataRelation and the child table of
 * AssocRelation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Trees;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using DataRow = System.Data.DataRow;
using DataRowState = System.Data.DataRowState;
using DataTable = System.Data.DataTable;
using Node = Infragistics.WebUI.UltraWebNavigator.Node;
using NodeClickedEventHandler = Infragistics.WebUI.UltraWebNavigator.NodeClickedEventHandler;
using NodeSelectedEventHandler = Infragistics.WebUI.UltraWebNavigator.NodeSelectedEventHandler;
using Nodes = Infragistics.WebUI.UltraWebNavigator.Nodes;
using SPSDataEngineSchemaReader = talnerex.SPS.DataLayer.SPSDataEngineSchemaReader;
using SPSObject = talnerex.SPS.DataLayer.SPSObject;
using StructureType = talnerex.SPS.WebUI.Components.Logic.StructureType;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public class StructureTree : BaseTree, INamingContainer
    {
        /// <summary>
        /// One resource helper is shared by every instance; it supplies the root node text and the
        /// string passed to the client script.
        /// </summary>
        private static ResHelper _res = GRM.GetHelper(typeof (StructureTree));
        protected TreeType treeType;
        protected string structureTreeType = null;

        /// <summary>
        /// Looks up the relation named "SPSContentClassStructureNodeStatic.ChildNodes" by name,
        /// which gives null until AddRelatedClassToObject has added it. Reading SpsObject here can
        /// itself trigger BuildSpsObject.
        /// </summary>
        protected System.Data.DataRelation AssocRelation
        {
            get
            {
                DataRelation dataRelation = null;
                if (SpsObject != null)
                {
                    dataRelation =
                        SpsObject.ObjectDataSet.Relations[
                            string.Format("{0}.{1}", "SPSContentClassStructureNodeStatic",
                                virtAttribute)];
                }
                return dataRelation;
            }
        }
        protected const string virtAttribute = "ChildNodes";

        /// <summary>
        /// Checks the field rather than the property, so reading the type never loads the object.
        /// When nothing is loaded, it parses null, and the result is whatever the helper returns
        /// for null.
        /// </summary>
        internal StructureType StructType
        {
            get
            {
                if (spsObject != null)
                    return
                        StructureHelper.ParseStructureType(
                            SpsObject["SPSContentClassStructureStatic"]["StructureType"]);
                else
                    return StructureHelper.ParseStructureType(null);
            }
        }

        /// <summary>
        /// Same lookup as AssocRelation, with a "-Data" suffix on the relation name. Its
        /// ParentTable receives one row for each node added or imported.
        /// </summary>
        protected System.Data.DataRelation DataRelation
        {
            get
            {
                DataRelation dataRelation = null;
                if (SpsObject != null)
                {
                    dataRelation =
                        SpsObject.ObjectDataSet.Relations[
                            string.Format("{0}.{1}-Data", "SPSContentClassStructureNodeStatic",
                                virtAttribute)];
                }
                return dataRelation;
            }
        }

        /// <summary>
        /// Read in OnLoad to choose the tree type; the string "Generic" is the only value that is
        /// tested.
        /// </summary>
        public string StructureTreeType
        {
            get { return structureTreeType; }
            set { structureTreeType = value; }
        }

        /// <summary>
        /// This being the structureID in StructureDB identifies the structure to be show in the treeview.
        /// </summary>
        public Guid StructureID
        {
            // Kept in ViewState so the structure can be found again on postback; it reads
            // Guid.Empty when nothing has been stored.
            get
            {
                if (ViewState["StructureID"] == null) return Guid.Empty;
                return (Guid) ViewState["StructureID"];
            }
            set { ViewState["StructureID"] = value; }
        }

        protected string structureName;

        /// <summary>
        /// Filled only by LoadTree(SPSObject). As a plain field it is not kept across requests, so
        /// it stays null on a postback until the tree is loaded again.
        /// </summary>
        public string StructureName
        {
            get { return structureName; }
        }

        public event StructureTreeNodeEventHandler NodeClicked;

        public event EventHandler WhereClauseChanged;

        protected SPSObject spsObject;

        /// <summary>
        /// Loaded lazily. While the field is null, each read calls BuildSpsObject with the current
        /// StructureID. If no fragment is found, the field stays null and the next read tries
        /// again.
        /// </summary>
        public SPSObject SpsObject
        {
            get
            {
                if (spsObject == null)
                {
                    BuildSpsObject(StructureID);
                }

                return spsObject;
            }
            set { spsObject = value; }
        }

        /// <summary>
        /// Returns the node table of the loaded object, or null when no object could be loaded.
        /// </summary>
        public DataTable StructureNodesDataTable
        {
            get
            {
                DataTable dataTable = null;
                if (SpsObject != null)
                    dataTable = SpsObject.ObjectDataSet.Tables["SPSContentClassStructureNodeStatic"];
                return dataTable;
            }
        }

        /// <summary>
        /// Only Static structures have a default folder. Any non-Guid value, such as DBNull, gives
        /// Guid.Empty. Exceptions are written to the trace and also give Guid.Empty, so callers
        /// never see them.
        /// </summary>
        public Guid DefaultFolder
        {
            get
            {
                if (StructType == StructureType.Static)
                {
                    try
                    {
                        if (SpsObject != null && spsObject.ID != Guid.Empty)
                        {
                            object defFolder = SpsObject["SPSContentClassStructureStatic"]["DefaultFolder"];
                            return (defFolder is Guid ? (Guid) defFolder : System.Guid.Empty);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString(), "talnerex Suite");
                        return Guid.Empty;
                    }
                }
                return Guid.Empty;
            }
        }

        public StructureTree() : base()
        {
            // The border colour set here is the control's default; page markup applied afterwards
            // can still change it.
            this.BorderColor = Color.LightSteelBlue;
        }

        #region Event Handlung

        /// <summary>
        /// Handles the Init Event by adding eventhandler for Structure Tree.
        /// </summary>
        /// <param name="e">The <see cref="System.Web.UI.Control.Init"/> event arguments.</param>
        protected override void OnInit(EventArgs e)
        {
            // The handlers are attached before base.OnInit, so they are in place for any events
            // the base raises during or after initialisation.
            base.NodeClicked += StructureTree_NodeClicked;
            this.NodeChanged += StructureTree_NodeChanged;
            base.OnInit(e);
        }

        /// <summary>
        /// Handles the Load event by setting the treetype.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                if (StructureTreeType == "Generic")
                    treeType = TreeType.Generic;
                else
                    treeType = TreeType.Static;
                treeType = TreeType.Static;
            }
            catch
            {
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Handles the PreRender event by registering client script and expanding the nodes.
        /// </summary>
        /// <param name="e">
        /// The <see cref="PreRender"/> event arguments.
        /// </param>
        protected override void OnPreRender(EventArgs e)
        {
            // The script registration reads Nodes[0].Tag for the root ID, so the tree should
            // already be built by PreRender. The default-folder icon is set after ExpandAll, on
            // the nodes as they will be rendered.
            RegisterClientScript();
            ExpandAll();
            SetDefaultFolderIcon();
            base.OnPreRender(e);
        }

        /// <summary>
        /// Handles the NodeClicked event.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="Infragistics.WebUI.UltraWebNavigator.WebTreeNodeEventArgs"/> instance containing the event data.
        /// </param>
        protected void StructureTree_NodeClicked(object sender, Infragistics.WebUI.UltraWebNavigator.WebTreeNodeEventArgs e)
        {
            // The node's row is found through its Tag. Any missing column value falls back to null
            // for text and 0 for Position, so a node without a row is still reported.
            if (NodeClicked != null && e.Node != null)
            {
                System.Data.DataRow dataRow = GetNodeData(e.Node);

                string whereClause = null;
                int position = 0;
                string orderBy = null;
                if (dataRow != null && dataRow["WhereClause"] != DBNull.Value)
                    whereClause= (string) dataRow["WhereClause"];
                if (dataRow != null && dataRow["Position"] != DBNull.Value)
                    position = (Int32)dataRow["Position"];
                if (dataRow != null && dataRow["OrderBy"] != DBNull.Value)
                    orderBy = (string)dataRow["OrderBy"];

                // The last argument of the event arguments is always passed as null here.
                NodeClicked(this, new StructureTreeNodeEventArgs(e.Node, whereClause, position, null));
            }

            // Raised on every click, even when nobody handles NodeClicked or the node is null.
            if (WhereClauseChanged != null)
                WhereClauseChanged(this, new EventArgs());
        }

        #endregion

        #region StructureTree methods

        /// <summary>
        /// Loads the structure-class fragment for the given ID. The SPSObject is then fetched
        /// through the type and object IDs stored in that fragment. If the fragment is missing or
        /// empty, the held object is left unchanged.
        /// </summary>
        protected void BuildSpsObject(Guid structureID)
        {
            var structureClassGuid = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSContentClassStructureStatic");

            var frag = new talnerex.SPS.DataLayer.FragmentRequest(structureClassGuid, structureID);
            frag.Load();

           var spsFragment = frag.SpsFragment;
           if (spsFragment != null  &&  ! spsFragment.IsEmpty)
           {
               SpsObject =
                   talnerex.SPS.DataLayer.ObjectRequest.GetSPSObject((Guid)spsFragment["Expression-TypeID"],
                                                                     (Guid)spsFragment["Expression-ObjectID"]);
           }
        }

        /// <summary>
        /// Gets the node data by the specified node.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// The <see cref="DataRow"/>.
        /// </returns>
        protected DataRow GetNodeData(Node node)
        {
            // Tag holds the node's ID and is used as the primary-key value; when no row has that
            // key, Find returns null.
            return this.StructureNodesDataTable.Rows.Find(node.Tag);
        }

        /// <summary>
        /// Builds the tree.
        /// </summary>
        protected void BuildStructureTree()
        {
            // The tree is cleared first, so a rebuild never duplicates nodes. A Custom structure
            // is left with an empty tree.
            this.ClearAll();

            switch (StructType)
            {
                case StructureType.Static:
                    BuildStaticStructureTree();
                    break;
                case StructureType.Dynamic:
                    BuildDynamicStructureTree();
                    break;
                case StructureType.Custom:
                    break;
            }
        }

        /// <summary>
        /// Builds a root node tagged with Guid.Empty. It gathers only the top-level rows that are
        /// not deleted, sorts them by Position, and then adds each one with its subtree below the
        /// root.
        /// </summary>
        private void BuildStaticStructureTree()
        {
            var dataRelation = this.AssocRelation;

           var structureRoot = this.Nodes.Add(_res.GetTypeString("Root"), Guid.Empty.ToString());
            var structureItems = new List<StructureItem>();

            for (int i = 0; i < SpsObject.GetFragmentCount("SPSContentClassStructureNodeStatic"); i++)
            {
                // Deleted rows are skipped before any field is read, because reading current
                // values of a deleted DataRow throws.
                if (SpsObject["SPSContentClassStructureNodeStatic", i].RowState ==
                    DataRowState.Deleted)
                    continue;
                var dataRow = SpsObject["SPSContentClassStructureNodeStatic", i];

                // Rows with a ParentNode are skipped here; they are reached later as descendants
                // through the relation.
                if (!dataRow.IsNull("ParentNode"))
                    continue;

                var id = (Guid) dataRow["ID"];
                var name = (string) dataRow["Name"];
                Int32 nodePosition;
                // If the text does not parse, nodePosition is 0. For example, positions 2, DBNull
                // and 1 become 2, 0 and 1, and are shown in the order 0, 1, 2.
                Int32.TryParse (dataRow["Position"].ToString(), out  nodePosition);
                var rows = dataRow.GetChildRows(dataRelation);

                // Names are HTML-encoded before they become node text. The ID is kept as the
                // node's tag, which GetNodeData later uses as a key.
                structureItems.Add(new StructureItem(rows, nodePosition, HtmlEncoder.HtmlEncode(name), id));
            }

            // List.Sort is not stable, so items with equal Position may come out in any order.
            structureItems.Sort(new NodesPositionComparer<StructureItem>());


            foreach (var structureItem in structureItems)
            {
                var structureRootNode = structureRoot.Nodes.Add(structureItem.NodeName, structureItem.NodeID);
                InsertStructureNodes(structureItem.ChildRows, structureRootNode, dataRelation);
            }

            // Selects the default folder only when nothing is selected and the root has children,
            // so an existing selection is kept.
            if (this.SelectedNode == null && Nodes[0].Nodes.Count != 0)
               SelectDefaultFolder(false);
        }

        /// <summary>
        /// Reads the name, parent and object-class expressions from the structure row and queries
        /// that class. The result is grouped by parent ID and turned into nested nodes under a root
        /// tagged Guid.Empty. Any failure while reading or querying the description is rethrown
        /// with a single message that wraps the cause.
        /// </summary>
        protected void BuildDynamicStructureTree()
        {
            DataTable dynamicStructure = null;
            Node referenceNode;

            Hashtable nodeTable;

            ArrayList addedItems;


            try
            {
                var structureRow = SpsObject["SPSContentClassStructureStatic"];

                string nameExpression = string.Empty;
                string parentExpression = string.Empty;
                string nodeFilterExpression = null;
                Guid objectClass = Guid.Empty;


                nameExpression = (string) structureRow["NodeNameExpression"];
                parentExpression = (string) structureRow["ParentExpression"];
                // ObjectClassID is stored as text. A missing or malformed value throws here, and
                // that exception is wrapped by the catch below.
                objectClass = new Guid((string) structureRow["ObjectClassID"]);

                // The type test skips DBNull, so a missing filter leaves nodeFilterExpression null
                // and no Where is set.
                if (structureRow["NodeFilterExpression"] is string)
                {
                    nodeFilterExpression = (string) structureRow["NodeFilterExpression"];
                }


                // For example, a parent expression "Folder" and a name expression "Title" give "ID
                // AS ID, Folder AS ParentNode, Title AS NodeName". This is why the later code can
                // read the ID, ParentNode and NodeName columns.
                var selection = string.Format("ID AS ID, {0} AS ParentNode, {1} AS NodeName", parentExpression,
                                              nameExpression);

                var sampleFrag = new talnerex.SPS.DataLayer.FragmentRequestBase(objectClass,
                                                                      talnerex.SPS.DataLayer.ColumnSelectOption.Columns,
                                                                      selection);

                if (nodeFilterExpression != null && nodeFilterExpression.Length > 0)
                {
                    sampleFrag.Where = nodeFilterExpression;
                }

                sampleFrag.Load();

                dynamicStructure = sampleFrag.DataSet.Tables[0];
            }
            catch (Exception ex)
            {
                throw new Exception("Incorrect dynamic structure description.", ex);
            }


           // The root is selected at once, so a dynamic tree always starts with the root as its
           // current node.
           referenceNode = this.Nodes.Add(_res.GetTypeString("Root"), Guid.Empty.ToString());
           SelectedNode = referenceNode;

           nodeTable = new Hashtable();

           addedItems = new ArrayList();

            // Rows whose ParentNode is not a Guid, such as DBNull, are grouped under Guid.Empty
            // and so become children of the root.
            foreach (DataRow row in dynamicStructure.Rows)
            {
                var parent = Guid.Empty;
                if (row["ParentNode"] is Guid) parent = (Guid)row["ParentNode"];
                                                    
                if (nodeTable.Contains(parent))
                {
                    var items = (ArrayList)nodeTable[parent];
                    items.Add(row);
                }
                else
                {
                    var items = new ArrayList();
                    items.Add(row);
                    nodeTable.Add(parent, items);
                }
            }
            // Building starts from the Guid.Empty group. Rows whose parent chain never reaches
            // that group are never added to the tree.
            InsertDynamicStructureNodes(nodeTable, Guid.Empty, referenceNode, addedItems);

        }

        /// <summary>
        /// Adds each child row of the given parent and then recurses into that row's own group.
        /// alreadyInTree makes each ID appear at most once, which also ends recursion on cycles
        /// such as A under B and B under A.
        /// </summary>
        private void InsertDynamicStructureNodes(Hashtable childStrucuture, Guid parentNodeId, Node node, ArrayList alreadyInTree)
        {
            if (!childStrucuture.Contains(parentNodeId))
                    return;

            var childNodes = (ArrayList) childStrucuture[parentNodeId];

            foreach (DataRow childRow in childNodes)
            {

                var rowID = (Guid)childRow["ID"];

                if (!alreadyInTree.Contains(rowID))
                {
                    var subNode = node.Nodes.Add(HtmlEncoder.HtmlEncode((string)childRow["NodeName"]), rowID.ToString());
                    alreadyInTree.Add(rowID);
                    InsertDynamicStructureNodes(childStrucuture, rowID, subNode, alreadyInTree);
                }
            }
        }

        /// <summary>
        /// For each related child row, it finds the matching node-table row by ID and skips IDs
        /// that have no such row. The rows are sorted by Position, and each one is added and then
        /// recursed into through the same relation.
        /// </summary>
        protected void InsertStructureNodes(DataRow[] childRows, Node node, System.Data.DataRelation dataRelation)
        {
            var childRowsSorted = new List<StructureRowItem>();
            foreach (DataRow childRow in childRows)
            {
                var rowForPosition = this.StructureNodesDataTable.Rows.Find((Guid) childRow["ID"]);
                if (rowForPosition != null)
                {
                    childRowsSorted.Add(new StructureRowItem(rowForPosition));
                }
            }

            childRowsSorted.Sort(new NodesPositionComparer<StructureRowItem>());

            foreach (var value in childRowsSorted)
            {
                var subNode = node.Nodes.Add(HtmlEncoder.HtmlEncode(value.Row["Name"].ToString()), value.Row["ID"].ToString());
                DataRow[] nestedChildRows = value.Row.GetChildRows(dataRelation);
                if (nestedChildRows.Length != 0)
                {
                    InsertStructureNodes(nestedChildRows, subNode, dataRelation);
                }
            }
        }

        /// <summary>
        /// Walks the association children of dataRow depth-first, skipping those already deleted.
        /// For each child, the descendants are handled first, then the ChildNodes reference is
        /// removed and any default-folder reference to it is dropped. Newly added rows are only
        /// deleted after the loop.
        /// </summary>
        protected void DeleteDescendantRows(DataRow dataRow, List<Guid> subNodeIds)
        {
            var rowsToDelete = new List<DataRow>();
            foreach (DataRow childRow in dataRow.GetChildRows(AssocRelation))
            {
                if (childRow.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                var childId = (Guid)childRow["ID"];
                var row = this.StructureNodesDataTable.Rows.Find(childId);
                // A row in Added state has never been saved, so it is deleted outright. Rows that
                // already existed are only recorded in subNodeIds, at most once each.
                if (row.RowState == DataRowState.Added)
                {
                    rowsToDelete.Add(row);
                }
                //Only append the ID if this row previously existed and could possibly have references in VOs (and not yet added to the list)
                else if (subNodeIds != null && !subNodeIds.Contains(childId))
                {
                    subNodeIds.Add(childId);
                }
                if (row.GetChildRows(AssocRelation).Length != 0)
                {
                    DeleteDescendantRows(row, subNodeIds);
                }
                // Removes the parent-to-child reference held under ChildNodes, from this child
                // back to dataRow.
                SpsObject.RemoveRef("SPSContentClassStructureNodeStatic", virtAttribute, childId, (Guid)dataRow["ID"]);

              

                if (DefaultFolder != Guid.Empty && DefaultFolder == childId)
                {
                    SpsObject.RemoveRef("SPSContentClassStructureStatic", "DefaultFolder",
                                        this.DefaultFolder);
                }
            }
            rowsToDelete.ForEach(dr => dr.Delete());
        }

        /// <summary>
        /// When the ID has no row, this returns straight away, so deleting an ID whose row is
        /// already gone does nothing. That is the case when it was removed together with a parent's
        /// subtree. subNodeIds may be null, as it is when called from DeleteNodeFromSPSObject or
        /// ImportTree.
        /// </summary>
        protected void DeleteRowFromSPSObjectTables(object rowID, List<Guid> subNodeIds)
        {
            DataRow row = this.StructureNodesDataTable.Rows.Find(rowID);
            if (row == null) return;

            // Descendants are removed before the row itself, while the relation can still reach
            // them through it.
            DeleteDescendantRows(row, subNodeIds);

            if (DefaultFolder != Guid.Empty && DefaultFolder == (Guid) row["ID"])
            {
                SpsObject.RemoveRef("SPSContentClassStructureStatic", "DefaultFolder",
                                    this.DefaultFolder);
            }

            Guid rowGuid = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
            Guid rowParentNodeG = ConvertHelper.ParseGuid(row["ParentNode"], Guid.Empty);

            // ParseGuid gives Guid.Empty for a missing parent, so a top-level row has no
            // ParentNode reference to remove.
            if (rowParentNodeG != Guid.Empty)
            {
                SpsObject.RemoveRef("SPSContentClassStructureNodeStatic", "ParentNode",
                                    (Guid) row["ParentNode"], rowGuid);

                DataRow rowToDelete = this.AssocRelation.ChildTable.Rows.Find(rowGuid);
                if (rowToDelete != null && rowToDelete.RowState != DataRowState.Deleted)
                {
                    rowToDelete.Delete();
                }
                // AcceptChanges on a deleted row removes it from its table, so no pending delete
                // is left in the association table.
                if (rowToDelete != null)
                    rowToDelete.AcceptChanges();
            }

            // The row's own ID is added after its descendants' IDs, so a parent comes after its
            // subtree in the list.
            if (subNodeIds != null)
                subNodeIds.Add(rowGuid);

            row.Delete();
            // Deleting a row still in Added state detaches it. Only rows still attached are
            // accepted, which drops them from the table.
            if (row.RowState != DataRowState.Detached)
            {
                row.AcceptChanges();
            }

      
            // Must be so, that CI-Row of deleted Node is deleted first.
            var relatedCIRows =
                SpsObject.ObjectDataSet.Tables[
                    "SPSContentClassStructureNodeStatic-CI"]
                .Rows.Cast<DataRow>()
                         .Where(
                             x => x.RowState == DataRowState.Deleted && ConvertHelper.ParseInt((x["LCID", DataRowVersion.Original]), 0) == 9).ToList();

            // Accepting these deleted CI rows removes them from the table, so they are not left as
            // pending deletes.
            foreach (var relatedCIRow in relatedCIRows)
            {
                relatedCIRow.AcceptChanges();
            }

        }

        /// <summary>
        /// Selects the default folder.
        /// </summary>
        /// <param name="overrideSelectNode">
        /// The override select node if already selected.
        /// </param>
        public void SelectDefaultFolder(bool overrideSelectNode)
        {
            // The tree is searched first by the ID as text and then as a Guid. As a last resort,
            // the root's first child is taken if its tag equals the ID. With overrideSelectNode,
            // the selection is replaced even by null; otherwise it is set only when nothing is
            // selected.
            Guid id = DefaultFolder;
            Node selectNode = this.Find(id.ToString());
            if (selectNode == null)
                selectNode = this.Find(id);
            if (selectNode == null && this.Nodes[0] != null && this.Nodes[0].Nodes != null &&
                this.Nodes[0].Nodes[0] != null && new Guid(this.Nodes[0].Nodes[0].Tag.ToString()) == id)
                selectNode = this.Nodes[0].Nodes[0];
            if (overrideSelectNode)
                this.SelectedNode = selectNode;
            else if (this.SelectedNode == null)
                this.SelectedNode = selectNode;
        }

        /// <summary>
        /// Uses the same three-step lookup as SelectDefaultFolder, with count checks added. The
        /// icon is set as both the normal and the selected image, so it stays the same when the
        /// node is selected.
        /// </summary>
        public void SetDefaultFolderIcon(Guid defaultFolderID)
        {
            var selectNode = Find(defaultFolderID.ToString());
            if (selectNode == null)
                selectNode = this.Find(defaultFolderID);
            if (selectNode == null && this.Nodes.Count > 0 && this.Nodes[0] != null && this.Nodes[0].Nodes != null &&
                this.Nodes[0].Nodes.Count > 0 && this.Nodes[0].Nodes[0] != null && new Guid(this.Nodes[0].Nodes[0].Tag.ToString()) == defaultFolderID)
                selectNode = this.Nodes[0].Nodes[0];
            if (selectNode != null)
            {
                selectNode.ImageUrl = selectNode.SelectedImageUrl =
                                      "/SPS/Images/folder_closed_star_yellow.png";
            }
        }

        /// <summary>
        /// Marks the node of the current DefaultFolder, which is Guid.Empty for non-Static
        /// structures.
        /// </summary>
        public void SetDefaultFolderIcon()
        {
            SetDefaultFolderIcon(DefaultFolder);
        }

        /// <summary>
        /// Imports the tree from XML.
        /// </summary>
        /// <param name="xmlNodeList">The XML node list.</param>
        /// <param name="parentTag">The parent tag.</param>
        protected void ImportTreeNodes(XmlNodeList xmlNodeList, object parentTag)
        {
            // Each XML Node element supplies its Text as the name. A fresh sequential Guid is used
            // as the ID, so IDs from the XML are not kept. Each row is written to the same three
            // tables as in AddNodeToSPSObject, with an empty WhereClause and no Position. Children
            // are then imported with the new Guid as their parent.
            foreach (XmlNode node in xmlNodeList)
            {
                var nodeName = node.SelectSingleNode("Text").InnerText;
                var nodeTag = node.SelectSingleNode("Tag").InnerText;

                DataRow newNodeRow = this.StructureNodesDataTable.NewRow();

                    Guid newValueGuid = talnerex.SPS.DataLayer.SequentialGuid.NewSqlGuid();
                    newNodeRow["ID"] = newValueGuid;
                    newNodeRow["Name"] = nodeName;
                    newNodeRow["WhereClause"] = "";
                newNodeRow["Position"] = DBNull.Value;
                if (parentTag != null)
                    {
                        newNodeRow["ParentNode"] = parentTag;
                    }
                newNodeRow["Structure"] = SpsObject["SPSContentClassStructureStatic"]["ID"];
                newNodeRow["UsedInTypeSPSContentTypeStructureStatic"] =
                   SpsObject["SPSContentClassStructureStatic"]["UsedInTypeSPSContentTypeStructureStatic"];

                    // AddFragment is called before the relation tables get their rows, the same
                    // order used in AddNodeToSPSObject.
                    SpsObject.AddFragment("SPSContentClassStructureNodeStatic", newNodeRow);

                    DataRow newStructureRow = this.DataRelation.ParentTable.NewRow();
                    newStructureRow["ID"] = newValueGuid;
                    if (parentTag != null)
                    {
                        newStructureRow["ParentNode"] = parentTag;
                    }

                    this.DataRelation.ParentTable.Rows.Add(newStructureRow);

                    DataRow newValueRow = this.AssocRelation.ChildTable.NewRow();
                    newValueRow["ID"] = newValueGuid;
                    if (parentTag != null)
                    {
                        newValueRow["ParentNode"] = parentTag;
                    }
                    AssocRelation.ChildTable.Rows.Add(newValueRow);

                

                // Recurses into the nested Nodes/Node elements, passing the new ID so the children
                // link to the row just created.
                if (node.SelectNodes("Nodes/Node").Count > 0)
                {
                    ImportTreeNodes(node.SelectNodes("Nodes/Node"), newValueGuid);
                }
            }
        }

        /// <summary>
        /// Registers the client script.
        /// </summary>
        protected void RegisterClientScript()
        {
            // Registers the script file together with a localised string, and then publishes
            // values as global script variables. Startup scripts use fixed keys, and a second
            // registration with the same type and key is ignored.
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Search/StructureTree.js", false,
                                            new[] {"_resStructTreeEdit"}, new[] {_res.GetTypeString("Manage.Structure")});
            Page.ClientScript.RegisterStartupScript(GetType(), "TreeSturctureIDVariable",
                                                    string.Format("<script>var treeStructureID = '{0}'</script>",
                                                                  StructureID));
            // The ClientID is published with its underscores removed.
            Page.ClientScript.RegisterStartupScript(GetType(), "StructureTreeControlIDVariable", string.Format("<script>var structureTreeControlID = '{0}'</script>",
                                                                      this.ClientID.Replace("_", "")));

            // When no object is loaded, both variables are set to empty strings.
            string structureTypeId = "";
            string structureId = "";
            if (SpsObject != null)
            {
                structureTypeId = SpsObject.ID.ToString();
                structureId = SpsObject.TypeID.ToString();
            }
            Page.ClientScript.RegisterStartupScript(GetType(), "TreeSturctureSPSObjectIDVariable",
                                                    string.Format("<script>var structureSpsObjectID = '{0}'</script>",
                                                                  structureTypeId));
            Page.ClientScript.RegisterStartupScript(GetType(), "TreeSturctureSPSObjectTypeIDVariable", string.Format("<script>var structureSpsObjectTypeID = '{0}'</script>", structureId));


            string rootNodeID = "";
            // The root ID comes from the first node's Tag, and is empty when the tree has no nodes
            // yet, so the tree should be built first.
            if (this.Nodes.Count > 0)
            {
                rootNodeID = this.Nodes[0].Tag.ToString();
            }

            Page.ClientScript.RegisterStartupScript(GetType(), "TreeSturctureRootNodeIDVariable",
                                                    string.Format("<script>var structureTreeRootNodeID = '{0}'</script>",
                                                                  rootNodeID));
        }

        #endregion

        #region Public Accessors

        /// <summary>
        /// Loads the tree by the SPSObject, if available, else by the structureID.
        /// </summary>
        protected virtual void LoadTree()
        {
            // Reading SpsObject can load it from StructureID. If there is neither an object with
            // an ID nor a StructureID, nothing happens.
            if (SpsObject != null && SpsObject.ID != Guid.Empty)
                LoadTree(SpsObject);
            else if (StructureID != Guid.Empty)
                LoadTree(StructureID);
        }

        /// <summary>
        /// Loads the tree by the structureID.
        /// </summary>
        public virtual void LoadTree(Guid structureID)
        {
            // StructureID is set first. The object is built from this ID only when none is held
            // yet; an object already held is passed on as it is.
            StructureID = structureID;
            LoadTree(SpsObject);

            if (WhereClauseChanged != null)
                WhereClauseChanged(this, new EventArgs());
        }

        /// <summary>
        /// Loads the tree by the sps object.
        /// </summary>
        /// <param name="spsObject">The SPS object.</param>
        public virtual void LoadTree(SPSObject spsObject)
        {
            // The node class and relation are made available before building, because
            // BuildStructureTree relies on AssocRelation.
            this.SpsObject = spsObject;
            AddRelatedClassToObject();
            BuildStructureTree();

            if(SpsObject["SPSContentClassStructureStatic"]["Name"] != DBNull.Value)
                structureName = (string)SpsObject["SPSContentClassStructureStatic"]["Name"];

            // Writing the ID back into StructureID keeps it in ViewState, so
            // StructureTree_NodeChanged can reload the tree on a later postback.
            if (SpsObject["SPSContentClassStructureStatic"]["ID"] != DBNull.Value)
                StructureID = (Guid)SpsObject["SPSContentClassStructureStatic"]["ID"];

        }

        /// <summary>
        /// Adds the node to sps object passed in with the parent ID passed in.
        /// </summary>
        /// <param name="nodeName">
        /// The node name.
        /// </param>
        /// <param name="newNodeID">
        /// The new node ID.
        /// </param>
        /// <param name="parentID">
        /// The parent ID.
        /// </param>
        /// <param name="whereClause">
        /// The where clause.
        /// </param>
        /// <param name="nodePosition"></param>
        /// <returns>
        /// The <see cref="DataRow"/>.
        /// </returns>
        public virtual DataRow AddNodeToSPSObject(string nodeName, Guid newNodeID, Guid parentID, string whereClause, int nodePosition)
        {
            // Writes the node to the node table, the DataRelation parent table and the
            // AssocRelation child table under the same ID. When parentID is Guid.Empty, ParentNode
            // is left unset, which marks the row as top-level.
            AddRelatedClassToObject();

            DataRow newNodeRow = this.StructureNodesDataTable.NewRow();
            newNodeRow["ID"] = newNodeID;
            newNodeRow["Name"] = nodeName;
            newNodeRow["Position"] = nodePosition;
            newNodeRow["WhereClause"] = whereClause;
            if (parentID != Guid.Empty)
                newNodeRow["ParentNode"] = parentID;
            newNodeRow["Structure"] = SpsObject["SPSContentClassStructureStatic"]["ID"];
            newNodeRow["UsedInTypeSPSContentTypeStructureStatic"] =
                SpsObject["SPSContentClassStructureStatic"]["UsedInTypeSPSContentTypeStructureStatic"];

            SpsObject.AddFragment("SPSContentClassStructureNodeStatic", newNodeRow);

            DataRow newStructureRow = this.DataRelation.ParentTable.NewRow();
            newStructureRow["ID"] = newNodeID;
            if (parentID != Guid.Empty)
                newStructureRow["ParentNode"] = parentID;
            DataRelation.ParentTable.Rows.Add(newStructureRow);

            DataRow newChildRow = this.AssocRelation.ChildTable.NewRow();
            newChildRow["ID"] = newNodeID;
            if (parentID != Guid.Empty)
                newChildRow["ParentNode"] = parentID;
            this.AssocRelation.ChildTable.Rows.Add(newChildRow);
            // The association row is accepted at once, so it is Unchanged rather than Added.
            newChildRow.AcceptChanges();

            return newNodeRow;
        }

        /// <summary>
        /// Adds a node to the tree.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        /// <param name="newNode">
        /// The new node.
        /// </param>
        /// <param name="whereClause">
        /// The where clause.
        /// </param>
        /// <param name="nodePosition"></param>
        public virtual void AddNode(Node parentNode, Node newNode, string whereClause, int nodePosition)
        {
            // There are three cases. An empty tree with no parent makes the node the root, with
            // parentID left as Guid.Empty. With no parent in a non-empty tree, the node goes under
            // the root and takes the root's tag; for trees built here that tag is Guid.Empty, so
            // the row becomes top-level. Otherwise the node goes under the given parent.
            Guid parentID = Guid.Empty;
            if (this.Nodes.Count == 0 && parentNode == null)
            {
                this.Nodes.Add(newNode);
            }
            else if (this.Nodes.Count > 0 && parentNode == null)
            {
                this.Nodes[0].Nodes.Add(newNode);
                parentID = new Guid(this.Nodes[0].Tag.ToString());
            }
            else if (parentNode != null)
            {
                parentNode.Nodes.Add(newNode);
                parentID = new Guid(parentNode.Tag.ToString());
            }

            string nodeName = newNode.Text;
            // The new node's Tag must parse as a Guid, because it becomes the row ID.
            Guid newNodeID = new Guid(newNode.Tag.ToString());

            AddNodeToSPSObject(nodeName, newNodeID, parentID, whereClause, nodePosition);
        }

        /// <summary>
        /// Deletes the selected node.
        /// </summary>
        public virtual void DeleteSelectedNode(out List<Guid> subNodeIds)
        {
            // The out list is always a new list, and it stays empty when nothing is selected.
            subNodeIds = new List<Guid>();
            if (SelectedNode != null)
            {
            }
            else
                return;
            DeleteNode(this.SelectedNode, subNodeIds);
        }

        /// <summary>
        /// Deletes the node from the tree.
        /// </summary>
        /// <param name="node">The node.</param>
        public virtual void DeleteNode(Node node, List<Guid> subNodeIds)
        {
            // The data rows are removed first, then the tree node is taken out of its parent's
            // collection, or out of the top level when it has no parent.
            if (node == null) return;
            DeleteRowFromSPSObjectTables(node.Tag, subNodeIds);
            if (node.Parent != null)
                node.Parent.Nodes.Remove(node);
            else
                this.Nodes.Remove(node);
        }


        /// <summary>
        /// Deletes the node from SPS object.
        /// </summary>
        /// <param name="nodeID">The node ID.</param>
        public virtual void DeleteNodeFromSPSObject(Guid nodeID)
        {
            // The relation is made available first, because the delete walks AssocRelation.
            AddRelatedClassToObject();
            DeleteRowFromSPSObjectTables(nodeID, null);
        }

        /// <summary>
        /// Gets the where clause of the node.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public virtual string GetWhereClause(Node node)
        {
            // Returns null when the node has no row or its WhereClause is DBNull.
            string whereClause = null;

            DataRow dataRow = GetNodeData(node);

            if (dataRow != null)
            {
                if (dataRow["WhereClause"] != DBNull.Value)
                    whereClause = (string) dataRow["WhereClause"];
            }

            return whereClause;
        }

        /// <summary>
        /// Returns the where clause of the currently selected node.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public virtual string GetWhereClauseCurrent()
        {
            // Custom and any other structure type give null.
            string whereClause;

            switch (StructType)
            {
                case StructureType.Static:
                    whereClause = GetWhereClauseCurrentFromStatic();
                    break;
                case StructureType.Dynamic:
                    whereClause = GetWhereClauseCurrentFromDynamic();
                    break;
                case StructureType.Custom:
                default:
                    whereClause = null;
                    break;
            }

            return whereClause;
        }

        private string GetWhereClauseCurrentFromStatic()
        {
            string whereClause = null;
            Node node = this.SelectedNode;
            if (node != null)
            {
                DataRow dataRow = GetNodeData(node);

                if (dataRow != null)
                {
                    if (dataRow["WhereClause"] != DBNull.Value)
                        whereClause = (string) dataRow["WhereClause"];
                }
            }
            return whereClause;
        }

        /// <summary>
        /// Builds a condition from the structure's FilterExpression and the selected node. No
        /// selection, or the root, gives for example "Folder IS NULL". Any other node gives "Folder
        /// = '&lt;id&gt;'", with single quotes in the ID doubled.
        /// </summary>
        private string GetWhereClauseCurrentFromDynamic()
        {
            string whereClause = null;


            if (SpsObject != null)
            {
                whereClause = (string) SpsObject["SPSContentClassStructureStatic"]["FilterExpression"];

                Node node = this.SelectedNode;
                string nodeId = node != null ? node.Tag.ToString() : Guid.Empty.ToString();

                if (nodeId == Guid.Empty.ToString())
                {
                    whereClause += " IS NULL";
                }
                else
                {
                    whereClause = whereClause + " = '" + nodeId.Replace("'", "''") + "'";


                }
            }
            return whereClause;
        }

        /// <summary>
        /// Adds the rela class to object.
        /// </summary>
        public virtual void AddRelatedClassToObject()
        {
            // Loads the node-class fragments into the held object. The ChildNodes relation is
            // added only when it is not already in the data set, so repeated calls do not add it
            // twice.
            var objectRequest = new talnerex.SPS.DataLayer.ObjectRequest(SpsObject, new[]
                                                            {"SPSContentClassStructureNodeStatic"});
            objectRequest.Load();

            var nodeAssocCI =
                SpsObject.ObjectDataSet.Relations[
                    string.Format("{0}.{1}", "SPSContentClassStructureNodeStatic", virtAttribute)];

            if (nodeAssocCI == null)
            {
                RelationHelper.AddRelatedClassToObject(SpsObject, "SPSContentClassStructureNodeStatic", virtAttribute, false);
            }
        }

        /// <summary>
        /// Imports the tree.
        /// </summary>
        public virtual void ImportTree()
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, loading fetches no external entities or DTDs.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(@"C:\Temp\Structure.xml");

            // Only the Nodes/Node elements under the first child of the document element are
            // imported.
            var xmlNodeList = xmlDoc.DocumentElement.FirstChild.SelectNodes("Nodes/Node");

            // The IDs are collected first, because each delete removes rows from the table and
            // would shift the indexes of the rows still to be visited. IDs of rows already removed
            // together with a parent's subtree are skipped, because the delete finds no row.
            var rowIdsToDelete = new List<object>();
            for (int i = 0; i < this.SpsObject.GetFragmentCount("SPSContentClassStructureNodeStatic"); i++)
            {
                if (
                    this.SpsObject["SPSContentClassStructureNodeStatic", i].RowState != DataRowState.Deleted)
                {
                    DataRow row = this.SpsObject["SPSContentClassStructureNodeStatic", i];
                    rowIdsToDelete.Add(row["ID"]);
                }
            }
            foreach (var rowId in rowIdsToDelete)
                DeleteRowFromSPSObjectTables(rowId, null);

            // The existing nodes are removed before the import, and the tree is rebuilt afterwards
            // from the new rows.
            ImportTreeNodes(xmlNodeList, null);
            BuildStructureTree();
        }

        /// <summary>
        /// Exports the tree.
        /// </summary>
        public virtual void ExportTree()
        {
            // The path is fixed and matches the one ImportTree reads.
            WriteXmlFile(@"C:\Temp\Structure.xml", true, false);
        }

        /// <summary>
        /// Moves the node down.
        /// </summary>
        public virtual void MoveNodeDown()
        {
            // Only the Nodes property of SelectedNode is checked, so a selected node is assumed.
            // For example, A under P with first child B ends as B under P and A under B. B's
            // parent is copied before A's is overwritten, so A's old parent is not lost. The node
            // table receives the Tag as it is; the two relation tables receive it parsed as a
            // Guid.
            if (this.SelectedNode.Nodes.Count > 0)
            {
                // The first child takes the selected node's parent, then the selected node becomes
                // its child. Only the data rows change; the visible tree is not rebuilt here.
                this.StructureNodesDataTable.Rows.Find(this.SelectedNode.FirstNode.Tag)["ParentNode"] = this.StructureNodesDataTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"];
                AssocRelation.ChildTable.Rows.Find(this.SelectedNode.FirstNode.Tag)["ParentNode"] = AssocRelation.ChildTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"];
                AssocRelation.ParentTable.Rows.Find(this.SelectedNode.FirstNode.Tag)["ParentNode"] = AssocRelation.ParentTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"];
                this.StructureNodesDataTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"] = this.SelectedNode.FirstNode.Tag;
                AssocRelation.ChildTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"] = new Guid(this.SelectedNode.FirstNode.Tag.ToString());
                AssocRelation.ParentTable.Rows.Find(this.SelectedNode.Tag)["ParentNode"] = new Guid(this.SelectedNode.FirstNode.Tag.ToString());

            }
        }

        /// <summary>
        /// Handles the NodeChanged event of the StructureTree control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="Infragistics.WebUI.UltraWebNavigator.WebTreeNodeEventArgs"/> instance containing the event data.
        /// </param>
        private void StructureTree_NodeChanged(object sender, Infragistics.WebUI.UltraWebNavigator.WebTreeNodeEventArgs e)
        {
            // Any node change reloads the whole tree from StructureID, which rebuilds every node
            // and raises WhereClauseChanged.
            LoadTree(StructureID);
        }
        #endregion

        /// <summary>
        /// Carries a top-level node's child rows, position, encoded name and ID, so the top-level
        /// nodes can be sorted before they are added.
        /// </summary>
        private class StructureItem : INodePosition
        {
            private DataRow[] _row;
            private Guid _nodeId;
            private string _nodeName;
            private int _nodePosition;

            public StructureItem(DataRow[] row, int nodePosition, string nodeName, Guid nodeId)
            {
                _row = row;
                _nodeId = nodeId;
                _nodeName = nodeName;
                _nodePosition = nodePosition;
            }

            public DataRow[] ChildRows
            {
                get { return _row; }
            }

            public string NodeName
            {
                get { return _nodeName; }
            }

            public Guid NodeID
            {
                get { return _nodeId; }
            }

            public int Position
            {
                get { return _nodePosition; }
            }
        }

        /// <summary>
        /// Wraps a node-table row so child nodes can be sorted. A null row or a table without a
        /// Position column sorts as 0.
        /// </summary>
        private class StructureRowItem : INodePosition
        {
            private DataRow _row;

            public StructureRowItem(DataRow row)
            {
                _row = row;
            }

            public DataRow Row
            {
                get { return _row; }
            }

            public int Position
            {
                get
                {
                    if (_row == null) return 0;
                    if (_row.Table.Columns.Contains("Position"))
                        return (int) _row["Position"];
                    return 0;
                }
            }
        }

        /// <summary>
        /// Orders items by ascending Position; for example, 3 against 5 gives -1 and equal
        /// positions give 0.
        /// </summary>
        private class NodesPositionComparer<T> : IComparer<T> where T : INodePosition
        {
            public int Compare(T x, T y)
            {
                if ((x.Position) < (y.Position))
                {
                    return -1;
                }
                if ((x.Position) == (y.Position))
                {
                    return 0;
                }

                return 1;
            }

        }


        /// <summary>
        /// Lets both item types share the same position comparer.
        /// </summary>
        private interface INodePosition
        {
            int Position { get; }
        }

    }
}
