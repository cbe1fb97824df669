/*
 * User control that shows a server report in a ReportViewer, keeping its settings (ids, path,
 * title, extra parameters) in view state so they survive postbacks. OnInit chooses the
 * credentials. OnLoad fills or hides the header, applies an optional portal culture and, on the
 * first request only, points the viewer at the server and report and sets parameters gathered from
 * the request, from fixed user values and from AdditionalParameters. OnPreRender writes the
 * prompts of date parameters into a hidden field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using log4net;
using talnerex.SPS.Config;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using Microsoft.Reporting.WebForms;
using System.Globalization;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;
using talnerex.SPS.Security;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
	public class ReportViewContainer : BaseUserControl
	{
		protected ReportViewer ReportViewerControl;
		protected System.Web.UI.HtmlControls.HtmlTableRow ReportHeader;
		protected System.Web.UI.HtmlControls.HtmlTableCell NavTitle;
		protected System.Web.UI.WebControls.HiddenField DatePickers;

		private static readonly ILog Log = LoggerManager.GetLogger("ReportViewer");

		/// <summary>
		/// Stored as a string in view state; a missing or unparsable value reads as Guid.Empty.
		/// </summary>
		public Guid ObjectId
		{
			get
			{
				Guid objectId;
				var idString = this.ViewState["ObjectId"] as string;
				return idString != null && Guid.TryParse(idString, out objectId) ? objectId : Guid.Empty;
			}
			set { this.ViewState["ObjectId"] = value.ToString(); }
		}

		public Guid TypeId
		{
			get
			{
				Guid typeId;
				var idString = this.ViewState["TypeId"] as string;
				return idString != null && Guid.TryParse(idString, out typeId) ? typeId : Guid.Empty;
			}
			set { this.ViewState["TypeId"] = value.ToString(); }
		}

		/// <summary>
		/// Resolved once and then cached in view state. An explicit value wins, then the helper's
		/// path from TypeId and ObjectId, then TypeReports/TypeReportName under RootFolder; if none
		/// of these exists it throws with the ParamMissing page text.
		/// </summary>
		public string ReportPath
		{
			get
			{
				var reportPath = (string)this.ViewState["ReportPath"];
				if (!String.IsNullOrEmpty(reportPath))
					return reportPath;

				reportPath = ReportHelper.GetReportPath(this.TypeId, this.ObjectId);
				if (String.IsNullOrEmpty(reportPath))
				{
					// last fallback: use the given type report name
					if (String.IsNullOrEmpty(this.TypeReportName))
						throw new Exception(GetPageString("ParamMissing"));

					reportPath = ReportHelper.RootFolder + "TypeReports/" + this.TypeReportName;
				}

				this.ViewState["ReportPath"] = reportPath;
				return reportPath;
			}
			set
			{
				this.ViewState["ReportPath"] = value;
			}
		}

		public string TypeReportName
		{
			get { return (string) this.ViewState["TypeReportName"]; }
			set { this.ViewState["TypeReportName"] = value; }
		}

		public string ReportTitle
		{
			get { return (string) this.ViewState["ReportTitle"]; }
			set { this.ViewState["ReportTitle"] = value; }
		}

		public string ParentID
		{
			get { return (string) this.ViewState["ParentID"]; }
			set { this.ViewState["ParentID"] = value; }
		}

		public bool IsHeaderVisible
		{
			// Defaults to true and stores that default in view state on first read.
			get { return (bool) (this.ViewState["IsHeaderVisible"] ?? (this.ViewState["IsHeaderVisible"] = true)); }
			set { this.ViewState["IsHeaderVisible"] = value; }
		}

		/// <summary>
		/// Created on first access so callers can add entries directly. Values may be a
		/// ReportParameter, a string, a string array, or anything else, which is turned into a
		/// string.
		/// </summary>
		public IDictionary<string, object> AdditionalParameters
		{
			get
			{
				if (this.ViewState["AdditionalParameters"] == null)
					this.ViewState["AdditionalParameters"] = new Dictionary<string, object>();

				return (Dictionary<string, object>) this.ViewState["AdditionalParameters"];
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// With forms authentication the process identity is passed, otherwise the request's
			// logon user; the credentials object decides whether a forms cookie is sent.
			ReportViewerControl.ServerReport.ReportServerCredentials = Config.Provider.Instance.GetBoolean("talnerex.SPS.ReportingServices-useFormsAuthentication", false) ?
				new SpsUserReportServerCredentials(WindowsIdentity.GetCurrent()) :
				new SpsUserReportServerCredentials(Request.LogonUserIdentity);
		}

		protected override void OnLoad(EventArgs e)
		{
			// Render Report Header...
			if (IsHeaderVisible)
			{
				NavTitle.InnerText = HtmlEncoder.HtmlEncode(ReportTitle);
			}
			else
			{
				// With the header hidden, the title is handed to client script as the global
				// reportHeader. When ParentID parses as a GUID, a JSON content item holding the
				// title and parent is passed instead.
				Guid parentId;
				var headerText = ReportTitle;
				if (Guid.TryParse(this.ParentID, out parentId))
				{
					var ci = new ContentItem(this.ReportTitle, parentId);
					headerText = Valnonex.Web.UI.Controls.Utility.JavaScriptSerializerFactory.GetJsonSerializer().ToJson(ci);
				}

				System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "SetGlobalVariablereportHeader", string.Format("<script>var reportHeader = '{0}';</script>", HttpUtility.JavaScriptStringEncode(headerText)), false);
			}

			this.ReportHeader.Style["Display"] = IsHeaderVisible ? String.Empty : "none";
			// ...and report data.
			this.ChangeCurrentCulture();
			// The viewer keeps its state across postbacks, so it is configured only on the first
			// load.
			if (!this.IsPostBack)
			{
				try
				{
					this.ReportViewerControl.ProcessingMode = ProcessingMode.Remote;
					this.ReportViewerControl.ServerReport.ReportServerUrl = new Uri(ReportHelper.ServerUrl);
					this.ReportViewerControl.ServerReport.ReportPath = ReportPath;
					this.ReportViewerControl.ShowBackButton = true;
					this.ReportViewerControl.ShowPrintButton = ReportHelper.IsPrintControlSupported();

					var reportParameters = InitializeReportParameters();
					if (reportParameters.Count > 0)
						this.ReportViewerControl.ServerReport.SetParameters(reportParameters);
				}
				catch(Exception ex)
				{
					// Any setup failure hides the viewer and shows an alert with the CantLoad text
					// instead of failing the page.
					Log.Error("An error occurred during report rendering: " + ex);
					this.ReportViewerControl.Visible = false;
					RegisterStartupAlert(new Exception(GetPageString("CantLoad"), ex));
				}
			}
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Date parameters are read only while the viewer is visible.
			if (this.ReportViewerControl.Visible)
				this.DatePickers.Value = string.Join(",", GetDateParameters().ToList());
		}

		private IList<ReportParameter> InitializeReportParameters()
		{
			// Request query or form entries named "report:<name>" are kept only when the report
			// defines a parameter with that name, and their values are URL-decoded.
			var reportParameters =
				(from rp in this.Request.Params.Cast<string>().Select(parameter => new { param = parameter, value = HttpUtility.UrlDecode(parameter) })
				 where rp.param.StartsWith("report:")
				 select new { param = rp, name = rp.param.Substring("report:".Length) }
				 into a
				 select new { a, infocoll = ((Microsoft.Reporting.WebForms.Report)this.ReportViewerControl.ServerReport).GetParameters() }
				 into a
				 from parameterInfo in a.infocoll
				 where parameterInfo.Name == a.a.name
				 select new ReportParameter(a.a.name, HttpUtility.UrlDecode(this.Request.Params[a.a.param.param]))).ToList();

			var serverParams = from reportParameterInfo in ((Microsoft.Reporting.WebForms.Report)this.ReportViewerControl.ServerReport).GetParameters()
													select reportParameterInfo.Name;

			var additionalParams = AdditionalParameters;
			// Server parameters with reserved names are filled from the request URL, the current
			// user, time zone or currency; ObjectID and any other names are filled from ObjectId
			// or AdditionalParameters when a value exists.
			foreach (var name in serverParams)
			{
				switch (name)
				{
					case "U4UCONSOLEURL":
						reportParameters.Add(new ReportParameter("U4UCONSOLEURL",
							string.Format("{0}://{1}{2}{3}",
								this.Request.Url.Scheme, this.Request.Url.Host,
								this.Request.Url.Port != 80 ? ":" + this.Request.Url.Port.ToString() : "",
								this.Request.ApplicationPath)));
						break;
					case "UserFragmentID":
						reportParameters.Add(new ReportParameter("UserFragmentID", SpsPrincipal.Current.Identity.UserFragmentID.ToString()));
						break;
					case "UserTimeZoneId":
						reportParameters.Add(new ReportParameter("UserTimeZoneId", TimeZoneState.UserTimeZone.Id));
						break;
					case "UserCurrency":
						reportParameters.Add(new ReportParameter("UserCurrency", 
						                                         UserProfileManager.Instance.GetUserProfile().Currency));
						break;
					default:
						// ObjectID uses the braces format "{...}" and is added only when ObjectId
						// is set; otherwise an AdditionalParameters entry can supply it.
						if (name == "ObjectID" && ObjectId != Guid.Empty)
							reportParameters.Add(new ReportParameter("ObjectID", ObjectId.ToString("B")));
						else if (additionalParams != null && additionalParams.ContainsKey(name))
						{
							object additionalParam = additionalParams[name];
							if (additionalParam is ReportParameter)
								reportParameters.Add(additionalParam as ReportParameter);
							else if (additionalParam is string)
								reportParameters.Add(new ReportParameter(name, additionalParam as string));
							else if (additionalParam is string[])
								reportParameters.Add(new ReportParameter(name, additionalParam as string[]));
							else
								reportParameters.Add(new ReportParameter(name, additionalParam.ToString()));
						}
						break;
				}
			}

			return reportParameters;
		}

		private void ChangeCurrentCulture()
		{
			object isPortal;

			// Both thread cultures switch for this request only when AdditionalParameters holds a
			// true "report:IsPortal" and an "explicitPortalCulture" name.
			if (AdditionalParameters.TryGetValue("report:IsPortal", out isPortal))
			{
				if (Convert.ToBoolean(isPortal))
				{
					object portalCulture = null;
					if (AdditionalParameters.TryGetValue("explicitPortalCulture", out portalCulture))
					{
						Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture((string)portalCulture);
						Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture((string)portalCulture);
					}
				}
			}
		}

		/// <summary>
		/// Each prompt is wrapped in brackets, so "Start Date" gives "[Start Date]"; OnPreRender
		/// joins them with commas.
		/// </summary>
		private IEnumerable<string> GetDateParameters()
		{
			foreach (Microsoft.Reporting.WebForms.ReportParameterInfo info in ((Microsoft.Reporting.WebForms.Report)this.ReportViewerControl.ServerReport).GetParameters())
			{
				if (info.DataType == ParameterDataType.DateTime)
					yield return String.Format("[{0}]", info.Prompt);
			}
		}
	}
}
