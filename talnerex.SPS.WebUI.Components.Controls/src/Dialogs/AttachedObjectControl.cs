/*
 * Lets the bound controls inside this user control work on the dialog's attached object instead of
 * its main object. Each binding member and each custom-data call is forwarded to the container
 * that SPSBoundControlsContainerHelper finds for this control. Session data goes to the nearest
 * ancestor that implements ISessionMultipleDataObjectContainer. WriteSpsObject writes through the
 * container and then notifies this control's own DataObjectChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class AttachedObjectControl : PropertyDialogUserControlEx, ISPSBoundControlsContainer, ISessionDataContainer
    {
        private ISessionMultipleDataObjectContainer _sessionMultipleDataObjectContainer = null;

        /// <summary>
        /// All four custom-data overrides pass straight to the Att methods of
        /// SPSCustomDataContainerHelper, with this control as the starting point; nothing is kept
        /// locally.
        /// </summary>
        protected override ICustomData GetCustomData(string key)
        {
            return SPSCustomDataContainerHelper.GetCustomDataAtt(this, key);
        }

        protected override ICustomData RegisterCustomData(string key, ICustomData cstmData)
        {
            return SPSCustomDataContainerHelper.SetCustomDataAtt(this, key, cstmData);
        }

        protected override ICustomData GetCustomData()
        {
            return SPSCustomDataContainerHelper.GetCustomDataAtt(this);
        }

        protected override ICustomData RegisterCustomData(ICustomData cstmData)
        {
            return SPSCustomDataContainerHelper.SetCustomDataAtt(this, cstmData);
        }

        #region ISPSBoundControlsContainer Members

        public event DataObjectChangedEventHandler DataObjectChanged;

        /// <summary>
        /// Each member in this region looks the container up again on every access; nothing is
        /// cached.
        /// </summary>
        public string Key => SPSBoundControlsContainerHelper.GetContainer(this).Key;

        /// <summary>
        /// SpsObject returns the container's AttachedObject, the same value as AttachedObject
        /// below, so controls bound here read and write the attached object.
        /// </summary>
        public SPSObject SpsObject => SPSBoundControlsContainerHelper.GetContainer(this).AttachedObject;

        public Guid ObjectID => SPSBoundControlsContainerHelper.GetContainer(this).ObjectID;

        public Guid ObjectTypeID => SPSBoundControlsContainerHelper.GetContainer(this).ObjectTypeID;

        public int FragmentIndex => SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex;

        public bool ReadOnly
        {
            get => SPSBoundControlsContainerHelper.GetContainer(this).ReadOnly;
            set => SPSBoundControlsContainerHelper.GetContainer(this).ReadOnly = value;
        }

        public bool CheckSecurity(ISPSAttributeControl control)
        {
            return SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(control);
        }

        public SPSObject AttachedObject => SPSBoundControlsContainerHelper.GetContainer(this).AttachedObject;

        public void WriteSpsObject()
        {
            SPSBoundControlsContainerHelper.GetContainer(this).WriteSpsObject();
            // The event fires only after the container's write returns, so a write that throws
            // notifies nobody.
            if (DataObjectChanged != null)
                DataObjectChanged(this, new DataObjectChangedEventArgs(AttachedObject));
        }

        public void LoadSpsObject()
        {
            SPSBoundControlsContainerHelper.GetContainer(this).LoadSpsObject();
        }

        /// <summary>
        /// Enumerable.First throws InvalidOperationException when no ancestor is a T, so a missing
        /// container shows up as an exception rather than null.
        /// </summary>
        private T GetContainer<T>() where T : class
        {
            return GetParents().First(p => p is T) as T;
        }

        private IEnumerable<Control> GetParents()
        {
            Control control = this;
            while (control != null)
            {
                // Assigning and yielding the parent in one step means this control itself is never
                // produced; the last value yielded is the root's null parent, which fails the is T
                // test.
                yield return control = control.Parent;
            }
        }
        protected override SPSObject DataObject
        {
            get { return AttachedObject; }
        }

        #endregion
        #region ISessionDataContainer Members

        public T GetSessionData<T>(string key)
        {
            return ((ISessionDataContainer)SessionMultipleDataObjectContainer).GetSessionData<T>(key);
        }

        public T SetSessionData<T>(string key, T sessionData)
        {
            return ((ISessionDataContainer)SessionMultipleDataObjectContainer).SetSessionData<T>(key, sessionData);
        }

        #endregion

        public Guid ObjectSessionID => SessionMultipleDataObjectContainer.ObjectSessionIDAtt;

        /// <summary>
        /// Resolved on first use and then cached for this instance; session data and
        /// ObjectSessionID both go through it, so ObjectSessionID exposes the ancestor's
        /// ObjectSessionIDAtt.
        /// </summary>
        public ISessionMultipleDataObjectContainer SessionMultipleDataObjectContainer => _sessionMultipleDataObjectContainer ?? (_sessionMultipleDataObjectContainer = this.GetContainer<ISessionMultipleDataObjectContainer>());
    }
}
