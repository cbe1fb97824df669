/*
 * Builds a list of image URLs for the attachments of one object, named by the TypeID and ObjectID
 * query values, and binds it to a repeater. OnLoad finds the object's attachment folder and lists
 * the stored files in it. It keeps only the files whose names end in an image extension and turns
 * each one into a URL. RepeaterAttachments_ItemDataBound then writes each URL into the image
 * control of its item. The folder name is kept in view state so that it survives postbacks.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Forms;
using Valnonex.Web.AttachmentHandler;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class EditorAttachments : BaseWebForm
    {
        protected Repeater RepeaterAttachments;

        public string AttachmentsFolderName
        {
            // Reads view state directly, so the value must have been set by an earlier load.
            // OnLoad sets it only when both query GUIDs are valid and non-empty.
            get => ViewState["AttachmentsFolderName"].ToString();
            set => ViewState["AttachmentsFolderName"] = value;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Both query values must parse as GUIDs and neither may be Guid.Empty. Otherwise
            // nothing is bound and the repeater stays empty.
            if (ConvertHelper.IsGuid(Request["TypeID"]) && ConvertHelper.IsGuid(Request["ObjectID"]))
            {
                var typeID = new Guid(Request["TypeID"]);
                var objectID = new Guid(Request["ObjectID"]);
                if (typeID != Guid.Empty && objectID != Guid.Empty)
                {
                    AttachmentsFolderName = AttachmentList.GetFolderForSpsObject(typeID, objectID);

                    var hndStorageService = new StorageService();

                    var lstDbFiles = hndStorageService.ListFiles(AttachmentsFolderName, null);
                    List<string> attachmentsImages = new List<string>();
                    foreach (DatabaseFile file in lstDbFiles)
                    {
                        if (IsImage(file.Name))
                        {
                            attachmentsImages.Add(AttachmentHandler.GetFileUrl(file.FileGuid.ToString(), objectID, typeID));
                        }
                    }
                    // Binding is skipped when no image files are found, so the repeater renders no
                    // items.
                    if (attachmentsImages.Count > 0)
                    {
                        RepeaterAttachments.DataSource = attachmentsImages;
                        RepeaterAttachments.DataBind();
                    }
                }
            }

            base.OnLoad(e);
        }

        protected void RepeaterAttachments_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.DataItem != null)
            {
                var img = (System.Web.UI.HtmlControls.HtmlImage)e.Item.FindControl("attachmentImage");
                img.Src = e.Item.DataItem.ToString();
                // The URL goes into src and is also copied into an AttachmentUrl attribute.
                img.Attributes.Add("AttachmentUrl", img.Src);
            }
        }

        /// <summary>
        /// Tests the extension without regard to case by upper-casing the name and looking for a
        /// dot followed by a listed suffix. For example, "photo.Jpeg" becomes "PHOTO.JPEG" and
        /// matches ".JPEG". A name ending in "jpg" with no dot before it does not match.
        /// </summary>
        private static bool IsImage(string fileName)
        {
            bool result = false;
            string upperFileName = fileName.ToUpper();
            string[] imageSuffixes = new string[] { "JPG", "JPEG", "PNG", "BMP", "GIF", "IMG", "JPE", "PIC", "ICO" };
            foreach (string suffix in imageSuffixes)
            {
                result = result || upperFileName.EndsWith("." + suffix);
            }
            return result;
        }
    }
}
