/*
 * Builds the paged type-ahead popup grid for a text-box link. Build creates the table, adds the
 * display-name column and any layout columns, renders the header, then queries one row more than
 * PageSize starting at LinkInfo.RequestedFragment. When rows come back, PrepareGrid uses the extra
 * row to decide whether a next page exists, drops that row and builds the paging script calls.
 * BuildGrid then emits one body row, one display string and one fragment holder per row, and
 * renders the table to HTML. A null or empty result yields an empty menu whose width is -1.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.FilterControls
{
    internal class TextBoxLinkGridView : TextBoxLinkView
    {
        #region --- Properties / Variables ---
        #region -----  Variables -----
        /// <summary>
        /// Created anew by InitTable on every Build call, so each popup starts from fresh columns
        /// and rows.
        /// </summary>
        protected TextBoxLinkHTMLTable _table;

        /// <summary>
        /// Rows shown per page, read from configuration with a default of 10; it is also the step
        /// between the offsets requested by the paging calls.
        /// </summary>
        public int PageSize;
        #endregion
        #endregion

        #region --- Constructors ---
        public TextBoxLinkGridView(LinkInfo textBoxLinkInfo) : base(textBoxLinkInfo)
        {
            PageSize = talnerex.SPS.Config.Provider.Settings.GetInt("talnerex.SPS.Console-typeAheadPageSize",10);
        }
        #endregion

        #region --- Builder ---
        /// <summary>
        /// Virtual so a subclass can supply a derived table; Build calls it first, and every later
        /// use of _table depends on it.
        /// </summary>
        protected virtual void InitTable()
        {
            _table = new TextBoxLinkHTMLTable(LinkInfo);
        }
        public override AjaxPopupObjectsMenu Build()
        {
            InitTable();

            _table.AddDisplayNameColumn(LinkInfo.SearchAttribute, LinkInfo.DisplayNameColumnHidden, LinkInfo.DisplayNameColumnWidth);

            // vorbelegung von calculation gridlayout columns
            if (!string.IsNullOrEmpty(LinkInfo.FilterGridLayout))
            {
                _table.AddColumnsByGridLayout(LinkInfo.FilterGridLayout);
            }

            // build table header
            _table.BuildHeader();

            // The search value gets a leading "%". PageSize + 1 rows are requested so the extra
            // row can signal a further page.
            DataSet currentDS = GetSearchQueryList(
                LinkInfo.ClassName,
                LinkInfo.WhereClause,
                LinkInfo.NodeFilterExpression,
                LinkInfo.SearchAttribute,
                "%" + LinkInfo.SearchValue,
                PageSize + 1,
                LinkInfo.RequestedFragment,
                _table.CalculateAdditionalColumns(),
                _table.SortedBaseColumns);

            // Tables[0] is assumed to exist whenever the DataSet is non-null.
            if (currentDS != null && currentDS.Tables[0].Rows.Count > 0)
            {
                InfoTable = currentDS.Tables[0];
                _table.InfoTable = InfoTable;
                return PrepareGrid(currentDS);
            }

            // Empty menu: no HTML, zero items, no entries and width -1.
            return new AjaxPopupObjectsMenu(
                string.Empty,
                LinkInfo.ItemSelected,
                0,
                new StringCollection(),
                new ArrayList(),
                LinkInfo.CtlID,
                FilterMode.Grid,
                -1);
        }
        #endregion        

        #region --- Grid ---
        private AjaxPopupObjectsMenu PrepareGrid(DataSet dataset)
        {
            bool isNextPage;
            int rows = dataset.Tables[0].Rows.Count;
            // With PageSize 10, 11 rows means a next page exists and the extra row is dropped,
            // leaving 10; 7 rows means no next page and all rows are kept.
            if (rows > 0 && rows - 1 == PageSize)
            {
                isNextPage = true;
            }
            else
            {
                isNextPage = false;
            }
            if (rows > 0 && rows - 1 == PageSize)
            {
                dataset.Tables[0].Rows.RemoveAt(dataset.Tables[0].Rows.Count - 1);
                // Commits the removal so BuildGrid's row count excludes the extra row.
                dataset.Tables[0].AcceptChanges();
            }

            StringCollection itemCollection;
            ArrayList fragmentCollection;
            int itemCount;
            string onPrevClick;
            string onNextClick;
            PrepareGridPaging(isNextPage, out onPrevClick, out onNextClick);            

            // Previous navigation is enabled only when RequestedFragment is nonzero, that is, when
            // this is not the first page.
            StringBuilder html = BuildGrid(dataset, out itemCollection, out fragmentCollection, out itemCount, LinkInfo.RequestedFragment != 0, isNextPage, onPrevClick, onNextClick);

            return new AjaxPopupObjectsMenu(html.ToString(), LinkInfo.ItemSelected, itemCount, itemCollection, fragmentCollection, LinkInfo.CtlID, FilterMode.Grid, _table.TableWidth);
        }

        private void PrepareGridPaging(bool isNextPage, out string prevClick, out string nextClick)
        {
            // The previous offset is 0 from the first page, otherwise the current offset minus
            // PageSize, for example 20 - 10 = 10.
            if (LinkInfo.RequestedFragment == 0)
            {
                prevClick = string.Format("$('#popup')[0].FilterGridRequestPage('{0}',{1})", LinkInfo.CtlID, 0);
            }
            else
            {
                prevClick = string.Format("$('#popup')[0].FilterGridRequestPage('{0}',{1})", LinkInfo.CtlID, LinkInfo.RequestedFragment - PageSize);
            }

            if (isNextPage)
            {
                nextClick = string.Format("$('#popup')[0].FilterGridRequestPage('{0}',{1})", LinkInfo.CtlID, LinkInfo.RequestedFragment + PageSize);
            }
            else
            {
                // Without a further page, the next call requests the current offset again.
                nextClick = string.Format("$('#popup')[0].FilterGridRequestPage('{0}',{1})", LinkInfo.CtlID, LinkInfo.RequestedFragment);
            }
        }

        private StringBuilder BuildGrid(DataSet dataset, out StringCollection itemCollection, out ArrayList fragmentCollection, out int itemCount, bool prevNavEnable, bool nextNavEnable, string onPrevClick, string onNextClick)
        {
            StringBuilder builder = new StringBuilder();
            itemCollection = new StringCollection();
            fragmentCollection = new ArrayList();
            itemCount = dataset.Tables[0].Rows.Count;

            // Clamps ItemSelected into 0..rows-1, so 15 with 10 rows becomes 9.
            if (LinkInfo.ItemSelected < 0) LinkInfo.ItemSelected = 0;
            if (LinkInfo.ItemSelected > dataset.Tables[0].Rows.Count - 1) LinkInfo.ItemSelected = dataset.Tables[0].Rows.Count - 1;

            for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
            {
                // Each row needs Expression_ObjectTitle and a Guid in ID; the casts throw on
                // DBNull or other types.
                string display_expression  = dataset.Tables[0].Rows[i]["Expression_ObjectTitle"].ToString();
                Guid fragment_id = (Guid)dataset.Tables[0].Rows[i]["ID"];
                itemCollection.Add(display_expression);
                // itemCollection and fragmentCollection stay index-aligned with the rendered body
                // rows.
                CreateFragmentCollection(dataset, i, display_expression, fragment_id, fragmentCollection); 

                #region --- Create Rows ---

                _table.CreateBodyRow(dataset, i);
               
                #endregion

                OnRowDataBind(i);
               
            }

            // The footer is added after all body rows so it renders last.
            _table.CreateFooterRow(prevNavEnable, nextNavEnable, onPrevClick, onNextClick);

            HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(builder));
            _table.RenderControl(writer);

            return builder;
        }

        private void CreateFragmentCollection(DataSet dataset, int i, string display_expression, Guid fragment_id, ArrayList fragmentCollection)
        {
            AjaxSpsFragmentHolder fragment = new AjaxSpsFragmentHolder();
            fragment.ReferencedFragmentID = fragment_id;
            fragment.ReferencedClassName = LinkInfo.ClassName;
            // The class ID is looked up from the class name for every row.
            fragment.ReferencedClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(LinkInfo.ClassName);
            // The Expression-ObjectID and Expression-TypeID columns must hold Guids, or the casts
            // throw.
            fragment.ReferencedObjectID = (Guid)dataset.Tables[0].Rows[i]["Expression-ObjectID"];
            fragment.ReferencedObjectTypeID = (Guid)dataset.Tables[0].Rows[i]["Expression-TypeID"];
            fragment.DisplayText = display_expression;
            fragmentCollection.Add(fragment);
        }
        #endregion

        #region --- Events ---
        /// <summary>
        /// Empty hook that runs after each body row is created, receiving that row's index.
        /// </summary>
        protected virtual void OnRowDataBind(int rowIndex)
        {
           
        }
        #endregion

    }

}
