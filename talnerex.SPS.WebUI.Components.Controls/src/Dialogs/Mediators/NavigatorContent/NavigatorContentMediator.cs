/*
 * Links a navigator control and a content control to client-side script while the page prerenders.
 * The public ID properties name the controls. OnPreRender first loads a shared script file. It
 * then searches the whole page tree for both controls, and if they implement the navigator and
 * content interfaces, registers a script block that pairs their IDs. If a proxy mediator is found,
 * it also publishes that mediator's JavaScript namespace as the proxy page. Both blocks are keyed
 * by this control's own ID, so several instances on one page each emit their own script.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.ProxyPropertyDialog;



namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.NavigatorContent
{
    /// <summary>
    /// Zusammenfassungsbeschreibung für NavigatorContentMediator
    /// </summary>
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class NavigatorContentMediator : PlaceHolder, IProxyDialogContent
    {
        #region Private fields
        /// <summary>
        /// Matched against ClientID, not the server ID, by the page-wide search; when empty, no
        /// mediator script is emitted.
        /// </summary>
        private string _dataNavigatorID = string.Empty;
        private string _dataContentID = string.Empty;
        /// <summary>
        /// Server ID of a ProxyPropertyDialogMediator, resolved with FindControl from this control
        /// rather than by the page-wide search; when empty, the proxy script is skipped.
        /// </summary>
        private string _proxyPropertyDialogMediatorID = string.Empty;
        #endregion

        #region Public Methods

        public string DataNavigatorID
        {
            set
            {
                _dataNavigatorID = value;
            }
            get
            {
                return _dataNavigatorID;
            }
        }

        public string DataContentID
        {
            set
            {
                _dataContentID = value;
            }
            get
            {
                return _dataContentID;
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
        #endregion

        #region Override

        protected override void OnPreRender(EventArgs e)
        {
            RegisterClientScript();
            CreateMediatorScript();
            CreateProxyPageScript();
            base.OnPreRender(e);
        }

        #endregion

        #region Private Methods

        private void RegisterClientScript()
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/controls/Dialogs/Mediators/NavigatorContent/NavigatorContentMediatorBase.js", false);
        }

        /// <summary>
        /// Breadth-first search by ClientID. It checks the current node and then each direct child,
        /// queues only children that have their own children, and moves on to the oldest queued
        /// node. Example: page P holds A (which holds B) and a leaf C; a search for B checks P, A
        /// and C, then takes A from the queue and finds B. Returns null when nothing matches.
        /// </summary>
        private static Control FindControlIterative(Control control, string clientId)
        {
            Control parent = control;
            LinkedList<Control> deeper = new LinkedList<Control>();

            while (parent != null)
            {
                if (parent.ClientID == clientId)
                {
                    return parent;
                }
                // Search for children of current parent
                foreach (Control child in parent.Controls)
                {
                    if (child.ClientID == clientId)
                    {
                        return child;
                    }
                    if (child.HasControls())
                    {
                        deeper.AddLast(child);
                    }
                }
                //Change the parent...use the first child in the list and then remove it
                parent = deeper.Count > 0 ? deeper.First.Value : null;
                // Drops the node just taken so each queued control is visited once; when the queue
                // is empty, parent is null and the loop ends.
                deeper.Remove(parent);
            }
            return null;

        }


        private void CreateMediatorScript()
        {
            // Both IDs are required; without either, nothing is registered.
            if (string.IsNullOrEmpty(_dataNavigatorID) || string.IsNullOrEmpty(_dataContentID))
                return;

            Control ctrlNavigator = FindControlIterative(this.Page, _dataNavigatorID);
            Control ctrlContent = FindControlIterative(this.Page, _dataContentID);

            if (ctrlNavigator == null || ctrlContent == null)
                return;

            // Controls that exist but lack the navigator or content interface are skipped without
            // any message.
            if (!(ctrlNavigator is PropertyDialogs.IDialogContentNavigator) || !(ctrlContent is PropertyDialogs.IDialogContent))
                return;

 
            // The script uses the interfaces' NavigatorID and ContainerID, which can differ from
            // the ClientIDs used for the lookup above.
            PropertyDialogs.IDialogContent iContent = ctrlContent as PropertyDialogs.IDialogContent;
            PropertyDialogs.IDialogContentNavigator iNavigator = ctrlNavigator as PropertyDialogs.IDialogContentNavigator;
            //register navigator and the navigator content
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("NavigatorContentMediator_{0}",ClientID), 
            string.Format("<script>SPS.NavigatorContentMediatorBase.RegisterMediator('{0}','{1}');SPS.NavigatorContentMediatorBase.ContentNavigator = '{0}';</script>",
                iNavigator.NavigatorID,iContent.ContainerID ));
        }

        private void CreateProxyPageScript()
        {
            if (string.IsNullOrEmpty(_proxyPropertyDialogMediatorID))
                return;

            // FindControl searches within this control's naming container, so the mediator must be
            // reachable there, unlike the page-wide lookup used for the navigator and content.
            Control mediatorCtrl = FindControl(_proxyPropertyDialogMediatorID);

            if (mediatorCtrl == null)
                return;

            ProxyPropertyDialogMediator propertyMediator = mediatorCtrl as ProxyPropertyDialogMediator;

            if (propertyMediator != null)
            {
                // JsPageNamespace is inserted without quotes, so it is evaluated as a JavaScript
                // expression, such as an object path, and not as a string.
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("NavigatorProxyPage{0}", UniqueID),
                     string.Format("<script>SPS.NavigatorContentMediatorBase.ProxyPage = {0};</script>",propertyMediator.JsPageNamespace));
                  
            }
        }
        #endregion
    }
}
