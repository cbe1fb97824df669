/*
 * Shows a search result list filtered by a person search panel. On every load the panel's where
 * clause is copied into the list before the base load runs.
 */
using talnerex.Portal.UI.Pages.Homepage.UserControls;

using System;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Homepage
{
	/// <summary>
	/// Summary description for BusinessPartners.
	/// </summary>
	public class BusinessPartners : BasePage
    {
        protected SearchResultList bPartnerList;        
		protected PersonsSearchPanel bPartnerSearchPanel;

		#region Page_Load(object sender, System.EventArgs e)
		protected override void  OnLoad(EventArgs e)
		{
            // Assigned before base.OnLoad, so the list already carries the panel's filter when
            // base load processing runs.
            bPartnerList.WhereExpression = this.bPartnerSearchPanel.WhereClause;
			base.OnLoad (e);
        }
		#endregion		
	}
}
