// Stand-in for the Telerik.Web.UI asynchronous upload (Telerik UI for ASP.NET AJAX), which no registry serves.
// The control renders a file input that sends each chosen file to its handler URL together with
// the key of its upload configuration (kept in the session); the handler saves the file in the
// temporary folder and answers with the result as JSON. On a postback the files posted under the
// control's name raise FileUploaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

	public interface IAsyncUploadConfiguration
	{
		int MaxFileSize { get; set; }
	}

	public class AsyncUploadConfiguration : IAsyncUploadConfiguration
	{
		public int MaxFileSize { get; set; }
	}

	public interface IAsyncUploadResult
	{
		string FileName { get; }

		long ContentLength { get; }

		string ContentType { get; }
	}

	public class UploadedFile
	{
		private readonly HttpPostedFile _file;
		private readonly NameValueCollectionSource _fields;

		internal UploadedFile(HttpPostedFile file, NameValueCollectionSource fields)
		{
			_file = file;
			_fields = fields;
		}

		public string FileName
		{
			get { return _file.FileName; }
		}

		public long ContentLength
		{
			get { return _file.ContentLength; }
		}

		public string ContentType
		{
			get { return _file.ContentType; }
		}

		public Stream InputStream
		{
			get { return _file.InputStream; }
		}

		/// <summary>A form field posted with the file (found by the end of its name).</summary>
		public string GetFieldValue(string fieldName)
		{
			return _fields(fieldName);
		}
	}

	internal delegate string NameValueCollectionSource(string name);

	public class FileUploadedEventArgs : EventArgs
	{
		public FileUploadedEventArgs(UploadedFile file)
		{
			File = file;
		}

		public UploadedFile File { get; private set; }
	}

	public class AsyncUploadLocalization
	{
		public string Select { get; set; }
	}

	public class RadAsyncUpload : RadWebControl
	{
		internal const string ConfigurationKeyField = "AsyncUploadConfiguration";

		public RadAsyncUpload()
			: base(HtmlTextWriterTag.Div)
		{
			PostbackTriggers = new string[0];
		}

		public event FileUploadedEventHandler FileUploaded;

		public string HttpHandlerUrl { get; set; }

		public int MaxFileSize { get; set; }

		public int MaxFileInputsCount { get; set; }

		/// <summary>IDs of the controls whose postback carries the uploaded files.</summary>
		public string[] PostbackTriggers { get; set; }

		public AsyncUploadLocalization Localization { get; } = new AsyncUploadLocalization();

		public IAsyncUploadConfiguration UploadConfiguration { get; set; }

		public T CreateDefaultUploadConfiguration<T>() where T : IAsyncUploadConfiguration, new()
		{
			return new T { MaxFileSize = MaxFileSize };
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Page.IsPostBack)
			{
				HttpFileCollection files = Page.Request.Files;
				for (int i = 0; i < files.Count; i++)
				{
					if (files.AllKeys[i] == UniqueID && files[i].ContentLength > 0)
						OnFileUploaded(new FileUploadedEventArgs(new UploadedFile(files[i], FormField)));
				}
			}
		}

		private string FormField(string name)
		{
			foreach (string key in Page.Request.Form.AllKeys)
			{
				if (key != null && key.EndsWith(name, StringComparison.Ordinal))
					return Page.Request.Form[key];
			}
			return null;
		}

		protected virtual void OnFileUploaded(FileUploadedEventArgs e)
		{
			if (FileUploaded != null)
				FileUploaded(this, e);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string key = ClientID + "_" + Guid.NewGuid().ToString("N");
			if (UploadConfiguration != null)
				Context.Session[ConfigurationKeyField + key] = UploadConfiguration;
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			if (MaxFileInputsCount != 1)
				writer.AddAttribute("multiple", "multiple");
			if (!string.IsNullOrEmpty(Localization.Select))
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Localization.Select);
			if (!string.IsNullOrEmpty(HttpHandlerUrl))
			{
				writer.AddAttribute("data-handler", ResolveUrl(HttpHandlerUrl) + "?" + ConfigurationKeyField + "=" + HttpUtility.UrlEncode(key));
				writer.AddAttribute("data-max-size", MaxFileSize.ToString());
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// Receives the files the upload control sends: saves each under a new name in the temporary
	/// folder, processes it and writes the results as JSON.
	/// </summary>
	public class AsyncUploadHandler : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string key = context.Request.QueryString[RadAsyncUpload.ConfigurationKeyField];
			var configuration = key == null ? null : context.Session[RadAsyncUpload.ConfigurationKeyField + key] as IAsyncUploadConfiguration;
			var results = new List<IAsyncUploadResult>();
			HttpFileCollection files = context.Request.Files;
			for (int i = 0; i < files.Count; i++)
			{
				if (configuration != null && configuration.MaxFileSize > 0 && files[i].ContentLength > configuration.MaxFileSize)
					continue;
				var file = new UploadedFile(files[i], name => context.Request.Form[name]);
				results.Add(Process(file, context, configuration, Guid.NewGuid().ToString("N") + ".tmp"));
			}
			context.Response.ContentType = "application/json";
			context.Response.Write(new JavaScriptSerializer().Serialize(results));
		}

		/// <summary>Saves the file in the temporary folder under the given name.</summary>
		protected virtual IAsyncUploadResult Process(UploadedFile file, HttpContext context, IAsyncUploadConfiguration configuration, string tempFileName)
		{
			using (FileStream target = File.Create(Path.Combine(Path.GetTempPath(), tempFileName)))
			{
				file.InputStream.CopyTo(target);
			}
			file.InputStream.Position = 0;
			return new AsyncUploadResult(Path.GetFileName(file.FileName), file.ContentLength, file.ContentType);
		}

		private class AsyncUploadResult : IAsyncUploadResult
		{
			public AsyncUploadResult(string fileName, long contentLength, string contentType)
			{
				FileName = fileName;
				ContentLength = contentLength;
				ContentType = contentType;
			}

			public string FileName { get; private set; }

			public long ContentLength { get; private set; }

			public string ContentType { get; private set; }
		}
	}
}
