/*
 * Builds a checkbox tree of the attributes of the object class named by the TabulatorObjectClassID
 * query value, on the first load only. Plain attributes become leaf nodes tagged with their ID.
 * Relation attributes become checkable "virtual" nodes that recurse into the referenced class. The
 * shared usedClasses list stops a relation from being expanded more than once, and the counter
 * field caps the nesting depth.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer;
using Infragistics.WebUI.UltraWebNavigator;
using System.Xml.Schema;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Forms
{
    public class SearchCreate : System.Web.UI.UserControl
    {
        #region --------------- Web-Form-Designer ----------------------
        protected global::talnerex.SPS.WebUI.Components.Controls.Trees.BaseTree searchTree;

        #endregion

        #region ------------------- Events -----------------------------
		protected bool breakIteration;
        /// <summary>
        /// Current nesting depth of relation nodes. It is raised before each recursion and lowered
        /// after it.
        /// </summary>
        protected int counter = 0;
        protected Guid objectClassID;
        private void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                objectClassID = Guid.Empty;
                try
                {
                    // A missing or malformed ID leaves objectClassID as Guid.Empty, because the
                    // exception is swallowed.
                    objectClassID = new Guid(Request.QueryString["TabulatorObjectClassID"]);
                }
                catch
                {
                }
                String className = SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetNameFromID(objectClassID);

                LoadSearchTree(objectClassID, className);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            Logic.ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Forms/SearchCreate.js", false);
            base.OnPreRender(e);
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        public void LoadSearchTree(Guid spsClassGuid, string className)
        {
            Guid[] usedInTypes = SPSDataEngineSchemaReader.ClassUsedInTypes(spsClassGuid);


            Guid[] referencedClasses = SPSDataEngineSchemaReader.TypeGetClasses(usedInTypes[0]);

            SPSReaderAttributeCollection attributes =
                SPSDataEngineSchemaReader.ClassAttributeCollection(spsClassGuid);

            ArrayList usedClasses = new ArrayList();

            // insert virtual node for class
            Node node = searchTree.Nodes.Add(className, className);
            node.CheckBox = CheckBoxes.True;

            if (attributes.Count > 0)
            {
                // Attributes are attached under the first root node, which is the class node added
                // above when the tree is empty.
                this.InsertSearchTreeChildren(attributes, searchTree.Nodes[0], ref usedClasses);
            }
        }

        protected void InsertSearchTreeChildren(SPSReaderAttributeCollection spsReaderAttributeCollection, Node parent, ref ArrayList usedClasses)
        {
            foreach (SPSReaderAttribute attrib in spsReaderAttributeCollection)
            {
                // Plain attributes become leaves with an HTML-encoded name and the attribute ID as
                // tag, without a checkbox.
                if (attrib.RelationRole == AttributeRelationRole.NoRelation)
                {
                    string attributeName = attrib.Name;
                    Guid attributeID = attrib.ID;

                    Node attributeNode = new Node();
                    attributeNode.Text = HtmlEncoder.HtmlEncode(attributeName);
                    attributeNode.Tag = attributeID;
                    // dont check primitive attributes
                    parent.Nodes.Add(attributeNode);

                    continue;
                }

                if (attrib.RelationRole != AttributeRelationRole.NoRelation)
                {
                    // Depth check. Counter values 0 to 5 still create a relation node, so at most
                    // six nested relation levels appear. At depth 6, the rest of that collection
                    // is skipped, including any plain attributes after it.
                    if (counter > 5)
                        break;

                    // Get the name of the class that is referenced by the attribute
                    string relatedAttributeName = attrib.ReferencedClassName;

                    // Get the id of the class that is referenced by the attribute
                    Guid RelatedAttributeId = attrib.ReferencedClassID;
                    String relatedClassName = attrib.ReferencedAttributeName;
                    Guid realtedClassId = attrib.ID;
                    String attributeName = attrib.Name;

                    // The key joins ReferencedAttributeName with the attribute name. Entries are
                    // never removed, so each relation is expanded once per tree across all
                    // branches.
                    if (!usedClasses.Contains(relatedClassName + attributeName))
                    {
                        Node node = new Node();
                        // The node text shows the attribute name plus ReferencedClassName as the
                        // "virtual" part.
                        node.Text = HtmlEncoder.HtmlEncode(attributeName + " (virtual: " + relatedAttributeName + ")");
                        node.Tag = realtedClassId;
                        node.CheckBox = CheckBoxes.True;

                        parent.Nodes.Add(node);
                        usedClasses.Add(relatedClassName + attributeName);
                        counter++;
                        SPSReaderAttributeCollection refereredAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(RelatedAttributeId);
                        if (refereredAttributes.Count > 0)
                        {
                            this.InsertSearchTreeChildren(refereredAttributes, node, ref usedClasses);
                        }
                        counter--;
                    }
                    else
                    {
                        // Meeting again the relation that was expanded first ends the loop for
                        // this collection.
                        if (usedClasses[0].ToString() == relatedClassName + attributeName)
                        {
                            break;
                        }
                    }
                }
            }
        }

    }
}
