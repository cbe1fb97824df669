/*
 * Binds a paged list whose rows come from several DataTables, and shows each row with a user
 * control picked by its type ID. In OnPreRender, GetDataSource walks the TemplateDataMapping list
 * in order and counts the rows that have both IDs set. It copies only the current page's ID pairs
 * into a two-column table and sets DataSourceCount to the total. During ItemDataBound, the first
 * URL mapping that contains the row's type names the control to load, and the first data mapping
 * for that type supplies the full source row. InitBaseGridTemplateAction and TemplateInstantiate
 * then run before the control is instantiated into the item, so both mapping lists must be filled
 * before PreRender.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Data;

namespace talnerex.Portal.UI.Controls
{
    public class MultiTemplatesGrid : PagedDataList
    {
        /// <summary>
        /// Both column names are read from every mapped source table and are reused as the columns
        /// of the per-page table built in GetDataSource.
        /// </summary>
        private string _expressionObjectIdColumnName = "Expression-ObjectID";
        private string _typeColumnName = "TypeID";
        private List<TemplateDataMapping> _templatesDataMapping = new List<TemplateDataMapping>();
        private List<TemplateUrlMapping> _templatesUrlMapping = new List<TemplateUrlMapping>();
        private static readonly object _templateInstantiateEventKey = new object();

#region BaseGridTemplate content initialization
        /// <summary>
        /// Called for each bound item with the loaded control and its full source row, which is
        /// null when no row matched; it runs before TemplateInstantiate is raised.
        /// </summary>
        public Action<BaseGridTemplate, DataRow> InitBaseGridTemplateAction = null;

        /// <summary>
        /// OnTemplateInstantiate event
        /// </summary>
        public event EventHandler<ItemInstantiateEventArgs> TemplateInstantiate
        {
            add { Events.AddHandler(_templateInstantiateEventKey, value); }
            remove { Events.RemoveHandler(_templateInstantiateEventKey, value); }
        }

        /// <summary>
        /// Raise the TemplateInstantiate event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTemplateInstantiate(ItemInstantiateEventArgs e)
        {
            EventHandler<ItemInstantiateEventArgs> itemInstantiate =
                (EventHandler<ItemInstantiateEventArgs>)Events[_templateInstantiateEventKey];

            if (itemInstantiate != null)
                itemInstantiate(this, e);
        }
#endregion

#region Data and templates mapping
        public List<TemplateDataMapping> TemplatesDataMapping
        {
            get { return _templatesDataMapping; }
            set { _templatesDataMapping = value; }
        }

        public List<TemplateUrlMapping> TemplatesUrlMapping
        {
            get { return _templatesUrlMapping; }
            set { _templatesUrlMapping = value; }
        }
#endregion

        protected override void OnInit(EventArgs e)
        {
            // Hooked in OnInit so the handler is attached before the DataBind call in OnPreRender.
            this.ItemDataBound += new DataListItemEventHandler(MultiTemplatesGridItemDataBound);

            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Binding happens here, after postback event handling, so any CurrentPage change made
            // by those handlers is already in effect.
            base.OnPreRender(e);
            this.DataSource = GetDataSource();
            this.DataBind();
        }

        private DataRowCollection GetDataSource()
        {
            DataTable tmpDataTable = new DataTable();
            DataColumn dataColumn = new DataColumn(_expressionObjectIdColumnName);
            dataColumn.DataType = typeof(Guid);
            DataColumn typeDataColumn = new DataColumn(_typeColumnName);
            typeDataColumn.DataType = typeof(Guid);

            tmpDataTable.Columns.Add(dataColumn);
            tmpDataTable.Columns.Add(typeDataColumn);

            int currentRowIndex = 0;
            // Example: PageSize 10 and CurrentPage 2 give firstRowIndex 20 and lastRowIndex 30, so
            // the qualifying rows numbered 20 to 29 across all mapped tables are copied.
            int firstRowIndex = PageSize * CurrentPage;
            int lastRowIndex = firstRowIndex + PageSize;

            foreach (TemplateDataMapping templateDataMapping in TemplatesDataMapping)
            {
                foreach (DataRow row in templateDataMapping.Data.Rows)
                {
                    Guid expressionObjectId = 
                        talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(row, _expressionObjectIdColumnName);
                    Guid typeId = 
                        talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(row, _typeColumnName);
                    // Rows missing either ID are neither shown nor counted, so they do not shift
                    // page boundaries.
                    if (expressionObjectId != Guid.Empty && typeId != Guid.Empty)
                    {
                        if (currentRowIndex >= firstRowIndex && currentRowIndex < lastRowIndex)
                        {
                            DataRow objRow = tmpDataTable.NewRow();
                            objRow[_expressionObjectIdColumnName] = expressionObjectId;
                            objRow[_typeColumnName] = typeId;
                            tmpDataTable.Rows.Add(objRow);
                        }

                        // The counter runs across all tables in mapping order, so the first
                        // mapping's rows fill the earliest pages.
                        currentRowIndex++;
                    }
                }
            }

            // Total number of qualifying rows, e.g. 45 for three tables of 15 valid rows each,
            // which the paging uses.
            DataSourceCount = currentRowIndex;
            return tmpDataTable.Rows;
        }

        private void MultiTemplatesGridItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Header, footer, separator and other item types get no template.
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                DataRow objRow = e.Item.DataItem as DataRow;
                if (objRow != null)
                {
                    Guid typeID = talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(objRow, _typeColumnName);
                    Guid expressionObjectId = 
                        talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(objRow, _expressionObjectIdColumnName);
                    // The first mapping whose TypeIDs contain the row's type wins; with no match
                    // the item is left empty.
                    TemplateUrlMapping templateUrlMapping = TemplatesUrlMapping.Find(delegate(TemplateUrlMapping mapping)
                    { 
                        return mapping.TypeIDs.Contains(typeID); 
                    });

                    if (templateUrlMapping != null)
                    {
                        // The explicit cast throws InvalidCastException if the control at Url is
                        // not a BaseGridTemplate.
                        BaseGridTemplate templateCtrl = (BaseGridTemplate)this.Page.LoadControl(templateUrlMapping.Url);
                        if (templateCtrl != null)
                        {
                            templateCtrl.DataBoundControl = this;
                            templateCtrl.ViewMode = ListControlTemplateMode.MultiTemplate;
                            TemplateDataMapping templateDataMapping = TemplatesDataMapping.Find(delegate(TemplateDataMapping mapping) 
                            { 
                                return mapping.TypeIDs.Contains(typeID); 
                            });
                            if (templateDataMapping != null)
                            {
                                // The column name is bracketed in the filter because it contains a
                                // hyphen. The first matching source row replaces the two-column
                                // page row as DataItem, so the action, the event and the template
                                // see all source columns; with no match, DataItem becomes null.
                                DataRow[] rows = templateDataMapping.Data.Select(
                                    string.Format("[{0}] = '{1}'", _expressionObjectIdColumnName, expressionObjectId));
                                e.Item.DataItem = (rows.Length > 0) ? rows[0] : null;
                                if (InitBaseGridTemplateAction != null)
                                {
                                    InitBaseGridTemplateAction(templateCtrl, e.Item.DataItem as DataRow);
                                }

                                // raise event
                                ITemplate template = templateCtrl;
                                if (template != null)
                                {
                                    ItemInstantiateEventArgs args = new ItemInstantiateEventArgs(template, e.Item.DataItem as DataRow);
                                    OnTemplateInstantiate(args);

                                    // The control is built into the item from the local template
                                    // reference after all handlers have run.
                                    template.InstantiateIn(e.Item);
                                }                                
                            }
                        }
                    }
                }
            }
        }
    }
}
