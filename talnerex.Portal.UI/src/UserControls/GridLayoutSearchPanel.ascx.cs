/*
 * Builds a search form from the keyword columns of a grid layout and turns the entered values into
 * a where expression joined by AND or OR. On the first request the condition rows are read from
 * the layout's column configuration. Each render saves them to a hidden form field, and on
 * postback they are rebuilt from that field, so CreateChildControls recreates the same inputs with
 * the same IDs and the posted values land in them. Each row gets one input: a yes/no dropdown for
 * booleans, a pickup dropdown for pickup attributes, and a text box otherwise.
 * GenerateWhereExpression matches each posted row by tag against a freshly read configuration and
 * takes the comparer sign from that configuration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.UI;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;


namespace talnerex.Portal.UI.UserControls
{
    public class GridLayoutSearchPanel : BaseSearchControl
    {
        protected HtmlTable mainTable;
        protected HtmlTable tableSearchCriteria;
        protected PortalButton buttonSearch;
        protected RadioButtonList rblUseOrOperator;
        protected talnerex.Portal.UI.Controls.Panel filtersPanel;

        protected override PortalButton SearchButton
        {
            get
            {
                return buttonSearch;
            }
        }

        /// <summary>
        /// Kept in view state so it survives postbacks. Guid.Empty is returned when nothing has
        /// been stored.
        /// </summary>
        public Guid GridLayoutID
        {
            get
            {
                object gridLayoutId = ViewState["GridLayoutID"];
                return gridLayoutId is Guid ? (Guid)gridLayoutId : Guid.Empty;
            }
            set
            {
                ViewState["GridLayoutID"] = value;
            }
        }

        /// <summary>
        /// Kept in view state like GridLayoutID. It selects the schema attributes, pickup tables
        /// and columns used by every lookup below.
        /// </summary>
        public Guid ObjectClassID
        {
            get
            {
                object objClassId = ViewState["ObjectClassID"];
                return objClassId is Guid ? (Guid)objClassId : Guid.Empty;
            }
            set
            {
                ViewState["ObjectClassID"] = value;
            }
        }

        public bool UseOrOperator
        {
            // Only the value "0" means AND. Any other value, including an empty SelectedValue when
            // no item is selected, is read as OR.
            get { return (rblUseOrOperator.SelectedValue == "0" ? false : true); }
            set { rblUseOrOperator.SelectedValue = (value ? "1" : "0"); }
        }

        protected override void OnLoad(EventArgs e)
        {
            filtersPanel.HeaderText = GetPageString("Panel.Header");

            // The items are added only while the list is empty. On a postback they come back from
            // view state, which keeps the user's choice; on the first request AND is preselected.
            if (rblUseOrOperator.Items.Count == 0)
            {
                ListItem andItem = new ListItem(GetPageString("Operator.AND"), "0");
                andItem.Selected = true;
                rblUseOrOperator.Items.Add(andItem);

                ListItem orItem = new ListItem(GetPageString("Operator.OR"), "1");
                rblUseOrOperator.Items.Add(orItem);
            }

            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The rows are written on every render so that the next postback's
            // LoadSearchConditions can rebuild exactly the inputs that were shown.
            SaveSearchConditions();

            base.OnPreRender(e);
        }
        /// <summary>
        /// These two lists run in parallel: the control at index i was built for the condition row
        /// at index i. GenerateWhereExpression relies on this pairing.
        /// </summary>
        private readonly List<SearchAreaConditionRow> _conditionRows = new List<SearchAreaConditionRow>();
        private readonly List<WebControl> _searchCriteriaControls = new List<WebControl>();

        protected override void CreateChildControls()
        {
            // The rows must be known before any input is built, because the number, kind and order
            // of inputs follow them.
            PrepareSearchingRows();

            HtmlTableRow tr = null;
            HtmlTableRow trEx = null;

            for (int i = 0; i < _conditionRows.Count; i++)
            {
                // Two conditions share each pair of table rows: a label row is added first and the
                // input row below it. With 3 conditions this gives labels 0 and 1, inputs 0 and 1,
                // then label 2 and input 2, with every cell at 50% width.
                if (i % 2 == 0)
                {
                    tr = new HtmlTableRow();
                    trEx = new HtmlTableRow();
                    tableSearchCriteria.Rows.Add(trEx);
                    tableSearchCriteria.Rows.Add(tr);
                }

                SearchAreaConditionRow searchConditionRow = _conditionRows[i];

                HtmlTableCell tdEx = new HtmlTableCell();
                tdEx.Width = "50%";
                trEx.Cells.Add(tdEx);
                tdEx.InnerText = searchConditionRow.AttributeDisplayString;

                HtmlTableCell td = new HtmlTableCell();
                td.Width = "50%";
                tr.Cells.Add(td);

                WebControl searchControl = null;

                if (searchConditionRow.IsBoolean)
                {
                    PortalDropDown drop = new PortalDropDown();
                    searchControl = drop;

                    // add empty item
                    drop.Items.Add("");
                    // The empty first item lets the user leave the condition out.
                    // GenerateWhereExpression drops empty values.
                    drop.Items.Add(new ListItem(GetPageString("No"), "0"));
                    drop.Items.Add(new ListItem(GetPageString("Yes"), "1"));
                    td.Controls.Add(drop);
                }
                else if (searchConditionRow.IsPickup)
                {
                    // An empty value is passed, so no pickup item is preselected when the dropdown
                    // is built.
                    PortalDropDown dd = GetSearchPickup(searchConditionRow.AttributeTag, "");
                    searchControl = dd;
                }
                else
                {
                    TextBox tb = new TextBox();
                    searchControl = tb;
                }

                if (searchControl != null)
                {
                    // The ID comes only from the position. This is why rows must be rebuilt in the
                    // same order on postback, so that posted values map back to the same inputs.
                    searchControl.ID = "SearchCriteria" + i.ToString();
                    searchControl.Width = Unit.Percentage(100);
                    td.Controls.Add(searchControl);
                    _searchCriteriaControls.Add(searchControl);
                }
            }

            base.CreateChildControls();
        }


        private void PrepareSearchingRows()
        {
            // On postback the rows come from the hidden field that was written at the last render.
            // On the first request they come from the grid layout configuration.
            if (IsPostBack)
                LoadSearchConditions();
            else
                GetSearchingRows();
        }

        private PortalDropDown GetSearchPickup(string attrExpression, string attrValue)
        {
            SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassID);

            PortalDropDown dd = new PortalDropDown();
            // The leading empty item means no condition. If no pickup table is found, this empty
            // item is the only entry.
            dd.Items.Add(new ListItem(string.Empty, string.Empty));

            SearchPickupInfo spi = SearchAreaService.GetPickupTable(this.ObjectClassID, attrExpression, schemaAttributes, attrValue);
            if (spi != null)
            {
                foreach (DataRow row in spi.PickupTable.Rows)
                {
                    // The item value comes from the pickup attribute column and the text from the
                    // meta info column of the same row.
                    string value = row[spi.PickupAttribute].ToString();
                    ListItem item = new ListItem(row[spi.MetaInfo].ToString(), value);
                    dd.Items.Add(item);

                    // The match ignores case. For example, attrValue "open" selects an item whose
                    // value is "OPEN".
                    if (!string.IsNullOrEmpty(attrValue) && value.ToUpper() == attrValue.ToUpper())
                        item.Selected = true;
                }
            }

            return dd;
        }

        #region store and load search fields
        /// <summary>
        /// Format is fields joined by '#' and rows joined by '|', for example
        /// "Title#0#0#Subject#3". A '|' anywhere, or a '#' inside a tag, would split the row
        /// wrongly on load.
        /// </summary>
        private void SaveSearchConditions()
        {
            StringBuilder rowSerialized = new StringBuilder();

            foreach (SearchAreaConditionRow rowCondition in _conditionRows)
            {
                if (rowSerialized.Length > 0) rowSerialized.Append("|");
                rowSerialized.AppendFormat("{0}#{1}#{2}#{3}#{4}",
                    rowCondition.AttributeDisplayString, rowCondition.IsBoolean ? "1" : "0",
                    rowCondition.IsPickup ? "1" : "0", rowCondition.AttributeTag, (int)rowCondition.ComparerSign);
            }

            // The field name must match the Request.Form key that LoadSearchConditions reads.
            Page.ClientScript.RegisterHiddenField("SearchAreaConditionRows", rowSerialized.ToString());
        }

        private void LoadSearchConditions()
        {
            // The list is cleared first so that rows are never added twice if this method runs
            // more than once.
            _conditionRows.Clear();

            string conditionRowsVal = Request.Form["SearchAreaConditionRows"];
            if (string.IsNullOrEmpty(conditionRowsVal)) return;

            string[] conditionRows = conditionRowsVal.Split('|');

            foreach (string row in conditionRows)
            {
                string[] parts = row.Split('#');
                // Rows with fewer than five parts are dropped; the last four parts are read from
                // the end, so extra parts belong to the display string.
                if (parts.Length > 4)
                {
                    int n = parts.Length;
                    SearchAreaConditionRow rowCondition = new SearchAreaConditionRow();
                    // Only these five values come back on postback. IsRemovable, IsChangeable,
                    // SearchBoxWidth and AttributeType keep their defaults on rows restored here.
                    rowCondition.AttributeDisplayString = string.Join("#", parts, 0, n - 4);
                    rowCondition.IsBoolean = parts[n - 4] == "1";
                    rowCondition.IsPickup = parts[n - 3] == "1";
                    rowCondition.AttributeTag = parts[n - 2];
                    // The last part must be an integer, or int.Parse throws.
                    rowCondition.ComparerSign = (ComparerOperation)int.Parse(parts[n - 1]);
                    _conditionRows.Add(rowCondition);
                }
            }
        }
        #endregion

        #region search methods
        protected override string GenerateWhereExpression()
        {
            StringBuilder whereExpr = new StringBuilder();
            string operatorString = (UseOrOperator ? " OR " : " AND ");
            SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassID);

            // The configuration is read again here, so the comparer sign and tag used for the
            // query come from the current layout and not from the posted text.
            List<SearchAreaConditionRow> configuredRows = new List<SearchAreaConditionRow>();
            AddSearchingRows(configuredRows);

            for (int i = 0; i < _searchCriteriaControls.Count; i++)
            {
                WebControl ctrl = _searchCriteriaControls[i];
                string postedTag = _conditionRows[i].AttributeTag;
                // Tags are compared ordinally. A posted row whose tag is no longer configured is
                // skipped and adds no condition.
                int configuredIndex = configuredRows.FindIndex(r => string.Equals(r.AttributeTag, postedTag, StringComparison.Ordinal));
                if (configuredIndex < 0) continue;

                SearchAreaConditionRow rowCondition = configuredRows[configuredIndex];

                // A '$' in the stored tag stands for a single quote in the expression, so
                // "=A($x$)" becomes "=A('x')".
                string attrExpression = rowCondition.AttributeTag.Replace('$', '\'');

                string attrValue = null;
                if (ctrl is TextBox)
                    attrValue = (ctrl as TextBox).Text;
                else if (ctrl is DropDownList)
                {
                    // Only tags that start with "=" have their type looked up. For Picklist and
                    // Boolean the selected value is turned into display text by GetPickupText; in
                    // every other case the item text is used directly.
                    if (attrExpression.StartsWith("="))
                    {
                        AttributeType attrType = GridLayoutManager.GetAttributeType(this.ObjectClassID, attrExpression);

                        switch (attrType)
                        {
                            case AttributeType.Picklist:
                            case AttributeType.Boolean:
                                attrValue = (ctrl as DropDownList).SelectedValue;
                                attrValue = GetPickupText(rowCondition, attrValue, schemaAttributes);
                                break;
                            default:
                                attrValue = (ctrl as DropDownList).SelectedItem.Text;
                                break;
                        }
                    }
                    else
                    {
                        attrValue = (ctrl as DropDownList).SelectedItem.Text;
                    }
                }

                // Inputs left empty add nothing, so an all-empty form yields an empty string.
                if (!string.IsNullOrEmpty(attrValue))
                {
                    // The sign is passed by ref, so the call can change it on the configured row.
                    string currentCondition = GridLayoutManager.BuildKeywordLikeClause(
                        this.ObjectClassID, this.GridLayoutID, attrValue, attrExpression, ref rowCondition.ComparerSign);

                    if (!string.IsNullOrEmpty(currentCondition))
                    {
                        // The operator is written only between conditions. For example, conditions
                        // A and B with OR selected give "A OR B".
                        if (whereExpr.Length > 0)
                            whereExpr.Append(operatorString);

                        whereExpr.Append(currentCondition);
                    }
                }
            }

            return whereExpr.ToString();
        }

        private string GetPickupText(SearchAreaConditionRow row, string value, SPSReaderAttributeCollection schemaAttributes)
        {
            // Null or empty values are returned unchanged.
            if (string.IsNullOrEmpty(value)) return value;

            // The tag is first tried as given and then with a leading "=", so attributes stored in
            // either form are found.
            SearchAttributeInfo attrInfo = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, row.AttributeTag, schemaAttributes);
            if (!attrInfo.IsSearchAttribute)
                attrInfo = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, "=" + row.AttributeTag, schemaAttributes);

            if (attrInfo.IsSearchAttribute)
            {
                // This mirrors the pickup rule in AddSearchingRows, but it also accepts State or
                // Reason when the value parses as an integer. ParseInt returns -1 on failure, so
                // the value "-1" counts as not parsed.
                if (attrInfo.SPSAttribute != null 
                    && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Unspecified 
                    && ((attrInfo.SPSAttribute.BelongsToClass != "SPSCommonClassBase"
                        || (attrInfo.SPSAttribute.BelongsToClass == "SPSCommonClassBase" 
                            && attrInfo.SPSAttribute.Name != "State"
                            && attrInfo.SPSAttribute.Name != "Reason")
                        )
                        || ConvertHelper.ParseInt(value, -1) != -1)
                   )
                {
                    int pickupId;
                    if (int.TryParse(value, out pickupId))
                    {
                        PickupItemsProvider prov = new PickupItemsProvider(attrInfo.SPSAttribute);

                        // The provider is filtered to the single pickup id. For example, value "7"
                        // gives "<PickupAttributeName>=7".
                        prov.WhereClause = string.Format("{0}={1}",
                            attrInfo.SPSAttribute.PickupAttributeName, pickupId);

                        PickupItem[] items = prov.GetItems();
                        // The display string replaces the id only when exactly one item matches.
                        // Otherwise the numeric value is returned as it was.
                        if (items != null && items.Length == 1)
                            value = items[0].DisplayString;
                    }
                }
            }

            return value;
        }
        #endregion

        public override HtmlTable MainTableControl
        {
            get { return mainTable;  }
        }

        #region retrieve searching expression panel info
        private int GetSearchingRows()
        {
            AddSearchingRows(_conditionRows);
            return _conditionRows.Count;
        }

        private void AddSearchingRows(List<SearchAreaConditionRow> rows)
        {
            // Rows are built only when the layout has columns and a column named IsKeyword. In any
            // other case nothing is added.
            ContentGridColumnSorting gridColumns = GridLayoutManager.GetColumns(this.ObjectClassID, this.GridLayoutID);

            if (gridColumns.ContentGridColumnPosition.Rows.Count > 0 && gridColumns.ContentGridColumnPosition.Columns.Contains("IsKeyword"))
            {
                SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassID);

                // column name should be included in grid layout's column set
                foreach (ContentGridColumnSorting.ContentGridColumnPositionRow columnRow in gridColumns.ContentGridColumnPosition.Rows)
                {
                    // displaycolumn is 1 because the attribute have to be visible in content grid
                    if (columnRow.IsKeyword != 1 || columnRow.DisplayColumn != 1) continue;

                    SearchAreaConditionRow row = new SearchAreaConditionRow();
                    row.AttributeTag = columnRow.InternalColumnName;
                    row.AttributeDisplayString = columnRow.DisplayColumnName;
                    row.IsRemovable = false;
                    row.IsChangeable = true;
                    row.SearchBoxWidth = columnRow.ColumnWidth;

                    SearchAttributeInfo searchAttrInfo = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, row.AttributeTag, schemaAttributes);
                    // Columns whose expression cannot be searched are left out completely.
                    if (!searchAttrInfo.IsSearchAttribute) continue;

                    SPSReaderAttribute attr = searchAttrInfo.SPSAttribute;
                    if (attr != null)
                    {
                        if (attr.AttributeValueType == AttributeType.Boolean)
                        {
                            row.IsBoolean = true;
                        }

                        // Attributes with an unspecified pickup attribute become pickup rows,
                        // except State and Reason of the common base class, which are handled
                        // below.
                        if (attr.PickupAttribute == PickupAttribute.Unspecified 
                            && (attr.BelongsToClass != "SPSCommonClassBase" ||
                                (attr.BelongsToClass == "SPSCommonClassBase" 
                                && attr.Name != "State" 
                                && attr.Name != "Reason"
                                )
                               )
                           )
                        {
                            row.IsPickup = true;
                        }

                        // State and Reason become pickup rows as soon as any type that uses the
                        // class has a StateGroup meta value. The loop stops at the first one
                        // found.
                        if (attr.Name == "State" || attr.Name == "Reason")
                        {
                            Guid[] usedTypes = SPSDataEngineSchemaReader.ClassUsedInTypes(this.ObjectClassID);

                            foreach (Guid typeId in usedTypes)
                            {
                                if (!string.IsNullOrEmpty(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "StateGroup")))
                                {
                                    row.IsPickup = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The order matters. The forced type is applied first, and then a schema
                    // attribute, if there is one, overrides the sign. Without a schema attribute
                    // PrepareCompareSign sets a default sign, so the forced type is applied again
                    // and wins.
                    PrepareForcedCompareSign(row, columnRow);

                    PrepareCompareSign(row, searchAttrInfo);

                    if (searchAttrInfo.SPSAttribute == null)
                        PrepareForcedCompareSign(row, columnRow);

                    rows.Add(row);
                }
            }
        }

        /// <summary>
        /// This does something only when the column has a forced type. The forced type sets the
        /// sign and the attribute type, and a forced Boolean also marks the row as boolean.
        /// </summary>
        private static void PrepareForcedCompareSign(SearchAreaConditionRow rowSearch, ContentGridColumnSorting.ContentGridColumnPositionRow row)
        {
            if (!row.IsForcedTypeNull())
            {
                AssignCompareSign((AttributeType)row.ForcedType, ref rowSearch.ComparerSign, rowSearch.IsPickup);
                rowSearch.AttributeType = (AttributeType)row.ForcedType;

                if (rowSearch.AttributeType == AttributeType.Boolean)
                    rowSearch.IsBoolean = true;
            }
        }

        /// <summary>
        /// With a schema attribute, the type and sign come from it. Without one, booleans compare
        /// with Equality and everything else with Contains.
        /// </summary>
        private static void PrepareCompareSign(SearchAreaConditionRow rowSearch, SearchAttributeInfo searchAttrInfo)
        {
            if (searchAttrInfo.SPSAttribute != null)
            {
                rowSearch.AttributeType = searchAttrInfo.SPSAttribute.AttributeValueType;
                AssignCompareSign(rowSearch.AttributeType, ref rowSearch.ComparerSign, rowSearch.IsPickup);
            }
            else
            {
                rowSearch.ComparerSign = (rowSearch.IsBoolean ? ComparerOperation.Equality : ComparerOperation.Contains);
            }
        }

        /// <summary>
        /// Types not listed leave the sign unchanged. For Picklist, a pickup row compares with
        /// Equality and any other row with Mathematic.
        /// </summary>
        private static void AssignCompareSign(AttributeType attrType, ref ComparerOperation comparerOperator, bool isPickup)
        {
            switch (attrType)
            {
                case AttributeType.String:
                case AttributeType.StringLong:
                case AttributeType.Mail:
                case AttributeType.ImageURI:
                    comparerOperator = ComparerOperation.Contains;
                    break;

                case AttributeType.Picklist:
                    comparerOperator = (isPickup ? ComparerOperation.Equality : ComparerOperation.Mathematic);
                    break;

                case AttributeType.SmallInteger:
                case AttributeType.LongInteger:
                case AttributeType.Currency:
                case AttributeType.Decimal:
                    comparerOperator = ComparerOperation.Mathematic;
                    break;
            }
        }
        #endregion
    }
}
