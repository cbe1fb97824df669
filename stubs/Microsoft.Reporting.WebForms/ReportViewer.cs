// Stand-in for Microsoft.Reporting.WebForms (the ReportViewer web control), which no registry serves.
// In remote mode it shows the server report through the report server's URL access in a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Reporting.WebForms
{
	public enum ProcessingMode
	{
		Local,
		Remote
	}

	public enum ParameterDataType
	{
		String,
		DateTime
	}

	/// <summary>
	/// Credentials the viewer uses towards the report server.
	/// </summary>
	public interface IReportServerCredentials
	{
		WindowsIdentity ImpersonationUser { get; }

		ICredentials NetworkCredentials { get; }

		bool GetFormsCredentials(out Cookie authCookie, out string userName, out string password, out string authority);
	}

	/// <summary>
	/// Localized texts of the viewer's own user interface (the stand-in shows none of them).
	/// </summary>
	public interface IReportViewerMessages
	{
	}

	public class ReportParameter
	{
		public ReportParameter(string name, string value)
			: this(name, new[] { value })
		{
		}

		public ReportParameter(string name, string[] values)
		{
			Name = name;
			Values = new List<string>(values ?? new string[0]);
		}

		public string Name { get; set; }

		public List<string> Values { get; private set; }
	}

	public class ReportParameterInfo
	{
		internal ReportParameterInfo(string name, ParameterDataType dataType, string prompt)
		{
			Name = name;
			DataType = dataType;
			Prompt = prompt;
		}

		public string Name { get; private set; }

		public ParameterDataType DataType { get; private set; }

		public string Prompt { get; private set; }
	}

	public abstract class Report
	{
		/// <summary>
		/// The parameters the viewer knows for the report: those set so far (no report server is
		/// asked for the report's definition).
		/// </summary>
		public IList<ReportParameterInfo> GetParameters()
		{
			return Parameters.Select(p => new ReportParameterInfo(p.Name, ParameterDataType.String, p.Name)).ToList();
		}

		public void SetParameters(IEnumerable<ReportParameter> parameters)
		{
			foreach (ReportParameter parameter in parameters)
			{
				Parameters.RemoveAll(p => p.Name == parameter.Name);
				Parameters.Add(parameter);
			}
		}

		internal readonly List<ReportParameter> Parameters = new List<ReportParameter>();
	}

	public class ServerReport : Report
	{
		public IReportServerCredentials ReportServerCredentials { get; set; }

		public Uri ReportServerUrl { get; set; }

		public string ReportPath { get; set; }

		/// <summary>
		/// The report server's URL access address of the report with its parameters.
		/// </summary>
		internal string RenderUrl
		{
			get
			{
				var query = new List<string> { HttpUtility.UrlEncode(ReportPath ?? string.Empty).Replace("%2f", "/"), "rs:Command=Render" };
				foreach (ReportParameter parameter in Parameters)
					query.AddRange(parameter.Values.Select(v => HttpUtility.UrlEncode(parameter.Name) + "=" + HttpUtility.UrlEncode(v)));
				return ReportServerUrl + "?" + string.Join("&", query);
			}
		}
	}

	public class ReportViewer : WebControl
	{
		private readonly ServerReport _serverReport = new ServerReport();

		public ReportViewer()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public ProcessingMode ProcessingMode { get; set; }

		public ServerReport ServerReport
		{
			get { return _serverReport; }
		}

		public bool ShowBackButton { get; set; }

		public bool ShowPrintButton { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if (ProcessingMode != ProcessingMode.Remote || ServerReport.ReportServerUrl == null)
				return;
			writer.AddAttribute(HtmlTextWriterAttribute.Src, ServerReport.RenderUrl);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "100%");
			writer.AddAttribute("frameborder", "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
			writer.RenderEndTag();
		}
	}
}
