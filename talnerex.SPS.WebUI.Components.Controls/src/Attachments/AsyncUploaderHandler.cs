using System;
using System.Web;
using System.IO;

using Telerik.Web.UI;

using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Attachments
{
	/// <summary>
	/// Upload handler that stores uploaded attachments in the database file storage.
	/// </summary>
	public class AsyncUploaderHandler : AsyncUploadHandler
	{
		protected override IAsyncUploadResult Process
			(
				UploadedFile file, 
				HttpContext context, 
				IAsyncUploadConfiguration configuration, 
				string tempFileName
			)
		{
 			// The base Telerik processing runs first, and its result is returned whether or not
 			// the file is stored here.
 			IAsyncUploadResult result = base.Process (file, context, configuration, tempFileName);

			// get performance parameters
			var maxFileCount = ConvertHelper.ParseInt(context.Session["MaxFileCount"], 0);
			var fileIndex = ConvertHelper.ParseInt(context.Session["CurrentFileIndex"], 0);

			// store the file in the database to avoid GUI delay in current (old) version
			if (maxFileCount == 0 || maxFileCount > fileIndex)
			{
				// increment
				fileIndex++;
				context.Session["CurrentFileIndex"] = fileIndex;

				// The File is in Telerik's temporary storage
				byte[] fileBytes = new byte[file.ContentLength];
				string tempFile = Path.GetTempFileName();

				// read the contents into the byte array and copy them to a temporary file
				using (Stream fileStream = file.InputStream)
				{
					// The whole upload is buffered in memory and then written to a temporary file,
					// because StoreFile takes a file path.
					fileStream.Read(fileBytes, 0, Convert.ToInt32(file.ContentLength));
					using (FileStream tempStream = File.Create(tempFile))
					{
						tempStream.Write(fileBytes, 0, fileBytes.Length);
					}
				}

				// add attachment
				DatabaseFile databaseFile = null;
				var uploadConfiguration = configuration as AttachmentAsyncUploadConfiguration;
				if (uploadConfiguration != null)
				{
					var storageService = new StorageService();
					databaseFile = storageService.StoreFile(Path.GetFileName(file.FileName), null, 
						uploadConfiguration.Folder, uploadConfiguration.UserName, tempFile);
					// The temporary file is deleted only when a storage configuration is present;
					// without one it stays on disk.
					FileHelper.SafeDeleteFile(tempFile);
				}
			
				if (databaseFile == null)
				{
					return result;
				}
				var databaseFiles = string.Empty;
				if (context.Session["DatabaseFile"] != null)
				{
					databaseFiles = context.Session["DatabaseFile"].ToString();
				}
				if (!string.IsNullOrEmpty(databaseFiles))
				{
					// Session "DatabaseFile" collects the stored file GUIDs as a comma-separated
					// list, for example "guidA,guidB" after two uploads.
					databaseFiles += "," + databaseFile.FileGuid;
				}
				else
				{
					databaseFiles = databaseFile.FileGuid.ToString();
				}
				context.Session["DatabaseFile"] = databaseFiles;
			}

			return result;
		}
	}
}
