/*
 * Provides tree-view variants of the text-box link grid and list views, which share a
 * TreeViewLinkInfo wrapper. The wrapper carries the LinkInfo handed to the base views and a
 * collection that the per-row hooks fill with "ID:text" pairs. GetSearchResult runs Build and
 * packs its HTML, the collected pairs and the item count into a TreeViewTextBoxLinkSearchResult.
 * The list view also adds a protected-item filter to the where clause, tags each row with a
 * ListValue attribute and gives each row a numbered styleItem attribute.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using static talnerex.SPS.WebUI.Components.Controls.BoundControls.AjaxServices;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.WebUI.Components.Controls.FilterControls
{
	#region AjaxComplexGrid Controls
	internal class TreeViewLinkInfo
	{
		private LinkInfo _linkInfo;
		/// <summary>
		/// Starts empty and is only appended to by OnRowDataBind, so running Build twice on one
		/// wrapper adds the rows again.
		/// </summary>
		private StringCollection _refreshValuesCollection = new StringCollection();

		public StringCollection RefreshValuesCollection
		{
			get {return _refreshValuesCollection;}
			set {_refreshValuesCollection = value;}
		}

		public LinkInfo Info
		{
			get {return _linkInfo;}
			set {_linkInfo = value;}
		}

		public TreeViewLinkInfo(LinkInfo info)
		{
			_linkInfo = info;
		}
	}



	internal class TreeViewTextBoxLinkGridView : TextBoxLinkGridView
	{
		private TreeViewLinkInfo _info;
		private TreeViewLinkInfo Info
		{
			get {return _info;}
			set {_info = value;}
		}
		

		public TreeViewTextBoxLinkGridView(TreeViewLinkInfo info) : base(info.Info)
		{
			_info = info;
		}

		protected override void InitTable()
		{
			// Replaces the base table with the tree-view table built from the same LinkInfo.
			_table = new TreeViewTextBoxLinkHTMLTable(Info.Info);
		}

		protected override void OnRowDataBind(int rowIndex)
		{
			// Grid rows pair the ID with Expression_ObjectTitle, while the list view uses
			// DisplayExpression.
			Info.RefreshValuesCollection.Add(InfoTable.Rows[rowIndex]["ID"].ToString() + ":" + InfoTable.Rows[rowIndex]["Expression_ObjectTitle"].ToString());
			base.OnRowDataBind (rowIndex);
		}

		public TreeViewTextBoxLinkSearchResult GetSearchResult()
		{
			Controls.BoundControls.AjaxPopupObjectsMenu result = Build();
			return new TreeViewTextBoxLinkSearchResult(result.InnerHtml, Info.RefreshValuesCollection, result.ItemCount);
		}
	}

	internal class TreeViewTextBoxLinkHTMLTable : TextBoxLinkHTMLTable
	{
		public TreeViewTextBoxLinkHTMLTable(LinkInfo info) : base(info)
		{
			_textBoxLinkInfo = info;
		}


	}

	internal class TreeViewTextBoxLinkListView : TextBoxLinkListView
	{
		private TreeViewLinkInfo _info;
		private TreeViewLinkInfo Info
		{
			get {return _info;}
			set {_info = value;}
		}
		

		public TreeViewTextBoxLinkListView(TreeViewLinkInfo info) : base(info.Info)
		{
			_info = info;
		}

		protected override string AddCustomAttributes(int rowIndex)
		{
			// The attribute holds the same "ID:DisplayExpression" pair that OnRowDataBind
			// collects, attribute-encoded so quotes in the text cannot end the attribute.
			return String.Format("ListValue = '{0}'", HttpUtility.HtmlAttributeEncode(InfoTable.Rows[rowIndex]["ID"]?.ToString() + ":" + InfoTable.Rows[rowIndex]["DisplayExpression"]?.ToString()));
		}

		protected override void OnRowDataBind(int rowIndex)
		{
			Info.RefreshValuesCollection.Add(InfoTable.Rows[rowIndex]["ID"]?.ToString() + ":" + InfoTable.Rows[rowIndex]["DisplayExpression"]?.ToString());
			base.OnRowDataBind (rowIndex);
		}

		protected override DataSet GetSearchQueryList(string className, string whereClause, string nodeFilterExpression, string searchAttribute, string searchValue,
			int count, int start, string additionalColumns, string[] sort)
		{
			// The protected-item filter is added only to the where clause; the base method then
			// joins it with the node filter and the search prefix as usual.
			string whereClauseProtected = talnerex.SPS.Utility.ProtectedCIHelper.AddProtectedItemFilter(className, whereClause);
			return base.GetSearchQueryList(className, whereClauseProtected, nodeFilterExpression, searchAttribute, searchValue, count, start, additionalColumns, sort);
		}

		public TreeViewTextBoxLinkSearchResult GetSearchResult()
		{
			// Build calls OnRowDataBind for each row, so the collection is filled before the
			// result is packed; ItemCount is the number of rows found, or 0 when there are none.
			Controls.BoundControls.AjaxPopupObjectsMenu result = Build();
			return new TreeViewTextBoxLinkSearchResult(result.InnerHtml, Info.RefreshValuesCollection, result.ItemCount);
		}

		protected override string SetRowSelected(int rowIndex)
		{
			// Unlike the base version, every row gets the attribute, not just the selected one;
			// row 3 gets styleItem3='background-color:<color>;font-weight: bold;'.
			return string.Format(" styleItem{0}='background-color:" + LinkInfo.SelectionColor + ";font-weight: bold;'", rowIndex);
		}
	}
	#endregion

}
