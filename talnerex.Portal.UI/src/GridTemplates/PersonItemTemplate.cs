using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary>
    /// List item of an employee, business contact or business partner (SearchResultList): the photo, else the
    /// gender image, the name, the values of the list's visible contact attributes and a link to the
    /// entry's vCard (VCardHandler).
    /// </summary>
    public class PersonItemTemplate : BaseGridTemplate
    {
        /// <summary>The columns SearchResultList selects besides the visible attributes.</summary>
        private static readonly string[] EntryColumns = { "TypeOfEntryExt", "MainDisplayExpressionExt", "MainPhotoExt", "IDExt", "GenderImageExt" };

        public HtmlTable mainTable;
        public Image personImage;
        public HtmlTableCell titleCell;
        public HtmlTableCell descriptionCell;
        public HtmlAnchor vCardLink;

        public override HtmlTable MainTableControl { get { return mainTable; } }

        protected override void InitControls()
        {
            titleCell.InnerHtml = GetValue("MainDisplayExpressionExt");
            var lines = new List<string>();
            if (DataRow != null)
            {
                foreach (DataColumn column in DataRow.Table.Columns)
                {
                    string value = GetValue(column.ColumnName);
                    if (column.ColumnName.EndsWith("Ext") && Array.IndexOf(EntryColumns, column.ColumnName) < 0 && !string.IsNullOrEmpty(value))
                        lines.Add(value);
                }
            }
            descriptionCell.InnerHtml = string.Join("<br/>", lines.ToArray());

            string photo = GetValue("MainPhotoExt", false);
            if (string.IsNullOrEmpty(photo))
                photo = GetValue("GenderImageExt", false);
            personImage.Visible = !string.IsNullOrEmpty(photo);
            personImage.ImageUrl = photo.StartsWith("/") ? photo : ResolveUrl("~/Images/" + photo);

            vCardLink.HRef = ResolveUrl(string.Format("~/Portal/VCardHandler.ashx?Type={0}&EntryID={1}", GetValue("TypeOfEntryExt"), GetValue("IDExt")));
            base.InitControls();
        }
    }
}
