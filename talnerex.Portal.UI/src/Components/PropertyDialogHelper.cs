/*
 * Builds the content URL for a property dialog by gathering query-string arguments and passing
 * them, with the type and object ids, to ContentPathHelper. The short overload takes language and
 * culture from the current thread, and the long one falls back to the same thread values when
 * either is null or empty. An empty object id selects Create and any other id selects Edit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Components
{
    public static class PropertyDialogHelper
    {
        public static string GetContentUrl(Guid typeId, Guid objectId, bool readOnly, Guid serviceId, int contentHeight)
        {
            return GetContentUrl(typeId, objectId, readOnly, serviceId, contentHeight, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, Thread.CurrentThread.CurrentCulture.Name);
        }

        public static string GetContentUrl(Guid typeId, Guid objectId, bool readOnly, Guid serviceId, int contentHeight, string languageName, string cultureName, string pageUrl = null)
        {
            FormAction formAction = objectId == Guid.Empty ? FormAction.Create : FormAction.Edit;

            if (string.IsNullOrEmpty(cultureName)) {
                cultureName = Thread.CurrentThread.CurrentCulture.Name;
            }

            if (string.IsNullOrEmpty(languageName)) {
                languageName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }

            List<string> args = new List<string>();
            // The URL-encoded page URL goes first, as CurrentTab, only when it is given.
            if (!string.IsNullOrEmpty(pageUrl)) {
                args.Add("CurrentTab=" + HttpUtility.UrlEncode(pageUrl));
            }
            // Height, service id and the configured portal theme are always sent; ReadOnly is
            // added only when it is true.
            args.Add(string.Format("Height={0}", contentHeight));
            args.Add(string.Format("ServiceID={0}", serviceId));
            args.Add(string.Format("PageTheme={0}", GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.PortalTheme));
            if (readOnly) {
                args.Add("ReadOnly=true");
            }
            args.Add("BaseDialogTableStyle=PortalPropertyDialogFormContainer");
            args.Add("DialogContentContainerHolderStyle=PortalDialogContentContainerHolderStyle");
            args.Add("DisableTaskExecution=true");

            args.Add(string.Format("explicitLanguage={0}", languageName));
            args.Add(string.Format("explicitCulture={0}", cultureName));

            // The order recipient is sent only when the session holds a non-empty one.
            if (SessionHelper.CurrentOrderRecipient != Guid.Empty)
            {
                args.Add(string.Format("OrderRecipientId={0}", SessionHelper.CurrentOrderRecipient));
            }

            PropertyDialogInfo pdi = new PropertyDialogInfo(typeId, objectId, formAction);
            // Arguments are joined with '&' in the order they were added, e.g.
            // "Height=400&ServiceID=...&PageTheme=...".
            pdi.AdditionalQueryString = string.Join("&", args.ToArray());

            IContentPathHelper helper = new ContentPathHelper(pdi);
            return helper.ContentQuery;
        }
    }
}
