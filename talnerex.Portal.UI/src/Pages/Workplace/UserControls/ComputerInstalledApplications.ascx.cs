/*
 * Lists the applications reported for the shown computer, one table row per application with name,
 * manufacturer and version. On every prerender, postbacks included, GetInstalledApplications
 * queries the application inventory class filtered by the computer's object id.
 * FillInstalledApplicationsTable then appends a row to InstalledApplicationsTable for each result.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.SPS.DataLayer;


namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class ComputerInstalledApplications : BaseComputerUserControl
	{
        /// <summary>
        /// Used both as the request class and as the name of the result table.
        /// </summary>
        private string _applicationClassName = "SPSInventoryClassApplication";

        protected HtmlTable MainTable;
        protected HtmlTable InstalledApplicationsTable;

        public override HtmlTable MainTableControl
        {
            get { return MainTable; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            FillInstalledApplicationsTable(GetInstalledApplications());
            base.OnPreRender(e);
        }

        /// <summary>
        /// A null table adds nothing. The spans 3, 2 and 1 give the name three columns, the
        /// manufacturer two and the padded version one.
        /// </summary>
        private void FillInstalledApplicationsTable(DataTable dataTable)
        {
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    HtmlTableRow tableRow = new HtmlTableRow();
                    HtmlTableCell applicationNameCell = new HtmlTableCell();
                    applicationNameCell.ColSpan = 3;
                    HtmlTableCell manufacturerNameCell = new HtmlTableCell();
                    manufacturerNameCell.ColSpan = 2;
                    HtmlTableCell versionCell = new HtmlTableCell();
                    // The padding value carries "!important" inside the inline style string.
                    versionCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px !important");
                    
                    applicationNameCell.InnerText = DataHelper.GetRowValue(row, "Name");
                    manufacturerNameCell.InnerText = DataHelper.GetRowValue(row, "Manufacturer");
                    versionCell.InnerText = DataHelper.GetRowValue(row, "Version");

                    tableRow.Cells.Add(applicationNameCell);
                    tableRow.Cells.Add(manufacturerNameCell);
                    tableRow.Cells.Add(versionCell);
                    InstalledApplicationsTable.Rows.Add(tableRow);
                }
            }   
        }

        private DataTable GetInstalledApplications()
        {
            DataTable dataTable = null;
            // An empty id skips the query and yields null, so the table gets no rows.
            Guid objectFragmentId = GetValue<Guid>("Expression-ObjectId");

            if (objectFragmentId != Guid.Empty)
            {
                string whereClause = string.Format("[Expression-ObjectID] = '{0}'", objectFragmentId);
                // The aliases Name, Manufacturer and Version are the keys read when the cells are
                // filled.
                string selectString = @"ReportedApplication.Name as Name, ReportedApplication.Manufacturer as Manufacturer, 
									ReportedApplication.Version as Version";
                FragmentRequestBase fragmentRequest = new FragmentRequestBase(_applicationClassName, ColumnSelectOption.SelectListOnly, selectString);
                fragmentRequest.Where = whereClause;
                fragmentRequest.Load();
                // The result table is found under the class name passed to the request.
                dataTable = fragmentRequest.DataSet.Tables[_applicationClassName];
            }
            
            return dataTable;
        }
	}
}
