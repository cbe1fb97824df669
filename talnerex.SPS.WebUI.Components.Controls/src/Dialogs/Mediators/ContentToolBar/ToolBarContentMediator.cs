/*
 * Links a dialog toolbar to a set of content frames so they save or cancel together. OnLoad runs
 * only on non-callback requests; it gives each content control named by a markup-declared
 * ToolBarMediatorHandler the same new session GUID, its update order and transaction flag, plus
 * client message handlers, and records it in _contents. OnPreRender then wires the toolbar to
 * client script and sets the New and Apply buttons from request parameters. It also writes client
 * functions that wait until every content frame reports the expected status before calling
 * AjaxSessionUpdateObjects to commit or cancel under that session ID. OnLoad must run before
 * OnPreRender, because the generated script reads _contents and GlobalSessionID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.ProxyPropertyDialog;
using talnerex.SPS.WebUI.Resources;
using Infragistics.WebUI.UltraWebToolbar;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.ContentToolBar
{
    /// <summary>
    /// Zusammenfassungsbeschreibung für ToolBarContentMediator
    /// </summary>
    [ParseChildren(true, "ToolBarMediatorHandlers")
    ,AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand, Level=AspNetHostingPermissionLevel.Minimal)]
    public class ToolBarMediator : PlaceHolder,IProxyDialogContent
    {
        #region Private Fields
        /// <summary>
        /// Replaced with a new sequential GUID on every non-callback load; callbacks keep the empty
        /// default.
        /// </summary>
        private Guid _globalSession =  new Guid() ;
        /// <summary>
        /// Set to true by CreateMediators as soon as any handler is transactional, and never reset
        /// within the request; OnLoad reads it to decide whether the Ajax type is registered.
        /// </summary>
        private bool _tranObjectRegistered = false;
        /// <summary>
        /// Filled by CreateMediatorScript in handler order and read by RegisteredAjaxObjectUpdates,
        /// so that order is the order of the conditions in the generated script.
        /// </summary>
        private List<IDialogContent> _contents = new List<IDialogContent>();
        private string _toolBar = string.Empty;
        /// <summary>
        /// Nullable so that a missing request parameter leaves the New button as the toolbar
        /// defines it, instead of forcing it on or off.
        /// </summary>
        private bool? _enableCreateNewObject = null;
        private bool _enableApplyNewObject = true;
        private string _proxyPropertyDialogMediatorID = string.Empty;

        /// <summary>
        /// Filled by the page parser, because ParseChildren(true, "ToolBarMediatorHandlers") maps
        /// the control's inner markup elements to this property. CreateMediators skips any item
        /// that is not a ToolBarMediatorHandler.
        /// </summary>
        private readonly ArrayList _toolBarMediatorHandlers = new ArrayList();
        #endregion

        #region Public Methods

               
        /// <summary>
        /// Resolved with Page.FindControl, so the ID must be findable from the page, unlike the
        /// content and proxy IDs, which are resolved with this control's FindControl.
        /// </summary>
        public string ToolBarID
        {
            get
            {
                return _toolBar;
            }
            set
            {
                _toolBar = value;
            }
        }

        public string ProxyPropertyDialogMediatorID
        {
            set 
            {
                _proxyPropertyDialogMediatorID = value;
            }
            get 
            {
                return _proxyPropertyDialogMediatorID;
            }
        }

        public ArrayList ToolBarMediatorHandlers
        {
            get
            {
                return _toolBarMediatorHandlers;
            }
        }

        /// <summary>
        /// Only CreateMediators assigns it, and OnPreRender embeds it in several client scripts.
        /// </summary>
        public Guid GlobalSessionID
        {
            get
            {
                return _globalSession;
            }
            private set
            {
                _globalSession = value;
            }
        }
        #endregion

        #region Protected Methods

        protected override void OnLoad(EventArgs e)
        {            
            base.OnLoad(e);

            // Callbacks skip mediator setup, so no contents are collected and the session ID is
            // not renewed.
            if (!Page.IsCallback)
            {
                CreateMediators();
                if (_tranObjectRegistered)
                {
                    // The Ajax proxy is registered only if at least one handler takes part in the
                    // transaction.
                    Ajax.Utility.RegisterTypeForAjax(typeof(AjaxSessionUpdateObjects));
                }
            }
        }

        private void CreateMediators()
        {
            // Each full load gets a fresh ID, so a postback starts a new client session rather
            // than continuing the previous one.
            GlobalSessionID = DataLayer.SequentialGuid.NewSqlGuid();
          
            foreach (object obj in ToolBarMediatorHandlers)
            {
                // A safe cast, so items of other types are ignored instead of throwing.
                ToolBarMediatorHandler handler = obj as ToolBarMediatorHandler;
                if (handler == null)
                    continue;
                
                if(handler.IsUsedInTransaction && !_tranObjectRegistered)
                    _tranObjectRegistered = true;

                // The same GlobalSessionID is handed to every content, so one save or cancel
                // covers all of them together.
                CreateMediatorScript(handler.ContentID, handler.IsUsedInTransaction, GlobalSessionID, handler.UpdateOrder);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Any value other than "true" (case-insensitive) disables the option. Without the
            // parameter, New keeps its toolbar state and Apply stays enabled.
            if (!string.IsNullOrEmpty(Page.Request["EnableCreateNewObject"]))
            {
                // For example "True" or "TRUE" gives true, while "1" or "yes" gives false.
                _enableCreateNewObject = (Page.Request["EnableCreateNewObject"].ToLower() == "true") ? true : false;
            }

            if (!string.IsNullOrEmpty(Page.Request["EnableApplyNewObject"]))
            {
                _enableApplyNewObject = (Page.Request["EnableApplyNewObject"].ToLower() == "true") ? true : false;
            }

            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/Dialogs/Mediators/ContentToolBar/ToolBarContentMediatorBase.js", false);

            AssignToolBarEvents();

            base.OnPreRender(e);
            // Runs after base.OnPreRender and uses _contents, which is filled only in OnLoad.
            RegisteredAjaxObjectUpdates();

            // The key includes ClientID, so each mediator instance registers its own block.
            // attachEvent and document.all are Internet Explorer DOM APIs.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ContentMediator_{0}_statusOnLoad",ClientID),
                "<script>document.attachEvent('onreadystatechange', SPS.ToolBarContentMediatorBase.OnPageStatusChanged);</script>");
            // The key is fixed, and RegisterClientScriptBlock ignores a second block with the same
            // type and key, so with two mediators on a page only the first session ID is emitted.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "jsGlobalSession", string.Format("<script>var jsGlobalSession = '{0}'</script>", this.GlobalSessionID));
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ResourceInfoUpdateError", string.Format("<script> SPS.ToolBarContentMediatorBase.Resources.UpdateError = '{0}'; </script>", _resource.GetTypeString("UpdateError")));

            this.CreateProxyPageScript();
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Returns without error when the ID is empty, the control is not found, or it is not a
        /// DlgControlBar. In those cases the buttons keep their state and no toolbar script is
        /// written.
        /// </summary>
        private void AssignToolBarEvents() 
        {
            if (string.IsNullOrEmpty(ToolBarID))
                return;

            Control toolBar = Page.FindControl(ToolBarID);
            
            if (toolBar == null)
                return;

            if (!(toolBar is DlgControlBar))
                return;

            DlgControlBar dialogToolbar = toolBar as DlgControlBar;
            // Every toolbar click goes to one client handler, which presumably sets the event name
            // read by GetCurrentToolBarEvent in the generated status script.
            dialogToolbar.Toolbar.ClientSideEvents.Click = "SPS.ToolBarContentMediatorBase.OnMainToolbarClick";

            // Missing "New" or "Apply" buttons are skipped.
            ITBarButton newButton = dialogToolbar.Toolbar.Items.FromKeyIButton("New");
            // New changes only when the request supplied EnableCreateNewObject. Apply is always
            // set, to true unless the request says otherwise.
            if(newButton != null && _enableCreateNewObject.HasValue)
                newButton.Button.Enabled = _enableCreateNewObject.Value;

            ITBarButton applyButton = dialogToolbar.Toolbar.Items.FromKeyIButton("Apply");
            if(applyButton != null)
                applyButton.Button.Enabled = _enableApplyNewObject;

            // The UniqueID of the inner toolbar is passed to client script, not the ID of the
            // DlgControlBar wrapper.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ToolbarID{0}", UniqueID), 
                string.Format("<script>SPS.ToolBarContentMediatorBase.ToolBarID = '{0}';</script>", dialogToolbar.Toolbar.UniqueID));

        }

        /// <summary>
        /// Contents that are missing or do not implement IDialogContent are skipped without error.
        /// Each registered content gets the shared session, its update order and the three message
        /// handlers.
        /// </summary>
        private void CreateMediatorScript(string contentID,bool isUsedInTransaction, Guid globalSession, int updateOrder)
        {
            if (string.IsNullOrEmpty(contentID))
                return;
            
            Control ctrlContent = this.FindControl(contentID);

            if (ctrlContent == null)
                return;

            if (!(ctrlContent is IDialogContent))
                return;

            IDialogContent iContent = ctrlContent as IDialogContent;
            iContent.GlobalSessionId = globalSession;
            iContent.UpdateOrder = updateOrder;
            iContent.IsUsedInTransaction = isUsedInTransaction;
            
            // The three message names are bound to client functions, so messages raised by the
            // content frame reach the shared mediator script.
            iContent.RegisterMsgHandler("MsgReloadPropPage", "SPS.ToolBarContentMediatorBase.Reload");
            iContent.RegisterMsgHandler("MsgNewButtonClick", "SPS.ToolBarContentMediatorBase.NewButtonClick");
            iContent.RegisterMsgHandler("MsgSessionCloseWindow", "SPS.ToolBarContentMediatorBase.CloseSession");

            // Only contents that passed every check above are added, so skipped handlers never
            // appear in the status script.
            _contents.Add(iContent);

            // The key combines this control's ClientID with the container ID, so each content is
            // registered at most once per mediator.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ContentMediator_{0}_{1}", ClientID, iContent.ContainerID),
                string.Format("<script>SPS.ToolBarContentMediatorBase.RegisterMediator('{0}');</script>", iContent.ContainerID));

         
        }


        /// <summary>
        /// Builds the client function ContentPageStatusChanged. On OK or Apply, once every content
        /// frame reports MarkedAsSaved (transactional) or Success, it calls UpdateSPSObjects. On
        /// Cancel, once all report MarkedAsCanceled or NoUpdateProcessed, it calls
        /// CancelSPSObjects.
        /// </summary>
        private void RegisteredAjaxObjectUpdates() 
        {
            // Builds ContentPageAttachedEvent.
            string content_attach_event = "<script>function ContentPageAttachedEvent(){";           
            
            // The OK/Apply condition and the Cancel condition are built in parallel. They use the
            // same frame checks and differ only in the status each content must report.
            string run_update_script_if1 = "if (";            
            string run_update_script = "<script>function ContentPageStatusChanged(){";

            run_update_script += "if (";

            bool firstAndOperation = true;
            string and_operator = "";
            
            foreach (IDialogContent mediator in _contents) 
            {
                // " && " goes before every condition except the first, e.g. two contents give "A
                // && B".
                if (firstAndOperation)
                    firstAndOperation = false;
                else
                    and_operator = " && ";

                // The expected status depends on the flag: a transactional content must report
                // MarkedAsSaved, any other must report Success. The typeof checks stop evaluation
                // until the frame has loaded the SPS script, which avoids errors on a half-loaded
                // frame.
                run_update_script += string.Format
                    ("{0}document.all.{1}.readyState=='complete' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS.DialogContentContainer)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS.DialogContentContainer.GetUpdateStatus)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\tframes['{1}'].SPS.DialogContentContainer.GetUpdateStatus()!=null &&\r\n\t\t\t\t\t\t\t\t\t\t\tframes['{1}'].SPS.DialogContentContainer.GetUpdateStatus()=='{2}' ",
                     and_operator,mediator.ContainerID,mediator.IsUsedInTransaction ? "MarkedAsSaved" : "Success");


                // On Cancel, a transactional content must report MarkedAsCanceled and any other
                // must report NoUpdateProcessed.
                run_update_script_if1 += string.Format
                    ("{0}document.all.{1}.readyState=='complete' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS.DialogContentContainer)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\ttypeof(frames['{1}'].SPS.DialogContentContainer.GetUpdateStatus)!='undefined' && \r\n\t\t\t\t\t\t\t\t\t\t\tframes['{1}'].SPS.DialogContentContainer.GetUpdateStatus()!=null &&\r\n\t\t\t\t\t\t\t\t\t\t\tframes['{1}'].SPS.DialogContentContainer.GetUpdateStatus()=='{2}' ",
                     and_operator, mediator.ContainerID, mediator.IsUsedInTransaction ? "MarkedAsCanceled" : "NoUpdateProcessed");
               

                // Every content frame gets the same handler, so any frame finishing a load re-runs
                // the check.
                content_attach_event += string.Format("document.all.{0}.attachEvent('onreadystatechange', SPS.ToolBarContentMediatorBase.OnContentPageStatusChanged);",mediator.ContainerID);
            }

            // Each condition is joined after the frame checks. With no contents, the "if (" is
            // followed directly by "&&".
            run_update_script += "&& typeof(AjaxSessionUpdateObjects)!='undefined' && (SPS.ToolBarContentMediatorBase.GetCurrentToolBarEvent()=='OK' || SPS.ToolBarContentMediatorBase.GetCurrentToolBarEvent()=='Apply') )";
            // Double braces are string.Format escapes for literal braces, so this emits a block
            // such as {AjaxSessionUpdateObjects.UpdateSPSObjects('<session guid>', <event>,
            // <callback>);} run when the condition holds.
            run_update_script += string.Format("{{AjaxSessionUpdateObjects.UpdateSPSObjects('{0}', SPS.ToolBarContentMediatorBase.GetCurrentToolBarEvent() , SPS.ToolBarContentMediatorBase.UpdateObjects_callback);}}", this.GlobalSessionID);

            run_update_script_if1 += "&& typeof(AjaxSessionUpdateObjects)!='undefined' && SPS.ToolBarContentMediatorBase.GetCurrentToolBarEvent()=='Cancel' )";
            run_update_script_if1 += string.Format("{{AjaxSessionUpdateObjects.CancelSPSObjects('{0}', SPS.ToolBarContentMediatorBase.UpdateObjects_callback);}}", this.GlobalSessionID);

            // The cancel check is added as a second if inside the same function.
            run_update_script += run_update_script_if1;

            run_update_script += "}</script>";
            // The key uses GlobalSessionID, while the other blocks here use ClientID.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ContentMediator_{0}_RunUpdateObjects",this.GlobalSessionID), run_update_script);
                
            // Builds ContentPageAttachedEvent, which hooks every content frame's readystatechange
            // to the status handler.
            content_attach_event += "}</script>";

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ContentMediator_{0}_updateObjects",ClientID), content_attach_event);
        }

        private void CreateProxyPageScript()
        {
            // Returns when no proxy mediator ID is set.
            if (string.IsNullOrEmpty(_proxyPropertyDialogMediatorID) || string.IsNullOrEmpty(_proxyPropertyDialogMediatorID))
                return;

            Control mediatorCtrl = FindControl(_proxyPropertyDialogMediatorID);
            if (mediatorCtrl == null)
                return;

            // Only a ProxyPropertyDialogMediator is accepted; any other control type is skipped
            // without error.
            ProxyPropertyDialogMediator propertyMediator = mediatorCtrl as ProxyPropertyDialogMediator;
            if (propertyMediator == null)
                return;
            
            // JsPageNamespace is emitted without quotes, so the browser evaluates it as a script
            // expression and ProxyPage gets the object it names, not a string.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("ToolbarProxyPage{0}", UniqueID),
                 string.Format("<script>SPS.ToolBarContentMediatorBase.ProxyPage = {0};</script>", propertyMediator.JsPageNamespace));

        }
        #endregion

        /// <summary>
        /// Static, so every ToolBarMediator instance shares one resource helper.
        /// </summary>
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(ToolBarMediator));
    }


    /// <summary>
    /// One markup entry per content frame, naming the content control by ID plus its transaction
    /// flag and update order. CreateMediators copies these values onto the matching IDialogContent.
    /// </summary>
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand, Level=AspNetHostingPermissionLevel.Minimal)]
    public class ToolBarMediatorHandler
    {
        private string _content;

        /// <summary>
        /// The parameterless constructor lets the page parser create handlers from markup. The
        /// resulting empty ContentID makes CreateMediatorScript skip the handler unless ContentID
        /// is set.
        /// </summary>
        public ToolBarMediatorHandler()
            : this("")
        { }


        public ToolBarMediatorHandler(string content)
        {
            _content = content;
        }

        public string ContentID
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
            }
        }

        /// <summary>
        /// When false, the content counts as finished on Success or NoUpdateProcessed, not on the
        /// Marked statuses.
        /// </summary>
        private bool _isUsedInTransaction = false;
        public bool IsUsedInTransaction
        {
            get
            {
                return _isUsedInTransaction;
            }
            set
            {
                _isUsedInTransaction = value;
            }
        }
        
        /// <summary>
        /// -1 is the default when no order is set in markup.
        /// </summary>
        private int _updateOrder = -1;
        /// <summary>
        /// Passed unchanged to the content's UpdateOrder; this class does not sort handlers by it.
        /// </summary>
        public int UpdateOrder
        {
            get 
            {
                return _updateOrder;
            }
            set
            {
                _updateOrder = value;
            }
        }
    }
}
