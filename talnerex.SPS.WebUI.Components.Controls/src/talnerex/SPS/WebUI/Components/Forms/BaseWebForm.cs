#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Ajax;

using log4net;

using Valnonex.Web.UI.Controls;
using Valnonex.Web.UI.Controls.Common;
using Valnonex.Web.UI.Controls.Contexts;

using talnerex.SPS.ApplicationController.General;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Utility.Security;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Resources;
using ConfigProvider = talnerex.SPS.Config.Provider;
#endregion

namespace talnerex.SPS.WebUI.Components.Forms
{
    /// <summary>
    /// Summary description for BaseWebForm.
    /// </summary>
    public class BaseWebForm : Page, ITaskDataProvider
    {
        #region Private fields

        private static readonly ILog _log = LoggerManager.GetLogger();
        private static readonly ResHelper resource = GRM.GetHelper(typeof(BaseWebForm));

        protected static StringWriter serializeStream;

        private PageEmbeddabilityType _embeddability = GlobalConfigurationProvider.Instance.SecurityConfiguration.PagesEmbeddability;
        private string _embeddabilityAllowedOrigin = GlobalConfigurationProvider.Instance.SecurityConfiguration.PagesEmbeddabilityAllowedOrigin;
        private LinksControl _links;
        private readonly Assembly _resourceAssembly;
        private readonly string _pageName;
        private bool _useViewStateSerialization;
        private string _clientSideReturnValue;
        private readonly CommonFunctionality _commonFunctionality = new CommonFunctionality();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWebForm"/> class.
        /// </summary>
        public BaseWebForm()
            : base()
        {
            Type basetype = this.GetType().BaseType;
            _pageName = basetype.FullName;
            _resourceAssembly = basetype.Assembly;
            ClientSideReturnValue = "null";
            UseViewStateSerialization = false;
        }

        #endregion

        #region Properties

        public string PageName => _pageName;

        internal LinksControl Links
        {
            get
            {
                if (_links == null && (Header != null))
                {
                    _links = new LinksControl();
                    Header.Controls.Add(_links);
                }

                return _links;
            }
            set
            {
                _links = value;
            }
        }

        /// <summary>
        /// <para>Gets or sets a value indicating whether use view state serialization.</para>
        /// <para><c>true</c> if use view state serialization; otherwise, <c>false</c>.</para>
        /// </summary>
        public bool UseViewStateSerialization { get => _useViewStateSerialization; set => _useViewStateSerialization = value; }

