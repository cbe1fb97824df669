/*
 * Builds the URL for a quick-start item that creates a new object, and always marks the item to
 * open in a new window. When the item's tabulator references an object type, that type's metadata
 * chooses between the wizard container page and the property dialog page for the type. Without a
 * referenced type, the tabulator's own Url is used. GetUrl then passes the result to this class's
 * AttachParammeters override.
 */
#region Using Directives
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using System;
using talnerex.SPS.BizLayer.Common.Tabulators;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    /// <summary>
    /// This class generates url for new object creating.
    /// </summary>
    public class ObjectCreateItemFormatter : UrlFormatter
    {
        public ObjectCreateItemFormatter(ContentItem tabulator)
            : base(tabulator)
        {

        }

        /// <summary>
        /// Generates url for new object creating.
        /// </summary>
        /// <returns></returns>
        protected override string TakeUrl()
        {
            // This is set first, so the AttachParammeters override that GetUrl calls afterwards
            // takes its new-window branch.
            Tabulator.ShowInNewWindow = true;
            // Guid.Empty means the tabulator references no object type.
            if (Tabulator.Tabulator.ReferencedObjectTypeId != Guid.Empty)
            {
                Guid wizardId;
                var showWizard = ShowWizard(Tabulator.Tabulator.ReferencedObjectTypeId, out wizardId);  
                
                if (showWizard)
                {
                    // The wizard record is loaded by the wizard class id and the id read from the
                    // type's SPSWizardID metadata, so that its WindowTitle can be read.
                    SPSFragment wizardFrag = ObjectBroker.GetFragment(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSWizardClassWizard"),
                                                                            wizardId);
                    string wizardTitle = (string)wizardFrag["WindowTitle"];
                    string sysTitle = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultWindowTitle;

                    // For example, wizard title "A" and default window title "B" give "A - B". A
                    // blank or whitespace wizard title gives just "B".
                    string title = !string.IsNullOrWhiteSpace(wizardTitle) ? string.Format("{0} - {1}", wizardTitle, sysTitle) : sysTitle;

                    // The title is inserted into the query as it is.
                    return String.Format("/SPS/Controls/Wizards/WizardContainer.aspx?WizardID={0}&Title={1}", wizardId, title);
                }
                else               
                    return String.Format("/SPS/Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx?ObjectTypeID={0}",
                                         Tabulator.Tabulator.ReferencedObjectTypeId);
            }
            // With no referenced type, the tabulator's stored Url is used unchanged.
            return Tabulator.Tabulator.Url;
        }

        /// <summary>
        /// If Tabulator has set ShowInNewWindow flag tabulator parameters will be ignored.
        /// </summary>
        protected override string AttachParammeters(string url)
        {
            // Unlike the base version, an empty url is not replaced by an empty result. An empty
            // url with UrlParameter "x=1" gives "?x=1".
            return Tabulator.ShowInNewWindow
                       ? url + Convert.ToString(string.IsNullOrEmpty(Tabulator.Tabulator.UrlParameter) ? string.Empty : string.Format("{0}{1}", (url.Contains("?") ? "&" : "?"), Tabulator.Tabulator.UrlParameter))
                       : base.AttachParammeters(url);
        }

        /// <summary>
        /// Determines wether to display wizard or not.
        /// </summary>
        /// <param name="objectTypeID">Object type id to check if it has wizard</param>
        /// <param name="wizardId">Wizard id</param>
        /// <returns></returns>
        private bool ShowWizard(Guid objectTypeID, out Guid wizardId)
        {
            // Without SPSWizardID metadata, wizardId stays Guid.Empty.
            wizardId = default(Guid);
            
            if (SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeID, "SPSWizardID") != null)
            {
                wizardId = new Guid(SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeID, "SPSWizardID"));                
            }

            bool displayWizard;
            // A null DisplaySPSWizard value converts to an empty string, which TryParse rejects,
            // so the result is false. Only a value that parses as true enables the wizard.
            if (bool.TryParse(Convert.ToString(SPSDataEngineSchemaReader.TypeGetMetaInfo(objectTypeID, "DisplaySPSWizard")), out displayWizard))
            {
                return displayWizard;
            }
            return false;
        }
    }
}
