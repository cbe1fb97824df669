/*
 * Page for creating or editing an incident through the incidentForm control. Initialization throws
 * when the service desk certificate check fails, and otherwise asks the user to confirm before a
 * language change discards unsaved edits. The form's IsNew state picks both the breadcrumb text
 * and the panel header. A browser-compatibility meta section is supplied only for browsers that
 * support pasting from the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;
using GRM = talnerex.SPS.WebUI.Resources.GRM;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class EditIncident : BasePage
    {
        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        public override Guid TabulatorId
        {
            get
            {
                // Unlike the list pages, the base tab id is ignored and the incidents tab is
                // returned in every case.
                return Constants.TabulatorId_Incidents;
            }
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            var result = new List<NavigationItem>();
            NavigationItem incidentItem = null;
            if (incidentForm.IsNew)
            {
                // The breadcrumb item has a null URL; only its text differs, between the localized
                // "New" string and the incident's display string.
                incidentItem = new NavigationItem(null, GetPageString("New"));
            }
            else
            {
                incidentItem = new NavigationItem(null, SupportHelper.GetIncidentDisplayString(incidentForm.IncidentID));
            }

            result.Add(incidentItem);

            return result;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The header is chosen at pre-render from IsNew, using the resource key
            // IncidentPanel.New.Header or IncidentPanel.Edit.Header.
            editIncidentPanel.HeaderText = GetPageString(incidentForm.IsNew ? "IncidentPanel.New.Header" : "IncidentPanel.Edit.Header");
        }

        protected override void OnInit(EventArgs e)
        {
            // The check runs before base.OnInit, so when it fails the exception propagates and
            // base initialization never runs.
            if (!CertificateValidator.IsSvmCertificateValid())
            {
                throw new CertificateActivationException(GetPageString("ServiceDeskCertificateInvalid"));
            }

            // Ask about unsaved changes when language was changed.

            RegisterLanguageChangeConfirmation = true;

            base.OnInit(e);
        }

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            // Returning null means this page supplies no compatibility meta section.
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) ? SupportHelper.GetMetaSectionIeEdge() : null;
        }
    }
}
