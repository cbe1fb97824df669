/*
 * Shows the files stored in one storage folder as a table: a download link per file, an optional
 * comment column and, when editable, a Remove link. On the first load, OnLoad marks every file
 * already in the folder as protected. OnPreRender then records the folder in two session
 * collections and writes the client-side object that drives the list. The static Ajax methods
 * check those session collections before they rebuild the table, list names or delete a file. As a
 * result, only folders rendered earlier in the same session can be reached, and only files added
 * after the first load can be deleted.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Linq;

using System.Text;
using Ajax;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
    public class AttachmentsList : WebControl
    {
        /// <summary>
        /// Holds the folder listing only for a request that is not a postback. On a postback it
        /// stays null, so ReloadAttachments queries storage again.
        /// </summary>
        private List<DatabaseFile> _files = null;
        public Guid ObjectID
        {
            // When unset, this falls back to Guid.Empty. OnLoad relies on this when it derives a
            // folder from the type and ID.
            get { return ViewState["ObjectID"] as Guid? ?? Guid.Empty; }
            set { ViewState["ObjectID"] = value; }
        }

        public Guid ObjectTypeID
        {
            get { return ViewState["ObjectTypeID"] as Guid? ?? Guid.Empty; }
            set { ViewState["ObjectTypeID"] = value; }
        }

        public bool ReadOnly
        {
            get { return (ViewState["ReadOnly"] as bool? ?? false); }
            set { ViewState["ReadOnly"] = value; }
        }

        public string Folder
        {
            get { return (ViewState["DBFolder"] as string); }
            set { ViewState["DBFolder"] = value; }
        }

        /// <summary>
        /// A string of ";guid;" entries, one per file found on the first load. Wrapping each GUID
        /// in semicolons lets a plain substring search match whole GUIDs only. The value travels in
        /// ViewState, into the client script and into the session's editable-folder map.
        /// </summary>
        protected string NotRemovedAttachemntIDs
        {
            get { return ViewState["NotRemovedAttachemntIDs"] is string ? (string)ViewState["NotRemovedAttachemntIDs"]: string.Empty; }
            set { ViewState["NotRemovedAttachemntIDs"] = value; }
        }

        /// <summary>
        /// This is set only on the first load, from the folder listing at that time. It is not
        /// refreshed when files are later added or removed through Ajax.
        /// </summary>
        public bool IsEmpty
        {
            get { return ViewState["IsEmpty"] is bool ? (bool)ViewState["IsEmpty"] : false; }
            set { ViewState["IsEmpty"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AttachmentsList"/> is comment shown.
        /// </summary>
        /// <value><c>true</c> if comment shown; otherwise, <c>false</c>.</value>
        public bool ShowComment
        {
            // An unset value counts as true, so the comment column is shown by default. ShowHeader
            // follows the same rule.
            get { return !(ViewState["ShowComment"] is bool) || (bool)ViewState["ShowComment"]; }
            set { ViewState["ShowComment"] = value; }
        }

        public bool ShowHeader
        {
            get { return !(ViewState["ShowHeader"] is bool) || (bool)ViewState["ShowHeader"]; }
            set { ViewState["ShowHeader"] = value; }
        }

        /// <summary>
        /// Renders the control's outer element as a div.
        /// </summary>
        public AttachmentsList() : base(HtmlTextWriterTag.Div)
        {   
        }


        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // An explicit Folder takes precedence. Otherwise the folder is derived from
            // ObjectTypeID and ObjectID, and it persists in ViewState for later postbacks.
            if (string.IsNullOrEmpty(Folder))
            {
                Folder = AttachmentList.GetFolderForSpsObject(ObjectTypeID, ObjectID);
            }


            // The protected set is captured only on the initial GET. On postbacks the ViewState
            // copy keeps the original set, so files uploaded since then remain removable.
            if (!Page.IsPostBack)
            {
                var storageService = new StorageService();
                _files = storageService.ListFiles(Folder);
                var protectedFiles = new StringBuilder();
                foreach (var file in _files)
                {
                    // For example, two files A and B give ";A;;B;".
                    protectedFiles.AppendFormat(";{0};",file.FileGuid);
                }
                IsEmpty = _files.Count == 0;
                NotRemovedAttachemntIDs = protectedFiles.ToString();
            }


            base.OnLoad(e);
        }

        protected static string GetPageString(string key)
        {
            return GRM.GetString(typeof(AttachmentsList), key);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            Ajax.Utility.RegisterTypeForAjax(typeof(AttachmentsList), Page);
            // The session set is null without an HttpContext or session. In that case nothing is
            // registered, and the Ajax methods later refuse this folder.
            var allowedFolders = GetAllowedFolders();
            if (allowedFolders != null && !string.IsNullOrEmpty(Folder))
            {
                // This registration is what allows GenerateAttachmentList and GetItems to serve
                // the folder during this session.
                allowedFolders.Add(Folder);
                var editableFolders = GetEditableFolders();
                // Only editable instances record their protected list. DeleteAttachment accepts a
                // file only from a folder in this map. A later editable instance with the same
                // folder overwrites the entry.
                if (!ReadOnly && editableFolders != null)
                    editableFolders[Folder] = NotRemovedAttachemntIDs;
            }
            ScriptHelper.RegisterScriptFile("~/Portal/Controls/AttachmentsList.js");


            // Creates a global JavaScript variable named after the control ID. The fifth argument
            // is empty when read-only, which matches how ReloadAttachments infers read-only mode.
            // Both flags are sent as 1 or 0, the form GenerateAttachmentList parses back.
            string script = string.Format("var {0} = new talnerex.AttachmentsListControl('{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
                this.ID,
                ClientID,
                Folder,
                NotRemovedAttachemntIDs,
                ReadOnly?string.Empty:this.ID,
                Convert.ToInt32(ShowComment),
                Convert.ToInt32(ShowHeader));

            // The script is keyed by the control ID, so two instances with the same ID register
            // only the first script.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), ID, script, true);

            base.OnPreRender(e);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // When a fixed height is set, overflow-y auto makes the div scroll vertically instead
            // of growing.
            if (!Height.IsEmpty)
            {
                Style[HtmlTextWriterStyle.OverflowY] = "auto";
            }

            base.RenderBeginTag(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // On postbacks _files is null, so this call lists the folder afresh.
            var resultTable = ReloadAttachments(Folder, _files, NotRemovedAttachemntIDs, ReadOnly ? string.Empty : this.ID, ShowComment, ShowHeader);
            resultTable.RenderControl(writer);
        }

        /// <summary>
        /// Shared by server rendering and the Ajax refresh. A null or empty controlID means
        /// read-only, and a null files list causes storage to be queried.
        /// </summary>
        private static HtmlTable ReloadAttachments(string folder, List<DatabaseFile> files, string protectedFiles, string controlID, bool showComment = true, bool showHeader = true)
        {
            bool readOnly = string.IsNullOrEmpty(controlID);
            if (files == null)
            {
                var storageService = new StorageService();
                files = storageService.ListFiles(folder);
            }

            var resultTable = new HtmlTable();

            resultTable.Width = "100%";
            resultTable.CellPadding = 2;
            resultTable.CellSpacing = 0;

            // With no files in read-only mode, the result is an empty table with no header row. In
            // editable mode, the header is still rendered.
            if (files.Count == 0 && readOnly)
                return resultTable;

            var removeAttachmentText = GetPageString("List.Remove");
            // Header cells mirror the data row cells. There is a file name cell, an optional
            // comment cell and, when editable, a remove cell, so the columns line up.
            if (showHeader)
            {
                // header
                var row = new HtmlTableRow();
                var cell = new HtmlTableCell();
                resultTable.Rows.Add(row);
                row.Cells.Add(cell);
                cell.Width = "210px";
                cell.InnerText = GetPageString("List.FileName");

                if (showComment)
                {
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    cell.InnerText = GetPageString("List.Comment");

                    row.Attributes.Add("class", "attachmentsListHeader");
                }

                if (!readOnly)
                {
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    cell.Width = "60px";
                    cell.InnerText = removeAttachmentText;
                }
            }
            
            // rows
            bool rowAlltenative = false;
            // Every data row keeps the same cell count as the header. The remove cell is added
            // even when it stays empty for a protected file.
            foreach (var file in files)
            {
                var row = new HtmlTableRow();
                var cell = new HtmlTableCell();
                row.Cells.Add(cell);
                resultTable.Rows.Add(row);

                row.Attributes.Add("class", rowAlltenative ? "attachmentsListRow attachmentsListRowAltternative" : "attachmentsListRow");
                // Rows alternate their CSS class only when a header is shown. Without a header,
                // every row gets the plain class.
                if (showHeader)
                    rowAlltenative = !rowAlltenative;

                // The file name is URL-encoded inside the query string. The whole URL is then
                // attribute-encoded for the href, and the link text is HTML-encoded.
                string downloadUrl = string.Format("/SPS/Forms/AttachmentDownload.aspx?FileID={0}&FileName={1}", file.FileGuid, HttpUtility.UrlEncode(file.Name));
                cell.InnerHtml = string.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(downloadUrl), HttpUtility.HtmlEncode(file.Name));

                if (showComment)
                {
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    cell.Attributes.Add("class", "text");
                    // InnerText encodes the comment, so markup in a comment is shown as text.
                    cell.InnerText = file.Comment;
                }

                if (!readOnly)
                {
                    cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    // For example, with protectedFiles ";A;;B;", file B is found and gets no
                    // Remove link, while a new file C does get one.
                    if (protectedFiles.IndexOf(";" + file.FileGuid.ToString() + ";") == -1)
                    {
                        // The link calls Delete on the client object named by controlID, which is
                        // the variable created in OnPreRender. Returning false cancels the
                        // navigation to the blank href.
                        cell.InnerHtml = string.Format("<a onclick=\"javascript:{2}.Delete('{0}', this); return false;\" href=\" \">{1}</a>",
                            file.FileGuid, removeAttachmentText, controlID);
                    }
                }
            }

            return resultTable;
        }


        /// <summary>
        /// Returns the per-session set of folders this user may list, creating it on first use. It
        /// returns null when there is no request context or session.
        /// </summary>
        private static HashSet<string> GetAllowedFolders()
        {
            var session = HttpContext.Current != null ? HttpContext.Current.Session : null;
            if (session == null)
                return null;
            var set = session["AttachmentsList.AllowedFolders"] as HashSet<string>;
            if (set == null)
            {
                // Ordinal comparison makes folder matching exact and case-sensitive.
                set = new HashSet<string>(StringComparer.Ordinal);
                session["AttachmentsList.AllowedFolders"] = set;
            }
            return set;
        }

        /// <summary>
        /// Returns the per-session map from an editable folder to its protected ";guid;" string. It
        /// is created lazily, and it returns null without a session.
        /// </summary>
        private static Dictionary<string, string> GetEditableFolders()
        {
            var session = HttpContext.Current != null ? HttpContext.Current.Session : null;
            if (session == null)
                return null;
            var map = session["AttachmentsList.EditableFolders"] as Dictionary<string, string>;
            if (map == null)
            {
                map = new Dictionary<string, string>(StringComparer.Ordinal);
                session["AttachmentsList.EditableFolders"] = map;
            }
            return map;
        }

        /// <summary>
        /// Deletes a file only when some editable folder in this session contains that GUID and the
        /// file is not in that folder's protected list. It returns false for a bad ID, a missing
        /// session, a refused file or any exception.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static bool DeleteAttachment(string fileId)
        {
            var storageService = new StorageService();
            // An unparsable or empty ID becomes Guid.Empty and is rejected before any storage
            // call.
            Guid id = ConvertHelper.ParseGuid(fileId, Guid.Empty);
            if (id == Guid.Empty)
                return false;

            try
            {
                var editableFolders = GetEditableFolders();
                // Each editable folder is listed from storage in turn until a match is found. The
                // cost therefore grows with the number of folders registered in the session.
                if (editableFolders == null || !editableFolders.Any(f => storageService.ListFiles(f.Key).Any(file =>
                        string.Equals(file.FileGuid.ToString(), id.ToString(), StringComparison.OrdinalIgnoreCase)
                        && (f.Value ?? string.Empty).IndexOf(";" + file.FileGuid.ToString() + ";") == -1)))
                    return false;
                storageService.DeleteFile(id);
            }
            catch (Exception ex)
            {
                // The error is logged, and the client only sees false.
                LogHelper.WriteFormat(LogType.ERROR, "Erorr on removing attachment in Portal: " + ex.Message);
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// Re-renders the table for the client after a change. The folder must already be
        /// registered in this session's allowed set, otherwise an empty string is returned.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string GenerateAttachmentList(string folder, string protectedFiles, string id, string showComment, string showHeader)
        {
            int nshowComment;
            // An unparsable flag defaults to 1, meaning shown. Only exactly 1 counts as true, so
            // "0" or "2" hides the column or header.
            if(!int.TryParse(showComment, out nshowComment))
            {
                nshowComment = 1;
            }

            int nshowHeader;
            if (!int.TryParse(showHeader, out nshowHeader))
            {
                nshowHeader = 1;
            }

            var allowedFolders = GetAllowedFolders();
            if (string.IsNullOrEmpty(folder) || allowedFolders == null || !allowedFolders.Contains(folder))
                return string.Empty;

            var sb = new StringWriter();
            var writer = new HtmlTextWriter(sb);
            // Passing null for the files makes ReloadAttachments read the current folder contents
            // from storage.
            ReloadAttachments(folder, null, protectedFiles, id, nshowComment == 1, nshowHeader == 1).RenderControl(writer);
            return writer.InnerWriter.ToString();
        }

        /// <summary>
        /// Returns only the file names of an allowed folder. An empty folder, an unregistered
        /// folder or a storage error all give an empty array.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.Read)]
        public string[] GetItems(string folder)
        {
            string[] result = new string[0];
            var storageService = new StorageService();
            if (string.IsNullOrEmpty(folder))
                return result;
            var allowedFolders = GetAllowedFolders();
            if (allowedFolders == null || !allowedFolders.Contains(folder))
                return result;

            // Errors are logged and swallowed, so the caller receives the empty array.
            try {
                var files = storageService.ListFiles(folder);
                result = files.Select(l => l.Name).ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.WriteFormat(LogType.ERROR, "Erorr on getting attachment in Portal: " + ex.Message);
            }

            return result;
        }
       
    }
}
