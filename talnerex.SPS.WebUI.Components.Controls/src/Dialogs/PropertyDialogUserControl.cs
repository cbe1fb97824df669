/*
 * Base for property-dialog user controls. It finds the bound-object container and the session
 * container through helpers, and passes the container's DataObjectChanged notifications to an
 * overridable hook. It logs performance markers around init, unload and change handling.
 * IsPostBack is tracked per control in container session storage instead of being read from the
 * page.
 */
using System;
using System.ComponentModel;
using Valnonex.PerformanceMonitoring.Contracts;
using Valnonex.PerformanceMonitoring.Server;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;



namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Base-Usercontrol for Property Control Ascx
    /// </summary>
    public class PropertyDialogUserControl : BaseUserControl
    {
        private bool? _isPostBack = null;

        protected bool IsPostBack
        {
            get
            {
                if (_isPostBack != null)
                {
                    return _isPostBack.Value;
                }

                // On the first read for a given UniqueID there is no entry, so it stores true and
                // reports false. Every later read, in this request or a later one, finds the entry
                // and reports true, and the answer is cached in _isPostBack for this instance.
                var isPostBack = SessionManager.GetSessionData<bool?>("IsPostBack" + UniqueID);
                if (isPostBack == null)
                {
                    SessionManager.SetSessionData<bool?>("IsPostBack" + UniqueID, true);
                    return (bool)(_isPostBack = false);
                }
                return (bool)(_isPostBack = true);
            }
        }

        /// <summary>
        /// Container and SessionManager are looked up through their helpers on every access, not
        /// cached.
        /// </summary>
        protected ISPSBoundControlsContainer Container => SPSBoundControlsContainerHelper.GetContainer(this);

        protected virtual SPSObject DataObject
        {
            get { return Container.SpsObject; }
        }

        protected ISessionDataContainer SessionManager => SPSSessionDataContainerHelper.GetContainer(this);

        protected override void OnInit(EventArgs e)
        {
            Valnonex.PerformanceMonitoring.Server.PerformanceDataController.Instance.LogData("PropertyDialogUserControl", "Server: OnInit Start", new TestRunProperty("Type", GetType().ToString()));
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            if (Container != null)
            {
                // The handler is attached on every load of this control, and skipped when the
                // helper finds no container.
                Container.DataObjectChanged += Container_DataObjectChanged;
            }
            base.OnLoad(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            PerformanceDataController.Instance.LogData("PropertyDialogUserControl", "Server: OnUnload Complete", new TestRunProperty("Type", GetType().ToString()));
        }

        private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            PerformanceDataController.Instance.LogData("PropertyDialogUserControl", "Server: DataObjectChanged Start", new TestRunProperty("Type", GetType().ToString()));
            // The value returned by OnDataObjectChanged is discarded here; only its side effects
            // matter to this handler.
            OnDataObjectChanged(e.DataObject);
            PerformanceDataController.Instance.LogData("PropertyDialogUserControl", "Server: DataObjectChanged Complete", new TestRunProperty("Type", GetType().ToString()));
        }

        protected virtual SPSObject OnDataObjectChanged(SPSObject spsObject)
        {
            return spsObject;
        }
    }
}
