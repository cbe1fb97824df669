/*
 * A bound attachment field, rendered as a one-row table: a read-only link view, an upload button
 * and a delete button. The class, type and attribute bindings are stored on the inner view.
 * Uploaded files live in a storage folder named from the bound object and attribute. The buttons
 * call client script. The resulting postbacks either keep only the newest file in that folder and
 * show a link to it ("Replace"), or delete every file and clear the link ("Delete").
 * RefreshControl recomputes button visibility and styling when the container applies or refreshes
 * data, and again during PreRender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DatabaseFileStorage;
using System.Collections;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    [ParseChildren(true)]
    public class SpsAttachmentTextBox : Table, ISPSAttributeControl, INamingContainer, ISPSControl
    {
        #region Fields
        /// <summary>
        /// Localized strings for the delete prompt, the tooltips and the button captions.
        /// </summary>
        private static ResHelper _resource = GRM.GetHelper(typeof(SpsAttachmentTextBox));

        private TableCell _lookupButtonCell;
        private TableCell _deleteButtonCell;
        
        private Button _deleteButton;
        /// <summary>
        /// Holds both the displayed link HTML and the SPS binding properties that this control
        /// forwards to it.
        /// </summary>
        private SpsAttachmentTextBoxView _textBox;        
        private Button _lookupButton;
        private bool _ReadOnly = false;
        #endregion

        #region Browser Designer Properties

        public TableCell LookupButtonCell
        {
            get
            {
                return _lookupButtonCell;
            }
        }

        public TableCell DeleteButtonCell
        {
            get
            {
                return _deleteButtonCell;
            }
        }

        public Button DeleteButton
        {
            get
            {
                return _deleteButton;
            }
        }

        private SpsAttachmentTextBoxView TextBox
        {
            get {
                return _textBox;
            }
        }
               

        public Button LookupButton
        {
            get
            {
                return _lookupButton;
            }
        }

        /// <summary>
        /// Resolves the container on every access. There is no null check, so this needs an
        /// enclosing bound-controls container.
        /// </summary>
        public SPSObject DataObject {
			get {
                return
                    SPSBoundControlsContainerHelper.GetContainer( this ).SpsObject;
            }
        }
        
        protected ISPSBoundControlsContainer Container 
        {
            get {
                return SPSBoundControlsContainerHelper.GetContainer( this );
            }
        }

        /// <summary>
        /// The SpsAttribute, SpsClass and SpsType properties only forward to the inner view, which
        /// is why the view must already exist when the page parser sets them.
        /// </summary>
        [Browsable(true)]
		[Category("SPS Data Source")]
        [Description("The attribute to be bound to the control.")]
        public string SpsAttribute
        {
            get {
                return TextBox.SpsAttribute; }
            set {
                TextBox.SpsAttribute = value; }
        }

        [Browsable(true)]
		[Category("SPS Data Source")]
        [Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
		{
			get
			{
                return TextBox.SpsClass; 
            }
			set
			{
                TextBox.SpsClass = value;
			}
		}

		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
			get
			{
                return TextBox.SpsType;
            }
			set
			{
                TextBox.SpsType = value; 
            }
		}

        public bool IsValid
        {
            get
            {
                return TextBox.IsValid;
            }
        }

        /// <summary>
        /// Holds the link markup produced by ToAccessUrl, or an empty string when no file is
        /// attached.
        /// </summary>
        public string Text
        {
            get {
                return TextBox.Text;
            }
            set {
                TextBox.Text = value;
            }
        }

        #endregion

        /// <summary>
        /// The children are created here, not in CreateChildControls, so that property setters
        /// applied during parsing already have a text box to write to.
        /// </summary>
        public SpsAttachmentTextBox()
		{
            _textBox = new SpsAttachmentTextBoxView();
			_textBox.Attributes.Add( "class", "fullWidthTextInput" );
            _textBox.ID = "LinkTextBox";

            _lookupButton = new Button();
            _lookupButton.ID = "LinkButton";

            _deleteButton = new Button();
            _deleteButton.ID = "DeleteButton";
		}

        /// <summary>
        /// Stores the flag locally and also pushes it to the view, which switches its rendered CSS
        /// class.
        /// </summary>
        public bool ReadOnly 
		{
            get {
                return _ReadOnly;                
			}
            set {                
                TextBox.ReadOnly = value;                 
                _ReadOnly = value;
            }
		}

        /// <summary>
        /// Skipped on callbacks. An invalid binding forces ReadOnly, which hides both buttons. The
        /// styling classes are applied only while the control is editable.
        /// </summary>
        public virtual void RefreshControl()
        {
            if (Page.IsCallback)
                return;

            if (!IsValid)
            {
                ReadOnly = true;
            }

            if (!ReadOnly)
            {
                if (_lookupButtonCell != null) {
                    _lookupButtonCell.CssClass = "spsAttachmentTextBoxCell";
                }
                if (_deleteButtonCell != null)
                {
                    _deleteButtonCell.CssClass = "spsAttachmentTextBoxCell";
                }
                
                LookupButton.CssClass = "spsAttachmentTextBoxButton";
                DeleteButton.CssClass = "spsAttachmentTextBoxButton";                
            }
            
            LookupButton.Visible = !ReadOnly;

            DeleteButton.Visible = !ReadOnly;
            // Delete is only clickable when a link is present.
            DeleteButton.Enabled = !string.IsNullOrEmpty(Text);
        }
		
		#region Events

        /// <summary>
        /// Stretches the table to full width with fixed layout and no padding or spacing, so the
        /// text cell can take the space left over by the buttons.
        /// </summary>
        protected override void OnInit(EventArgs e) 
        {
            base.OnInit(e);

			Width = Unit.Percentage( 100 );

            Style.Add("TABLE-LAYOUT", "FIXED");
            CellPadding = 0;
            CellSpacing = 0;            
        }

        /// <summary>
        /// Subscribes on every load, because handlers are not kept across requests.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Container != null)
            {
                Container.DataObjectChanged += new DataObjectChangedEventHandler(
                    Container_DataObjectChanged);
            }            
        }

		/// <summary>
		/// Only the Apply and Refresh events re-evaluate the control; other container events are
		/// ignored.
		/// </summary>
		private void Container_DataObjectChanged( object sender, DataObjectChangedEventArgs e )
		{
            if (e.ControlEvent == ControlEvent.ApplyFired ||
                e.ControlEvent == ControlEvent.RefreshFired)
            {
                RefreshControl();
            }
        }

        /// <summary>
        /// Registers the client script and the button wiring, refreshes the state, and then sets
        /// the localized captions.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsAttachmentTextBox.js", false);

            // The localized "Delete" text is written into a page-wide script variable named
            // deleteQuestion. Because the block is keyed by type, it is added only once per page
            // even when there are several instances.
            Page.ClientScript.RegisterClientScriptBlock(
                        this.GetType(),
                        "deleteQuestion_Script",
                        String.Format("<script>var deleteQuestion = '{0}' ; </script>", _resource.GetTypeString("Delete")));

            // UniqueId and Folder are carried as attributes on the button element, and the element
            // itself is passed to ShowBrowserDialog.
            LookupButton.Attributes.Add("UniqueId", String.Format("{0}", UniqueID));
            LookupButton.Attributes.Add("Folder", GetFolder());
            LookupButton.Attributes.Add("onclick", "ShowBrowserDialog(document.all['" + LookupButton.ClientID + "']);");

            DeleteButton.Attributes.Add("onclick", String.Format("DeleteAttachedObject('{0}');", UniqueID));
            
            // Runs here so that the visibility and Enabled state reflect any Text change made by a
            // postback earlier in the request.
            RefreshControl();
                                                                              
            DeleteButton.ToolTip = _resource.GetTypeString("DeleteHint");
            LookupButton.ToolTip = _resource.GetTypeString("UploadHint");
            DeleteButton.Text = _resource.GetTypeString("DeleteButtonText");
            LookupButton.Text = _resource.GetTypeString("UploadButtonText");
        }

        /// <summary>
        /// Builds a single row. The first cell is 100% wide and holds the view, and the two button
        /// cells take the remaining width.
        /// </summary>
        protected override void CreateChildControls()
		{
			base.CreateChildControls();
			
			TableRow tr = new TableRow();

			TableCell cell = new TableCell();
            cell.Width = Unit.Percentage(100);
            // Copies the table's width to the view.
            TextBox.Width = Width;
            cell.Controls.Add( TextBox );
            tr.Cells.Add(cell);


            _lookupButtonCell = new TableCell();
            _lookupButtonCell.Controls.Add(LookupButton);
            tr.Cells.Add(_lookupButtonCell); 

			
            _deleteButtonCell = new TableCell();
            _deleteButtonCell.Controls.Add(DeleteButton);
            tr.Cells.Add(_deleteButtonCell); 

			
			Rows.Add(tr);
        }

        /// <summary>
        /// EnsureChildControls makes the view exist before its Text is changed. Any argument that
        /// starts with neither "Replace" nor "Delete" is ignored.
        /// </summary>
        protected override void RaisePostBackEvent( string eventArgument )
        {
            EnsureChildControls();

            if (eventArgument.StartsWith("Replace"))
            {
                StorageService storageService = new StorageService();
                // The folder's files are sorted by upload time in ascending order, so the last
                // element is the newest.
                List<DatabaseFile> sss = storageService.ListFiles(GetFolder(), null);
                sss.Sort( new DatabaseFileDateComparer() );

                // Stores a cleaner for this folder in the session-held dictionary, replacing any
                // earlier entry for the same folder.
                AttachmentsCleaner = new Dialogs.AttachmentsCleaner(GetFolder());

                foreach (DatabaseFile datafile in sss)
                {

                    // When the newest file is reached, its link is shown and the loop stops. Every
                    // earlier file has already been deleted. For example, with files uploaded at
                    // times 1, 2 and 3, the first two are deleted and the third is linked. An
                    // empty folder leaves Text unchanged.
                    if (datafile == sss[sss.Count - 1])
                    {

                        TextBox.Text = ToAccessUrl(datafile.Name, datafile.Comment, datafile.FileGuid);
                        break;
                    }

                    try
                    {
                        // A failed delete is only traced, so the loop continues with the next
                        // file.
                        storageService.DeleteFileSecured(datafile.FileGuid);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }

                }
            }
            else
            {
                // Removes every file in the folder, traces any individual failures, and then
                // clears the link regardless of them.
                if (eventArgument.StartsWith("Delete"))
                {
                    StorageService storageService = new StorageService();
                    List<DatabaseFile> sss = storageService.ListFiles(GetFolder(), null);

                    foreach (DatabaseFile datafile in sss)
                    {
                        try
                        {
                            storageService.DeleteFileSecured(datafile.FileGuid);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.ToString());
                        }
                    }
					
					TextBox.Text = String.Empty;
                }
            }
        }

		private ISessionDataContainer SessionManager
		{
			get
			{
				return SPSSessionDataContainerHelper.GetContainer( this );
			}
		}

		/// <summary>
		/// A per-session dictionary keyed by folder. It is created and stored on first access when
		/// the session holds none.
		/// </summary>
		private Dictionary<string, Dialogs.AttachmentsCleaner> AttachmentsCleanerCollection
		{
			get 
			{
				return SessionManager.GetSessionData<Dictionary<string, Dialogs.AttachmentsCleaner>>( "AttachmentsCleaner" )
					   ?? SessionManager.SetSessionData( "AttachmentsCleaner", new Dictionary<string, Dialogs.AttachmentsCleaner>() );
			}
		}

		/// <summary>
		/// Write-only; it files the cleaner under the current folder.
		/// </summary>
		private Dialogs.AttachmentsCleaner AttachmentsCleaner
        {
            set {
				AttachmentsCleanerCollection[GetFolder()] = value;
            }
        }

        #endregion

        #region Private methods

		/// <summary>
		/// Builds the download anchor. The name and title are HTML-encoded, but the id is inserted
		/// as is.
		/// </summary>
		private string ToAccessUrl(string name, string title, object id)
		{
		    string action;
		    // The action is Create only when the page is a DataObjectDlg in create mode; otherwise
		    // it is Modify.
		    if ((Page is DataObjectDlg) && (((DataObjectDlg)Page).Action == FormAction.Create))
		        action = FormAction.Create.ToString();
		    else 
		        action = FormAction.Modify.ToString();

			return String.Format("<a target=\"_blank\" title=\"{2}\" href=\"/SPS/Forms/AttachmentDownload.aspx?FileID={0}&FileName={1}&Action={3}\">{1}</a>",
				                 id, HtmlEncoder.HtmlEncode(name), HtmlEncoder.HtmlEncode(title), action);
		}
        
        /// <summary>
        /// Names the storage folder after the bound object and attribute. For example, ObjectID 42,
        /// TypeID 7 and attribute "Doc" give "OBJ:42,7,Doc".
        /// </summary>
        private string GetFolder()
        {
            return string.Format("OBJ:{0},{1},{2}", DataObject.ObjectID, DataObject.TypeID, this.SpsAttribute);
        }
		#endregion

        #region Nested classes

        /// <summary>
        /// Orders files by UploadedOn ticks, oldest first. A null file sorts before any non-null
        /// file, and two nulls are equal.
        /// </summary>
        internal class DatabaseFileDateComparer : IComparer<DatabaseFile>
        {
            public int Compare(DatabaseFile x, DatabaseFile y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                if (x.UploadedOn.Ticks == y.UploadedOn.Ticks)
                {
                    return 0;
                }
                else
                {
                    // For example, ticks 100 against 200 give -1, so the earlier upload comes
                    // first.
                    return x.UploadedOn.Ticks > y.UploadedOn.Ticks ? 1 : -1;
                } 
            }
        }

        #endregion
    }
}
