/*
 * Fills a navigation tree with the reports and folders found on a Reporting Services server.
 * AddNodes builds the folder to list from ReportHelper's root folder plus an optional filter, then
 * calls ListChildren recursively under the logged-on Windows identity unless forms authentication
 * is configured. It hands the flat result to LoadReports. LoadReports scans that flat array once
 * per folder level, adding report nodes that open ReportContainer.aspx in the ContentFrame target,
 * and folder nodes that recurse into their own path.
 */
using System;
using System.Linq;
using System.IO;
using Infragistics.WebUI.UltraWebNavigator;
using System.Diagnostics;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Serialization;
using System.Net;
using log4net;
using talnerex.SPS.WebUI.Components.ReportingService2008;
using talnerex.SPS.Config;
using talnerex.SPS.BizLayer.Services;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Trees;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
    /// <summary>
    /// Implements the interface INodesBuilder to load any reports that are found on the report server.
    /// </summary>
    public class NodesBuilder : INodesBuilder
    {
        #region INodesBuilder Members

        public void AddNodes(Node parentNode, string nodesFilter)
        {
            // Load any reports into the tree.
            string serverUrl = ReportHelper.ServerUrl;
            // The web service name is appended directly to ServerUrl, so ServerUrl has to end with
            // a slash for the endpoint to be valid.
            var rs = new ReportServerProxy { Url = serverUrl + "ReportService2005.asmx" };
            string serverRootFolder = ReportHelper.RootFolder;
            if (!string.IsNullOrEmpty(nodesFilter))
            {
                // Joins root and filter with exactly one slash; for example root "/Reports/" and
                // filter "/Sales" give "/Reports/Sales", which is also the folder LoadReports uses
                // to pick top-level children.
                serverRootFolder = serverRootFolder.TrimEnd('/') + "/" +
                                    nodesFilter.TrimStart(new[]
                                                          {
                                                              '/'
                                                          });
            }
            CatalogItem[] reportItems = null;
            // Impersonate the logged on user while calling ListChildren so that no 
            // error is raised if the report server is running in native mode.
            WindowsImpersonationContext impCtx = null;
            try
            {
                // Impersonation is skipped when the useFormsAuthentication setting is true; it
                // defaults to false, so Windows impersonation is the normal path.
                if (!Config.Provider.Instance.GetBoolean("talnerex.SPS.ReportingServices-useFormsAuthentication", false))
                {
                    if (HttpContext.Current.Request.LogonUserIdentity != null)
                    {
                        impCtx = HttpContext.Current.Request.LogonUserIdentity.Impersonate();
                    }
                }
                // DefaultCredentials are taken while impersonating, so the request carries the
                // logged-on user's identity rather than the process identity.
                rs.Credentials = CredentialCache.DefaultCredentials;
                // With recursive set to true the server returns every descendant of the folder in
                // one flat array; LoadReports rebuilds the hierarchy from the item paths.
                reportItems = rs.ListChildren(serverRootFolder, true);

            }
            catch (Exception e)
            {
                // we need to print this out for debug purposes
                Trace.TraceError(e.ToString());
            }
            finally
            {
                if (impCtx != null)
                {
                    // Undo runs in finally so the thread returns to its own identity even when
                    // ListChildren throws.
                    impCtx.Undo();
                }
            }

            // reportItems stays null when the call failed; the tree is then left unchanged, and
            // the error appears only in the trace output.
            if (reportItems != null)
            {
                LoadReports(reportItems, serverRootFolder, parentNode);
            }
        }

        #endregion
            
        private static void LoadReports(CatalogItem[] reportItems,string folder, Infragistics.WebUI.UltraWebNavigator.Node treeParent)
            {                
                // Keeps only visible items whose path is exactly the folder plus one name segment,
                // i.e. direct children: with folder "/Reports/Sales", "/Reports/Sales/Q1" passes
                // and "/Reports/Sales/2020/Q1" does not. The whole array is scanned again on every
                // recursive call.
                foreach (CatalogItem item in
                       reportItems.Where(item => ((!item.Hidden) && (String.Equals(item.Path,folder.TrimEnd('/') + "/" + item.Name,StringComparison.CurrentCultureIgnoreCase)) )))
                {
                    switch (item.Type) 
                    { 
                        case ItemTypeEnum.Report: 
                        case ItemTypeEnum.LinkedReport:
                        {
                            string escapedRdlName = HtmlEncoder.UrlEncode(item.Name);
                            // Apostrophes in the encoded name, and likewise in the path below,
                            // become %27 so the query string holds no literal quote; an empty
                            // encoding result stays an empty string.
                            escapedRdlName = String.IsNullOrEmpty(escapedRdlName) ? string.Empty : escapedRdlName.Replace("'", "%27");
                            string escapedRdlPath = HtmlEncoder.UrlEncode(item.Path);
                            escapedRdlPath = String.IsNullOrEmpty(escapedRdlPath) ? string.Empty : escapedRdlPath.Replace("'", "%27");
                            
                            var url =
                                String.Format("/SPS/Reports/SSRS/ReportContainer.aspx?Name={0}&Path={1}",
                                              escapedRdlName,
                                              escapedRdlPath);
                            var reportItem = new Node(item.Name, string.Empty, "/SPS/Images/Icons/16x16/documents.png",url, "ContentFrame");
                            
                            reportItem.ImageUrl = "/SPS/Images/Icons/16x16/documents.png";
                            reportItem.SelectedImageUrl="/SPS/Images/Icons/16x16/documents.png";
                             
                            treeParent.Nodes.Add(reportItem);

                            break; 
                        }
                        case ItemTypeEnum.Folder: 
                        {
                            var folderItem = new Node(item.Name, string.Empty, "/SPS/Images/icon16_folder.gif", null, null);
                            folderItem.SelectedImageUrl = "/SPS/Images/icons/16x16/folders.png";
                            folderItem.ImageUrl = "/SPS/Images/icons/16x16/folders.png";                            

                            treeParent.Nodes.Add(folderItem);

                            // Recurses with the folder's full path so its direct children are
                            // found by the same path test.
                            LoadReports(reportItems,item.Path, folderItem);

                            break; 
                        }
                    } 
                }
            }
    }
}
