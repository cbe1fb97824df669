/*
 * Hosts the form for creating or editing a change. The form's IsNew flag decides both the
 * breadcrumb text and the panel header. The page always reports the support changes tab, and Init
 * turns on the language-change confirmation.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Pages.Support
{
    public class EditChange : BasePage
    {
        protected talnerex.Portal.UI.Controls.Panel editChangePanel;
        protected UserControls.ChangeForm changeForm;

        public override Guid TabulatorId
        {
            get
            {
                return Constants.TabulatorId_Support_Changes;
            }
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            List<NavigationItem> breadCrumpItems = new List<NavigationItem>();

            // The single breadcrumb item is built with a null url.
            NavigationItem lastItem = null;
            // A new change shows the localized "New" text; an existing one shows the display
            // string looked up by the form's ChangeID.
            if (changeForm.IsNew)
            {
                 lastItem = new NavigationItem(null, GetPageString("New"));
            }
            else
            {
                lastItem = new NavigationItem(null, SupportHelper.GetChangeDisplayString(changeForm.ChangeID));
            }


            breadCrumpItems.Add(lastItem);
            return breadCrumpItems;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The header is set after base.OnPreRender, using the localized new or edit header key
            // chosen by IsNew.
            editChangePanel.HeaderText = GetPageString((changeForm.IsNew ? "ChangePanel.New.Header" : "ChangePanel.Edit.Header"));
        }

        protected override void OnInit(EventArgs e)
        {
            // The flag is already set when base.OnInit runs.
            RegisterLanguageChangeConfirmation = true;
            base.OnInit(e);
        }

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) ? SupportHelper.GetMetaSectionIeEdge() : null;
        }

    }
}
