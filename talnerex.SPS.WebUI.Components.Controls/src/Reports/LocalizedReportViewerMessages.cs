/*
 * Supplies the Microsoft ReportViewer control with localized toolbar and prompt texts by
 * implementing IReportViewerMessages. Each property that returns text asks GetPageString for a
 * resource id, which looks it up through GRM together with this class's type, so all ids are
 * resolved in the same scope. Several tool-tip properties pass the same id as their matching
 * button text, so the button and its tool tip show one string. The properties that return null
 * leave those messages to the viewer's own built-in text.
 */
using System.Text;
using Microsoft.Reporting.WebForms;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
    public class LocalizedReportViewerMessages : IReportViewerMessages 
    { 
        /// <summary>
        /// Shared lookup for every localized property here: it passes this class's type along with
        /// the id to GRM, so adding a message means adding a resource entry with the id used below.
        /// </summary>
        private string GetPageString(string id) 
        { 
            return GRM.GetString(typeof(LocalizedReportViewerMessages), id); 
        } 

        public string BackButtonToolTip 
        { 
            get { return GetPageString("BackButtonToolTip"); } 
        } 

        public string ChangeCredentialsText 
        { 
            get { return GetPageString("ChangeCredentialsText"); } 
        } 

        /// <summary>
        /// Uses the ChangeCredentialsText id, so the tool tip repeats the link text; a distinct
        /// tool tip would need its own resource entry and id here.
        /// </summary>
        public string ChangeCredentialsToolTip 
        { 
            get { return GetPageString("ChangeCredentialsText"); } 
        } 

        public string CurrentPageTextBoxToolTip 
        { 
            get { return GetPageString("CurrentPageTextBoxToolTip"); } 
        } 

        public string DocumentMap 
        { 
            get { return GetPageString("DocumentMap"); } 
        } 

        /// <summary>
        /// Shares the DocumentMap id with the DocumentMap property above, so the button tool tip
        /// and the map label are the same string.
        /// </summary>
        public string DocumentMapButtonToolTip 
        { 
            get { return GetPageString("DocumentMap"); } 
        } 

        public string ExportButtonText 
        { 
            get { return GetPageString("ExportButtonText"); } 
        } 

        /// <summary>
        /// Reads the ExportButtonText id, so the export tool tip matches the button caption.
        /// </summary>
        public string ExportButtonToolTip 
        { 
            get { return GetPageString("ExportButtonText"); } 
        } 

        public string ExportFormatsToolTip 
        { 
            get { return GetPageString("ExportFormatsToolTip"); } 
        } 

        public string FalseValueText 
        { 
            get { return GetPageString("FalseValueText"); } 
        } 

        public string FindButtonText 
        { 
            get { return GetPageString("FindButtonText"); } 
        } 

        /// <summary>
        /// Same id as FindButtonText; FindNextButtonToolTip below pairs with FindNextButtonText in
        /// the same way.
        /// </summary>
        public string FindButtonToolTip 
        { 
            get { return GetPageString("FindButtonText"); } 
        } 

        public string FindNextButtonText 
        { 
            get { return GetPageString("FindNextButtonText"); } 
        } 

        public string FindNextButtonToolTip 
        { 
            get { return GetPageString("FindNextButtonText"); } 
        } 

        public string FirstPageButtonToolTip 
        { 
            get { return GetPageString("FirstPageButtonToolTip"); } 
        } 

        /// <summary>
        /// Returning null here, as in the other properties that return null, lets the viewer fall
        /// back to its own default message instead of a localized one.
        /// </summary>
        public string InvalidPageNumber 
        { 
            get { return null; } 
        } 

        public string LastPageButtonToolTip 
        { 
            get { return GetPageString("LastPageButtonToolTip"); } 
        } 

        public string NextPageButtonToolTip 
        { 
            get { return GetPageString("NextPageButtonToolTip"); } 
        } 

        public string NoMoreMatches 
        { 
            get { return null; } 
        } 

        public string NullCheckBoxText 
        { 
            get { return GetPageString("NullCheckBoxText"); } 
        } 

        /// <summary>
        /// Reuses the NullCheckBoxText id, so the null check box label and the text shown for a
        /// null value read alike.
        /// </summary>
        public string NullValueText 
        { 
            get { return GetPageString("NullCheckBoxText"); } 
        } 

        public string PageOf 
        { 
            get { return null; } 
        } 

        public string ParameterAreaButtonToolTip 
        { 
            get { return GetPageString("ParameterAreaButtonToolTip"); } 
        } 

        public string PasswordPrompt 
        { 
            get { return null; } 
        } 

        public string PreviousPageButtonToolTip 
        { 
            get { return GetPageString("PreviousPageButtonToolTip"); } 
        } 

        public string PrintButtonToolTip 
        { 
            get { return GetPageString("PrintButtonToolTip"); } 
        } 

        public string ProgressText 
        { 
            get { return null; } 
        } 

        public string RefreshButtonToolTip 
        { 
            get { return GetPageString("RefreshButtonToolTip"); } 
        } 

        public string SearchTextBoxToolTip 
        { 
            get { return GetPageString("SearchTextBoxToolTip"); } 
        } 

        public string SelectAValue 
        { 
            get { return GetPageString("SelectAValue"); } 
        } 

        public string SelectAll 
        { 
            get { return GetPageString("SelectAll"); } 
        } 

        public string SelectFormat 
        { 
            get { return null; } 
        } 

        public string TextNotFound 
        { 
            get { return null; } 
        } 

        public string TodayIs 
        { 
            get { return null; } 
        } 

        public string TrueValueText 
        { 
            get { return null; } 
        } 

        public string UserNamePrompt 
        { 
            get { return null; } 
        } 

        public string ViewReportButtonText 
        { 
            get { return GetPageString("ViewReportButtonText"); } 
        } 

        public string ZoomControlToolTip 
        { 
            get { return GetPageString("ZoomControlToolTip"); } 
        } 

        public string ZoomToPageWidth 
        { 
            get { return GetPageString("ZoomToPageWidth"); } 
        } 

        public string ZoomToWholePage 
        { 
            get { return GetPageString("ZoomToWholePage"); }         } 
    } 
}