        /// <summary>
        /// This is version of the View State.
        /// </summary>
        private int ViewStateVersion
        {
            get
            {
                if (Request.Form["__VIEWSTATE_VERSION"] == null) return 0;
                else return int.Parse(Request.Form["__VIEWSTATE_VERSION"]);
            }
            set
            {
                ClientScript.RegisterHiddenField("__VIEWSTATE_VERSION", value.ToString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the diagnostic mode is active.
        /// </summary>
        private bool IsDiagnosticMode => ConfigProvider.Settings.GetBoolean("talnerex.SPS.Console-diagnosticMode", false);

        /// <summary>
        /// Gets or sets type of page embeddability.
        /// </summary>
        public PageEmbeddabilityType Embeddability { get => _embeddability; set => _embeddability = value; }

        /// <summary>
        /// Gets or sets the allowed origin of page embeddability. Origin is a schema (or protocol), a host (domain), and a port. I.e. http://127.0.0.1:80
        /// </summary>
        public string EmbeddabilityAllowedOrigin { get => _embeddabilityAllowedOrigin; set => _embeddabilityAllowedOrigin = value; }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the string resource, corresponding to the given identifier and the assembly and page name.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The string resource, corresponding to the given identifier and the assembly and page name.
        /// </returns>
        public virtual string GetPageString(string id)
        {
            return GRM.GetString(_resourceAssembly, _pageName, id);
        }

        /// <summary>
        /// Gets the string resource applying 'string.Format' with given arguments, corresponding to the given identifier and the assembly and page name.
        /// </summary>
        /// <param name="id">The string resource id.</param>
        /// <param name="args">The arguments which should be applied on the string resource format.</param>
        /// <returns>
        /// The string resource, corresponding to the given identifier and the assembly and page name with applied format using given arguments.
        /// </returns>
        public virtual string GetPageString(string id, params object[] args)
        {
            return GRM.GetFormat(GRM.GetString(_resourceAssembly, _pageName, id), args);
        }

        /// <summary>
        /// Gets the string resource, corresponding to the given identifier only and the assembly name; 'GetPageString' is preferable.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The string resource corresponding to the given identifier only and the assembly name; 'GetPageString' is preferable.
        /// </returns>
        public virtual string GetAssemblyString(string id)
        {
            return GRM.GetString(_resourceAssembly, id);
        }

        /// <summary>
        /// Gets the string resource applying 'string.Format' with given arguments, corresponding to the given identifier only and the assembly name; 'GetPageString (with arguments)' is preferable.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="args">Arguments which should be applied on the string resource</param>
        /// <returns>
        /// The string resource, corresponding to the given identifier only and the assembly name with applied format using given arguments; 'GetPageString (with arguments)' is preferable.
        /// </returns>
        public virtual string GetAssemblyString(string id, params object[] args)
        {
            return GRM.GetFormat(GRM.GetString(_resourceAssembly, id), args);
        }

        /// <summary>
        /// Gets the custom string resource.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The custom string resource
        /// </returns>
        public virtual string GetCustomString(string id)
        {
            return GRM.GetCustomString(id);
        }


        /// <summary>
        /// Gets the custom string resource.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The custom string resource
        /// </returns>
        public virtual string GetCustomString(string fileName, string id)
        {
            return GRM.GetCustomString(fileName, id);
        }

        #endregion



        #region Overridden Handlers
        /// <summary>
        /// Validates the anti-XSRF key and generates the X-Frame-Options header.
        /// </summary>
        /// <param name="e">Contains the event data.</param>
        protected override void OnPreLoad(EventArgs e)
        {
            MalwarePreventionUtility.ValidateAntiXsrfKey(this, ViewState);
            GenerateXFrameOptionsHeader();
            base.OnPreLoad(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetTitle(Request.QueryString["Title"]);
        }

        /// <summary>
        /// Raises the Init event. This event initializes the page and all controls.
        /// </summary>
        /// <param name="e">An <see cref="T:EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            MalwarePreventionUtility.ValidateCrossSiteRequestForgery(this);

            // Register scripts
            ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/jquery.js", isStartupScript: false);
            ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/moment.js", isStartupScript: false);

            base.OnInit(e);
        }

        /// <summary>
        /// Generates the X-Frame-Options header field that is copied into HTTPResponse.
        /// </summary>
        protected virtual void GenerateXFrameOptionsHeader()
        {
            MalwarePreventionUtility.GenerateXFrameOptionsHeader(this, Embeddability, EmbeddabilityAllowedOrigin);
        }

        /// <summary>
        /// Sets specific window title.
        /// </summary>
        protected virtual void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
                return;

            if (Page.Header != null)
            {
                Page.Header.Title = HtmlEncoder.HtmlEncode(title);
            }
            else
            {
                ClientScript.RegisterClientScriptBlock(GetType(),
                                                       "Title",
                                                       $"<script>document.title = '{HtmlEncoder.JavaScriptStringEncode(title, false)}';</script>");
            }
        }

        /// <summary>
        /// This method called before render and might be overridden.
        /// </summary>
        protected virtual void PreRenderChild()
        {
        }

        /// <summary>
        /// Raises the PreRender event.
        /// </summary>
        /// <param name="e">Data bag for transferred event arguments.</param>
        protected override void OnPreRender(EventArgs e)
        {
            ScriptManager sm = ScriptManager.GetCurrent(this);
            if (sm != null)
            {
                IEnumerable<ScriptReference> scriptReferences = new[] { typeof(ContextsScripts), typeof(ServicesScripts) }.SelectMany(ScriptObjectBuilder.Instance.GetScriptReferences);
                foreach (ScriptReference scriptReference in scriptReferences)
                {
                    sm.Scripts.Add(scriptReference);
                }
            }

            ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/json2.js", isStartupScript: false);
            ScriptHelper.RegisterScriptFile(this, "/SPS/PerfMonitor/PerformanceTestDataContext.js", isStartupScript: false);
            ScriptHelper.RegisterScriptFile(this, "/SPS/_Scripts/Global.js", isStartupScript: false,
                resVariables:
                    [
                        "_resGlobalSuiteTitle",
                        "_resGlobalErrorPopup",
                        "_resGlobalTimeoutMessageHeader",
                        "_resGlobalTimeoutMessageText",
                        "_resGlobalTimeoutMessageTip",
                        "_resGlobalTimeoutClickHere",
                    ],
                resValues:
                    [
                        SpsPrincipal.Current?.Identity != null ? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultWindowTitle : "",
                        resource.GetTypeString("Error.Popup"),
                        resource.GetTypeString("TimeoutError.Message.Header"),
                        resource.GetTypeString("TimeoutError.Message.Text"),
                        resource.GetTypeString("TimeoutError.Message.Tip"),
                        resource.GetTypeString("ClickHere")
                    ]);
            ScriptHelper.RegisterScriptFile(this, $"/SPS/_Scripts/TypesInfo.js?sv={Cache["TypesInfoVersion"].ParseInt(0)}", isStartupScript: false);
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/GlobalControl.js", isStartupScript: false);
            if (TimeZoneState.ResolvingUserTimeZoneRequired)
            {
                Ajax.Utility.RegisterTypeForAjax(typeof(UserTimeZone));
                ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Utility/UserTimeZoneResolver.js");
            }

            RegisterTaskMsgHandlerScript();
            PreRenderChild();
            base.OnPreRender(e);
        }

        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            FixStyleLinks();
        }


        #region serialization
        /// <summary>
        /// Returns the value associated to the key within the view state. If the view state value is
        /// not present, the defaultvalue will be set.
        /// </summary>
        /// <param name="key"> the view state key. </param>
        /// <param name="defaultValue"> default value. </param>
        /// <returns> view state value asscoiated to the key. </returns>
        protected T GetViewStateValue<T>(string key, T defaultValue = default)
        {
            var value = ViewState[key];
            if (value is T v)
            {
                return v;
            }
            else
            {
                ViewState[key] = defaultValue;
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the value associated to the key within the view state.
        /// </summary>
        /// <param name="key"> the view state key. </param>
        /// <param name="value"> value to be set to the view state. </param>
        protected void SetViewStateValue<T>(string key, T value)
        {
            ViewState[key] = value;
        }
        #endregion

        /// <summary>
        /// Fixes the URL of the css resources linked in the page header.
        /// </summary>
        private void FixStyleLinks()
        {
            if (Header != null)
            {
                foreach (Control headerControl in Header.Controls)
                {
                    if (headerControl is HtmlLink link)
                    {
                        if (link.Href.EndsWith(".css"))
                        {
                            link.Href = ScriptHelper.FormatScriptName(link.Href);
                        }
                    }
                }
            }
        }

        #endregion


        #region client script
        protected UserControl LoadControl(string UserControlPath, params object[] constructorParameters)
        {
            List<Type> constParamTypes = new List<Type>();
            foreach (object param in constructorParameters)
            {
                constParamTypes.Add(param.GetType());
            }

            UserControl ctl = Page.LoadControl(UserControlPath) as UserControl;

            // Dynamically locate the user control's constructor 
            // that takes the right number and types of parameters

            if (ctl == null)
            {
                throw new MemberAccessException(string.Format(GetPageString("LoadControlError"), UserControlPath));
            }

            ConstructorInfo constructor = ctl.GetType().BaseType.GetConstructor(constParamTypes.ToArray());

            if (constructor == null)
            {
                throw new MemberAccessException(string.Format(GetPageString("MemberAccessException"), ctl.GetType().BaseType));
            }

            // And then call the relevant constructor 
            constructor.Invoke(ctl, constructorParameters);
            return ctl;
        }

        public void RegisterScriptFile(string fileUrl, bool isStartupScript)
        {
            ScriptHelper.RegisterScriptFile(Page, fileUrl, isStartupScript);
        }

        public void RegisterScriptFile(string fileUrl, bool isStartupScript, string[] resVariables, string[] resValues)
        {
            ScriptHelper.RegisterScriptFile(this, fileUrl, isStartupScript, resVariables, resValues);
        }

        public void RegisterGlobalVariable(string varName, string stringValue)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalVariable" + varName,
                $@"<script>var {varName} = ""{stringValue.JavaScriptStringEncode(false)}"";</script>", false);
        }


        public void RegisterGlobalVariable(string varName, int intValue)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalVariable" + varName,
                $@"<script>var {varName} = {intValue};</script>", false);
        }

