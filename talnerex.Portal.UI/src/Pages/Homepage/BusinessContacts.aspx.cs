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
	/// Summary description for BusinessContacts.
	/// </summary>
	public class BusinessContacts : BasePage
    {
        protected SearchResultList bContactList;        
		protected PersonsSearchPanel bContactSearchPanel;

		#region Page_Load(object sender, System.EventArgs e)
		protected override void  OnLoad(EventArgs e)
		{
            // Assigned before base.OnLoad, so the list holds the current filter once base load
            // processing starts.
            bContactList.WhereExpression = this.bContactSearchPanel.WhereClause;
			base.OnLoad (e);
        }
		#endregion		
	}
}
