/*
 * Renders a grid of quick-start items as an HTML table. Assigning ContentItems turns each visible
 * ContentItem into a QuickStartItem child control that carries a client-side script: an eval call,
 * a window.open popup or a window.location navigation. RenderChildren later lays those children
 * out, ColumnsCount per row. Popup size comes from the referenced object type's Width and Height
 * metadata, with defaults of 1000 by 750, or is fixed at 840 by 520 for wizard pages. ContentItems
 * must be set before rendering, because only its setter creates the children.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.ReportingService2008;
using Valnonex.ReportingServices.Services.MappingSchema;
using talnerex.SPS.WebUI.Components.Controls.Reports;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:QuickStartTable runat=server></{0}:QuickStartTable>")]
    public class QuickStartTable : WebControl
    {
        #region Fields (1)

        /// <summary>
        /// Defaults to two columns. The ColumnsCount setter rejects zero and negative values, so
        /// the modulo in RenderChildren never divides by zero.
        /// </summary>
        private int _columnsCount = 2;
        private List<ContentItem> _items = new List<ContentItem>();
       
        #endregion Fields

        #region Constructors (3)

        /// <summary>
        /// Initializes a new instance rendered as an HTML table.
        /// </summary>
        public QuickStartTable()
            : base("table")
        {
            // Zero spacing and padding let the item cells sit directly against each other inside
            // the fixed-layout table.
            this.Attributes.Add("cellspacing", "0");
            this.Attributes.Add("cellpadding", "0");
            this.Style.Add("Table-Layout", "fixed");
        }

        /// <summary>
        /// Initializes a new instance rendered as an HTML table with the specified content items.
        /// </summary>
        /// <param name="items"></param>
        public QuickStartTable(IEnumerable<ContentItem> items)
            : this()
        {
            // The items are copied into a new list before the ContentItems setter builds one child
            // control per visible item.
            ContentItems = new List<ContentItem>(items);
        }
        #endregion Constructors

        #region Properties (2)

        // ContentItems
        public List<ContentItem> ContentItems
        {
            // The property is set-only. Each assignment adds controls to Controls in list order,
            // and that order becomes the render order.
            set
            {
                this._items = value;

                string url = string.Empty;

                foreach (ContentItem itm in _items)
                {
                    // Hidden items get no child control and take no table cell.
                    if (!itm.HideInNavigation)
                    {
                        // An item without a Url still gets a cell, with an empty script.
                        if (itm.Url == null)
                        {
                            this.Controls.Add(new QuickStartItem(itm, string.Empty));
                        }
                        // Выполнятеся при вызове JavaScript-фукций
                        else if (itm.Url.StartsWith("javascript"))
                        {
                            // For example, "javascript:doIt()" becomes "eval(doIt());" after the
                            // prefix is stripped.
                            url = "eval({0});";
                            this.Controls.Add(new QuickStartItem(itm, string.Format(url, itm.Url.Replace("javascript:", string.Empty))));
                        }
                        //Выполнятеся при открытии в новом окне
                        else
                        {
                            // Width and Height are read from the metadata of the tabulator's
                            // referenced object type. A null or empty value falls back to 1000 and
                            // 750.
                            string width = string.IsNullOrEmpty(SPSDataEngineSchemaReader.TypeGetMetaInfo(itm.Tabulator.ReferencedObjectTypeId, "Width")) ? "1000" : SPSDataEngineSchemaReader.TypeGetMetaInfo(itm.Tabulator.ReferencedObjectTypeId, "Width");
                            string height = string.IsNullOrEmpty(SPSDataEngineSchemaReader.TypeGetMetaInfo(itm.Tabulator.ReferencedObjectTypeId, "Height")) ? "750" : SPSDataEngineSchemaReader.TypeGetMetaInfo(itm.Tabulator.ReferencedObjectTypeId, "Height");

                            // Wizard pages get a fixed 840 by 520 window, and the same size is
                            // appended to their query so the page receives it too.
                            if (itm.Url.StartsWith("/SPS/Controls/Wizards/"))
                            {
                                width = "840";
                                height = "520";
                                itm.Url += "&W=840&H=520";
                            }

                            string properties = String.Format("width={0}, height={1} , status=no, toolbar=no, menubar=no, location=no, resizable=yes", width, height);
                            url = "window.open('{0}', '_blank', '{1}')";


                            // ShowInNewWindow chooses between a popup with the size and chrome
                            // features built above and a navigation of the current window to the
                            // Url.
                            this.Controls.Add(new QuickStartItem(itm, itm.ShowInNewWindow ? String.Format(url, itm.Url.Replace("javascript:", string.Empty), properties) : String.Format("window.location=\"{0}\"", itm.Url)));
                        }
                    }
                }
            }
        }

        public int ColumnsCount
        {
            get
            {
                return _columnsCount;
            }
            set
            {
                // Zero is rejected as well as negative values.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Columns count must be grater then 0.");
                _columnsCount = value;
            }
        }

        #endregion Properties



        // RenderChildren 
        /// <summary>
        /// Отображает дочерние элементы данного серверного элемента управления в указанном методе <see cref="T:System.Web.UI.HtmlTextWriter"/>.
        /// </summary>
        /// <param name="writer">Объект-<see cref="T:System.Web.UI.HtmlTextWriter"/>, в который записывается содержимое элемента управления.</param>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            int itemsRendered = 0;
            // Every child control is cast to QuickStartItem, so only such items may be added to
            // Controls.
            foreach (QuickStartItem item in this.Controls)
            {
                // A row opens before the first item and after every full set of ColumnsCount
                // items.
                if (itemsRendered % ColumnsCount == 0)
                {
                    writer.Write("<tr style=\"padding-bottom: 10px;\">");
                }
                ++itemsRendered;
                writer.Write("<td>");
                item.RenderControl(writer);
                writer.Write("</ td>");
                // A row closes when it is full or after the last child. For example, with 2
                // columns and 3 items, row one closes after item 2, and row two closes after item
                // 3 because the count reaches Controls.Count.
                if (itemsRendered % ColumnsCount == 0 || itemsRendered == this.Controls.Count)
                {
                    writer.Write("</ tr>");
                }
            }
        }


    }




}
