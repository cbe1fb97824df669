/*
 * Builds the URL for a quickstart tabulator that opens a wizard and always marks the tab to open
 * in a new window. When the tabulator references an object, it looks up that object's row in the
 * SPSWizardClassWizard fragment. It then points to WizardContainer.aspx with the row's ID and a
 * window title. With no reference, or no matching row, the tabulator's own Url is returned.
 */
#region using

using System;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;


#endregion


namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    public class WizardFormatter : UrlFormatter
    {
        public WizardFormatter(ContentItem tabulator)
            : base(tabulator)
        {
        }
        
        protected override string TakeUrl()
        {
            Tabulator.ShowInNewWindow = true;

            if (Tabulator.Tabulator.ReferencedObjectId != Guid.Empty)
            {
                string where = String.Format("[Expression-ObjectId] = '{0}'", Tabulator.Tabulator.ReferencedObjectId);                

                FragmentRequestList fragmentRequestList = new FragmentRequestList();
                FragmentRequestBase fragmentRequest = new FragmentRequestBase("SPSWizardClassWizard", ColumnSelectOption.AllColumns, "WindowTitle");

                if (!String.IsNullOrEmpty(@where))
                    fragmentRequest.Where = @where;

                fragmentRequestList.Add(fragmentRequest);
                fragmentRequestList.Load();

                // Only the first matching row is used.
                if(fragmentRequestList.ListDataSet.Tables[0].Rows.Count > 0)
                {
                    string windowTitle = (string) fragmentRequestList.ListDataSet.Tables[0].Rows[0]["WindowTitle"];
                    string defaultWindowTitle = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultWindowTitle;

                    // A title of "Setup" with the default "Portal" gives "Setup - Portal". A blank
                    // or whitespace title leaves only the default.
                    string wizardWindowTitle = !string.IsNullOrWhiteSpace(windowTitle)
                                                     ? string.Format("{0} - {1}", windowTitle, defaultWindowTitle)
                                                     : defaultWindowTitle;

                    return String.Format("/SPS/Controls/Wizards/WizardContainer.aspx?WizardID={0}&Title={1}", fragmentRequestList.ListDataSet.Tables[0].Rows[0]["ID"], wizardWindowTitle);
                }
            }

            return Tabulator.Tabulator.Url;
        }
    }
}
