/*
 * Dialog content container for mobile use. Startup alerts become a global JavaScript variable
 * instead of a dialog. A successful apply replaces the whole response with a small body that
 * carries the object id. The page theme comes from the PageTheme query value, with MobileDefault
 * when it is absent.
 */
using System;
using Ajax;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.ApplicationController.General;
using talnerex.SPS.Utility;
using Control = System.Web.UI.Control;
using Page = System.Web.UI.Page;

namespace talnerex.Portal.UI.Pages.CustomForm
{
    public class MobileDialogContentContainer : DialogContentContainer
    {
        public MobileDialogContentContainer()
        {
            this.RequiresContext = false;
        }

       public override void RegisterStartupAlert(string title, string message, string details, StartupAlertIcon icon)
        {
            // Only the message is kept. Carriage returns and line feeds are turned into \r and \n
            // escapes so the text stays on one line inside the generated script.
            this.RegisterGlobalVariable("_error", message.Replace("\r", "\\r").Replace("\n", "\\n"));
        }

       protected override bool OnApply()
       {
           bool applyResult = base.OnApply();

           if (applyResult)
           {
               // Clearing first drops anything already buffered, so the response holds only the
               // guid element. Response.End then stops the request, so no page markup follows.
               this.Response.Clear();
               this.Response.Write(String.Format("<body style='color:white'><guid>{0}</guid></body>", this.ObjectID));
               this.Response.End();
           }

           return applyResult;
       }

        protected override void OnPreInit(EventArgs e)
        {
            this.InitUserTheme(this.Request.QueryString["PageTheme"] ?? "MobileDefault");
        }

        protected override string BaseDialogTableStyle
        {
            get { return "PortalPropertyDialogFormContainer"; }
        }

        protected override string DialogContentContainerHolderStyle
        {
            get { return "PortalMobileDialogContentContainerHolderStyle"; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            ScriptHelper.RegisterScriptFile(this.ResolveClientUrl("~/Portal/Scripts/General.js"));
        }
    }
}
