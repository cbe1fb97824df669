using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// Steps a property dialog through the objects of the search result it was opened from
    /// (ASQLSessionID, 1-based RowPosition, IsNext): first/previous/next/last buttons that the client
    /// script resolves through GenericObjectHelper's Ajax methods. Shown only for a dialog opened from
    /// a search result; previous/first are off at position 1, next/last when no object follows.
    /// </summary>
    public class DataNavigator : WebControl
    {
        public DataNavigator()
            : base(HtmlTextWriterTag.Div)
        {
            CssClass = "DataNavigator";
        }

        protected Guid ASQLSessionID
        {
            get { return ConvertHelper.ParseGuid(Page.Request["ASQLSessionID"], Guid.Empty); }
        }

        protected int RowPosition
        {
            get { return Math.Max(1, ConvertHelper.ParseInt(Page.Request["RowPosition"], 1)); }
        }

        protected bool IsNext
        {
            get { return ConvertHelper.ParseBool((Page.Request["IsNext"] ?? string.Empty).ToLower()); }
        }

        /// <summary>The ObjectClassID parameter, else the class of the dialog's ObjectTypeID.</summary>
        protected Guid ObjectClassID
        {
            get
            {
                Guid classId = ConvertHelper.ParseGuid(Page.Request["ObjectClassID"], Guid.Empty);
                Guid typeId = ConvertHelper.ParseGuid(Page.Request["ObjectTypeID"], Guid.Empty);
                return classId != Guid.Empty || typeId == Guid.Empty ? classId : SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            Visible = ASQLSessionID != Guid.Empty;
            if (Visible)
            {
                Ajax.Utility.RegisterTypeForAjax(typeof(GenericObjectHelper), Page);
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Dialogs/PropertyDialogs/DataNavigator.js", false);
            }
            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            string state = string.Format("{0},'{1}','{2}'", RowPosition, ObjectClassID, ASQLSessionID);
            RenderButton(writer, "First", RowPosition > 1, state);
            RenderButton(writer, "Previous", RowPosition > 1, state);
            RenderButton(writer, "Next", IsNext, state);
            RenderButton(writer, "Last", IsNext, state);
        }

        private static void RenderButton(HtmlTextWriter writer, string command, bool enabled, string state)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "DataNavigator" + command + (enabled ? string.Empty : " Disabled"));
            if (enabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SPS.DataNavigator." + command + "(" + state + ");");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
        }
    }
}
