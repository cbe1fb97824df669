/*
 * Runs a file upload dialog: the user picks a file and types a comment, and the click handler
 * stores both through StorageService, then closes the browser window with a true return value.
 * OnLoad reads the Folder request value and, when it ends in "OBJ:<guid>,<guid>", parses the two
 * GUIDs into fields. The upload itself passes the raw Folder value to StoreFile, with the current
 * user name from GetUser. The file travels from the client to a temporary file, from there into
 * storage, and the temporary file is then deleted.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using Valnonex.BizLogic.Common.UserProfile;

namespace talnerex.SPS.WebUI.Components.Forms
{
	public class AttachmentUploadDlg : BaseWebForm
	{

        #region Protected Fields

		protected FileUpload File;
		protected TextBox Comment;
		protected Button Upload;
		protected HtmlInputButton Cancel;
        #endregion

        #region Interface (Constructor)

        public AttachmentUploadDlg()
		{
		}

        #endregion

        #region Private Fields

        private string _folder;

		private Guid _attachmentObjectID;
		private Guid _attachmentTypeID;

		#endregion

        #region Interface Event Handlers

		protected override void OnInit(EventArgs e)
		{
			// The handler is attached before base.OnInit so that it is in place before postback
			// events are raised.
			Upload.Click += new EventHandler(Upload_Click);

			base.OnInit (e);
		}

		protected override void OnLoad(EventArgs e)
		{
			_folder = Request["Folder"];

			// The pattern is anchored only at the end by \z, so text before "OBJ:" still matches.
			// IgnoreCase accepts hex digits in either case. If there is no match, both ID fields
			// stay Guid.Empty and no error is raised.
			Match match = Regex.Match(_folder, @"OBJ:(?<objectid>[\da-fA-F]{8}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{12}),(?<typeid>[\da-fA-F]{8}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{4}-[\da-fA-F]{12})\z", RegexOptions.IgnoreCase);

			if (match.Success)
			{
				try
				{
					_attachmentObjectID = new Guid(match.Result("${objectid}"));
					_attachmentTypeID = new Guid(match.Result("${typeid}"));
						
				}
				catch(FormatException fe)
				{
					// This wraps the Guid parse failure in a message that states the expected
					// folder pattern, and keeps the original exception as the inner exception.
					throw new FormatException("The format of the folder name, the requested file should be stored in, is invalid. It must comply to the pattern 'OBJ:<Guid>,<Guid>'.", fe);
				}
			}

			base.OnLoad (e);
		}

		#endregion

        #region Eventhandler

		private void Upload_Click(object sender, EventArgs e)
		{
			// An empty file name shows the FileNotFound alert, and empty content shows
			// FileNotExists; both return before anything is stored.
			if (File.PostedFile.FileName == null || File.PostedFile.FileName.Length == 0)
			{
				RegisterStartupAlert(this.GetPageString("FileNotFound"));
                return;
			} else if (File.PostedFile == null || File.FileContent.Length == 0)
			{
				RegisterStartupAlert(this.GetPageString("FileNotExists"));
                return;
			}

			// transfer file from client into a temporary file
			string tempFile = System.IO.Path.GetTempFileName();

			File.PostedFile.SaveAs(tempFile);

			// store the file into the database by using the attachment storage service
			StorageService storageService = new StorageService();

			// Path.GetFileName removes any client-side directory part, so only the bare name is
			// stored.
			storageService.StoreFile(System.IO.Path.GetFileName(File.PostedFile.FileName), Comment.Text, Request["Folder"], this.GetUser(), tempFile);

			// remove the temporary file
			FileHelper.SafeDeleteFile(tempFile);

			// returns the result
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "WindowClose", "top.window.returnValue=true;top.window.close();", true);
		}

        #endregion

        #region Interface

        public string GetUser()
        {
            // GetUser is passed to StoreFile as the user who stores the file.
            UserViewHelper userView = new UserViewHelper(this.Page.Trace, "{0}");
            return userView.GetCurrentUserName();
        }
        #endregion


        protected override void OnPreRender(EventArgs e)
        {
            // This exposes the FileNotFound text and the upload control's client ID as script
            // globals for AttachmentUploadDlg.js.
            ScriptHelper.RegisterScriptFile(this, "/SPS/Forms/AttachmentUploadDlg.js", false, new[] { "_resGlobalWrongFileName", "_uploadFileTextBoxID" },
                new[] { this.GetPageString("FileNotFound"), File.ClientID });
            base.OnPreRender(e);
        }
	}
}
