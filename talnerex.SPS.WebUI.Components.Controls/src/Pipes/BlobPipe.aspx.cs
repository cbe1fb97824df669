/*
 * Sends or replaces one binary attribute of an object that the query string picks by type id,
 * object id, class and attribute. OnLoad answers Action=Load requests itself and ends the
 * response, so the upload form and its click handler only come into play on other requests. Both
 * paths find the object through LoadObject, which reads the query string again on each call.
 */
using System;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Pipes
{
    /// <summary>
    /// /SPS/Pipes/BlobPipe.aspx?ObjectID=..&amp;ObjectTypeID=..&amp;Class=..&amp;Attribute=..: the binary attribute
    /// of an object (SpsImage's database storage). With Action=Load it sends the stored bytes; else it
    /// is a form whose upload replaces them.
    /// </summary>
    public class BlobPipe : BaseWebForm
    {
        protected FileUpload BlobFile;
        protected Button UploadButton;

        private string ClassName => Request.QueryString["Class"];
        private string AttributeName => Request.QueryString["Attribute"];

        private SPSObject LoadObject()
        {
            // Ids that are missing or can't be parsed are passed on as Guid.Empty.
            return ObjectBroker.GetObject(ConvertHelper.ParseGuid(Request.QueryString["ObjectTypeID"], Guid.Empty),
                ConvertHelper.ParseGuid(Request.QueryString["ObjectID"], Guid.Empty));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.QueryString["Action"] != "Load") return;
            // When the object isn't found or the attribute value isn't a byte array, data is null
            // and the response body stays empty.
            var data = LoadObject()?.GetAttribute(ClassName, AttributeName) as byte[];
            Response.Clear();
            Response.ContentType = "application/octet-stream";
            if (data != null)
                Response.BinaryWrite(data);
            // Ending the response keeps the page's own markup from being written after the bytes.
            Response.End();
        }

        protected void UploadButton_Click(object sender, EventArgs e)
        {
            SPSObject spsObject = LoadObject();
            // Without a posted file or a found object, nothing is written.
            if (!BlobFile.HasFile || spsObject == null) return;
            // The new bytes are set on the loaded object first, and UpdateObject then stores that
            // object.
            spsObject.UpdateAttribute(ClassName, AttributeName, BlobFile.FileBytes);
            ObjectBroker.UpdateObject(spsObject);
        }
    }
}
