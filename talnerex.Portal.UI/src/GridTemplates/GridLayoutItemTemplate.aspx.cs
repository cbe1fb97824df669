/*
 * Renders one row of a configurable GridLayoutList. The first three configured columns are exposed
 * as FirstColumnText, SecondColumnText and ThirdColumnText for the markup, and every further
 * column is added at load time as a label and value pair in attrsTable. Column definitions come
 * from the owning list and are fetched once per row. FormatColumnText turns each raw cell into
 * text according to the column's declared type and format string. OnLoad runs the base load first,
 * then sets the type icon, adds the delete checkbox when the list allows deletion, and builds the
 * secondary attributes; InitTemplateButtons points the details button at the generic property
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.SPS.Utility;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.Client.Common;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.WebUI.Components;

namespace talnerex.Portal.UI.GridTemplates
{
    public class GridLayoutItemTemplate : BaseGridTemplate
    {
        /// <summary>
        /// Null until the Columns getter first runs.
        /// </summary>
        private List<GridLayoutListColumn> _columns;
        /// <summary>
        /// Cached formatted text for the first three columns, where null means not yet computed.
        /// </summary>
        private String _firstColumn = null;
        private String _secondColumn = null;
        private String _thirdColumn = null;

        public Image ciImage;
        public PortalButton buttonDetails;
        public HtmlTableCell checkBoxCell;
        public HtmlTableCell buttonsContainer;
        public HtmlTable mainTable;
        public HtmlTable attrsTable;
        public HtmlTableCell firstColumn;

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        public override Control ButtonsContainer
        {
            get
            {
                return buttonsContainer;
            }
        }

        public string FirstColumnText
        {
            get
            {
                if (_firstColumn == null)
                {
                    _firstColumn = FormatColumnText(0);
                }
                return _firstColumn;
            }
        }

        public string SecondColumnText
        {
            get
            {
                if (_secondColumn == null)
                {
                    _secondColumn = FormatColumnText(1);
                }
                return _secondColumn;
            }
        }

        public string ThirdColumnText
        {
            get
            {
                if (_thirdColumn == null)
                {
                    _thirdColumn = FormatColumnText(2);
                }
                return _thirdColumn;
            }
        }

        List<GridLayoutListColumn> Columns
        {
            get
            {
                // Takes the column list from the owning control when it is a GridLayoutList and
                // otherwise uses an empty list, so every column lookup on any other list yields
                // empty text.
                if (_columns == null)
                {
                    if (ListControl is GridLayoutList)
                        _columns = (ListControl as GridLayoutList).Columns;
                    else
                        _columns = new List<GridLayoutListColumn>();
                }
                return _columns;
            }
        }

        protected string FormatColumnText(int index)
        {
            // Out-of-range indexes map to null and so to an empty string; with only two configured
            // columns, for example, ThirdColumnText is empty.
            return FormatColumnText(Columns.Count > index ? Columns[index] : null);
        }

        protected string FormatColumnText(GridLayoutListColumn columnInfo)
        {
            // Returns empty text for a missing definition or when the result set lacks the column.
            // Blob columns skip all typed formatting and fall through to ToString.
            if (columnInfo == null)
                return string.Empty;

            var columnName = columnInfo.DataSetColumnName;
            if (DataRow.Table.Columns.Contains(columnName))
            {
                object val = DataRow[columnName];
                string retVal = null;
                if (columnInfo.DataType != AttributeType.AttributeTypeBlob)
                {
                    if (val is string)
                        retVal = val.ToString();
                    else if (val is Int32 && columnInfo.DataType == AttributeType.AttributeTypeBoolean)
                    {
                        // An Int32 in a Boolean-typed column becomes the localized Yes for 1 and
                        // No for any other value, so 0 or 2 both give No.
                        retVal = ((int)val) == 1 ? GetPageString("Yes") : GetPageString("No");
                    }
                    else if (val is decimal && columnInfo.IsCurrencyDataType)
                    {
                        // Decimals in currency columns go through DataHelper.FormatPrice without
                        // an explicit currency.
                        retVal = DataHelper.FormatPrice((decimal)val);
                    }
                    else if (val is DateTime)
                    {
                        // Stored DateTimes are converted from UTC to local time. Without a format
                        // string the default DateTime.ToString output is used.
                        DateTime dt = ConvertHelper.UTCtoLocalTime((DateTime)val);
                        retVal = !String.IsNullOrEmpty(columnInfo.FormatString) ? dt.ToString(columnInfo.FormatString) : dt.ToString();
                    }
                    else if (!String.IsNullOrEmpty(columnInfo.FormatString))
                    {
                        // A format string is applied here only to int, double and decimal values;
                        // any other type leaves retVal null.
                        if (val is int)
                            retVal = ((int)val).ToString(columnInfo.FormatString);
                        else if (val is double)
                            retVal = ((double)val).ToString(columnInfo.FormatString);
                        else if (val is Decimal)
                            retVal = ((decimal)val).ToString(columnInfo.FormatString);
                    }
                }
                // Every unhandled case ends here. A DBNull cell becomes an empty string, because
                // DBNull.ToString() returns one.
                if (retVal == null)
                {
                    retVal = val.ToString();
                }
                return retVal;
            }
            else
                return string.Empty;
        }

        #region Initialization
        protected string GetDetailsUrl(Guid typeId, Guid objectId)
        {
            Guid tabulatorID = Guid.Empty;

            if (Page is BasePage)
                tabulatorID = (Page as BasePage).TabulatorId;

            // The current page's path and query are UTF-8 encoded with UrlTokenEncode, which makes
            // them URL-safe, and passed as SearchPageUrl.
            string searchPageUrl = HttpServerUtility.UrlTokenEncode(
                System.Text.Encoding.UTF8.GetBytes(Page.Request.Url.PathAndQuery));

            // Parameters are appended as alternating name and value entries for
            // UrlHelper.BuildUrl, and Action is always Modify.
            List<string> parameters = new List<string>();
            parameters.Add("TabulatorID"); parameters.Add(tabulatorID.ToString());
            parameters.Add("TypeID"); parameters.Add(typeId.ToString());
            parameters.Add("ObjectID"); parameters.Add(objectId.ToString());
            parameters.Add("Action"); parameters.Add("Modify");
            parameters.Add("SearchPageUrl"); parameters.Add(searchPageUrl);

            return UrlHelper.BuildUrl("Pages/CustomForm/PropertyDialog.aspx", parameters.ToArray());
        }

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            Guid typeId = GetValue<Guid>("TypeID");
            Guid objectId = GetValue<Guid>("Expression-ObjectID");

            buttonDetails.NavigateUrl = GetDetailsUrl(typeId, objectId);

            // The details button is the only button this template ranks.
            ItemTemplateButtonsColorPriority.Add(buttonDetails, 1);
        }

        private void InitCheckBoxes()
        {
            bool visible = false;

            GridLayoutList list = ListControl as GridLayoutList;

            // A checkbox is added only when the owning GridLayoutList allows deletion. Its name is
            // prefixed with the list's ClientID so that rows of different lists on one page post
            // under separate names, and its value is the object ID.
            if (list != null && list.DeleteIsAllowed)
            {
                Guid objectId = GetValue<Guid>("Expression-ObjectID");

                checkBoxCell.Controls.Add(new LiteralControl(String.Format("<input type=\"checkbox\" class=\"listItemCheckBox\" name=\"{0}RowCheckbox\" value=\"{1}\"/>",
                    ListControl.ClientID, objectId)));

                visible = true;
            }
            // The first column is 25px wide when it holds a checkbox and 0px wide otherwise.
            firstColumn.Attributes.Add("style", string.Format("width:{0};", visible ? "25px" : "0px"));
        }

        private void InitConfigurationTypeImage()
        {
            Guid typeId = GetValue<Guid>("TypeID");

            // The icon comes from the type's Icon meta info; a blank or whitespace-only value
            // leaves the markup's default image in place.
            string icon = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "Icon");

            if (!String.IsNullOrEmpty(icon) && icon.Trim().Length > 0)
            {
                // Relative icons outside /SPS/ are switched to the 64x64 variant and resolved
                // under ~/Images/, so "a_16x16.png" becomes the resolved "~/Images/a_64x64.png".
                // Absolute URLs and /SPS/ paths are used as given.
                if (!BrowserHelper.IsAbsoluteUrl(icon) && !icon.StartsWith("/SPS/", StringComparison.CurrentCultureIgnoreCase))
                {
                    icon = icon.Replace("16x16", "64x64");
                    icon = ResolveUrl("~/Images/" + icon);
                }
                // The previous image URL is kept as the onerror fallback, so an icon that fails to
                // load shows the default image again.
                string oldIconSrc = ciImage.ImageUrl;
                ciImage.ImageUrl = icon;
                ciImage.Attributes["onerror"] = "this.src='" + ResolveUrl(oldIconSrc) + "'";
            }
        }

        private void InitSecondaryAttributes()
        {
            HtmlTableRow row = null;

            // Lays out the columns from index 3 on, two per table row, with each odd index
            // starting a row. Columns 3 and 4, for example, produce one row holding label 3, value
            // 3, a spacer, label 4 and value 4, and column 5 starts the next row. With three or
            // fewer columns nothing is added.
            for (int i = 3; i < Columns.Count; i++)
            {
                if (i % 2 == 1)
                {
                    row = new HtmlTableRow();
                    attrsTable.Rows.Add(row);
                }

                HtmlTableCell cell = new HtmlTableCell();
                row.Cells.Add(cell);

                cell.Attributes.Add("class", "colGroupOverflowEllipsis");
                cell.InnerText = Columns[i].DisplayName + ":";

                // Labels longer than 13 characters get a title tooltip holding the full name,
                // because the cell uses the ellipsis class.
                if (Columns[i].DisplayName.Length > 13)
                    cell.Attributes.Add("title", Columns[i].DisplayName);

                cell = new HtmlTableCell();
                cell.Attributes.Add("class", "colGroupOverflowEllipsis");
                row.Cells.Add(cell);

                cell.InnerText = FormatColumnText(Columns[i]);

                // The spacer cell is added only after the first pair of a row, the only point at
                // which the row holds exactly two cells.
                if (row.Cells.Count == 2)
                {
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitConfigurationTypeImage();
            InitCheckBoxes();
            InitSecondaryAttributes();
        }
        #endregion
    }
}
