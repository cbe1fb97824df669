/*
 * Web form that builds a popup menu of search attributes for one object class. Page_Load clears
 * the menu levels and reads the class Guid from a hidden input on each request. The load button's
 * server click then fills the menu with a keyword entry, a separator, and one item per grid column
 * of that class, sorted by display name. Each item shows encoded display text and keeps the raw
 * expression in its Tag.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Cache;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Engines;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public class SearchMenuGenerator : BaseWebForm
    {
        protected BasicMenu menuClassAttributes;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Button buttonLoadMenu;
        protected HtmlInputHidden hInputObjectClass;
        protected Guid classId;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The menu is set up as a popup with no levels before any items are added.
            menuClassAttributes.WebMenuTarget = Infragistics.WebUI.UltraWebNavigator.WebMenuTarget.PopupMenu;
            menuClassAttributes.Levels.Clear();

            // classId is reset on every request and set only when the hidden field is non-empty; a
            // malformed value makes the Guid constructor throw. Postback click events run after
            // Load, so the click handler sees the value.
            classId = Guid.Empty;

            if (hInputObjectClass.Value != "")
            {
                classId = new Guid(hInputObjectClass.Value);
            }
        }
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonLoadMenu.Click += new EventHandler(this.buttonLoadMenu_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void buttonLoadMenu_Click(object sender, System.EventArgs e)
        {
            // With no class selected, the menu stays empty.
            if (classId != Guid.Empty)
            {
                LoadSearchPopupMenu(classId);
            }
        }

        protected void LoadSearchPopupMenu(Guid spsClassGuid)
        {
            // The first entry carries the "$SearchKeyword$" tag, which GetPickupTable treats as
            // having no pickup.
            AddMenuItemToAttributesMenu("$SearchKeyword$", GetPageString("Text0"));
            AddMenuSeparator();

            ContentGridColumnSorting sorting = GridLayoutManager.GetColumns(spsClassGuid);
            System.Collections.SortedList sortedList = new System.Collections.SortedList();
            // SortedList orders items by display name; columns sharing a display name get a padded
            // key so each one keeps its entry.
            foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in sorting.ContentGridColumnPosition.Rows)
            {
                string sortKey = row.DisplayColumnName;
                while (sortedList.ContainsKey(sortKey)) sortKey += " ";
                sortedList.Add(sortKey, row);
            }
            foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in sortedList.Values)
            {
                string column = row.InternalColumnName;
                // A relation display expression takes the place of the internal column name, and
                // each of its single quotes is replaced by "§".
                if (!row.IsRelationDisplayExpressionNull()) column = row.RelationDisplayExpression.Replace("'", "§");
                // A leading "=" is dropped, so "=Owner.Name" becomes "Owner.Name".
                if (column.StartsWith("=")) column = column.Substring(1, column.Length - 1);

                AddMenuItemToAttributesMenu(column, row.DisplayColumnName);
            }
        }

        protected Infragistics.WebUI.UltraWebNavigator.Item AddMenuItemToAttributesMenu(string attributeInternalName, string attributeDisplayName)
        {
            Infragistics.WebUI.UltraWebNavigator.Item item = new Infragistics.WebUI.UltraWebNavigator.Item();
            // Write name of menu item
            if (attributeDisplayName != null && attributeDisplayName != String.Empty)
                item.Text = attributeDisplayName;
            else
                item.Text = attributeInternalName;
            // Only the displayed text is HTML-encoded; Tag keeps the unencoded internal name.
            item.Text = HtmlEncoder.HtmlEncode(item.Text);
            menuClassAttributes.Items.Add(item);

            item.Tag = attributeInternalName;
            return item;
        }


        protected Infragistics.WebUI.UltraWebNavigator.Item AddMenuSeparator()
        {
            Infragistics.WebUI.UltraWebNavigator.Item item = new Infragistics.WebUI.UltraWebNavigator.Item();

            item.Separator = true;
            menuClassAttributes.Items.Add(item);

            return item;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Registers the client script and adds a client-side OnClick to the load button on
            // every render.
            this.RegisterScriptFile("/SPS/Controls/Search/SearchMenuGenerator.js", false);
            buttonLoadMenu.Attributes.Add("OnClick", "ButtonLoadMenu_Click()");
            base.OnPreRender(e);
        }

    }
}
