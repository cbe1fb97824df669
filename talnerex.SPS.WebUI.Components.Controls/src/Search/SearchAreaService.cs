/*
 * Supplies the pickup (drop-down) data and controls for search condition rows. The Ajax methods
 * either render a date picker to HTML markup or return an HtmlSelect built by GetSearchPickup.
 * GetSearchPickup fills its items from GetPickupTable, which resolves the search attribute through
 * GridLayoutManager, takes that attribute's pickup table and filters and sorts it. For "Reason"
 * and "State" attributes, the rows are limited to the state groups of the relevant object types,
 * optionally restricted to the types configured for a tabulator. The shorter GetPickupTable
 * overloads forward to the six-argument one with an empty display value, Guid.Empty or null
 * allowed types.
 */
using Ajax;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Engines;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.DatePicker;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public sealed class SearchAreaService
    {
        /// <summary>
        /// Collects "Expression-ObjectID" attribute expressions that come right after a different
        /// attribute in visiting order. One instance is shared across all expressions of a table,
        /// so _addNext carries over between them. GetClassIdForExpression uses the last collected
        /// entry.
        /// </summary>
        private class FindLastRelationVisitor : BaseExpressionVisitor
        {
            #region Public members

            /// <summary>
            /// List with found attribute qualifiers
            /// </summary>
            public List<AttributeExpression> Attributes = new List<AttributeExpression>();

            #endregion

            #region Private members

            /// <summary>
            /// Are attribute qualifiers still recognized?
            /// </summary>
            private bool _addNext = false;

            #endregion

            #region Public methods

            /// <summary>
            /// Visit the AttributeExpression
            /// </summary>
            /// <param name="expression">The attribute expression</param>
            public override BaseExpression Visit(AttributeExpression expression)
            {
                // The ObjectID entry is added only when the previously visited attribute was not
                // an ObjectID. In a chain A -> ObjectID -> ObjectID, the first ObjectID is added
                // and the second is not.
                if (_addNext && expression.AttributeName == "Expression-ObjectID")
                {
                    Attributes.Add(expression);
                }
                _addNext = (expression.AttributeName != "Expression-ObjectID");

                // The child is visited before base.Visit returns, so the walk goes depth-first
                // along the chain and _addNext always reflects the parent attribute.
                if (expression.ChildExpression != null)
                {
                    expression.ChildExpression.AcceptVisitor(this);
                }

                return base.Visit(expression);
            }

            #endregion
        }

        /// <summary>
        /// Renders a full-width DatePicker whose ID and name attribute are both controlID and
        /// returns its HTML markup. clientID is not read.
        /// </summary>
        [AjaxMethod()]
        public static string GetDateControl(string clientID, string controlID)
        {
            DatePicker.DatePicker picker = new DatePicker.DatePicker();
            picker.Width = Unit.Percentage(100);

            picker.ID = controlID;
            picker.Attributes.Add("name", controlID);
            StringBuilder sb = new StringBuilder();
            HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(sb));
            picker.RenderControl(writer);

            return sb.ToString();
        }

        [AjaxMethod()]
        public static HtmlSelect GetpickupControl(string clientID, string classID, string attributeExpression, string rowIndex, string tabulatorId, string[] allowedTypes)
        {
            int intRowIndex;
            // A rowIndex that does not parse as an int throws ArgumentNullException. classID and
            // tabulatorId must be Guid strings, or the Guid constructor throws. No value is
            // passed, so nothing is preselected.
            if (!int.TryParse(rowIndex, out intRowIndex))
                throw new ArgumentNullException("rowIndex");
            return GetSearchPickup(clientID, new Guid(classID), attributeExpression, string.Empty, intRowIndex, new Guid(tabulatorId), allowedTypes);
        }

        private static HtmlSelect GetSearchPickup(string ClientID, Guid ObjectClassID, string attrExpression, string attrValue, int rowCount, Guid tabulatorId, string[] allowedTypes)
        {
            SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(ObjectClassID);

            // For example, ClientID "grid1" and rowCount 3 give "grid1_Row3Keyword". The same text
            // is used as both ID and NAME.
            string controlID = string.Format("{0}_Row{1}Keyword", ClientID, rowCount);

            var result = new HtmlSelect();
            result.Attributes.Add("onkeydown", "checkExprForSearch(this,event)");
            result.Attributes.Add("spanTableCssClass", "SPSDropDownGreySpanTable");
            result.Attributes.Add("NAME", controlID); result.ID = controlID;
            result.Style.Value = "width:100%;border-style:none;border-width:0px;";
            // The leading empty item lets the select show no choice.
            result.Items.Add(new ListItem(string.Empty, string.Empty));

            SearchPickupInfo pickup = GetPickupTable(ObjectClassID, attrExpression, schemaAttributes, tabulatorId, allowedTypes);
            if (pickup != null)
            {
                foreach (DataRow row in pickup.PickupTable.Rows)
                {
                    // Each item takes its value from the pickup attribute column and its text from
                    // the column named in MetaInfo (DisplayExpression).
                    string rowVal = row[pickup.PickupAttribute].ToString();
                    var listItem = new ListItem(row[pickup.MetaInfo].ToString(), rowVal);
                    result.Items.Add(listItem);

                    if (!string.IsNullOrEmpty(attrValue))
                    {
                        // The comparison ignores case through ToUpper, and every row that matches
                        // is marked Selected.
                        if (rowVal.ToUpper() == attrValue.ToUpper())
                        {
                            listItem.Selected = true;
                        }
                    }
                }
            }

            return result;
        }
        public static SearchPickupInfo GetPickupTable(Guid ObjectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes)
        {
            return GetPickupTable(ObjectClassID, attrExpression, schemaAttributes, string.Empty, Guid.Empty);
        }

        public static SearchPickupInfo GetPickupTable(Guid ObjectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes, Guid tabulatorId)
        {
            return GetPickupTable(ObjectClassID, attrExpression, schemaAttributes, string.Empty, tabulatorId);
        }

        public static SearchPickupInfo GetPickupTable(Guid objectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes, Guid tabulatorId, string[] allowedTypes)
        {
            return GetPickupTable(objectClassID, attrExpression, schemaAttributes, string.Empty, tabulatorId, allowedTypes);
        }

        public static SearchPickupInfo GetPickupTable(Guid ObjectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes, string attrDisplayValue)
        {
            return GetPickupTable(ObjectClassID, attrExpression, schemaAttributes, attrDisplayValue, Guid.Empty);
        }


        public static SearchPickupInfo GetPickupTable(Guid ObjectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes, string attrDisplayValue, Guid tabulatorId)
        {
            return GetPickupTable(ObjectClassID, attrExpression, schemaAttributes, attrDisplayValue, tabulatorId, null);
        }

        /// <summary>
        /// Gets the pickup table.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="attrExpression">The attr expression.</param>
        /// <param name="schemaAttributes">The schema attributes.</param>
        /// <param name="attrDisplayValue">The attr display value.</param>
        /// <param name="tabulatorId">The tabulator identifier.</param>
        /// <param name="allowedTypes">list the specify the states allowed in pickup.</param>
        /// <returns></returns>
        public static SearchPickupInfo GetPickupTable(Guid objectClassID, string attrExpression, SPSReaderAttributeCollection schemaAttributes, string attrDisplayValue, Guid tabulatorId, string[] allowedTypes)
        {
            // An empty expression or the "$SearchKeyword$" entry has no pickup, so null is
            // returned.
            if(string.IsNullOrEmpty(attrExpression) || attrExpression == "$SearchKeyword$") return null;
            // Get search attribute info
            BoundControls.SearchAttributeInfo attrInfo = GridLayoutManager.IsExpressionEnableSearch(objectClassID, attrExpression, schemaAttributes);
            // If the plain expression is not recognized as a search attribute, the lookup is
            // retried with a leading "=".
            if (!attrInfo.IsSearchAttribute)
            {
                attrInfo = GridLayoutManager.IsExpressionEnableSearch(objectClassID, "=" + attrExpression, schemaAttributes);
            }
            if (attrInfo.IsSearchAttribute)
            {
                // Only table pickups produce a result; every other case falls through to return
                // null.
                if (attrInfo.SPSAttribute != null && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Table)
                {
                    DataTable dt = attrInfo.SPSAttribute.PickupTable;
                    string showAttribute = attrInfo.SPSAttribute.PickupAttributeName;

                    // Control if displayForQuery column exists in pickup table
                    const string displayColumnName = "DisplayExpression";
                    // The pickup table must have a DisplayExpression column, because it is used
                    // for sorting, filtering and item text; without it a localized error is
                    // thrown.
                    if (!dt.Columns.Contains(displayColumnName)) throw new Exception(GRM.GetString("ErrorMessage46"));

                    if (attrInfo.SPSAttribute.Name == "Reason" || attrInfo.SPSAttribute.Name == "State")
                    {
                        // Remove items that are not supported by the content classes which are configured in the combobox 
                        // in states entries, the reason attribute is filled with an expression containing all supported states.
                        // And the same as above for the pickup entries of 'State' comboboxes

                        // Build list with stategroups that are used by object states
                        var stateGroups = new List<int>();

                        // Get all states that are used by object types in this object
                        Guid[] usedTypes = (allowedTypes != null && allowedTypes.Length > 0) ? allowedTypes.Select(SPSDataEngineSchemaReader.TypeGetIDFromName).ToArray()
                                                                                             : SPSDataEngineSchemaReader.ClassUsedInTypes(GetClassIdForExpression(attrExpression, objectClassID));

                        // Get all available Tabulators for the current grid layout
                        var availableTabTypeIds = GetSelectedGridLayoutTypes(tabulatorId);

                        // A type counts when no tabulator types were found (an empty list means no
                        // restriction) or when the tabulator lists it.
                        foreach (Guid tid in usedTypes)
                        {
                            if (availableTabTypeIds.Count == 0 || availableTabTypeIds.Contains(tid))
                            {
                                // "-1" is passed as the fallback for the StateGroup meta info, and
                                // the result is added at most once.
                                int stateGroup = ConvertHelper.ParseInt(SPSDataEngineSchemaReader.TypeGetMetaInfo(tid, "StateGroup"), -1);
                                if (!stateGroups.Contains(stateGroup)) stateGroups.Add(stateGroup);
                            }
                        }

                        // For example, groups 1 and 3 give "StateGroup IN (1,3)". Despite its
                        // name, this string is a row filter; the DataView sorts on the display
                        // column.
                        string sortExpression = stateGroups.Count > 0 ? string.Format("StateGroup IN ({0})", string.Join(",", Array.ConvertAll(stateGroups.ToArray(), stateGroup => stateGroup.ToString()))) : string.Empty;

                        // There are three cases: state groups exist and the table has a StateGroup
                        // column; no groups but the column exists; or the column is missing.
                        if (!string.IsNullOrEmpty(sortExpression) && dt.Columns.Contains("StateGroup"))
                        {
                            if (!string.IsNullOrEmpty(attrDisplayValue))
                            {
                                // Single quotes in the display value are doubled for the DataView
                                // filter, so O'Neil becomes DisplayExpression='O''Neil'.
                                sortExpression = string.Format("({0}) and ({1}='{2}')", sortExpression, displayColumnName, attrDisplayValue.Replace("'", "''"));
                            }
                            // Filter table rows on the state groups used
                            var dv = new DataView(dt, sortExpression, displayColumnName, DataViewRowState.CurrentRows);
                            // ToTable copies the filtered rows, sorted by DisplayExpression, into
                            // a new table, leaving the attribute's PickupTable unchanged.
                            dt = dv.ToTable();
                        }
                        else if (string.IsNullOrEmpty(sortExpression) && dt.Columns.Contains("StateGroup"))
                        {
                            // The content class offers no state => don't show any states in the pickup at all
                        }
                        else
                        {
                            // No StateGroup column exists in the pickup table 
                            // => filter table on value of text the user has entered in the text row from the search
                            sortExpression = !string.IsNullOrEmpty(attrDisplayValue) ? string.Format("{0}='{1}'", displayColumnName, attrDisplayValue.Replace("'", "''")) : string.Empty;

                            // With an empty filter, every current row is kept and only the sort by
                            // display column applies.
                            var dv = new DataView(dt, sortExpression, displayColumnName, DataViewRowState.CurrentRows);
                            dt = dv.ToTable();
                        }
                    }
                    else
                    {
                        // Other attributes are filtered only by the typed display value, if there
                        // is one, and sorted by display text.
                        string sortExpression = !string.IsNullOrEmpty(attrDisplayValue) ? string.Format("{0}='{1}'", displayColumnName, attrDisplayValue.Replace("'", "''")) : string.Empty;
                        var dv = new DataView(dt, sortExpression, displayColumnName, DataViewRowState.CurrentRows);
                        dt = dv.ToTable();
                    }
                    // The value column is the attribute's PickupAttributeName and the text column
                    // is DisplayExpression.
                    return new SearchPickupInfo(dt, showAttribute, displayColumnName);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the SPSContentClassSearchTabType records whose related tabulator ID equals
        /// tabulatorId and collects their NewObjectType values as Guids. If no rows match, the list
        /// stays empty.
        /// </summary>
        private static List<Guid> GetSelectedGridLayoutTypes(Guid tabulatorId)
        {
            var availableTabTypeIds = new List<Guid>();

            FragmentRequestBase fragment = new FragmentRequestBase("SPSContentClassSearchTabType", ColumnSelectOption.SelectRelations, "");
            fragment.Where = string.Format("T(SPSContentClassTabulator).ID = '{0}'", tabulatorId);
            fragment.Load();
            if (fragment.DataSet.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in fragment.DataSet.Tables[0].Rows)
                {
                    object objectType = row["NewObjectType"];
                    if (objectType != null)
                    {
                        availableTabTypeIds.Add(new Guid(objectType.ToString()));
                    }
                }
            }
            return availableTabTypeIds;
        }

        /// <summary>
        /// Strips a leading "=", appends " as Column" to form a column expression, and parses it
        /// against the class. It returns the owning class of the last ObjectID attribute the
        /// visitor collected, or objectClassId if none was collected.
        /// </summary>
        private static Guid GetClassIdForExpression(string expression, Guid objectClassId)
        {
            ColumnExpressionParser parser = new ColumnExpressionParser();
            ExpressionTable exprTable = parser.ParseAndAddSchemaInfo(objectClassId, (expression.StartsWith("=") ? expression.Substring(1) : expression) + " as Column");
            FindLastRelationVisitor visitor = new FindLastRelationVisitor();
            foreach (BaseExpression expr in exprTable)
            {
                expr.AcceptVisitor(visitor);
            }

            return visitor.Attributes.Count > 0 ? visitor.Attributes[visitor.Attributes.Count - 1].ReaderAttribute.BelongsToClassID : objectClassId;
        }
    }

    /// <summary>
    /// Pairs a pickup table with the names of its value column (PickupAttribute) and its
    /// display-text column (MetaInfo).
    /// </summary>
    public class SearchPickupInfo
    {
        /// <summary>
        /// PickupTable
        /// </summary>
        public DataTable PickupTable;
        /// <summary>
        /// PickupAttribute
        /// </summary>
        public string PickupAttribute;

        /// <summary>
        /// MetaInfo
        /// </summary>
        public string MetaInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pickupTable"></param>
        /// <param name="pickupAttribute"></param>
        /// <param name="metaInfo"></param>
        public SearchPickupInfo(DataTable pickupTable, string pickupAttribute, string metaInfo)
        {
            PickupTable = pickupTable;
            PickupAttribute = pickupAttribute;
            MetaInfo = metaInfo;
        }
    }
}