        public void RegisterGlobalVariable(string varName, bool boolValue)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalVariable" + varName,
                $@"<script>var {varName} = {boolValue.ToString().ToLower()};</script>", false);
        }

        public void RegisterGlobalVariable(string varName, Guid guidValue)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalVariable" + varName,
                $@"<script>var {varName} = ""{guidValue}"";</script>", false);
        }

        public string ClientSideReturnValue { get => _clientSideReturnValue; set => _clientSideReturnValue = value; }

        /// <summary>
        /// Registers the window close.
        /// </summary>
        public void RegisterWindowClose()
        {
            RegisterWindowClose(false);
        }

        /// <summary>
        /// Registers the window close.
        /// </summary>
        /// <param name="isCloseImmediately">if set to <c>true</c> [is close immediately].</param>
        public virtual void RegisterWindowClose(bool isCloseImmediately)
        {
            string retVal = ClientSideReturnValue;
            string setRetVal = String.IsNullOrEmpty(retVal) ? string.Empty : "top.window.returnValue = " + retVal + ";";

            string script = "<script>" + setRetVal + "top.window.close();</script>";

            if (isCloseImmediately)
            {
                Page.Response.Clear();
                Page.Response.Write("<html><head><title>Closing...</title>" + script + "</head><body></body></html>");
                Page.Response.Flush();
                try
                {
                    Page.Response.End();
                }
                catch (ThreadAbortException)
                {
                    // this is the expected behavior of Response.End() - no worries
                    _log.InfoFormat("Response thread was aborted due to window (type '{0}') closing", GetType().BaseType?.FullName);
                }
            }
            else
            {
                ClientScript.RegisterStartupScript(GetType(), "WindowClose", script);
            }
        }

        public void RegisterOpenModalDialog(string openwindowid, string url, string urlParameters, string title, int width, int height)
        {
            if (url.StartsWith(".."))
                throw new ArgumentException("Url must not start with '..'. Use path relative to application root folder.", url);

            Page.ClientScript.RegisterClientScriptBlock(GetType(), openwindowid, $"<SCRIPT>OpenStdDialog(\"{url}\",\"{HtmlEncoder.JavaScriptStringEncode(urlParameters, false)}\", \"{HtmlEncoder.JavaScriptStringEncode(title, false)}\", {width}, {height}, 1, null,true);</SCRIPT>");
        }

        #endregion

        protected virtual void RegisterTaskMsgHandlerScript()
        {
            string script = @"<script> if (typeof(fireEventByKey)!='undefined' && typeof(oEventHandlers)!='undefined') fireEventByKey( ""MsgRefreshTaskPane"",null); </script>";
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "scriptTasksPane", script);
        }

        #region exception handling

        /// <summary>
        /// This method simplifies the way handled exceptions
        /// are processed and handled.
        /// </summary>
        /// <param name="errorTitle"> the error title caption </param>
        /// <param name="errorSource"> the method name of the source </param>
        /// <param name="errorMsg"> the message to be shown in the error page </param>
        /// <param name="exception"> the original thrown exception </param>
        public void TransferError(string errorTitle, string errorSource, string errorMsg, Exception exception)
        {
            var errorDetails = $"ErrorTitle: {errorTitle}, ErrorSource: {errorSource}, ErrorMsg: {errorMsg}";

            _log.Error(errorDetails, exception);
            Context.Items["SPSUI.ErrorTitle"] = errorTitle;
            Context.Items["SPSUI.ErrorSource"] = errorSource;
            Context.Items["SPSUI.ErrorMessage"] = errorMsg;
            Context.Items["SPSUI.ExceptionThrown"] = exception;
            try
            {
                Server.Transfer("/SPS/Controls/Error/Error.aspx");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "ERROR");
            }
        }

        #endregion

        #region error reporting

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded.
        /// Extracts the message from caught exception.
        /// </summary>
        /// <param name="ex">The caught exception.</param>
        public void RegisterStartupAlert(Exception ex)
        {
            RegisterStartupAlert(ex, false);
        }

        public void RegisterStartupAlert(Exception ex, bool logAsWarning)
        {
            if (ex is ThreadAbortException)
            {
                return;
            }
            if (logAsWarning)
            {
                LogWarn(ex);
            }
            else
            {
                LogError(ex);
            }
            RegisterStartupAlert(string.Empty, ex.Message, ex.Message + "~" + ex, StartupAlertIcon.Error);
        }

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded.
        /// </summary>
        /// <param name="message">The message that should be shown.</param>
        public void RegisterStartupAlert(string message)
        {
            RegisterStartupAlert(string.Empty, message, string.Empty, StartupAlertIcon.Alert);
        }

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded.
        /// </summary>
        /// <param name="title">The title for the message box.</param>
        /// <param name="message">The message that should be shown.</param>
        public void RegisterStartupAlert(string title, string message)
        {
            RegisterStartupAlert(title, message, string.Empty, StartupAlertIcon.Alert);
        }
        #region error popup

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded
        /// </summary>
        /// <param name="title">The title shown on the error message box</param>
        /// <param name="message">The message that should be shown</param>
        /// <param name="details">
        /// The actual, human readable error details, which usually come from exception
        /// message properties
        /// </param>
        public void RegisterStartupAlert(string title, string message, string details)
        {
            RegisterStartupAlert(title, message, title + "~" + details, StartupAlertIcon.Error);
        }

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="ex"> </param>
        public void RegisterStartupAlert(string title, string message, Exception ex)
        {
            LogError(ex);
            RegisterStartupAlert(title, message, ex.Message + "~" + ex, StartupAlertIcon.Error);
        }

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="icon">The icon for the message box.</param>
        public void RegisterStartupAlert(string title, string message, StartupAlertIcon icon)
        {
            RegisterStartupAlert(title, message, string.Empty, icon);
        }

        /// <summary>
        /// Creates an error message box that pops up right after the page has loaded.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="icon">The icon for the message box.</param>
        public virtual void RegisterStartupAlert(string title, string message, string details, StartupAlertIcon icon)
        {
            if (ClientScript.IsStartupScriptRegistered("ModalError"))
                return;

            string errorScript = PrepareAlertScript(message, title, icon, details);
            ClientScript.RegisterStartupScript(GetType(), "ModalError", errorScript);
        }

        public static string PrepareAlertScript(string message, string title, StartupAlertIcon icon, string details)
        {
            if (string.IsNullOrEmpty(message))
                message = resource.GetTypeString("MessageIsMissing");

            string errorImage;
            string errorTitle;
            int pWidth, pHeight;

#pragma warning disable CA1416 // Validate platform compatibility: Only Windows is supported
            Font rizFont = new Font(FontFamily.GenericSansSerif.Name, 8);    //Regular Text
            Font boldFont = new Font(FontFamily.GenericSansSerif.Name, 9, FontStyle.Bold);    //Bold Text Headline

            Bitmap bm = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bm);
            SizeF szFMessage = g.MeasureString(message, rizFont);     //Size of MessageText in pixels
            SizeF szFTitle = g.MeasureString(title, boldFont);        //Size of MessageTitle in pixels

            int width = (int)szFMessage.Width + 80;                  //To fit the text in with some space it being cut of to close to the wall
            int height = (int)szFMessage.Height + 85;
            int widthimg = (int)szFTitle.Width + 85;
            int heightimg = (int)szFTitle.Height + 85;

            pWidth = width > widthimg ? width
                : widthimg; //We need to select the greater width and height Value to fit the longer text with window.
            pHeight = height > heightimg ? height : heightimg;

            g.Dispose();
            bm.Dispose();
