/*
 * Collects the model names of the graphic cards, hard disks and optical drives linked to the shown
 * computer. Each group is exposed as a comma-separated string kept in view state. On the first
 * request, prerender loads all three classes in one fragment request filtered by the computer's
 * object id, and GetModelsString joins each class's models. Postbacks skip the query and reuse the
 * strings already held in view state.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;


namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class ComputerHardwareSpecification : BaseComputerUserControl
    {
        /// <summary>
        /// These view state keys must stay distinct, or the three strings would overwrite one
        /// another.
        /// </summary>
        private string _graphicCardsViewStateKey = "GraphicCardsString";
        private string _hardDisksViewStateKey = "HardDisksString";
        private string _opticalDrivesViewStateKey = "OpticalDrivesString";
        /// <summary>
        /// The class names serve both as request keys and as the table names in the loaded DataSet,
        /// and GetModelsString looks tables up by these same names.
        /// </summary>
        private string _graphicCardClassName = "SPSComputerClassGraphicCard";
        private string _hardDiskClassName = "SPSComputerClassHardDisk";
        private string _opticalDriveClassName = "SPSComputerClassOpticalDrive";

        protected HtmlTable MainTable;

        public override HtmlTable MainTableControl
        {
            get { return MainTable; }
        }

        // Returns a comma-separated string of all graphic card models
        public string GraphicCardsString
        {
            get
            {
                // Returns an empty string while nothing has been stored under the key.
                return ViewState[_graphicCardsViewStateKey] != null ? (string)(ViewState[_graphicCardsViewStateKey]) : string.Empty;
            }
            set
            {
                ViewState[_graphicCardsViewStateKey] = value;
            }
        }

        // Returns a comma-separated string of all hard disk models
        public string HardDisksString
        {
            get
            {
                // Same empty-string fallback as GraphicCardsString.
                return ViewState[_hardDisksViewStateKey] != null ? (string)(ViewState[_hardDisksViewStateKey]) : string.Empty;
            }
            set
            {
                ViewState[_hardDisksViewStateKey] = value;
            }
        }

        // Returns a comma-separated string of all optical drive models
        public string OpticalDrivesString
        {
            get
            {
                // Same empty-string fallback as GraphicCardsString.
                return ViewState[_opticalDrivesViewStateKey] != null ? (string)(ViewState[_opticalDrivesViewStateKey]) : string.Empty;
            }
            set
            {
                ViewState[_opticalDrivesViewStateKey] = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Fill the graphic card, hard disk and optical drive lists separated by a comma
            if (!Page.IsPostBack)
            {
                DataSet dataSet = GetExtensionsData();

                // When there is no object id, no strings are assigned and all three getters return
                // empty strings.
                if (dataSet != null)
                {
                    GraphicCardsString = GetModelsString(dataSet, _graphicCardClassName);
                    HardDisksString = GetModelsString(dataSet, _hardDiskClassName);
                    OpticalDrivesString = GetModelsString(dataSet, _opticalDriveClassName);
                }
            }

            // The base prerender runs only after the strings have been assigned.
            base.OnPreRender(e);
        }

        private DataSet GetExtensionsData()
        {
            DataSet dataSet = null;
            // An empty id skips the query, and the method returns null.
            Guid objectFragmentId = GetValue<Guid>("Expression-ObjectId");
            // Retrieve all details from the extensions
            if (objectFragmentId != Guid.Empty)
            {
                // The same filter is applied to each of the three class requests.
                string whereClause = string.Format("[Expression-ObjectID] = '{0}'", objectFragmentId);
                FragmentRequestList fragmentRequest = new FragmentRequestList();
                // Only ID and Model are selected; GetModelsString reads just Model.
                fragmentRequest.Add(new FragmentRequestBase(_graphicCardClassName, ColumnSelectOption.SelectListOnly, "ID, Model"));
                fragmentRequest[_graphicCardClassName].Where = whereClause;
                fragmentRequest.Add(new FragmentRequestBase(_hardDiskClassName, ColumnSelectOption.SelectListOnly, "ID, Model"));
                fragmentRequest[_hardDiskClassName].Where = whereClause;
                fragmentRequest.Add(new FragmentRequestBase(_opticalDriveClassName, ColumnSelectOption.SelectListOnly, "ID, Model"));
                fragmentRequest[_opticalDriveClassName].Where = whereClause;
                // One Load runs all three requests. ListDataSet then holds one table per class
                // name.
                fragmentRequest.Load();
                dataSet = fragmentRequest.ListDataSet;
            }

            return dataSet;
        }

        /// <summary>
        /// Null and empty models are dropped. Example: the rows "A", null, "", "B" give "A, B". A
        /// class with no table in the set gives an empty string.
        /// </summary>
        private string GetModelsString(DataSet dataSet, string className)
        {
            // Collect the non-empty model values of all rows of the given class table
            List<string> modelsList = new List<string>();
            DataTable table = dataSet.Tables[className];
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    string model = row["Model"] as string;
                    if (!string.IsNullOrEmpty(model))
                    {
                        modelsList.Add(model);
                    }
                }
            }

            return string.Join(", ", modelsList.ToArray());
        }

	}
}
