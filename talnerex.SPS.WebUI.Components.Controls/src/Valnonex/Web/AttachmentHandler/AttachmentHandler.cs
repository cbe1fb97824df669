/*
 * Serves stored attachments. GetFileUrl writes a file, object and type id into the query string.
 * ProcessRequest parses all three back, checks that the file lies in the storage folder derived
 * from the type and object id, and streams its data.
 */
using System;
using System.IO;
using System.Web;
using talnerex.SPS.DatabaseFileStorage;

namespace Valnonex.Web.AttachmentHandler
{
    /// <summary>
    /// /SPS/Forms/AttachmentHandler.ashx?FileID=..&amp;ObjectID=..&amp;TypeID=..: sends a stored attachment inline
    /// (images in html texts), when it belongs to the object named in the url.
    /// </summary>
    public class AttachmentHandler : IHttpHandler
    {
        public const string HandlerPath = "/SPS/Forms/AttachmentHandler.ashx";

        public static string GetFileUrl(string fileId, Guid objectId, Guid typeId)
        {
            return string.Format("{0}?FileID={1}&ObjectID={2}&TypeID={3}", HandlerPath, fileId, objectId, typeId);
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            Guid fileId, objectId, typeId;
            // A missing or malformed id fails TryParse and ends the request with 400 before
            // storage is read.
            if (!Guid.TryParse(context.Request["FileID"], out fileId) || !Guid.TryParse(context.Request["ObjectID"], out objectId) || !Guid.TryParse(context.Request["TypeID"], out typeId))
                throw new HttpException(400, "FileID, ObjectID and TypeID must be valid ids.");
            var storage = new talnerex.SPS.DatabaseFileStorage.StorageService();
            DatabaseFile file = storage.FindFileInfo(fileId);
            // A file stored under another object's folder answers 404, the same as a missing file.
            if (file == null || !string.Equals(file.Folder, talnerex.SPS.DatabaseFileStorage.StorageService.GetFolderName(typeId, objectId), StringComparison.OrdinalIgnoreCase))
                throw new HttpException(404, "Attachment not found.");
            // The content type follows the extension of the stored file name.
            context.Response.ContentType = MimeMapping.GetMimeMapping(file.Name);
            using (Stream stream = storage.ReadFileData(fileId))
                stream.CopyTo(context.Response.OutputStream);
        }
    }
}
