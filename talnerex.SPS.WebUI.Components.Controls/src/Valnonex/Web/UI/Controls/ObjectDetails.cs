/*
 * Renders one object's details as a table. Render asks GenerateResult for an ObjectDetailsResult
 * for TypeId and ObjectId, then writes rows through RenderRow in a fixed order: the name in bold,
 * then org unit, location and cost center, then the summary rows and the related-object counts.
 * GenerateResult is virtual, so a derived control can supply the result another way.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.WebUI.Resources;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Shows the details of one object as a table: its name, its ownership (org unit, location,
    /// cost center), the summary rows and the counts of its related objects, as the generic details
    /// generator gives them for TypeId and ObjectId. Without both ids nothing is rendered.
    /// </summary>
    public class ObjectDetails : WebControl
    {
        public Guid TypeId
        {
            // An unset id reads as Guid.Empty.
            get { object value = ViewState["TypeId"]; return value == null ? Guid.Empty : (Guid)value; }
            set { ViewState["TypeId"] = value; }
        }

        public Guid ObjectId
        {
            get { object value = ViewState["ObjectId"]; return value == null ? Guid.Empty : (Guid)value; }
            set { ViewState["ObjectId"] = value; }
        }

        protected virtual ObjectDetailsResult GenerateResult()
        {
            return new GenericObjectDetailsGenerator(TypeId, ObjectId).Generate();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // With either id empty, not even the table tag is written and no generator runs.
            if (TypeId == Guid.Empty || ObjectId == Guid.Empty) return;

            ObjectDetailsResult result = GenerateResult();

            // The control's attributes are written onto the table tag itself.
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            // An empty name gives no row. The name row spans both columns because its value is
            // null.
            if (!string.IsNullOrEmpty(result.ObjectName.Text))
            {
                RenderRow(writer, "<b>" + result.ObjectName.Text + "</b>", null);
            }
            RenderOwnershipRow(writer, "OrgUnit", result.OrgUnit);
            RenderOwnershipRow(writer, "Location", result.Location);
            RenderOwnershipRow(writer, "CostCenter", result.CostCenter);
            // Summary captions and values are markup already (the generators encode them).
            foreach (KeyValuePair<string, string> row in result.Summary)
            {
                RenderRow(writer, row.Key, row.Value);
            }
            // For related objects, the key is encoded and the count is written as its number.
            foreach (KeyValuePair<string, int> related in result.RelatedObjects)
            {
                RenderRow(writer, HttpUtility.HtmlEncode(related.Key), related.Value.ToString());
            }
            writer.RenderEndTag();
        }

        private void RenderOwnershipRow(HtmlTextWriter writer, string captionId, ObjectDetailsPrimitive value)
        {
            // Ownership rows appear only for non-empty text. The caption is the resource named by
            // captionId for this control's type, and it is encoded.
            if (string.IsNullOrEmpty(value.Text)) return;
            RenderRow(writer, HttpUtility.HtmlEncode(GRM.GetString(GetType(), captionId)), value.Text);
        }

        private static void RenderRow(HtmlTextWriter writer, string caption, string value)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // Only a null value spans the caption over two cells; an empty string still gets its
            // own empty cell. The colspan is added before the Td tag opens so that it lands on
            // that cell.
            if (value == null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(caption);
            writer.RenderEndTag();
            if (value != null)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(value);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