#pragma warning restore CA1416 // Validate platform compatibility

            if (pWidth < 250) pWidth = 250;
            if (pWidth > 650) pWidth = 650;
            if (pHeight < 120) pHeight = 120;
            if (pHeight > 600) pHeight = 600;

            switch (icon)
            {
                case StartupAlertIcon.Alert:
                    errorImage = "/SPS/Images/Icons/32x32/sign_warning.png";
                    errorTitle = resource.GetTypeString("Error.Title");
                    break;
                case StartupAlertIcon.Error:
                    errorImage = "/SPS/Images/Icons/32x32/error.png";
                    errorTitle = resource.GetTypeString("Error.Title");
                    break;
                case StartupAlertIcon.Information:
                    errorImage = "/SPS/Images/Icons/32x32/information.png";
                    errorTitle = resource.GetTypeString("Information.Title");
                    break;
                case StartupAlertIcon.Question:
                    errorImage = "/SPS/Images/Icons/32x32/question.png";
                    errorTitle = resource.GetTypeString("Confirmation.Title");
                    break;
                case StartupAlertIcon.Stop:
                    errorImage = "/SPS/Images/Icons/32x32/sign_stop.png";
                    errorTitle = resource.GetTypeString("Warning.Title");
                    break;
                default:
                    errorImage = "/SPS/Images/Icons/32x32/sign_warning.png";
                    errorTitle = resource.GetTypeString("Error.Title");
                    break;
            }

            // show message details if available
            char[] splitChar = { '~' };
            string[] splitDetails;
            if (!string.IsNullOrEmpty(details))
            {
                splitDetails = details.Split(splitChar);
                if (splitDetails.Length > 1)
                {
                    details = "<p class=TdLabel>" + splitDetails[0] + "</p><span class=ModalErrorMessage>"
                              + splitDetails[1] + "</span>";
                }
            }

            message = message.JavaScriptStringEncode(false);
            details = details.JavaScriptStringEncode(false);
            title = title.JavaScriptStringEncode(false);

            string vArguments = $"new Array('{message}','{details}','{title}',\"show\",\"{errorImage}\",null,\"{errorTitle}\")";
            string vFeatures = $"dialogWidth:{pWidth}px;dialogHeight:{pHeight}px;help:0;maximize:no;minimize:no;status:0;scroll:0;center:1;scrollbars:no;resizable:1;";
            return $"<script type=\"text/javascript\">if(typeof window.showModalDialog==\"function\"||typeof window.showModalDialog==\"object\")window.showModalDialog(\"/SPS/Controls/Error/ModalError.aspx\", {vArguments}, \"{vFeatures}\");else alert('{title}'+'{(string.IsNullOrEmpty(title) ? string.Empty : "\\n\\n")}'+'{message}');</script>";
        }
        #endregion

        public static string PrepareScriptString(string msg, bool encloseWithinQuotes = true)
        {
            if (string.IsNullOrEmpty(msg))
                return "null";

            var encoded = msg.JavaScriptStringEncode(false);

            return string.IsNullOrEmpty(encoded) ? "null" : encloseWithinQuotes ? "\"" + encoded + "\"" : encoded;
        }
        #endregion

        #region instrumentation logging
        public static void LogError(Exception exception)
        {
            _log.Error(exception.Message, exception);
        }

        public static void LogWarn(Exception exception)
        {
            _log.Warn(exception.Message, exception);
        }
        #endregion

        #region workflow utilities

        /// <summary>
        /// Reads web form's application workflow info and upserts it in CurrentApplicationState object
        /// </summary>
        protected virtual void InitializeApplicationWorkflow()
        {
        }


        #endregion
        protected void Redirect()
        {
            _commonFunctionality.Redirect(this);
        }

        protected void Redirect(String currentPage)
        {
            _commonFunctionality.Redirect(currentPage, this);
        }

        public string ValidationMessage => _commonFunctionality.ValidationMessage;

        public string PrevPageName
        {
            get
            {
                if (_commonFunctionality.PrevPageName == null)
                    _commonFunctionality.PrevPageName = Page.Request.Path;

                return _commonFunctionality.PrevPageName;
            }
            set => _commonFunctionality.PrevPageName = value;
        }

        public ApplicationState CurrentApplicationState
        {
            get => _commonFunctionality.CurrentApplicationState;
            set => _commonFunctionality.CurrentApplicationState = value;
        }

        public void InitializeCurrentApplicationState(string applicationWorkflowStateName, string applicationWorkflowName)
        {
            if (!IsPostBack || CurrentApplicationState == null
                || CurrentApplicationState.EventTriggered is EventException || PrevPageName != Page.Request.Path)
            {
                CurrentApplicationState = new ApplicationState(applicationWorkflowStateName, applicationWorkflowName,
                                                               Page.Request.Path);
                PrevPageName = Page.Request.Path;
            }
        }

        public void InitializeCurrentApplicationState(Type applicationWorkflowStateName, Type applicationWorkflowName)
        {
            if (!IsPostBack || CurrentApplicationState == null)
            {
                CurrentApplicationState = new ApplicationState(applicationWorkflowStateName.ToString(),
                                                               applicationWorkflowName.ToString(), Page.Request.Path);
                PrevPageName = Page.Request.Path;
            }
        }

        #region ITaskDataProvider Members

        private DataContext _context;

        protected virtual DataContext PageContext { get => _context; set => _context = value; }

        public DataContext DataContext => PageContext;

        public TaskExecutionContext ExecutionContext => default(TaskExecutionContext);

        public DataContext ParseInputContext()
        {
            var contextId = Request.QueryString[TaskManager.DataContextField];
            if (string.IsNullOrEmpty(contextId))
                return null;

            return TaskManager.Instance.GetContext(new Guid(contextId));
        }

        public TaskResult RunTask(TaskInfo task, bool confirmed)
        {
            return TaskManager.Instance.Execute(task, this, confirmed);
        }

        public TaskResult RunTask(Guid taskID, bool confirmed)
        {
            return TaskManager.Instance.Execute(taskID, this, confirmed);
        }

        #endregion
    }
}
