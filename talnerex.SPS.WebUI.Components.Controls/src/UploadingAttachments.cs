/*
 * Page that stores uploaded files as attachments of one object. On a postback carrying data, each
 * base64 entry in HiddenContainer is decoded to a temporary file, saved through StorageService
 * under the key OBJ:{objectId},{typeId}, and its URL collected. The URLs are returned in
 * ResultUrl, joined by ';;' in input order. Every load clears all the hidden input fields
 * afterwards, so a posted value is not sent back again.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Valnonex.Web.AttachmentHandler;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class UploadingAttachments : Page
    {
        protected HtmlInputHidden ResultUrl;
        protected HtmlInputHidden HiddenContainer;
        protected HtmlInputHidden TypeID;
        protected HtmlInputHidden ObjectID;
        protected HtmlInputHidden FileName;
        protected override void OnLoad(EventArgs e)
        {
            ResultUrl.Value = string.Empty;

            // The emptiness checks use the hidden fields, while the GUIDs below are parsed from
            // the request values of the same names; a GUID that does not parse becomes Guid.Empty,
            // and then nothing is stored.
            if (IsPostBack && !string.IsNullOrEmpty(HiddenContainer.Value) && !string.IsNullOrEmpty(TypeID.Value) && !string.IsNullOrEmpty(ObjectID.Value))
            {

                Guid typeId = ConvertHelper.ParseGuid(Request["TypeID"], Guid.Empty);
                Guid objectId = ConvertHelper.ParseGuid(Request["ObjectID"], Guid.Empty);

                if (typeId != Guid.Empty && objectId != Guid.Empty)
                {
                    StorageService storageSvc = new StorageService();
                    string referenceKey = string.Format("OBJ:{0},{1}", objectId, typeId);
                    // File contents and the optional original names are both split on ';;' and
                    // paired by position.
                    string[] files = HiddenContainer.Value.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] resultFiles = new string[files.Length];
                    string[] originalName = null;
                    if (FileName.Value != null && FileName.Value.Length > 0) originalName=FileName.Value.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);

                    // The uploader name is the current user's fragment rendered through the user
                    // class's DisplayExpression meta info.
                    string userName = SPS.DataLayer.DataReader.ClassReader.GetValue("SPSUserClassBase", SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")).ToString();

                    for (int i = 0; i < files.Length; i++)
                    {
                        var file = files[i];
                        if (string.IsNullOrEmpty(file)) continue;
                        byte[] fileData = Convert.FromBase64String(file);
                        string tempPath = System.IO.Path.GetTempFileName();

                        FileStream writer = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite);
                        BinaryWriter bw = new BinaryWriter(writer);
                        bw.Write(fileData);
                        bw.Close();
                        string fileName = System.IO.Path.GetFileName(tempPath);
                        // The original name at the same index is used with any path stripped;
                        // without one, the temporary name gets a .jpg extension, so tmpA1.tmp
                        // becomes tmpA1.jpg.
                        if (originalName != null && originalName.Length > i && originalName[i].Length > 0) fileName=System.IO.Path.GetFileName(originalName[i]);
                        else fileName = fileName.Replace(".tmp", ".jpg");

                        DatabaseFile dbFile = storageSvc.StoreFile(fileName, GRM.GetString(typeof (UploadingAttachments), "AttachmentComment"),
                                                                   referenceKey, userName, tempPath);

                        resultFiles[i] = AttachmentHandler.GetFileUrl(dbFile.FileGuid.ToString(), objectId, typeId);
                        
                        // The temporary file is removed once its contents have been stored from
                        // its path.
                        FileHelper.SafeDeleteFile(tempPath);
                    }

                    ResultUrl.Value = string.Join(";;", resultFiles);
                }
            }

            HiddenContainer.Value = string.Empty;
            TypeID.Value = string.Empty;
            ObjectID.Value = string.Empty;
            FileName.Value = string.Empty;

            base.OnLoad(e);
        }
    }
}
