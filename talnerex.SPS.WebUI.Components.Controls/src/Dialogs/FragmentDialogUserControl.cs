using System;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Inherit from this class if you want to display a fragment in a dialog which may
    /// contain multiple fragments, like Persons, Job Functions or other "many-to-one"
    /// relation fragments.
    /// </summary>
    public class FragmentDialogUserControl : BaseUserControl
    {
        /// <summary>
        /// Gets a value indicating whether this control is initialized for the first time
        /// and has not yet received an initial Url string.
        /// </summary>
        protected bool IsFirstLoad
        {
            // Only true when no view state has been loaded, because SaveViewState always stores
            // WasLoaded.
            get { return !_wasLoaded; }
        }
        /// <summary>
        /// Gets a value indicating whether this fragment displayed by this control is new.
        /// </summary>
        protected bool IsNewFragment
        {
            get { return Container.CurrentAction == FormAction.Create; }
        }
        /// <summary>
        /// Loads the last view state of this control.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            // Expects WasLoaded to be in view state; if it is missing, unboxing the null throws.
            _wasLoaded = (bool)ViewState["WasLoaded"];
        }
        /// <summary>
        /// Saves the current view state of this control.
        /// </summary>
        /// <returns>The view state.</returns>
        protected override object SaveViewState()
        {
            ViewState["WasLoaded"] = true;
            return base.SaveViewState();
        }
        /// <summary>
        /// Gets the fragment data containing all property values send from the caller
        /// up-front. You are not meant to modify the values of this fragment.
        /// <seealso cref="BeforeFragmentSave"/> and <seealso cref="AfterFragmentSave"/>
        /// </summary>
        public System.Data.DataRow DataFragment
        {
            get { return Container.CurrentFragment; }
        }
        /// <summary>
        /// Is called before the container writes the current fragment to the database.
        /// Use this method to save your data to the database.
        /// </summary>
        protected virtual void BeforeFragmentSave()
        {
        }
        /// <summary>
        /// Is called after the container saved the current fragment to the database.
        /// </summary>
        protected virtual void AfterFragmentSave()
        {
        }
        /// <summary>
        /// Gets a value from the session relative to the specified key.
        /// The value is received from the dialog content containing this
        /// control instead of receiving it from this control. The reason
        /// for this is, that the underlying (dialog) object may change and
        /// will fire Unload when for example Ajax postbacks occur. In this
        /// case, the values would always be lost.
        /// <remarks>
        /// Values received from here can be anything you store into the
        /// container's session using <see cref="SetSessionData"/>. Note
        /// that this is not the same as session state !
        /// </remarks>
        /// </summary>
        /// <param name="key">The relative key.</param>
        /// <returns>The value.</returns>
        protected object GetSessionData(string key)
        {
            // Keys are prefixed so values from this control do not collide with other entries in
            // the container session.
            return Container.GetSessionData(_subKeyPrefix + key);
        }
        /// <summary>
        /// Set a value in the container's session storage. This value
        /// is not the same as the session state of ASP.NET. Values
        /// stored here will only be available until the dialog is closed.
        /// <remarks>
        /// All values stored in the container session are cleared when
        /// the dialog is closed. In case a session ID already exists,
        /// the value is overwritten.
        /// </remarks>
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="obj">The object.</param>
        protected void SetSessionData(string key, object obj)
        {
            Container.SetSessionData(_subKeyPrefix + key, obj);
        }

        /// <summary>
        /// Throws until OnInit has found the container, so members that use it must not run before
        /// initialization.
        /// </summary>
        private FragmentDialogContainer Container
        {
            get
            {
                if (_container == null)
                    throw new Exception(_res.GetTypeString("NotInitialized"));
                return _container;
            }
        }

        private void Container_BeforeSavingFragment(object sender, EventArgs e)
        {
            BeforeFragmentSave();
        }

        private void Container_FragmentSaved(object sender, EventArgs e)
        {
            AfterFragmentSave();
        }

        #region Protected and Private Members

        private FragmentDialogContainer _container;
        private bool _wasLoaded;
        private string _subKeyPrefix = "FragmentUserControl_";

        private static readonly ResHelper _res = GRM.GetHelper(typeof(FragmentDialogUserControl));

        /// <summary>
        /// OnInit, obtain container from dialog content and register
        /// to the container's Save event.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The container must be an ancestor in the control tree; without one, initialization
            // fails immediately.
            _container = GetContainer(this);
            if (_container == null)
                throw new Exception(_res.GetTypeString("InvalidContainer"));
            // Handlers are attached on every init, one pair per control instance, and are never
            // detached here.
            _container.BeforeSavingFragment += Container_BeforeSavingFragment;
            _container.FragmentSaved += Container_FragmentSaved;
            base.OnInit(e);
        }

        /// <summary>
        /// Walks upward and returns the nearest FragmentDialogContainer ancestor, or null once the
        /// root is reached without finding one.
        /// </summary>
        private static FragmentDialogContainer GetContainer(Control ctrl)
        {
            while (ctrl.Parent != null)
            {
                if (ctrl.Parent is FragmentDialogContainer)
                    break;
                ctrl = ctrl.Parent;
            }
            return ctrl.Parent as FragmentDialogContainer;
        }
        #endregion
    }
}
