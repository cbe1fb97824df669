using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.SecurePages
{
    public class Search : BasePage
	{
        protected talnerex.Portal.UI.UserControls.GridLayoutSearchPanel gridLayoutSearchPanel;
        protected talnerex.Portal.UI.UserControls.GridLayoutList itemsList;
		protected talnerex.Portal.UI.Controls.Panel itemsPanel;
		private TabulatorInfo _tabulatorInfo;
		protected override void OnInit(EventArgs e)
		{
			// Get search tab id from query string.
            Guid tabID = new Guid(Request.QueryString["SearchTab"]);
			_tabulatorInfo = TabulatorManager.Instance.GetSearchTabInfo(tabID);

			if (_tabulatorInfo != null)
			{
				gridLayoutSearchPanel.GridLayoutID = _tabulatorInfo.GridLayout;
				gridLayoutSearchPanel.ObjectClassID = _tabulatorInfo.ObjectClassID;
                itemsList.GridLayoutID = _tabulatorInfo.GridLayout;
				itemsPanel.HeaderText = _tabulatorInfo.Title;
			}

			base.OnInit(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			//Init controls
            itemsList.WhereExpression = ComposeWhereExpression();

			base.OnPreRender(e);
		}

		/// <summary>
		/// This method computes ant returns the where expression for the Item Grids.
		/// </summary>
		/// <returns></returns>
		private string ComposeWhereExpression()
		{
			List<string> expressionParts = new List<string>();

			//Add where clause from panel
            if (!string.IsNullOrEmpty(gridLayoutSearchPanel.WhereClause))
				expressionParts.Add(string.Format("({0})", gridLayoutSearchPanel.WhereClause));

			//Add the where clause of the structure node chosen in the navigation, looked up from its id
			String externalWhereClause = _tabulatorInfo != null && CategoryID != Guid.Empty ? new StructureBuilder(_tabulatorInfo).GetNodeWhereClause(CategoryID) : null;
			if (!string.IsNullOrEmpty(externalWhereClause))
				expressionParts.Add(string.Format("({0})", externalWhereClause));

			//Add tabulator where clause if available
			if (_tabulatorInfo != null && !string.IsNullOrEmpty(_tabulatorInfo.WhereClause))
				expressionParts.Add(string.Format("({0})", _tabulatorInfo.WhereClause));


			if (_tabulatorInfo != null && Request.QueryString["CategoryID"] == null && !string.IsNullOrEmpty(_tabulatorInfo.StructureWhereClause))
				expressionParts.Add(string.Format("({0})", _tabulatorInfo.StructureWhereClause));


			if (expressionParts.Count == 0 && !IsPostBack && (_tabulatorInfo == null || !_tabulatorInfo.InitialLoad))
			{
				//We are on Load event and there are no where clause ... so we do not do any search 
                itemsList.EmptyListMessage = GetPageString("EmptyListNoSearchCriteria");
				return "1 = 2";
			}

			if (_tabulatorInfo != null && _tabulatorInfo.AllowedTypes != null && _tabulatorInfo.AllowedTypes.Count > 0)
			{
				string typeCondition = DALHelper.BuildInCondition("T(SPSCommonClassBase).TypeID", _tabulatorInfo.AllowedTypes, false);
				if (!string.IsNullOrEmpty(typeCondition))
				{
					expressionParts.Add(string.Format("({0})", typeCondition));
				}
			}

			return string.Join(" AND ", expressionParts.ToArray());
		}

	}
}
