/*
 * Builds the source URL for a print preview from the TypeId and ObjectId query-string values and
 * hands it to client script as the global printPreviewSrc. Page_Load parses both GUIDs on the
 * first request and passes them to the ObjectDetails control. It then picks a report-container URL
 * when ReportHelper finds a report path, or otherwise a property-dialog URL in printing mode.
 * TypeName and ObjectName resolve display names lazily through the schema reader and cache them in
 * backing fields.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;

using Valnonex.Web.UI.Controls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Reports;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class Print : BaseWebForm
    {
        protected HtmlHead Head;
        protected ObjectDetails ObjectDetails;

        protected Guid TypeId { get; private set; }
        protected Guid ObjectId { get; private set; }

        private string _typeName;
        /// <summary>
        /// Tries a class with this id first, then a type, and prefers the culture text over the
        /// plain name. If neither exists, the field stays null and the lookup is repeated on each
        /// read.
        /// </summary>
        protected string TypeName
        {
            get
            {
                if (_typeName == null)
                {
                    if (SPSDataEngineSchemaReader.ClassExists(TypeId))
                    {
                        _typeName = SPSDataEngineSchemaReader.ClassGetCultureInfo(TypeId);

                        if (string.IsNullOrEmpty(_typeName))
                        {
                            _typeName = SPSDataEngineSchemaReader.ClassGetNameFromID(TypeId);
                        }
                    }
                    else if (SPSDataEngineSchemaReader.TypeExists(TypeId))
                    {
                        _typeName = SPSDataEngineSchemaReader.TypeGetCultureInfo(TypeId);

                        if (string.IsNullOrEmpty(_typeName))
                        {
                            _typeName = SPSDataEngineSchemaReader.TypeGetNameFromID(TypeId);
                        }
                    }
                }
                return _typeName;
            }
        }

        private string _objectName;
        /// <summary>
        /// A null result is not cached, so GetObjectName runs again on every read until it returns
        /// a name.
        /// </summary>
        protected string ObjectName { get { return _objectName ?? (_objectName = GetObjectName(TypeId, ObjectId)); } }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Setup runs only on the initial request; on postback TypeId and ObjectId keep
            // Guid.Empty and no preview script is registered.
            if (IsPostBack) return;

            Guid typeId, objectId;
            // If either GUID is missing or malformed, the page returns before configuring
            // ObjectDetails, so printPreviewSrc is never defined.
            if (!Guid.TryParse(Request.QueryString["TypeId"], out typeId) || !Guid.TryParse(Request.QueryString["ObjectId"], out objectId)) return;

            TypeId = typeId;
            ObjectId = objectId;

            ObjectDetails.TypeId = TypeId;
            ObjectDetails.ObjectId = ObjectId;

            var reportPath = ReportHelper.GetReportPath(TypeId, ObjectId);

            string src;
            if (reportPath != null)
            {
                // ObjectName is first loaded here and is URL-encoded because it is free display
                // text.
                src = string.Format("/SPS/Reports/SSRS/ReportContainer.aspx?Name={0}&Path={1}&ObjectID={2}", HttpUtility.UrlEncode(ObjectName), reportPath, ObjectId);
            }
            else
            {
                src = string.Format("/SPS/Controls/Dialogs/PropertyDialogs/DialogContentContainer.aspx?PrintingRequest=true&ObjectTypeID={0}&ObjectID={1}&Action=Modify&DisableTaskExecution=true", TypeId, ObjectId);
            }
            Page.ClientScript.RegisterStartupScript(GetType(), "PrintPreviewSrcScript", "var printPreviewSrc = '" + src.JavaScriptStringEncode(false) + "';", true);
        }

        /// <summary>
        /// Returns the object's display name, or null when it cannot be determined.
        /// </summary>
        private static string GetObjectName(Guid typeId, Guid objectId)
        {
            string displayExpression;

            // For the schema type, objectId is itself a class or type id, so the name comes from
            // the schema. If neither exists, the display-expression path below is used instead.
            if (typeId == SPSDataEngineSchemaReader.SchemaTypeId)
            {
                if (SPSDataEngineSchemaReader.ClassExists(objectId))
                {
                    var name = SPSDataEngineSchemaReader.ClassGetCultureInfo(objectId);

                    if (string.IsNullOrEmpty(name))
                    {
                        name = SPSDataEngineSchemaReader.ClassGetNameFromID(objectId);
                    }
                    return name;
                }

                if (SPSDataEngineSchemaReader.TypeExists(objectId))
                {
                    var name = SPSDataEngineSchemaReader.TypeGetCultureInfo(objectId);

                    if (string.IsNullOrEmpty(name))
                    {
                        name = SPSDataEngineSchemaReader.TypeGetNameFromID(objectId);
                    }
                    return name;
                }
            }

            // The type's DisplayExpression metadata is a column expression selected under the
            // alias DisplayExpression.
            displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "DisplayExpression");

            if (string.IsNullOrEmpty(displayExpression)) return null;

            var classId = SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId);

            var objectRequest = new ObjectRequest(typeId, objectId, FragmentSelectOption.useAdditionalColumns);
            // Selects primary key plus additional columns on the fragment of the type's class,
            // which holds the expression.
            objectRequest.FragmentRequestList[classId].ColumnSelectOption = ColumnSelectOption.AdditionalAndPrimaryKeyColumns;
            objectRequest.FragmentRequestList[classId].AdditionalColumns = displayExpression + " as DisplayExpression";

            // Any failure in loading or reading the first row yields null instead of an exception.
            try
            {
                objectRequest.Load();
                return objectRequest.SpsObject.ObjectDataSet.Tables[0].Rows[0]["DisplayExpression"].ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
