/*
 * Streams a stored file to the client as a download, but only after the file's folder has been
 * parsed to identify its owning object and that object has been loaded. The FileID request value
 * is parsed into a Guid, used to get the file's info, and later used again to read its data. Bad
 * input throws before anything is written to the response.
 */
#region Using Directives
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
#endregion

namespace talnerex.SPS.WebUI.Components.Forms
{
    /// <summary>
    /// Page that downloads a stored attachment file.
    /// </summary>
    public class AttachmentDownload : BaseWebForm
    {
        #region Constants

        private const string ParamFileId = "FileID";

        #endregion

        #region Handlers

        protected override void OnLoad(EventArgs e)
        {
            var id = Request[ParamFileId];

            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(ParamFileId);

            DatabaseFile dbFile;
            var factory = new StorageService();

            // The Guid parsed here is reused below by ReadFileData, so info and data come from the
            // same file.
            if (Guid.TryParse(id, out Guid vGuid))
            {
                dbFile = factory.GetFileInfo(vGuid);
            }
            else
            {
                throw new ArgumentException("Parameter FileID must be a valid ID.");
            }

            // The folder must contain "OBJ:" followed by two comma-separated Guids, ending at the
            // end of the string or at a comma. For example, "OBJ:<g1>,<g2>,extra" gives objectid
            // g1 and typeid g2; the pattern is not anchored, so text before "OBJ:" is allowed.
            Match vMatch = Regex.Match(dbFile.Folder, @"OBJ:(?<objectid>[\da-fA-F]{8}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{12}),(?<typeid>[\da-fA-F]{8}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{12})(\z|,)", RegexOptions.IgnoreCase);
            if (vMatch.Success
                && Guid.TryParse(vMatch.Result("${objectid}"), out Guid folderGuid)
                && Guid.TryParse(vMatch.Result("${typeid}"), out Guid typeGuid))
            {
                // the owning object is loaded with the user's security, which throws an SPSSecurityException
                // when the user may not read it
                ObjectBroker.GetObject(typeGuid, folderGuid);
            }
            else
            {
                throw new FormatException("The format of the folder name, the requested file is stored in, is invalid. It must comply to the pattern 'OBJ:<Guid>,<Guid>'.");
            }

            using (Stream stream = factory.ReadFileData(vGuid))
            {
                Response.Clear();
                Response.ContentType = MimeMapping.GetMimeMapping(dbFile.Name);
                // Any '+' from the encoding is replaced with %20, so a name such as "a b.pdf" is
                // sent as "a%20b.pdf".
                Response.AddHeader("Content-Disposition", "attachment; filename=\"" + HtmlEncoder.UrlEncode(dbFile.Name).Replace("+", "%20") + "\"");
                // A stream that cannot seek is copied from its current position.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                stream.CopyTo(Response.OutputStream);
            }
            Response.End();
            base.OnLoad(e);
        }

        #endregion Handlers
    }
}
