using System;
using System.Collections;
using System.Collections.Generic;

using System.Data;

using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

using talnerex.SPS.WebUI.Resources;

using Infragistics.WebUI.UltraWebToolbar;
using talnerex.SPS.DataLayer;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Toolbars
{
    public class FilterToolbar : BasicToolbar
    {
		protected DataTable filtersDataTable;

		public DataTable FiltersDataSource
		{
			get
			{
				if (filtersDataTable == null)
					filtersDataTable = (DataTable)ViewState["FiltersDataTable"];
				return filtersDataTable;
			}
			set
			{
                filtersDataTable = value;
                ViewState["FiltersDataTable"] = filtersDataTable;

                foreach (DataRow row in filtersDataTable.Rows)
                {
                    AddFilter(Convert.ToString(row["Text"]), (string)row["Tag"]);
                }
            }
		}

        public event System.EventHandler WhereClauseChanged;
		public FilterToolbar()
        {
            //
			// Initialize toolbar.
			//
			Height = Unit.Pixel(24);
            Width = Unit.Percentage(100);
            BorderStyle = BorderStyle.Outset;
            BorderWidth = Unit.Pixel(1);

			ItemWidthDefault = Unit.Pixel(110);
			ItemSpacing = 2;
			ItemPadding = 0;

			SelectedStyle.BorderStyle = BorderStyle.Inset;
			SelectedStyle.BorderWidth = Unit.Pixel(1);
			SelectedStyle.BackColor = Color.Gainsboro;

			HoverStyle.BorderStyle = BorderStyle.Inset;
			HoverStyle.BorderWidth = Unit.Pixel(1);
			HoverStyle.Cursor = Infragistics.WebUI.Shared.Cursors.Hand;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.ButtonClicked += new UltraWebToolbar.ButtonClickedEventHandler(FilterToolbar_ButtonClicked);

		}

		public virtual TBarButton AddFilter(string text, string key)
		{
			TBarButton newButton = Items.AddButton(text, key);
            newButton.ToolTip = key;
            newButton.TargetURL = "";
            newButton.ToggleButton = true;
            newButton.Selected = false;
            newButton.TargetFrame = "";
            newButton.DefaultStyle.BorderWidth = Unit.Pixel(1);
            newButton.DefaultStyle.BorderStyle = BorderStyle.Outset;

			newButton.SelectedStyle.BorderStyle = BorderStyle.Inset;
			newButton.SelectedStyle.BorderWidth = Unit.Pixel(1);
			newButton.HoverStyle.BorderStyle = BorderStyle.Inset;
			newButton.HoverStyle.BorderWidth = Unit.Pixel(1);

            return newButton;
		}

		public virtual TBarButton AddFilter(string text, string key, string image)
		{
			TBarButton newButton = AddFilter(text, key);
			newButton.Image = image;
			return newButton;
		}

        /// <summary>
        /// In addition to AddFilter. By default this call the AddFilter method. When object fetchet by a filter is changed, override AddFilter.
        /// </summary>
        public virtual TBarButton AddToolbarButton(string text, string key, string image)
        {
            TBarButton newButton = AddFilter(text, key);
            newButton.Image = image;
            return newButton;
        }

		public virtual void ToggleFilterButton(ref TBarButton tBarButton, bool isButtonDown)
		{
		}

		public virtual DataTable CreateFiltersDataTable()
		{
			DataTable dataTable = new DataTable();

			dataTable.Columns.Add("Text", typeof(String));
			dataTable.Columns.Add("Tag", typeof(String));
			dataTable.Columns.Add("WhereClause", typeof(String));
			return dataTable;
		}

        /// <summary>
        /// Retrieves where clause expression for given tag.
        /// </summary>
        /// <param name="tag">matching tag e.g. "KVP_ALL"</param>
        /// <returns>where clause expression e.g. "` = N'KVP_ALL'</returns>
        public virtual string FilterGetWhereClause(string tag)
        {
            string result = null;

            DataRow[] filtersDataRows = FiltersDataSource.Select("Tag = '" + tag + "'");

            if (filtersDataRows.Length == 1)
                result = (string)((DataRow)filtersDataRows.GetValue(0))["WhereClause"];
            return result; 
        }

        public virtual void ToggleSearchFilterButtons(TBarButton pressedButton, bool isButtonDown)
        {
            if (pressedButton.Key == "ALL")
            {
                // make ALL button up even if the user ticked it.
                    ICollection items = Items;
                    //Search all filter buttons inside Filter toolbar.
                    foreach (TBObject tbObject in items)
                    {
                        if (tbObject.GetType() == typeof(TBarButton))
                        {
                            TBarButton tbButton = (TBarButton)tbObject;
                            tbButton.Pressed(isButtonDown);
                        }
                    }
            }
            else
            {
                bool isAllPressed = Items.FromKeyButton("ALL").Selected;
                // go through the search filters and if ALL, unselect all the other search filter buttons.
                ICollection items = Items;
                //Search all filter buttons inside Filter toolbar.
                foreach (TBObject tbObject in items)
                {
                    if (tbObject.GetType() == typeof(TBarButton))
                    {
                        TBarButton tbButton = (TBarButton)tbObject;

                        // If ALL is pressed while user have selected something else toggle everything.
                        // Else If ALL toolbar button is unselected toggle on other search filter buttons only.
                        if (isAllPressed)
                        {
                            Items.FromKeyButton("ALL").Selected = false;
                        }
                        else
                        {
                            tbButton.Pressed(false);
                        }
                    }
                }

                // If pressedButton is other then ALL, toggle ALL to false if it is on.
                if (Items.FromKeyButton("ALL").Selected)
                {
                    Items.FromKeyButton("ALL").Selected = false;
                }

                // Toggle user's print button.
                pressedButton.Pressed(isButtonDown);
            }
        }

        /// <summary>
        /// Create where clause expression by adding together where clause expression of all pressed button.
        /// </summary>
        /// <returns>e.g.: "`KVP_ALL` = N'KVP_ALL' or `KVP_CA` = N'KVP_CA'"</returns>
        public virtual string BuildSelectedFiltersWhereClause()
        {
            bool isFirstWhereExpression = true;
            string whereClouse = null;
            ICollection items = Items;
            //Search all filter buttons inside Filter toolbar.
            foreach (TBObject tbObject in items)
            {
                if (tbObject.GetType() == typeof(TBarButton))
                {
                    TBarButton tbButton = (TBarButton)tbObject;

                    if (tbButton.Selected && tbButton.Key != "ALL")
                    {
                        string whereExpession = this.FilterGetWhereClause(tbButton.Key);
                        if (isFirstWhereExpression)
                        {
                            whereClouse = whereExpession;
                            isFirstWhereExpression = false;
                        }
                        else
                        {
                            if (whereExpession != null && whereExpession != "")
                                whereClouse += " or " + whereExpession;
                        }
                    }
                }
            }
            if (whereClouse != null)
            {
                whereClouse = String.Format(" ( {0} ) ", whereClouse);
            }
            return whereClouse;
        }


        /// <summary>
        /// Convert a data table filled with class IDs to Filters data table. More filters are added if there is some differensiation between classes and object classes. Condition can than be set with tag.
        /// </summary>
        /// <remarks>
        /// - Object class should always be there.
        /// - Other object are if they exist
        /// - Class: Example, tag = SPSCISoftwareModel -> whereClause = 'IsUsedInType(SPSCISoftwareModel)'
        /// - Object class: Allways the ObjectClass
        /// </remarks>
        public DataTable GetTypesFilterDataTable(DataTable allTypesDataTable)
        {
            DataTable dataTable = CreateFiltersDataTable();

            foreach (DataRow rowIn in allTypesDataTable.Rows)
            {
                string idTag;

                try
                {
                    idTag = SPSDataEngineSchemaReader.TypeGetNameFromID((Guid)rowIn["NewObjectType"]);
                }
                catch
                {
                    continue;
                }


                DataRow rowOut;
                rowOut = dataTable.NewRow();

                if (rowIn["TypeDisplayName"] != DBNull.Value)
                    rowOut["Text"] = (String)rowIn["TypeDisplayName"];
                rowOut["Tag"] = idTag;
                rowOut["WhereClause"] = String.Format("IsUsedInType({0})", idTag);
                dataTable.Rows.Add(rowOut);

            }
            return dataTable;
        }

        public virtual bool BuildFilterToolBar(DataTable allObjectClassTypesDataTable)
        {
            DataTable classesDataTable = GetTypesFilterDataTable(allObjectClassTypesDataTable);


            bool isDataAndFiltersExists = false;


            if (classesDataTable.Rows.Count == 1)
            {
                // Object class and no classes -> Turn search filter off.
                this.Visible = false;
            }
            else if (classesDataTable.Rows.Count > 1)
            {
                // Show ALL as default
                TBarButton b = AddFilter(GRM.GetString("Filter.All"), "ALL");
                b.DefaultStyle.Width = (Unit.Pixel(60));

                // Sources classes to Filter builder.
                FiltersDataSource = classesDataTable;
                isDataAndFiltersExists = true;
            }
            return isDataAndFiltersExists;
        }


        #region event handlers

        private void FilterToolbar_ButtonClicked(object sender, ButtonEvent e)
        {
            ToggleSearchFilterButtons(e.Button, e.buttonDown);

            if (WhereClauseChanged != null)
            {
                WhereClauseChanged(this, new EventArgs()); 
            }
        }

        #endregion event handlers
	}
}
