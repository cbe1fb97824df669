/*
 * Base class for user controls that takes an ID and a resource lookup scope from the control's
 * base type. It forwards alerts, script registration, redirects and navigation state to the
 * hosting page and to a CommonFunctionality instance. The constructor fixes pageName and
 * resourceAssembly, which every GetPageString and GetAssemblyString call then passes to GRM. Alert
 * and redirect helpers go through PageBaseForm, so they need the control to sit on a BaseWebForm
 * page. Validation message, previous page name and application state are all read from and written
 * to the one CommonFunctionality field.
 */
using System;
using System.Web.UI;
using System.Reflection;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.ApplicationController.General;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls
{
	public class BaseUserControl :UserControl
	{
        private string pageName;
        private string userControlID;
		private Assembly resourceAssembly;
        private CommonFunctionality commonFunctionality = new CommonFunctionality();

		/// <summary>
		/// Uses the base type of the runtime type, not the runtime type itself, for both the name
		/// and the assembly. Dots and underscores in the full name become 'x', so a base type named
		/// A.B_C yields the ID AxBxC.
		/// </summary>
		public BaseUserControl()
		{
			Type controlType = this.GetType().BaseType;
			pageName = controlType.FullName;
			resourceAssembly = controlType.Assembly;
			userControlID = pageName.ToString().Replace(".","x");
			userControlID = userControlID.Replace("_","x");
   			this.ID = userControlID;
		}
		
		public string PageName
		{
			get{return pageName;}
		}

        /// <summary>
        /// Ajax script manager uses "_" as divider, so we replace it in case if user entered name is similar to some of ours
        /// </summary>
        protected string UserControlID
        {
            get { return this.ID.Replace("_", "x"); }
        }


        public BaseWebForm PageBaseForm
        {
            // The cast throws if the hosting page is not a BaseWebForm, and every alert and
            // redirect helper below depends on it.
            get{return (BaseWebForm)Page;}
        }


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }



        /// <summary>
        /// Lookups are scoped by the assembly and the full type name captured in the constructor.
        /// </summary>
        public virtual string GetPageString(string id)
		{
			return GRM.GetString(resourceAssembly,pageName,id);
		}

		public virtual string GetPageString(string id, params object[] args)
		{
			return GRM.GetFormat(GRM.GetString(resourceAssembly,pageName,id), args);
		}

		public virtual string GetAssemblyString(string id)
		{
			return GRM.GetString(resourceAssembly,id);
		}

		public virtual string GetAssemblyString(string id, params object[] args)
		{
			return GRM.GetFormat(GRM.GetString(resourceAssembly,id), args);
		}


		public virtual string GetCustomString(string id)
		{
			return GRM.GetCustomString(id);
		}

		public virtual string GetCustomString(string fileName, string id)
		{
			return GRM.GetCustomString(fileName,id);
		}

		/// <summary>
		/// Exception alerts use the Error icon, leave the title empty and pack the message and the
		/// full exception text into details, joined by '~'.
		/// </summary>
		public void RegisterStartupAlert(System.Exception ex)
		{
			PageBaseForm.RegisterStartupAlert(string.Empty, ex.Message, ex.Message + "~" + ex.ToString(), StartupAlertIcon.Error);
		}

		public void RegisterStartupAlert(string message)
		{
			PageBaseForm.RegisterStartupAlert(string.Empty, message, string.Empty, StartupAlertIcon.Alert);
		}

		public void RegisterStartupAlert(string title, string message)
		{
			PageBaseForm.RegisterStartupAlert(title, message, string.Empty, StartupAlertIcon.Alert);
		}

		/// <summary>
		/// Details here are the title and the given details joined by '~' and shown with the Error
		/// icon, while the one- and two-argument forms use the Alert icon with no details.
		/// </summary>
		public void RegisterStartupAlert(string title, string message, string details)
		{
			PageBaseForm.RegisterStartupAlert(title, message, title + "~" + details, StartupAlertIcon.Error);
		}

		public void RegisterStartupAlert(string title, string message, System.Exception ex)
		{
			PageBaseForm.RegisterStartupAlert(title, message, ex.Message + "~" + ex.ToString(), StartupAlertIcon.Error);
		}
		
		public void RegisterStartupAlert(string title, string message, string details, StartupAlertIcon icon)
		{
			PageBaseForm.RegisterStartupAlert(title, message, details, icon);
		}

		public void RegisterScriptFile(string fileUrl,bool isStartupScript)
		{
			Logic.ScriptHelper.RegisterScriptFile(Page,fileUrl,isStartupScript);
		}

		public void RegisterScriptFile(string fileUrl,bool isStartupScript, string[] resVariables, string[] resValues)
		{
			Logic.ScriptHelper.RegisterScriptFile(Page,fileUrl,isStartupScript, resVariables, resValues);
		}

        protected void Redirect()
        {
            commonFunctionality.Redirect(PageBaseForm);
        }

        protected void Redirect(string currentPage)
        {
            commonFunctionality.Redirect(currentPage, PageBaseForm);
        }

        public string ValidationMessage
        {
            get
            {
                return commonFunctionality.ValidationMessage;
            }
        }

        public string PrevPageName
        {
            get
            {
                // The first read while the value is unset stores the current request path and
                // returns it.
                if (commonFunctionality.PrevPageName == null)
                    commonFunctionality.PrevPageName = Page.Request.Path;
                return commonFunctionality.PrevPageName;
            }
            set
            {
                commonFunctionality.PrevPageName = value;
            }
        }

        public ApplicationState CurrentApplicationState
        {
            get
            {
                return commonFunctionality.CurrentApplicationState;
            }
            set
            {
                commonFunctionality.CurrentApplicationState = value;
            }
        }
        
    }
}
