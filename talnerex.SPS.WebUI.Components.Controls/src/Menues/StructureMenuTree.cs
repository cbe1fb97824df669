/*
 * Lays out a two-row table with a structure-selection menu above a StructureTreeEx and keeps the
 * two in step. OnInit wires the tree's WhereClauseChanged to this control's own event and wires
 * menu clicks to LoadStructure. OnLoad builds the rows and places the child controls created in
 * the constructor. LoadMenu fills the menu from a table of structures, and a "STRUCTURECHANGED"
 * postback takes a new structure ID from GlobalDataManager and reloads the tree. Loading a
 * structure always raises WhereClauseChanged; a postback change raises StructureChanged after it.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.WebUI.Resources;
using System.Data;
using System.Collections;
using talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    /// <summary>
    /// Zusammengesetztes Control
    /// Control besteht aus
    /// - einem Menü zur Auswahl der Struktur
    /// - StructureTree
    /// </summary>
    public class StructureMenuTree : HtmlTable, INamingContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Ruft den StructureTree des Controls ab.
        /// </summary>
        public StructureTree StructureTree
        {
			get { return StructureTreeEx.StructureTree; }
        }
		public StructureTreeEx StructureTreeEx
		{
			get { return this.structureTreeEx; }
		}
		public BasicMenu StructureTreeMenu
		{
			get { return this.menu; }
		}

        /// <summary>
        /// These properties forward to structureTreeEx and keep no state of their own.
        /// </summary>
        public bool ShowPopupMenu
        {
            get { return this.structureTreeEx.ShowPopupMenu; }
            set { this.structureTreeEx.ShowPopupMenu = value; }
        }

        public bool ShowToolbar
        {
            get { return this.structureTreeEx.ShowToolbar; }
            set { this.structureTreeEx.ShowToolbar = value; }
        }

        public Guid StructureTreeID
        {
            get { return this.structureTreeEx.StructureID; }
            set { this.structureTreeEx.StructureID = value; }
        }

        public event EventHandler StructureChanged;
        public event EventHandler WhereClauseChanged;

        /// <summary>
        /// Re-raises the inner tree's event with this control as sender.
        /// </summary>
        void StructureTree_WhereClauseChanged(object sender, EventArgs e)
        {
            if (this.WhereClauseChanged != null) this.WhereClauseChanged(this, e);
        }

        protected virtual void OnStructureChanged()
        {
            // Loading first means WhereClauseChanged subscribers run before StructureChanged
            // subscribers.
            this.LoadStructure(this.StructureTreeID);

            if (this.StructureChanged != null)
            {
                this.StructureChanged(this, new EventArgs());
            }
        }

        protected HtmlTableCell tableCell1;
        protected HtmlTableCell tableCell2;
        protected HtmlTableCell tableCell3;
        protected StructureTreeEx structureTreeEx;
        protected BasicMenu menu;
        /// <summary>
        /// Konstruktor - Ruft HTML-Tabellen-Eigenschaften auf.
        /// </summary>
        public StructureMenuTree()
        {
            this.Border = 0;
            this.Width = "100%";
            this.Height = "100%";
            this.CellPadding = 0;
            this.CellSpacing = 0;
            this.ID = "StructureMenuTree";
            // The children are created here because properties such as StructureTreeID forward to
            // structureTreeEx and can be set before OnLoad places it in the table.
            this.structureTreeEx = new StructureTreeEx();            
            this.menu = new BasicMenu();
        }

        /// <summary>
        /// Fügt die Controls der Tabelle hinzu.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Rows and cells are created anew on every load.
            HtmlTableRow menuRow = new HtmlTableRow();
            HtmlTableRow treeRow = new HtmlTableRow();

            this.tableCell1 = new HtmlTableCell();
            this.tableCell2 = new HtmlTableCell();
            
            this.Rows.Add(menuRow);
            this.Rows.Add(treeRow);
            
            // The menu row is fixed at 24px and the tree row takes the rest.
            menuRow.Height = "24px";
            treeRow.Height = "100%";

            // Setting MenuStyle restyles the menu's classes and level as SubMenu before the menu
            // is added to the page.
            this.menu.MenuStyle = MenuStyle.SubMenu;
            this.menu.ID = "StructureTreeMenu";
            this.structureTreeEx.ID = "StructureTreeEx";
            // Uses the table's "100%" width, parsed into a Unit.
            this.structureTreeEx.Width = System.Web.UI.WebControls.Unit.Parse(this.Width);
            tableCell1.Controls.Add(menu);
            tableCell2.Controls.Add(structureTreeEx);
            
			menuRow.Cells.Add(tableCell1);
            treeRow.Cells.Add(tableCell2);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Hooked in OnInit so the handlers exist before postback and click events are handled
            // later in the page cycle.
            this.structureTreeEx.StructureTree.WhereClauseChanged += 
                new EventHandler(StructureTree_WhereClauseChanged);
            this.StructureTreeMenu.MenuItemClicked += new MenuItemClickedEventHandler(StructureTreeMenu_MenuItemClicked);
        }      

        public virtual void RaisePostBackEvent(string eventArg)
        {
            // Expects a comma-separated argument such as "STRUCTURECHANGED,x,key", where the third
            // part is the GlobalDataManager key of a Hashtable whose keys are structure GUIDs.
            if (eventArg.StartsWith("STRUCTURECHANGED"))
            {
                string[] args = eventArg.Split(',');
                if (args.Length > 2 && args.GetValue(2) != null)
                {
                    string key = args.GetValue(2).ToString();
                    // The stored table is copied and then removed from GlobalDataManager, so each
                    // key is used once.
                    Hashtable ht = 
                        new Hashtable(GlobalDataManager.GetData<Hashtable>(key));
                    GlobalDataManager.ClearData(key);
                    // With several keys the last one enumerated wins, and Hashtable order is
                    // unspecified; without a third part the current StructureTreeID is reloaded.
                    foreach (Guid structureId in ht.Keys)
                    {
                        this.StructureTreeID = structureId;
                    }
                }
                this.OnStructureChanged();
            }
        }

        protected Item AddStructureMenuItem(Item parentItem, string itemText, string itemTag, string targetUrl)
        {
            Item newItem = new Item();
            // The text is HTML-encoded, the tag and URL are stored as given, and a null parent
            // makes a top-level item.
            newItem.Text = talnerex.SPS.Utility.HtmlEncoder.HtmlEncode(itemText);
            newItem.Tag = itemTag;
            newItem.TargetUrl = targetUrl;
            
            if( parentItem == null)
                menu.Items.Add(newItem);
            else
                parentItem.Items.Add(newItem);

            return newItem;
        }

        public void LoadMenu(Guid searchTabID, DataTable structuresDataTable)
        {
            menu.Items.Clear(); 

            if (structuresDataTable.Rows.Count > 0)
            {
                // The first top-level item is a placeholder that takes the current structure's
                // name and ID; the other structures go beneath it.
                Item userstructureparent = AddStructureMenuItem(null, "","","");
                
                System.Collections.SortedList list = new System.Collections.SortedList();

                int i = 0;
                foreach (DataRow r in structuresDataTable.Rows)
                {
                    // Duplicate names get a running suffix counted over all duplicates, e.g. A, A,
                    // B, A become A, "A 1X?", B, "A 2X?"; the DataRow is changed, so the caller's
                    // table sees the new name.
                    if (list.ContainsKey(r["Name"]))
                    {
                        i++;
                        DataRow row = r;
                        row["Name"] += String.Format(" {0}X?", i);
                    }
                    list.Add(r["Name"], r);
                }

                // SortedList yields the rows ordered by name.
                foreach (DataRow r in list.Values)
                {
                    if (StructureTreeID == (Guid)r["ID"])
                    {
                        userstructureparent.Text = talnerex.SPS.Utility.HtmlEncoder.HtmlEncode(r["Name"].ToString());
                        userstructureparent.Tag = r["ID"];
                    }
                    else
                    {
                        userstructureparent.Items.Add(talnerex.SPS.Utility.HtmlEncoder.HtmlEncode(r["Name"].ToString()), r["ID"]);
                    }
                }
                // Appends a separator under the top item, ahead of the action items added below.
                Item actionparent = menu.Items[0].Items.Add("Separator");
                actionparent.Separator = true;
               
            }
            else
            {
                // With no rows the only top item is this message, and the New action is attached
                // under it.
                AddStructureMenuItem(null, GRM.GetString("NoStrutureFound"), "NoStrutureFound", "");
            }

            Guid structureTypeID =
                SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContentTypeStructureStatic");

            // UniqueID is the first argument of OpenStructureDlg although it is {3} in the format,
            // followed by search tab, structure type and mode.
            string targetUrl =
            string.Format("javascript:OpenStructureDlg('{3}', '{0}', '{1}', '{2}');",
            searchTabID, structureTypeID, "Create", this.UniqueID);

            Item actionitem1 =
                AddStructureMenuItem(menu.Items[0], GRM.GetString("NewStructure"), "NewStructure", targetUrl);

            // Edit is offered only when at least one structure exists.
            if (structuresDataTable.Rows.Count > 0)
            {
                targetUrl =
                string.Format("javascript:OpenStructureDlg('{3}', '{0}', '{1}', '{2}');",
                    searchTabID, structureTypeID, "Modify", this.UniqueID);

                Item actionitem2 =
                     AddStructureMenuItem(menu.Items[0], GRM.GetString("EditStructure"), "EditStructure", targetUrl);
            }
        }

        public void LoadStructure(Guid structureTreeID)
        {
            // Loads the tree and then raises WhereClauseChanged with fresh arguments.
            this.StructureTree.LoadTree(structureTreeID);
            if (this.WhereClauseChanged != null) this.WhereClauseChanged(this, new EventArgs());
        }

        void StructureTreeMenu_MenuItemClicked(object sender, WebMenuItemEventArgs e)
        {
            // Only structure items carry a Guid tag; the placeholder, separator and action items
            // load nothing.
            if (e.Item.Tag is Guid)
                this.LoadStructure((Guid)e.Item.Tag);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Publishes the ClientID without underscores as structureMenuTreeControlID; the string
            // has its own script tags because addScriptTags is not passed.
            this.Page.ClientScript.RegisterStartupScript(
                GetType(), 
                "StructureMenuTreeControlIDVariable", 
                string.Format("<script>var structureMenuTreeControlID = '{0}'</script>", this.ClientID.Replace("_", "")));

            base.OnPreRender(e);
        }
    }
}
