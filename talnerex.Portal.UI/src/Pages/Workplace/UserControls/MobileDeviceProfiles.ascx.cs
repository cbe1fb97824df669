/*
 * Lists the configuration profiles linked to the shown mobile device. Each profile gets a row with
 * name, description, version and assignment type in ProfilesTable. On every prerender, GetProfiles
 * queries the profile class and FillProfilesTable appends the rows. The filter goes through the
 * profile's Devices relation, so it finds profiles that point to this device.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class MobileDeviceProfiles : BaseMobileDeviceUserControl
    {
        /// <summary>
        /// Used both as the request class and as the result table's name.
        /// </summary>
        private string _mobileProfileClassName = "SPSMobileConfigurationProfileClassBase";

        protected HtmlTable MainTable;
        protected HtmlTable ProfilesTable;

        public override HtmlTable MainTableControl
        {
            get { return MainTable; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            FillProfilesTable(GetProfiles());
            base.OnPreRender(e);
        }

        /// <summary>
        /// A null table adds nothing. The spans 2, 2, 1 and 1 give each row six columns.
        /// </summary>
        private void FillProfilesTable(DataTable dataTable)
        {
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    HtmlTableRow tableRow = new HtmlTableRow();
                    HtmlTableCell nameCell = new HtmlTableCell();
                    nameCell.ColSpan = 2;
                    nameCell.InnerText = DataHelper.GetRowValue(row, "Name");
                    HtmlTableCell descriptionCell = new HtmlTableCell();
                    descriptionCell.ColSpan = 2;
                    descriptionCell.InnerText = DataHelper.GetRowValue(row, "Description");
                    HtmlTableCell versionCell = new HtmlTableCell();
                    versionCell.InnerText = DataHelper.GetRowValue(row, "Version");
                    HtmlTableCell assignmentTypeCell = new HtmlTableCell();
                    assignmentTypeCell.InnerText = DataHelper.GetRowValue(row, "AssignmentTypeString");

                    tableRow.Cells.Add(nameCell);
                    tableRow.Cells.Add(descriptionCell);
                    tableRow.Cells.Add(versionCell);
                    tableRow.Cells.Add(assignmentTypeCell);
                    ProfilesTable.Rows.Add(tableRow);
                }
            }

        }
        private DataTable GetProfiles()
        {
            DataTable dataTable = null;
            // An empty id skips the query and yields null, so the table stays without data rows.
            Guid objectFragmentId = GetValue<Guid>("Expression-ObjectId");
            
            if (objectFragmentId != Guid.Empty)
            {
                // Matches profiles whose Devices relation carries this device's object id.
                string whereClause = string.Format("Devices.[Expression-ObjectID] = '{0}'", objectFragmentId);
                // AssignmentTypeString is the display string read into the fourth cell.
                string selectString = @"Name, Description, Version, AssignmentType.DisplayString as AssignmentTypeString";
                FragmentRequestBase fragmentRequest = new FragmentRequestBase(_mobileProfileClassName, ColumnSelectOption.SelectListOnly, selectString);
                fragmentRequest.Where = whereClause;
                fragmentRequest.Load();
                dataTable = fragmentRequest.DataSet.Tables[_mobileProfileClassName];
            }

            return dataTable;
        }
    }
}
