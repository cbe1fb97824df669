using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Ajax;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer.Client;

namespace talnerex.SPS.WebUI.Components.Forms
{
    /// <summary>
    /// Base for action dialogs: holds the task context ID in ViewState and reports the result of
    /// the action to TaskManager.
    /// </summary>
    public class BaseActionForm : BaseWebForm
    {
        #region constants
        /// <summary>
        /// this is the relative path to the java script file with which the unload event is handled.
        /// </summary>
        private const string _scriptURL = "/SPS/Forms/BaseActionForm.js";
        #endregion

        #region properties
        /// <summary>
        /// identifys the data context repository
        /// </summary>
        public Guid ContextID
        {
            get
            {
                // Returns Guid.Empty when no ID was stored; the other members treat Empty as "no
                // context".
                if (ViewState["ContextID"] == null)
                    return Guid.Empty;
                else
                    return (Guid)ViewState["ContextID"];
            }
            set
            {
                ViewState["ContextID"] = value;
                ViewState.SetItemDirty("ContextID", true);
            }
        }
        #endregion

        #region object GetContext

        /// <summary>
        /// gets the data context repository, or null if there is none or it holds no selected objects
        /// </summary>
        /// <returns></returns>
        public GenericContext GetContext()
        {
            //if no context id is provided, doesn´t load one!
            if (ContextID == Guid.Empty) return null;

            //get context
            GenericContext context = (GenericContext)TaskManager.Instance.GetContext(ContextID);

            // A context with no selected objects is treated the same as a missing one.
            if (context == null ||
                context.SelectedObjects == null ||
                context.SelectedObjects.Length == 0)
                return null;

            return context;
        }
        #endregion

        #region void ReleaseContext()
        /// <summary>
        /// releases the context (if available)
        /// </summary>
        public void ReleaseContext()
        {
            if (ContextID == Guid.Empty) return;
            TaskManager.Instance.ReleaseContext(ContextID);
        }

        #endregion

        #region void Page_Load
        /// <summary>
        /// page load event
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            Ajax.Utility.RegisterTypeForAjax(typeof(DataContextManager));
            RegisterScript();
        }

        #endregion

        #region void RegisterScript()
        /// <summary>
        /// registry the java script that handles the click on x in the title bar
        /// </summary>
        private void RegisterScript()
        {
            if(Form!=null)
            {
                string formSubmit = Form.Attributes["onsubmit"] != null ? Form.Attributes["onsubmit"] : string.Empty;
                // The handler is removed before it is appended, so repeated registration leaves
                // exactly one ActionOnSubmit call.
                Form.Attributes["onsubmit"] = (formSubmit.Replace(" ActionOnSubmit();return true;", string.Empty))+ " ActionOnSubmit();return true;";
            }
            Page.ClientScript.RegisterStartupScript(this.GetType(), "ActionStartUp", "document.body.onkeydown = ActionOnKeyDown;\r\n                document.body.onunload  = ActionOnUnload;", true);
            
            // this javascript handles the unload event (in i.e. the closing of the form with the x)
            ScriptHelper.RegisterScriptFile(_scriptURL);

            //handles the ContextID or sets it to nothing
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DataContext", string.Format("function ReleaseContext()\r\n\t\t                                                                {{\r\n                                                                            {0}\r\n\t\t                                                                }}", ContextID != Guid.Empty ? string.Format("DataContextManager.ReleaseContext('{0}',ReleaseContext_CallBack);", ContextID) : string.Empty), true);
        }

        #endregion

        #region void ReportActionResult()
        /// <summary>
        /// this sends the result of the action to the data context repository
        /// </summary>
        protected void ReportActionResult()
        {
            ReportActionResult(true);
        }

        #region void OnInit()
        /// <summary>
        /// register the on start up
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //read the id of the context
            if (!IsPostBack)
            {
                // Read only on the first request; later postbacks take the ID from ViewState.
                ContextID = ConvertHelper.ParseGuid(Request.QueryString[TaskManager.DataContextField], Guid.Empty);
            }
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <param name="releaseContext"> releases the context after reporting its execution data back</param>
        protected void ReportActionResult(bool releaseContext)
        {
            // sets the context status to done
            if (ContextID != Guid.Empty)
                TaskManager.Instance.ReportActionResult(ContextID, TaskExecutionResult.Successful);

            // Pass false to keep the context after reporting, for example when more work still
            // needs it.
            if(releaseContext)
                ReleaseContext();
        }
        #endregion
    }
}
