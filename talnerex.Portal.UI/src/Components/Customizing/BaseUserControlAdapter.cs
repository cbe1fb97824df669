using system = System;
using systemWeb = System.Web;
using systemWebUI = System.Web.UI;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Components.Customizing
{
    /// <summary>
    /// No-op base adapter. It keeps the control passed to Initilize and exposes it as BaseControl.
    /// </summary>
    public class BaseUserControlAdapter : IUserControlAdapter
    {
        private BaseUserControl _baseControl;

        /// <summary>
        /// Null until Initilize has been called.
        /// </summary>
        public BaseUserControl BaseControl
        {
            get { return _baseControl; }
        }


        /// <summary>
        /// Initilizes the adapter with the given control.
        /// </summary>
        /// <param name="baseControl">The control.</param>
        public virtual void Initilize(BaseUserControl baseControl)
        {
            _baseControl = baseControl;
        }

        /// <summary>
        /// fires when the engine is about to execute event OnLoadEnd
        /// </summary>
        public virtual void OnLoadEnd()
        {

        }

        /// <summary>
        /// fires when the engine is about to execute event OnPreRenderEnd
        /// </summary>
        public virtual void OnPreRenderEnd()
        {

        }

        /// <summary>
        /// fires when the engine is about to execute event OnCreateChildControl
        /// </summary>
        public virtual void OnCreateChildControl()
        {

        }

        /// <summary>
        /// Null means this adapter supplies no text for the key.
        /// </summary>
        public virtual string GetPageString(string key)
        {
            return null;
        }
    }
}
