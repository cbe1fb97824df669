/*
 * Shows combined contact search results by running one fragment request per contact type in
 * WhereComplexExpression and merging the returned tables. Every request selects the same
 * Ext-suffixed alias for each visible attribute across all requested types, using an empty literal
 * where a type lacks that attribute. It also selects type, display, photo, ID and gender-image
 * columns. The merged rows are sorted by display expression and paged in memory with the select
 * params' start and count, while the total count covers all rows. Failures are logged and shown
 * through the ErrorSearchID confirmation, and an empty table is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using Valnonex.Contracts.Platform.Data.AddressBook;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public class SearchResultList : ListUserControl
    {
        #region Controls

        protected System.Web.UI.HtmlControls.HtmlTable mainTable;
        protected PagedDataList itemPagedList;
        protected Confirmation ErrorSearchID;

        #endregion

        #region Properties

        public bool UseGlobalColumnStorage { get; set; }
        private string _defaultPersonRowTemplate = "~/Portal/GridTemplates/PersonItemTemplate.ascx";
        #endregion

        #region Methods

        protected override void OnInit(EventArgs e)
        {
            itemPagedList.ShowHeaderWhenListIsEmpty = true;
            itemPagedList.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(PagedDataList_ItemDataBound);

            InitRowTemplate();
            base.OnInit(e);
        }

        /// <summary>
        /// Only item and alternating-item rows, not the header or footer, get the floatDataListItem
        /// class.
        /// </summary>
        private void PagedDataList_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
        {
            if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
            {
                 e.Item.Attributes.Add("class", "floatDataListItem");
            }
           
        }

        /// <summary>
        /// A RowTemplate set from markup is kept; an empty one falls back to the person item
        /// template.
        /// </summary>
        private void InitRowTemplate()
        {
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultPersonRowTemplate;
            }
        }

      
        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            selectParams.OrderByArray = new string[] { "Name", "DESC" };
            base.InitSelectParams(selectParams);

        }

        protected override PagedDataList GetDataBoundControl()
        {
            return itemPagedList;
        }
        /// <summary>
        /// No single class id applies, because the classes come from each contact type. Likewise
        /// GetAdditionalColumns stays empty, since the columns are built per type in
        /// GetDataFromFragmentRequest.
        /// </summary>
        protected override Guid ObjectClassId
        {
            get { return Guid.Empty; }
        }

        protected override string GetAdditionalColumns()
        {
            return string.Empty;
        }

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl { get { return mainTable; } }

        public Dictionary<ContactType, string> WhereComplexExpression { get; set; }

        protected override IDataBoundData GetDataFromFragmentRequest(string additionalColumns, string whereExpression, ColumnSelectOption columnSelectOption = ColumnSelectOption.ID_ID_EXT_EXPRESSION)
        {
            // Builds the union of visible attributes over all requested types, without duplicates
            // and in first-seen order. This way every request below emits the same aliased
            // columns.
            var allVisibleAttributes = new List<string>();
            foreach (var whereExpressionByParam in WhereComplexExpression)
            {
                List<string> attrByType = SearchManager.GetVisibleAttributesByEntryType(whereExpressionByParam.Key, UseGlobalColumnStorage);
                foreach (var attributeByType in attrByType)
                {
                    if (!allVisibleAttributes.Contains(attributeByType)) allVisibleAttributes.Add(attributeByType);
                }
            }
           

            var listWithRequests = new FragmentRequestList();

            foreach (var whereExpressionByParam in WhereComplexExpression)
            {
                var additionalColumnsList = new List<string>();

                var mainClass = SearchManager.GetClassName(whereExpressionByParam.Key);
                var portalSettings = SearchManager.GetPortalSettingsParamByEntryType(whereExpressionByParam.Key, false);

                // A type without portal settings gets no request and so contributes no rows.
                if (portalSettings == null) continue;

                List<ContactAttribute> localizedContactColumns= SearchManager.GetLocalizedContactColumns(whereExpressionByParam.Key);
                
                // Each field is aliased with its dots removed plus "Ext". Text attributes select
                // the value, Relation attributes add the column display expression in brackets,
                // and fields the type lacks select ''. For example, with mainClass "Employee", the
                // Text field "Employee.Email" gives "Email as EmployeeEmailExt"; for a type
                // without that field it gives "'' as EmployeeEmailExt".
                foreach (var field in allVisibleAttributes)
                {
                    ContactAttribute exactLocalizedField =
                        localizedContactColumns.FirstOrDefault(c => c.Name.Equals(field));
                    if (exactLocalizedField != null)
                    {
                        var className = field.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries).ToArray();
                       
                        if (exactLocalizedField.Type == ContactAttributeType.Text)
                        {
                            additionalColumnsList.Add(className[0].Equals(mainClass)
                                ? string.Format("{0} as {1}Ext", className[1], field.Replace(".", ""))
                                : string.Format("T({0}).{1} as {2}Ext", className[0],
                                    className.Length == 2 ? className[1] : className[1]+"."+className[2], field.Replace(".", "")));
                        }
                        else if (exactLocalizedField.Type == ContactAttributeType.Relation)
                        {
                            additionalColumnsList.Add(className[0].Equals(mainClass)
                                ? string.Format("{0}[{1}] as {2}Ext", className[1],
                                    exactLocalizedField.ColumnDisplayExpression, field.Replace(".", ""))
                                : string.Format("T({0}).{1}[{2}] as {3}Ext", className[0], className[1],
                                    exactLocalizedField.ColumnDisplayExpression, field.Replace(".", "")));
                        }
                       

                    }
                    else
                    additionalColumnsList.Add(string.Format("'' as {0}Ext", field.Replace(".", "")));
                }

                // TypeOfEntryExt holds the contact type's numeric value, so rows keep their type
                // after merging.
                additionalColumnsList.Add(string.Format("{0} as {1}", (int)whereExpressionByParam.Key, "TypeOfEntryExt")); 
                additionalColumnsList.Add(string.Format("{0} as {1}", portalSettings.DisplayExpression, "MainDisplayExpressionExt"));
                // The photo setting is read as Class.Property and only the property part is
                // selected. An empty setting selects ''.
                additionalColumnsList.Add(string.Format("{0} as {1}", 
                    string.IsNullOrEmpty(portalSettings.Photo) ? "''" : portalSettings.Photo.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)[1], "MainPhotoExt"));
                additionalColumnsList.Add("ID as IDExt");
                // Only ContactType.Person selects Gender.Image; other types select ''.
                additionalColumnsList.Add(string.Format("{0} as GenderImageExt", whereExpressionByParam.Key == ContactType.Person ? "Gender.Image" : "''"));


                // The type's base filter and the search clause are ANDed, with the clause in
                // parentheses so its ORs stay grouped. Base "A" and clause "X OR Y" give "A AND (X
                // OR Y)"; with no base filter the result is just "(X OR Y)". An empty clause
                // leaves the base filter as it is.
                var whereByDelegate = SearchManager.GetBasicWhereExpressionByEntryType(whereExpressionByParam.Key);

                if (!string.IsNullOrEmpty(whereExpressionByParam.Value))
                {
                    whereByDelegate = string.IsNullOrEmpty(whereByDelegate)
                        ? string.Format("({0})", whereExpressionByParam.Value)
                        : string.Format("{0} AND ({1})", whereByDelegate, whereExpressionByParam.Value);
                }


                // Columns are joined with commas, and the security and type-id helper columns are
                // suppressed.
                var request = new FragmentRequestBase(mainClass, ColumnSelectOption.ID_ID_EXT_EXPRESSION, string.Join(",", additionalColumnsList))
                    { Where = whereByDelegate, SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true};

                listWithRequests.Add(request);
            }

            // Load runs the collected requests before their result tables are read.
            listWithRequests.Load();
            try
            {
                int totalCount = 0;
                DataTable allResults = new DataTable();
                // Merge adds the rows and any columns not yet present. totalCount sums all rows
                // before paging.
                foreach (DataTable currentResultTable in listWithRequests.ListDataSet.Tables)
                {
                    allResults.Merge(currentResultTable);
                    totalCount += currentResultTable.Rows.Count;
                }

                // Clone copies only the schema, giving an empty table with the merged columns to
                // receive the page.
                DataTable takeItemsFromTable = allResults.Clone();
                takeItemsFromTable.Clear();
                // Rows are ordered ascending by MainDisplayExpressionExt, with null treated as
                // empty. Then Start rows are skipped and ItemsCount rows taken: with Start 20 and
                // ItemsCount 10, sorted rows 21 to 30 are imported.
                allResults.Rows.Cast<DataRow>()
                    .OrderBy(r => r.IsNull("MainDisplayExpressionExt") ? "" : (string)r["MainDisplayExpressionExt"])
                    .Skip(SelectParams.Start)
                    .Take(SelectParams.ItemsCount)
                    .ToList().ForEach(r => takeItemsFromTable.ImportRow(r));

                return new DataBoundUserControlData
                { Data = takeItemsFromTable, TotalCount = totalCount };
            }
            catch (Exception ex)
            {
                // The exception is logged and a startup script shows the ErrorSearchID
                // confirmation on the client. Control then falls through to an empty result with a
                // zero count.
                LogHelper.WriteFormat(LogType.ERROR, ex.ToString());
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "errorScript", "ErrorSearchID.show();", true);      
            }

            return new DataBoundUserControlData
            { Data = new DataTable(), TotalCount = 0 };
        }

        
        #endregion
    }
}
