/*
 * Copies images referenced through the attachment handler to another object's storage folder and
 * points their src at the copies. Only img elements whose query carries parseable FileID, ObjectID
 * and TypeID values, and which belong to a different type or object, are copied. The HTML is
 * reserialized only when at least one image changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using HtmlAgilityPack;
using talnerex.SPS.DatabaseFileStorage;

namespace talnerex.SPS.Utility.HtmlUtils
{
  public static class AttachmentDuplicator
  {
    private const char _question = '?';
    private const string _img = "img";
    private const string _src = "src";
    private const string _fileID = "FileID";
    private const string _objectID = "ObjectID";
    private const string _typeID = "TypeID";
    private const string _imageAttachmentPath = "/SPS/Forms/AttachmentHandler.ashx";

    public static string CopyAttachedImages(string html, Guid targetTypeID, Guid targetObjectID)
    {
      HtmlDocument htmlDocument = new HtmlDocument();
      htmlDocument.LoadHtml(html);
      bool imagesCopied = false;
      StorageService storageService = new StorageService();
      // Every img element in the document is examined, however deeply nested.
      foreach (HtmlNode descendant in htmlDocument.DocumentNode.Descendants(_img))
      {
        string attributeValue = descendant.GetAttributeValue(_src, string.Empty);
        if (!string.IsNullOrEmpty(attributeValue))
        {
          // Only the text between the first and second question mark is read as the query string.
          string[] srcParts = attributeValue.Split('?');
          if (srcParts.Length > 1 && srcParts[0].EndsWith("/SPS/Forms/AttachmentHandler.ashx") && !string.IsNullOrEmpty(srcParts[1]))
          {
            // The query is HTML-decoded first, so "&amp;" separators in the attribute value parse
            // as parameter boundaries.
            NameValueCollection queryString = HttpUtility.ParseQueryString(HttpUtility.HtmlDecode(srcParts[1]));
            string[] queryKeys = queryString.Keys.Cast<string>().ToArray<string>();
            // All three GUIDs must be present and parse. Images already belonging to the target
            // pair are skipped, so a second run over the same HTML copies nothing.
            if (Array.IndexOf<string>(queryKeys, "FileID") >= 0 && Guid.TryParse(queryString["FileID"], out Guid fileID) && (Array.IndexOf<string>(queryKeys, "ObjectID") >= 0 && Guid.TryParse(queryString["ObjectID"], out Guid objectID) && (Array.IndexOf<string>(queryKeys, "TypeID") >= 0 && Guid.TryParse(queryString["TypeID"], out Guid typeID))) && (typeID != targetTypeID || objectID != targetObjectID))
            {
              // Copies one file into the target's folder. The second item of the first returned
              // tuple is used as the new file id.
              Tuple<Guid, Guid>[] source = storageService.CopyFiles(new Guid[1]
              {
                fileID
              }, StorageService.GetFolderName(targetTypeID, targetObjectID));
              queryString["FileID"] = source[0].Item2.ToString("D");
              queryString["ObjectID"] = targetObjectID.ToString("D");
              queryString["TypeID"] = targetTypeID.ToString("D");
              // The src is rebuilt from the fixed handler path, so any host or prefix before the
              // handler path is dropped. Other query parameters are kept and re-encoded by the
              // collection's ToString.
              descendant.SetAttributeValue("src", "/SPS/Forms/AttachmentHandler.ashx?" + queryString?.ToString());
              imagesCopied = true;
            }
          }
        }
      }
      // Unchanged input is returned as the original string, without a parse-and-save round trip.
      if (imagesCopied)
      {
        StringBuilder sb = new StringBuilder();
        using (StringWriter stringWriter = new StringWriter(sb))
          htmlDocument.Save(stringWriter);
        return sb.ToString();
      }
      return html;
    }
  }
}
