/*
 * Shows, uploads, comments, deletes and zips the stored files of one storage folder as an ASP.NET
 * table control. CreateChildControls builds a toolbar row and a grid row, which holds a paged,
 * sortable grid plus the loaded uploader user controls, and writes client IDs into page script;
 * OnPreRender then registers the client-side object and sets which buttons are enabled. Client
 * actions return as postbacks whose argument starts with a keyword (EDIT, DELETE, RELOAD,
 * COMPRESS, Page:), and RaisePostBackEvent sends each to the StorageService, mostly ending in
 * ReloadAttachments, which rebuilds the current grid page and keeps checkbox selections. Folder,
 * read-only flag and button CSS classes live in ViewState, and the Page property throws unless the
 * host page derives from BaseWebForm.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.SessionState;

using Valnonex.Web.UI.Controls;
using Infragistics.WebUI.Misc;
using Infragistics.WebUI.UltraWebGrid;

using Telerik.Web.UI;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;


namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
    /// <summary>
    /// Acts as its own naming container, so child IDs are prefixed with this control's ID, and as
    /// the postback target whose UniqueID client script passes back with a command string.
    /// </summary>
    public class AttachmentList : Table,INamingContainer,IPostBackEventHandler, ISPSControl
    {
        /// <summary>
        /// Shared resource helper used in OnPreRender to feed localized strings to the client
        /// script; GetLocalizedString reads the same type's resources through GRM directly.
        /// </summary>
        private static readonly ResHelper _res = GRM.GetHelper(typeof (AttachmentList));

        #region constants

        /// <summary>
        /// Holds two units over its lifetime: the fallback size in megabytes (20) until MaxFileSize
        /// first runs, then the limit in bytes.
        /// </summary>
        private static long _maxFileSize = 20;
        /// <summary>
        /// Set once the configured limit has been converted to bytes, so the configuration lookup
        /// happens only on the first MaxFileSize read in the process.
        /// </summary>
        private static bool _maxFileSizeSet;

        #endregion
        #region controls

        /// <summary>
        /// Built in CreateChildControls; reading ToolbarCssClass or the button lookups before child
        /// controls exist hits a null field.
        /// </summary>
        public BasicToolbar ActionToolbar;
        public BasicGrid AttachmentGrid;
        
        /// <summary>
        /// Error banner above the toolbar; it stays hidden unless the RELOAD postback collects an
        /// upload error message.
        /// </summary>
        protected InformationBar InformationTopBar;
        
        #endregion
        
        #region properties

        /// <summary>
        /// Hides Control.Page with a typed version, so every use of Page in this class (session,
        /// scripts, alerts, LoadControl) requires a BaseWebForm host and otherwise throws
        /// NotSupportedException.
        /// </summary>
        private BaseWebForm Page
        {
            get
            {
                var page = base.Page as BaseWebForm;
                if (page == null)
                {
                    throw new NotSupportedException(
                        "The control " + GetType().ToString() + " can only be used on pages that derive from BaseWebForm.");
                }
                return page;
            }
        }

        public string ToolbarCssClass
        {
            get { return ActionToolbar.CssClass; }
            set { ActionToolbar.CssClass = value; }
        }
        /// <summary>
        /// The three button CSS class properties are ViewState backed and return an empty string
        /// when never set; nothing else in this class reads them.
        /// </summary>
        public string ToolBarButtonCssClass
        {
            get
            {
                if (ViewState["AttachmentToolBarButtonCssClass"]!=null) return ViewState["AttachmentToolBarButtonCssClass"].ToString();
                else return string.Empty;
            }
            set
            {
                this.ViewState["AttachmentToolBarButtonCssClass"] = value;
            }
        }
        public string ToolBarButtonSelectedCssClass
        {
            get
            {
                if (ViewState["AttachmentToolBarButtonSelectedCssClass"] != null) return ViewState["AttachmentToolBarButtonSelectedCssClass"].ToString();
                else return string.Empty;
            }
            set
            {
                this.ViewState["AttachmentToolBarButtonSelectedCssClass"] = value;
            }
        }
        public string ToolBarButtonHoverCssClass
        {
            get
            {
                if (ViewState["AttachmentToolBarButtonHoverCssClass"] != null) return ViewState["AttachmentToolBarButtonHoverCssClass"].ToString();
                else return string.Empty;
            }
            set
            {
                this.ViewState["AttachmentToolBarButtonHoverCssClass"] = value;
            }
        }

        /// <summary>
        /// Storage folder key passed to StorageService.ListFiles and to the uploader; kept in
        /// ViewState so it survives postbacks and is null until assigned.
        /// </summary>
        private string _folder
        {
            get { return (string) this.ViewState["Folder"]; }
            set { this.ViewState["Folder"] = value; }
        }

        public string Folder
        {
            get { return _folder; } 
            set { _folder = value; }
        }

        /// <summary>
        /// Defaults to false when the ViewState entry has never been written, because the null
        /// check short-circuits before the cast.
        /// </summary>
        private bool _readOnly
        {
            get { return (ViewState["ReadOnly"] != null) && (bool) ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }
        public bool ReadOnly
        {
            get { return _readOnly; } 
            set { _readOnly = value; }
        }

        /// <summary>
        /// Optional prefix for the download name: with prefix "Order42" the archive is named
        /// "Order42_attachments.zip", without one it is "attachments.zip".
        /// </summary>
        public string ZipFilePrefix { get; set; }
        
        /// <summary>
        /// Upper limit on the number of attachments; 0 means no limit for the Upload button, see
        /// OnPreRender.
        /// </summary>
        public int MaxFileCount { get; set; }
        #endregion

        /// <summary>
        /// Builds the folder key with the object ID first and the type ID second, e.g.
        /// "OBJ:{objectId},{objectTypeID}", which is the reverse of the parameter order.
        /// </summary>
        public static string GetFolderForSpsObject(Guid objectTypeID, Guid objectId)
        {
            return string.Format("OBJ:{0},{1}", objectId, objectTypeID);
        }

        /// <summary>
        /// Upload size limit in bytes, read once from the "uploadFileSizeLimit" setting, which is
        /// given in megabytes and may be fractional.
        /// </summary>
        public static long MaxFileSize
        {
            get
            {
                if (!_maxFileSizeSet)
                {
                    string configuredSize = talnerex.SPS.Config.Provider.Settings.GetString("talnerex.SPS.Console-uploadFileSizeLimit", _maxFileSize.ToString());
                    float size;
                    // An unparsable setting falls back to the current field value, which on the
                    // first read is still the 20 MB default.
                    size = float.TryParse(configuredSize, out size) ? size : _maxFileSize;
                    // Megabytes to bytes: "2.5" becomes 2.5 * 1048576 = 2621440, the default 20
                    // becomes 20971520.
                    size = size * 1024f * 1024f;
                    // Clamps to long.MaxValue so a huge configured value cannot overflow the cast.
                    _maxFileSize = size > long.MaxValue ? long.MaxValue : (long) size;
                    _maxFileSizeSet = true;
                }
                return _maxFileSize;
            }
        }

        /// <summary>
        /// Kept in UltraGridRow.Tag with the file's name and upload time; Serializable so it can be
        /// stored with the grid's state, and the parameterless constructor leaves both fields at
        /// their defaults.
        /// </summary>
        [Serializable]
        public class AttachmentRowTag
        {
            public readonly String FileName;
            public readonly DateTime UploadedOn;

            public AttachmentRowTag(String fileName, DateTime uploadedOn)
            {
                FileName = fileName;
                UploadedOn = uploadedOn;
            }

            public AttachmentRowTag()
            {                           
            }
        }     


        #region construction

        /// <summary>
        /// Fixed table layout with zero padding and spacing; child rows are only added later in
        /// CreateChildControls.
        /// </summary>
        public AttachmentList()
        {
            Style["TABLE-LAYOUT"] = "fixed";
            CssClass = "attachmentsGrid";
            Height = Unit.Parse("200px");
            CellPadding = 0;
            CellSpacing = 0;
        }

        /// <summary>
        /// Builds the two-row layout: row one holds the error bar and toolbar, row two the grid
        /// (inside an async refresh panel), the uploading-file list and the uploader; columns,
        /// toolbar buttons and client variables are set up here and the first grid load happens
        /// here too.
        /// </summary>
        protected override void CreateChildControls()
        {
            TableCell topTableCell = new TableCell();
            topTableCell.Width = Unit.Parse("100%");
            topTableCell.Height = Unit.Parse("23px");

            // Created hidden as a closable error bar; RaisePostBackEvent switches it on when the
            // RELOAD command reports failed or oversized files.
            InformationTopBar = new InformationBar();
            InformationTopBar.ShowOnPageLoad = false;
            InformationTopBar.Type = InformationBar.InformationType.Error;
            InformationTopBar.ShowCloseButton = true;
            topTableCell.Controls.Add(InformationTopBar);

            ActionToolbar = new BasicToolbar();
            ActionToolbar.ID = "ActionToolbar";
            ActionToolbar.Width = Unit.Percentage(100);
            ActionToolbar.BorderStyle = BorderStyle.None;
            ActionToolbar.CssClass = "GridToolBar";
            topTableCell.Controls.Add(ActionToolbar);

            TableRow toolbarRow = new TableRow();
            toolbarRow.Cells.Add(topTableCell);

            Rows.Add(toolbarRow);

            TableCell gridTableCell = new TableCell();
            // Client script resizes the upload progress area whenever this cell resizes; the
            // cell's client ID is published below as uploaderGridCellID for that purpose.
            gridTableCell.Attributes.Add("onresize", "ChangeProgressBarContainerWidth()");
            TableRow gridRow = new TableRow();
            gridRow.Cells.Add(gridTableCell);

            Rows.Add(gridRow);


            gridTableCell.Width = Unit.Parse("100%");
            gridTableCell.VerticalAlign = VerticalAlign.Top;

            AttachmentGrid = new BasicGrid();
            AttachmentGrid.ID = "AttachmentGrid";

            AttachmentGrid.DisplayLayout.FrameStyle.CssClass = "AttachmentGrid";

            AttachmentGrid.DisplayLayout.AllowAddNewDefault = AllowAddNew.Yes;
            AttachmentGrid.DisplayLayout.Pager.AllowPaging = true;
            // Custom paging means the grid does not page its own rows: ReloadAttachments sets
            // PageCount and TotalRows and adds only the rows of the current page.
            AttachmentGrid.DisplayLayout.Pager.AllowCustomPaging = true;
            // Page size comes from the current user's profile, looked up with Guid.Empty.
            AttachmentGrid.DisplayLayout.Pager.PageSize=UserProfileManager.Instance.GetUserProfile(Guid.Empty).GridPageSize;
            // Each pager link posts back to this control with the page number as argument instead
            // of using the grid's own paging.
            AttachmentGrid.GetClientPagingPattern = (page) => string.Format("javascript:doPostBackExt('{0}',{1}); return false;", UniqueID, page);

            AttachmentGrid.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
            AttachmentGrid.DisplayLayout.CellClickActionDefault = CellClickAction.RowSelect;
            AttachmentGrid.DisplayLayout.AllowSortingDefault=AllowSorting.Yes;

            WebAsyncRefreshPanel gridContainer = new WebAsyncRefreshPanel();
            gridContainer.ID = AttachmentGrid.ID + "_gridContainer";
            gridContainer.Controls.Add(AttachmentGrid);
            gridTableCell.Controls.Add(gridContainer);

            // A fresh GUID as the script key means each call registers a new block rather than
            // replacing an earlier one.
            Page.ClientScript.RegisterStartupScript(typeof (Page), Guid.NewGuid().ToString(),
                                           string.Format("var uploaderGridCellID = '{0}';",
                                                         gridTableCell.ClientID), true);

            // Columns are only created when the grid has none; otherwise the existing columns get
            // their width, type and format settings applied again in the else branch.
            if (AttachmentGrid.Columns.Count == 0)
            {
                UltraGridColumn colId=new UltraGridColumn("FileID", "FileID", ColumnType.Text, string.Empty);
                colId.Hidden = true;
                AttachmentGrid.Columns.Add(colId);
                //column for checkbox
                UltraGridColumn colSelector = new UltraGridColumn("Selected", "", ColumnType.CheckBox, string.Empty);
                colSelector.Width = Unit.Pixel(25);
                colSelector.AllowResize=AllowSizing.Fixed;
                colSelector.AllowUpdate=AllowUpdate.Yes;
                colSelector.SortIndicator=SortIndicator.Disabled;
                AttachmentGrid.Columns.Add(colSelector);

                UltraGridColumn col;

                col = new UltraGridColumn("File", GetLocalizedString("File"), ColumnType.Text, string.Empty);
                col.Width = Unit.Pixel(150);
                AttachmentGrid.Columns.Add(col);

                col = new UltraGridColumn("Comment", GetLocalizedString("Comment"), ColumnType.Text, string.Empty);
                col.Width = Unit.Pixel(150);
                AttachmentGrid.Columns.Add(col);

                col = new UltraGridColumn("UploadedBy", GetLocalizedString("UploadedBy"), ColumnType.Text, string.Empty);
                col.Width = Unit.Pixel(150);
                AttachmentGrid.Columns.Add(col);

                col = new UltraGridColumn("UploadedOn", GetLocalizedString("UploadedOn"), ColumnType.Text, string.Empty);
                col.DataType = "System.DateTime";
                col.Format = "g";
                col.Width = Unit.Pixel(110);
                // Marking UploadedOn descending and adding it to SortedColumns makes
                // ReloadAttachments list newest uploads first by default.
                col.SortIndicator = SortIndicator.Descending;
                AttachmentGrid.Columns.Add(col);

                AttachmentGrid.DisplayLayout.Bands[0].SortedColumns.Add(col);

                col = new UltraGridColumn("Size", GetLocalizedString("Size"), ColumnType.Text, string.Empty);
                col.DataType = typeof(long).ToString();
                col.CellStyle.HorizontalAlign=HorizontalAlign.Right;
                col.Header.Style.HorizontalAlign = HorizontalAlign.Right;
                // Values are stored in kilobytes by ToFileSize, so 2048 bytes shows as "2.000 kB".
                col.Format = "0.000 kB";
                col.Width = Unit.Pixel(85);
                AttachmentGrid.Columns.Add(col);

                // First load of the grid rows happens only in this branch, after all columns
                // exist, because ReloadAttachments fills cells by column key.
                ReloadAttachments();
            }
            else
            {
                // Re-applies settings to columns that already exist; a missing key is skipped.
                UltraGridColumn colSelector = AttachmentGrid.Columns.FromKey("Selected");
                if (colSelector != null)
                {
                    colSelector.Width = Unit.Pixel(25);
                    colSelector.AllowResize = AllowSizing.Fixed;
                    colSelector.AllowUpdate = AllowUpdate.Yes;
                }

                UltraGridColumn col = AttachmentGrid.Columns.FromKey("UploadedOn");
                if (col != null)
                {
                    col.DataType = "System.DateTime";
                    col.Format = "g";
                    AttachmentGrid.Columns.Add(col);
                }
                col = AttachmentGrid.Columns.FromKey("Size");
                if (col != null)
                {
                    col.DataType = typeof(long).ToString();
                    col.CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    col.Header.Style.HorizontalAlign = HorizontalAlign.Right;
                    col.Format = "0.000 kB";
                }

            }

            // Only runs the one-time button setup while the toolbar is still empty.
            AttachmentGrid.Browser=BrowserLevel.Xml;

            AttachmentGrid.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
            AttachmentGrid.DisplayLayout.GroupByBox.Hidden = true;

            if (ActionToolbar.Items.Count == 0)
            {
                // The four arrays are parallel: entry i of the captions, keys, enabled flags,
                // indexes and icon paths all describe the same button; the keys are what
                // FromKeyButton looks up below and in OnPreRender.
                SpsGridRenderer.RenderToolbarButtons(
                    ActionToolbar,
                    new SpsGridRenderer.ToolbarButtons(
                        new string[] { GetLocalizedString("Upload"), GetLocalizedString("Compress"), GetLocalizedString("Edit"), GetLocalizedString("Delete") },
                        new string[] { "Upload", "Compress", "Edit", "Delete" },
                        new bool[] { true, true, true, true },
                        new int[] { -1, -1, -1, -1 },
                        new string[] { "/SPS/Images/Icons/16x16/add.png", "/SPS/Images/Icons/16x16/compress_green.png", "/SPS/Images/Icons/16x16/document_edit.png", "/SPS/Images/Icons/16x16/delete.png" },
                        ClientID
                        )
                    );
                   

                // All button clicks go to one client function, which issues the postback commands
                // handled in RaisePostBackEvent.
                ActionToolbar.ClientSideEvents.Click = "OnAttachmentListToolbarClick";

                ActionToolbar.Items.FromKeyButton("Upload").DisabledImage = "/SPS/Images/Add_disabled.png";
                ActionToolbar.Items.FromKeyButton("Compress").DisabledImage = "/SPS/Images/Icons/16x16/compress_disabled.png";
                ActionToolbar.Items.FromKeyButton("Edit").DisabledImage= "/SPS/Images/Icons/16x16/document_edit_disable.png";
            }

            // The title is rendered on every call, unlike the buttons, which are added only once.
            SpsGridRenderer.RenderToolbarTitle(ActionToolbar, GetLocalizedString("Attachments"));
            UserViewHelper uvh = new UserViewHelper(Page.Trace, "{0}");

            string uploaderGridId = AttachmentGrid.ClientID;
            string uploaderGridDivId = AttachmentGrid.ClientScriptID + "_div";
            string actionToolbarID = ActionToolbar.ClientID;
            
            // Publishes client IDs, the control's UniqueID and the current user name as page-wide
            // JavaScript variables; the user name has single quotes escaped and both messages are
            // JavaScript-encoded so they cannot break out of the string literals.
            Page.ClientScript.RegisterStartupScript(typeof (Page), Guid.NewGuid().ToString(),
                String.Format(@"var UploaderGridID = '{0}';
                                                       var UploadUser = '{1}';
                                                       var UploaderGridDivID = '{2}';
                                                       var ServerControlUniqueID = '{3}';
                                                       var UploaderGridContainerID = '{4}';
                                                       var ActionToolbarID = '{5}';
														var FileUploadErrorMessage = '{6}';
														var FileExceededSizeErrorMessage = '{7}'; ",
                    uploaderGridId,
                    uvh.GetCurrentUserName().Replace("'", @"\'"),
                    uploaderGridDivId,this.UniqueID,
                    AttachmentGrid.ClientScriptID + "_main",
                                                       actionToolbarID,
                              talnerex.SPS.Utility.StringHtmlEncodeExtender.JavaScriptStringEncode(GetLocalizedString("FileUploadError.Message"), false),
                              talnerex.SPS.Utility.StringHtmlEncodeExtender.JavaScriptStringEncode(GetLocalizedString("FileExceededSizeError.Message"), false)
                              ), true);



            // The uploader is loaded from a user control and configured before being added, so its
            // handler URL, folder and upload event are in place when it joins the control tree.
            _uploadControl = (MultiFileUploader)Page.LoadControl("/SPS/Controls/Attachments/MultiFileUploader.ascx");
            ConfigurateFileUploader(_uploadControl);

            Control uploadFileList=Page.LoadControl("/SPS/Controls/Attachments/UploadingFileList.ascx");
            

            // Order of adding decides render order: the uploading-file list appears before the
            // uploader, both under the grid.
            gridTableCell.Controls.Add(uploadFileList);
            gridTableCell.Controls.Add(_uploadControl);

            base.CreateChildControls();
        }

        /// <summary>
        /// Overridable hook that points the uploader at its async handler and this list's folder
        /// and subscribes to its upload event; the folder is copied at the time CreateChildControls
        /// runs.
        /// </summary>
        protected virtual void ConfigurateFileUploader(MultiFileUploader uploader)
        {
            uploader.HttpHandlerUrl = "~/Controls/Attachments/AsyncUploaderHandler.ashx";
            uploader.FolderForSpsObject = Folder;
            uploader.OnFileUploaded += uploader_OnFileUploaded;

        }

        /// <summary>
        /// After an upload, applies the comment typed with the upload to every file whose ID is
        /// listed, comma-separated, under the session key "DatabaseFile", then removes that key.
        /// </summary>
        private void uploader_OnFileUploaded(object sender, FileUploadedEventArgs e)
        {
            // Does nothing when no IDs are in the session.
            if (Page.Session["DatabaseFile"] != null)
            {
                string databaseFiles = Page.Session["DatabaseFile"].ToString();
                string commentText = e.File.GetFieldValue("AttacmentCommentTextBox");
            
                // Entries that do not parse stay Guid.Empty; lookups that return null are skipped.
                Guid[] ids = StringToGuidArray(databaseFiles,',');
                StorageService storageService = new StorageService();
                for (int i = 0; i < ids.Length; i++)
                {
                    var databaseFile = storageService.FindFileInfo(ids[i]);
	                if (databaseFile != null)
	                {
	                    databaseFile.Comment = commentText;
	                    storageService.UpdateFileInfo(databaseFile);
	                }
                }
                // Removing the key keeps a later upload from rewriting the comments of these
                // files.
                Page.Session.Remove("DatabaseFile");
            }
        }

        #region Methods

        /// <summary>
        /// Splits on the separator and returns one Guid per part, leaving Guid.Empty where a part
        /// does not parse: "a,,b" gives three entries, and an empty string gives one Guid.Empty.
        /// </summary>
        protected Guid[] StringToGuidArray(string value, Char separator)
        {
            string[] stringGuids = value.Split(separator);
            Guid[] guidArray = new Guid[stringGuids.Length];
            for (int i = 0; i < stringGuids.Length; i++)
            {
                Guid newGuid;
                if (Guid.TryParse(stringGuids[i], out newGuid))
                {
                    guidArray[i] = newGuid;
                }
            }
            return guidArray;
        }

        

        #endregion
        /// <summary>
        /// Localized "Attachments" caption, used as the heading of the print view.
        /// </summary>
        private string Title
        {
            get { return GetLocalizedString("Attachments"); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Registers the client script and its localized strings, creates the client object,
        /// applies read-only restrictions and sets the Upload and Compress button states; it uses
        /// the grid, toolbar and uploader built in CreateChildControls.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // The two arrays are parallel: each client variable name receives the resource string
            // at the same position.
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Attachments/AttachmentList.js", false,
                                                    new[]
                                                        {
                                                            "_resUploadFile", "_resNewComment", "_resAttachmentForEditing",
                                                            "_resAttachmentDelete", "_deleteConfirmation",
                                                            "_editAttachmentTitle"
                                                        }, new[]
                                                               {
                                                                   _res.GetTypeString("UploadFile"),
                                                                   _res.GetTypeString("NewComment"),
                                                                   _res.GetTypeString("AttachmentForEditing"),
                                                                   _res.GetTypeString("AttachmentDelete"),
                                                                   _res.GetTypeString("DeleteConfiramtio"),
                                                                   _res.GetTypeString("EditAttachmentTitle"),
                                                               });
            // Creates a client object named "{ClientID}ClientObject" with the control's UniqueID,
            // ClientID, grid script ID and folder; the ClientID in the key makes one registration
            // per instance.
            Page.ClientScript.RegisterStartupScript(GetType(), "AttachmentListInitialization" + ClientID,
                                                    String.Format(
                                                        "var {1}ClientObject = new AttachmentList(\"{0}\",\"{1}\",\"{2}\",\"{3}\");",
                                                        UniqueID, ClientID, AttachmentGrid.ClientScriptID,Folder), true);
            // Runs before the Upload and Compress states are set; both expressions also test
            // ReadOnly, so read-only buttons stay disabled.
            ApplySecurity();

            SpsGridRenderer.RenderToolbarReferenceScript(this, AttachmentGrid, ActionToolbar);

            AttachmentGrid.DisplayLayout.ClientSideEvents.InitializeLayoutHandler = "AttachmentGridInitializeLayoutHandler";
            AttachmentGrid.DisplayLayout.ClientSideEvents.BeforeSortColumnHandler = "AttachmentGridBeforeSortColumnHandler";

            // Set DropDownList-|UploadButton-state (if UploadLimit is reached)
            int checkedAttachments = AttachmentGrid.DisplayLayout.SelectedRows.Count;
            // Upload is allowed when there is no limit (0) or fewer files than the limit: with
            // MaxFileCount 5 and 5 rows it is disabled.
            ActionToolbar.Items.FromKeyButton("Upload").Enabled = !ReadOnly &&
                ((MaxFileCount == 0) || (MaxFileCount > AttachmentGrid.TotalRows));

            // Compress needs at least one row checked, counted from the SelectedRows that
            // ReloadAttachments rebuilds.
            ActionToolbar.Items.FromKeyButton("Compress").Enabled = !ReadOnly && checkedAttachments > 0;
            // Tells the uploader how many files are still allowed: MaxFileCount 5 with 3 files
            // gives 2; with no limit (0) or the limit reached it passes 0.
            _uploadControl.MaxFileCount = (MaxFileCount > AttachmentGrid.TotalRows) ? MaxFileCount - AttachmentGrid.TotalRows : 0;
           
            base.OnPreRender(e);
        }

        /// <summary>
        /// Dispatches a postback argument by its keyword: "EDIT:id,comment", "DELETE:id,id,…",
        /// "RELOAD||technique||tooLarge||failed", "COMPRESS:id,id,…" or "Page:n"; any other
        /// argument throws InvalidOperationException.
        /// </summary>
        public virtual void RaisePostBackEvent(string eventArgument)
        {
            Match match = null;


            #region Edit_Case
            // The id group takes hex digits and dashes up to the first comma, and the comment
            // takes the rest, commas included: "EDIT:…-9f,a, b" gives comment "a, b". The pattern
            // is not anchored, so it matches anywhere in the argument.
            if ((match = Regex.Match(eventArgument, @"EDIT:(?<id>[0-9a-fA-F\-]+),(?<comment>.*)")).Success)
            {
                StorageService storageService = new StorageService();

                Guid id = Guid.Parse(match.Result("${id}"));
                string comment = match.Result("${comment}");
                // Returns silently when read-only or when the ID is not among the files listed for
                // this Folder.
                if (ReadOnly || !new DatabaseFileCollection(storageService.ListFiles(Folder, null)).Any(f => f.FileGuid == id)) return;

                try
                {
                    DatabaseFile file = storageService.GetFileInfo(id);
                    file.Comment = comment;

                    storageService.UpdateFileInfo(file);

                    // Updates only the cell of the visible row, if that file is on the current
                    // page, instead of reloading; the comment is HTML-encoded as in
                    // ReloadAttachments.
                    UltraGridRow row = AttachmentGrid.Rows.FromKey(id.ToString());
                    if (row != null) row.Cells.FromKey("Comment").Value = HtmlEncoder.HtmlEncode(comment);
                }
                catch (DatabaseFileNotFoundException ex)
                {
                    // Not-found and other failures get separate alert texts; both stop the edit
                    // without throwing.
                    Page.RegisterStartupAlert(GetLocalizedString("FailedToEdit"), GetLocalizedString("FailedToEditNotFound"), ex);
                    return;
                }
                catch (Exception ex)
                {
                    Page.RegisterStartupAlert(GetLocalizedString("FailedToEdit"), GetLocalizedString("FailedToEditUnknown"), ex);
                    return;
                }
            }
            #endregion
            #region delete_case
            else if (eventArgument.StartsWith("DELETE:"))
            {
                // Each ID is deleted through DeleteFileSecured; "DELETE:" is 7 characters, hence
                // Substring(7).
                StorageService storageService = new StorageService();

                string[] ids = eventArgument.Substring(7).Split(',');

                foreach(string idString in ids)
                {
                    // Skips empty parts, such as the one after a trailing comma.
                    if (string.IsNullOrEmpty(idString))
                    {
                        continue;
                    }
                    Guid id;
                    try
                    {
                        // An unparsable ID throws and stops processing; IDs before it have already
                        // been deleted.
                        id = Guid.Parse(idString);
                    }
                    catch (FormatException ex)
                    {
                        throw new Exception("Invalid ID passed during postback command 'DELETE'.", ex);
                    }
                    
                    try
                    {
                        // A failed delete shows an alert and the loop goes on with the next ID.
                        storageService.DeleteFileSecured(id);
                    }
                    catch (Exception ex)
                    {
                        Page.RegisterStartupAlert(
                            GetLocalizedString("FailedToDelete"),
                            GetLocalizedString("FailedToDeleteDetail"), ex);
                    }
                    // The grid is reloaded after every ID, not once at the end.
                    ReloadAttachments();
                }
            }
            #endregion
            #region reload case
            else if (eventArgument.StartsWith("RELOAD"))
            {

                // Strips "RELOAD||" and splits on "||"; the message is built only with exactly
                // three parts: upload technique, "|"-separated names of files over the size limit,
                // and "|"-separated names of files that failed. A bare "RELOAD" only reloads.
                string errorMessage = eventArgument.Replace("RELOAD||", string.Empty);
                string[] strRowData = errorMessage.Split(new string[] { "||" }, StringSplitOptions.None);
                if (strRowData.Length == 3)
                {
                    StringBuilder message = new StringBuilder();
                    string _uploadTechnique = strRowData[0];
                    string ExceededFilesSize = strRowData[1];

                    // An empty part gives no names, so no heading is added for it.
                    string[] errorFiles = string.IsNullOrEmpty(ExceededFilesSize) ? new string[] { } : ExceededFilesSize.Split(new char[] { '|' });
                    if (errorFiles.Length > 0)
                    {
                        // For the IFrame and Flash techniques the limit is the smaller of
                        // MaxFileSize and the request length limit times 1024; e.g. 4096 times
                        // 1024 is 4194304 bytes against 20971520, so 4 MB is reported.
                        long exceededFileLength = ((_uploadTechnique == "IFrame") || (_uploadTechnique == "Flash")) ? System.Math.Min(Valnonex.Web.UI.Controls.Utility.ClientRequestHelper.MaxRequestLength * 1024L, AttachmentList.MaxFileSize) : AttachmentList.MaxFileSize;
                        // The limit is shown in megabytes with two decimals: 4194304 / 1048576
                        // gives "4.00".
                        message.Append(string.Format(GetLocalizedString("FilesExceededSizeError.Message"), errorFiles.Length, string.Format("{0:0.00}", 1.0 * (exceededFileLength) / (1024 * 1024))));
                        message.Append("<br />");
                    }

                    // Each file name is HTML-encoded, because the message is shown as HTML with
                    // "<br />" between names.
                    for (int i = 0; i < errorFiles.Length; i++)
                    {
                        message.Append(string.Format("&nbsp;{0}", HtmlEncoder.HtmlEncode(errorFiles[i])));
                        message.Append("<br />");
                    }

                    // Reuses the same variables for the third part, the failed uploads.
                    ExceededFilesSize = strRowData[2];
                    errorFiles = string.IsNullOrEmpty(ExceededFilesSize) ? new string[] { } : ExceededFilesSize.Split(new char[] { '|' });
                    if (errorFiles.Length > 0)
                    {
                        message.Append(string.Format(GetLocalizedString("FilesUploadError.Message"), errorFiles.Length));
                        message.Append("<br />");
                    }

                    for (int i = 0; i < errorFiles.Length; i++)
                    {
                        message.Append(string.Format("&nbsp;{0}", HtmlEncoder.HtmlEncode(errorFiles[i])));
                        message.Append("<br />");
                    }
                    // The error bar is shown only when at least one list had names.
                    if (message.Length > 0)
                    {
                        this.InformationTopBar.ShowOnPageLoad = true;
                        this.InformationTopBar.Message = message.ToString();
                    }
                }

                ReloadAttachments();
            }
            #endregion
            #region compress case
            else if (eventArgument.StartsWith("COMPRESS:"))
            {
                StorageService storageService = new StorageService();

                
                // "COMPRESS:" is 9 characters, hence Substring(9).
                string[] ids = eventArgument.Substring(9).Split(',');
                
                
                List<string> removeFiles = new List<string>();
                // A new GUID-named folder under the temp path keeps parallel requests apart; it
                // ends with a backslash because later paths are built by string concatenation.
                string companyDirectory = Path.GetTempPath() + Guid.NewGuid().ToString() + @"\";
                string zipFileName = (String.IsNullOrEmpty(ZipFilePrefix) ? String.Empty : ZipFilePrefix+"_") + "attachments.zip";
                string path = companyDirectory + zipFileName;

                Directory.CreateDirectory(companyDirectory);
                
                foreach (string idString in ids)
                {
                    if (string.IsNullOrEmpty(idString))
                    {
                        continue;
                    }
                    Guid id;
                    try
                    {
                        id = Guid.Parse(idString);
                    }
                    catch (FormatException ex)
                    {
                        throw new Exception("Invalid ID passed during postback command 'COMPRESS'.", ex);
                    }

                    try
                    {
                        DatabaseFile file = storageService.GetFileInfo(id);
                        // Case-insensitive duplicate names get the file ID as prefix so entries
                        // stay unique: a second "Report.pdf" becomes "{id}_Report.pdf".
                        string entryName = removeFiles.Contains(file.Name, StringComparer.OrdinalIgnoreCase) ? id + "_" + file.Name : file.Name;
                        removeFiles.Add(entryName);
                        // Each file is first copied to the temp folder under its entry name, and
                        // CreateFileZipEntry reads it back from there.
                        using (FileStream fileToZip = File.Create(companyDirectory + entryName))
                        {
                            using (System.IO.Stream fileContent = storageService.ReadFileData(id))
                            {
                                // Rewinds seekable streams so the full content is copied.
                                if(fileContent.CanSeek)
                                {
                                    fileContent.Seek(0, SeekOrigin.Begin);
                                }
                                fileContent.CopyTo(fileToZip);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Page.RegisterStartupAlert(
                            GetLocalizedString("FailedToDelete"),
                            GetLocalizedString("FailedToDeleteDetail"), ex);
                    }
                    
                }
                // Builds the archive from the names in removeFiles, in selection order.
                ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(path));
                foreach (string file in removeFiles)
                {
                    CreateFileZipEntry(zipOutputStream, file, companyDirectory);
                }
                zipOutputStream.Close();
                // Replaces the page response with the zip as a download named after zipFileName,
                // with its length in Content-Length.
                HttpResponse response = Context.Response;
                response.Clear();
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", "attachment; filename=\"" + zipFileName + "\"");
                using (FileStream fileReader = File.Open(path, FileMode.Open))
                {
                    int fileLength = (int) fileReader.Length;
                    byte[] outBuffer = new byte[fileLength];
                    response.AddHeader("Content-Length", fileLength.ToString());
                    fileReader.Read(outBuffer, 0, fileLength);
                    response.OutputStream.Write(outBuffer, 0, fileLength);
                    fileReader.Close();
                }
                // Deletes the temp folder, zip included, before response.End stops the rest of the
                // page lifecycle.
                Directory.Delete(companyDirectory, true);
                response.End();
            }
            #endregion
            #region PAGE_case
            else if (eventArgument.StartsWith("Page:"))
            {
                int page;
                // A page number that does not parse becomes 1; pages are 1-based as
                // ReloadAttachments computes the skip count from pageIndex - 1.
                if (!int.TryParse(eventArgument.Replace("Page:", string.Empty), out page))
                {
                    page = 1;
                }
                AttachmentGrid.DisplayLayout.Pager.CurrentPageIndex = page;
                ReloadAttachments();
            }
            #endregion
            else
            {
                throw new InvalidOperationException("Received unknown postback command keyword.");
            }
        }

        /// <summary>
        /// When true, rows that appear after a reload on a postback and were not in the grid before
        /// are checked.
        /// </summary>
        public bool SelectNewAttachments { get; set; }
        #endregion
        /// <summary>
        /// Reads a string from this type's resources by key.
        /// </summary>
        private static string GetLocalizedString(string key)
        {
            return GRM.GetString(typeof (AttachmentList), key);
        }

        /// <summary>
        /// Rebuilds the grid rows for the current page: remembers checkbox values by row key,
        /// clears the rows, lists the Folder files, sorts them by the grid's sorted columns, takes
        /// one page, adds a row per file, restores selections on postback and rebuilds
        /// SelectedRows.
        /// </summary>
        protected virtual void ReloadAttachments()
        {
            // Captures each row's checkbox value with its key before the rows are cleared, so
            // selections survive the reload.
            var selections = AttachmentGrid.Rows.OfType<UltraGridRow>().Select(
                r => new
                         {
                             Selected = r.Cells.FromKey("Selected").Value,r.Key
                         }).
                ToArray();

            AttachmentGrid.Rows.Clear();

            StorageService storageService = new StorageService();
            DatabaseFileCollection files =
                new DatabaseFileCollection(storageService.ListFiles(Folder, null));
            // Sortierung der Attachments entsprechend Spaltensortierung
            foreach (UltraGridColumn keyedColumn in AttachmentGrid.DisplayLayout.Bands[0].SortedColumns)
            {
                // Ascending maps to true, Descending to false; columns with no sort indicator are
                // skipped, as are keys with no case below.
                bool? sortOrder =
                        (keyedColumn.SortIndicator == SortIndicator.Ascending)
                                ? true
                                : (keyedColumn.SortIndicator == SortIndicator.Descending)
                                      ? false
                                      : (bool?) null;
                if (sortOrder == null)
                {
                    continue;
                }
                switch (keyedColumn.Key)
                {
                    case "File":
                        files.OrderByFileName(sortOrder.Value);
                        break;
                    case "Comment":
                        files.OrderByComment(sortOrder.Value);
                        break;
                    case "UploadedBy":
                        files.OrderByUploadedBy(sortOrder.Value);
                        break;
                    case "UploadedOn":
                        files.OrderByUploadedOn(sortOrder.Value);
                        break;
                    case "Size":
                        files.OrderByFileSize(sortOrder.Value);
                        break;
                }
            }

            // Filtern der anzuzeigenden Attachments je nach Seite
            int pageSize = AttachmentGrid.DisplayLayout.Pager.PageSize;
            int pageIndex = AttachmentGrid.DisplayLayout.Pager.CurrentPageIndex;
            // TotalRows counts all files in the folder, not just this page; OnPreRender compares
            // it to MaxFileCount.
            AttachmentGrid.DisplayLayout.Pager.PageCount = files.Count/pageSize + 1;
            AttachmentGrid.TotalRows = files.Count;
            // Skips the earlier pages: page size 10 on page 3 skips 20 files and takes up to 10.
            files =
                new DatabaseFileCollection(files.Skip(pageSize*(pageIndex - 1)).Take(pageSize));

            foreach (DatabaseFile file in files)
            {
                // Seven values, one per column, placed by each column's index so the order of
                // columns does not matter.
                var dataValues = new object[7];
                dataValues[AttachmentGrid.Columns.FromKey("FileID").Index] = file.FileGuid;
                dataValues[AttachmentGrid.Columns.FromKey("Selected").Index] = false;
                // The file cell holds an HTML download link, not the plain name.
                dataValues[AttachmentGrid.Columns.FromKey("File").Index] = ToAccessUrl(file.Name, file.FileGuid);
                dataValues[AttachmentGrid.Columns.FromKey("Comment").Index] = HtmlEncoder.HtmlEncode(file.Comment);
                dataValues[AttachmentGrid.Columns.FromKey("UploadedBy").Index] = file.UploadedBy;
                dataValues[AttachmentGrid.Columns.FromKey("UploadedOn").Index] = file.UploadedOn;
                dataValues[AttachmentGrid.Columns.FromKey("Size").Index] = ToFileSize(file.ActualSize);

                UltraGridRow row = new UltraGridRow(dataValues);
                // The row key is the file GUID, used by the EDIT case and for restoring
                // selections.
                row.Tag = new AttachmentRowTag(file.Name, file.UploadedOn);
                row.Key = file.FileGuid.ToString();
                AttachmentGrid.Rows.Add(row);
            }

            // On first load no rows are checked; on postback rows keep their earlier value, and
            // only rows that were not there before may be checked by SelectNewAttachments.
            if (Page.IsPostBack)
            {
                foreach (UltraGridRow row in AttachmentGrid.Rows)
                {
                    UltraGridRow gridRow = row;
                    // Copying the loop variable keeps the lambda on the current row.
                    var selection = selections.FirstOrDefault(i => i.Key == gridRow.Key);
                    if (selection != null)
                    {
                        gridRow.Cells.FromKey("Selected").Value = selection.Selected;
                    }else if (SelectNewAttachments)
                    {
                        gridRow.Cells.FromKey("Selected").Value = true;
                    }
                }
            }

            // SelectedRows is rebuilt from the checkbox values, keyed by the FileID cell, with
            // unparsable IDs becoming Guid.Empty.
            AttachmentGrid.SelectedRows.Clear();
            foreach (UltraGridRow row  in  AttachmentGrid.Rows)
            {
                UltraGridRow gridRow = row;
                if(gridRow.Cells.FromKey("Selected").Value.ParseBool(false)){
                    Guid id = gridRow.Cells.FromKey("FileID").Value.ParseGuid(Guid.Empty);
                    AttachmentGrid.SelectedRows.Add(id,new SelectedObjectInfo());
                }
            }
        }

        /// <summary>
        /// In read-only mode, disables every toolbar button while keeping its normal image and
        /// adding a CSS class for the disabled look; otherwise it changes nothing.
        /// </summary>
        private void ApplySecurity()
        {
            if (!ReadOnly) return;
            
            foreach (var tBarButton in ActionToolbar.Items.OfType<Infragistics.WebUI.UltraWebToolbar.TBarButton>())
            {
                tBarButton.DisabledImage = tBarButton.Image;
                tBarButton.DefaultStyle.CssClass = string.Join(" ",
                                                               new string[]
                                                                   {tBarButton.DefaultStyle.CssClass, "disbaledImageStyle"
                                                                   }
                    );
                tBarButton.Enabled = !ReadOnly;
            }

        }
        
        /// <summary>
        /// Builds the HTML link for the file cell to the download page with file ID, name and
        /// action; the name is HTML-encoded both in the query string and in the link text.
        /// </summary>
        private string ToAccessUrl(string name, object id)
        {
            string action;
            // DataObjectDlg pages pass Create while creating and Modify otherwise; other pages
            // pass the request's "Action" value or Modify when it is missing.
            if (Page is DataObjectDlg)
            {
                action = ((DataObjectDlg) Page).Action == FormAction.Create
                             ? FormAction.Create.ToString()
                             : FormAction.Modify.ToString();
            }
            else
            {
                action = !String.IsNullOrEmpty(Page.Request["Action"])
                             ? Page.Request["Action"]
                             : FormAction.Modify.ToString();
            }

            return string.Format("<a target=\"_blank\" href=\"/SPS/Forms/AttachmentDownload.aspx?FileID={0}&FileName={1}&Action={2}\" attachmentId=\"{0}\">{1}</a>", 
                                id, 
                                HtmlEncoder.HtmlEncode(name), HtmlEncoder.HtmlEncode(action));
        }

        /// <summary>
        /// Walks up the parent chain and returns true when any ancestor implements IPrintContainer,
        /// false on reaching the top.
        /// </summary>
        private bool IsContainerForPrint(Control ctrl)
        {
            while(ctrl.Parent != null && !(ctrl.Parent is IPrintContainer))
            {
                ctrl = ctrl.Parent;
            }
            return ctrl.Parent is IPrintContainer;
        }

        /// <summary>
        /// Inside a print container the control renders the print view instead of the table with
        /// toolbar and uploader.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (IsContainerForPrint(this))
            {
                RenderPrintView(writer);
            } else
            {
                base.Render(writer);
            }
        }

        /// <summary>
        /// Renders a div with the title and the grid in print mode into a string and writes that
        /// string, leaving out the toolbar and upload controls.
        /// </summary>
        private void RenderPrintView(HtmlTextWriter writer)
        {
            var container = new System.Web.UI.HtmlControls.HtmlGenericControl("div") {Attributes = {["class"] = "gridContainer"}};

            var header = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
            container.Controls.Add(header);
            header.Attributes["class"] = "titleContainer";
            header.InnerText = Title;

            AttachmentGrid.PrintView = true;
            container.Controls.Add(AttachmentGrid);

            StringBuilder stringBuilder = new StringBuilder();
            //Render these controls as simple text in the HTML document of the browser
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(new StringWriter(stringBuilder));
            container.RenderControl(htmlTextWriter);
            writer.Write(stringBuilder.ToString());
        }

        #region Methods

        /// <summary>
        /// Bytes to kilobytes for the Size column: 1536 gives 1.5.
        /// </summary>
        private float ToFileSize(long p)
        {
            return p/1024.0f;
        }


        /// <summary>
        /// Adds one entry named pFileName and writes the whole file at pFilePath + pFileName, read
        /// into memory in one buffer, so pFilePath must end with a separator.
        /// </summary>
        void CreateFileZipEntry(ZipOutputStream zipOutStream, string pFileName, string pFilePath)
        {
            var file = new ZipEntry(pFileName);

            zipOutStream.PutNextEntry(file);

            FileStream streamReader = File.Open(pFilePath + pFileName, FileMode.Open);
            byte[] buffer = new byte[streamReader.Length];
            streamReader.Read(buffer, 0, buffer.Length);
            zipOutStream.Write(buffer, 0, buffer.Length);
            zipOutStream.CloseEntry();
            streamReader.Close();

        }

        /// <summary>
        /// Pairs a stored file's metadata with a content stream.
        /// </summary>
        public class CompressedFile
        {
            public DatabaseFile FileInfo;
            public Stream FileContent;

            public CompressedFile(DatabaseFile file, Stream content)
            {
                FileInfo = file;
                FileContent = content;
            }
        }

        /// <summary>
        /// Returns ActualSize when it is positive; otherwise counts the bytes by reading the stored
        /// content to the end.
        /// </summary>
        public static long GetFileSize(DatabaseFile file, StorageService storageService)
        {
            if (file.ActualSize > 0)
            {
                return file.ActualSize;
            }
            using (Stream fileContent = storageService.ReadFileData(file.FileGuid))
            {
                long currentPosition = 0;
                long modifiedLength = 0;
                
                // For seekable streams the read starts at 0 and the old position is put back in
                // finally, even when reading throws.
                if (fileContent.CanSeek)
                {
                    currentPosition = fileContent.Position;
                    fileContent.Position = 0;
                }
                try 
                { 
                    byte[] buf = new byte[4096];
                    int bytesRead;
                    // Reads in 4096-byte blocks until Read returns 0: a 10000-byte file is read as
                    // 4096 + 4096 + 1808.
                    while ((bytesRead = fileContent.Read(buf, 0, 4096)) > 0)
                    {
                        modifiedLength += bytesRead; 
                    }
                }
                finally
                {
                    if (fileContent.CanSeek)
                    {
                        fileContent.Position = currentPosition;
                    }
                }
                return modifiedLength;
            }
        }

        #endregion

        #region attachment upload support
        /// <summary>
        /// Created in CreateChildControls and used in OnPreRender to pass on the remaining file
        /// count.
        /// </summary>
        private MultiFileUploader _uploadControl;
        #endregion

        /// <summary>
        /// Reloads the grid except during callback requests.
        /// </summary>
        public virtual void RefreshControl()
        {
            if (!Page.IsCallback)
            {
                ReloadAttachments();
            }
        }
    }
}
