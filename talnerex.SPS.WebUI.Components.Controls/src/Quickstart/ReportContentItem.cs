/*
 * Turns a report server catalog item into a quick start entry, and builds the url that opens such
 * a report entry. The constructor fills a TabulatorInfo: folders become containers that lead back
 * to QuickStart.aspx with a report filter, and other items become reports described by the reports
 * mapping when it lists them. ReportFormatter later reads the stored server path back from the
 * entry and points it at ReportContainer.aspx, putting the root folder in front when the path
 * lacks it.
 */
#region Using Directives
using System;
using System.Web;
using talnerex.SPS.WebUI.Components.ReportingService2008;
using talnerex.SPS.BizLayer.Common;
using Valnonex.ReportingServices.Services.MappingSchema;
using talnerex.SPS.WebUI.Components.Controls.Reports;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters;
using talnerex.SPS.Utility;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    /// <summary>
    /// Объект для среды управления контента
    /// </summary>
    public class ReportContentItem : ContentItem
    {
        public ReportContentItem(CatalogItem item, Guid parentId)
        {
           var tabulatorInfo = new TabulatorInfo(parentId, Guid.Empty, Guid.Empty);

           if (item.Type == ItemTypeEnum.Folder)
           {               
               tabulatorInfo.ItemType = QuickStartItemType.Container;  // Folder
               tabulatorInfo.Icon = "icons/48x48/folders.png";
               tabulatorInfo.Title = item.Name;
               tabulatorInfo.Name = item.Name;
               tabulatorInfo.Description = item.Description; 
               tabulatorInfo.Url = string.Format("/SPS/Forms/QuickStart.aspx?parent={0}", parentId);
               // The filter is the item path with the root folder's length cut off the front; with
               // RootFolder "/Reports", "/Reports/Sales" gives "/Sales".
               tabulatorInfo.UrlParameter = string.Format("reportContainer=true&reportFilter={0}", item.Path.Substring(ReportHelper.RootFolder.Length));
               tabulatorInfo.ShowInContainer = false;
           }
           else
           {
               // The folder is the text after the root folder and one separator, minus the item's
               // name and the slash before it. With RootFolder "/Reports" and path
               // "/Reports/A/B/R": "A/B/R", then "A/B", then "A\B". For "/Reports/R" the length
               // would be 1 - 2 = -1, and Math.Max turns it into the empty folder.
               var path = item.Path.Substring(item.Path.IndexOf(ReportHelper.RootFolder) + ReportHelper.RootFolder.Length + 1);
               path = path.Substring(0, Math.Max(0, path.Length - (item.Name.Length + 1)));
               path = path.Replace('/', '\\');

               // The mapping is searched by backslash folder and report name; when nothing is
               // found, the catalog's own name and description are used.
               var report = ReportHelper.GetReportsMapping().FindByAssembly(path, item.Name);
               if (report == null)
               {
                   tabulatorInfo.Title = item.Name;
                   tabulatorInfo.Name = item.Name;
                   tabulatorInfo.Description = item.Description;
                   tabulatorInfo.Icon = "icons/48x48/chart_line.png";
               }
               else
               {
                   tabulatorInfo.Name = report.Name;
                   tabulatorInfo.Title = report.Name;
                   tabulatorInfo.ShortDescription = report.ShortDescription;
                   tabulatorInfo.Description = report.Description;
                   tabulatorInfo.Icon = report.Icon;
               }
               tabulatorInfo.ItemType = QuickStartItemType.Report;  // Report
               // The full server path is kept as Url; ReportFormatter reads it back.
               tabulatorInfo.Url = item.Path;
               tabulatorInfo.ShowInContainer = true;
           }

           tabulatorInfo.ParentID = parentId;
           Fill(tabulatorInfo);
       }
   }
}


namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    public class ReportFormatter : UrlFormatter
    {
        public ReportFormatter(ContentItem tabulator)
            : base(tabulator)
        {

        }

        /// <summary>
        /// Checks tabulator url and shows appropriate form to display content.
        /// </summary>
        /// <returns></returns>
        protected override string TakeUrl()
        {
            // Each time the url is taken, the entry is marked to show in a container.
            Tabulator.Tabulator.ShowInContainer = true;
            var url = Tabulator.Tabulator.Url;
            // The prefix test ignores case under the current culture. A path without the root
            // folder loses its leading slashes and gets the root folder in front: "/Sales/R"
            // becomes RootFolder + "Sales/R".
            if (!url.StartsWith(talnerex.SPS.WebUI.Components.Controls.Reports.ReportHelper.RootFolder, StringComparison.CurrentCultureIgnoreCase))
            {
                url = talnerex.SPS.WebUI.Components.Controls.Reports.ReportHelper.RootFolder + url.TrimStart(new [] {'/'});
            }
            return String.Format("/SPS/Reports/SSRS/ReportContainer.aspx?Name={0}&Path={1}&HideHeader=true&Parent={2}", Fix(Tabulator.Title), Fix(url), Tabulator.ParentObjectId);
        }

        /// <summary>
        /// Replace ' => %27
        /// </summary>
        private static string Fix(string value)
        {
            // Null gives an empty value; any apostrophe left after encoding becomes %27.
            return value == null
                ? string.Empty
                : HtmlEncoder.UrlEncode(value).Replace("'", "%27");
        }
    }
}
