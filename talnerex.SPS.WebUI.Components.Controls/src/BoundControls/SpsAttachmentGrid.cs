/*
 * Shows the attachments of one data object in a grid derived from AttachmentList. The object's ID
 * and type come from an explicitly set DataObject or, failing that, from the enclosing
 * bound-controls container. On load it sets Folder to that object's folder before the base load
 * runs. After the base load it takes the read-only state from the container when there is one. A
 * "RELOAD" postback stores a new AttachmentsCleaner for the current folder in a per-session
 * dictionary keyed by Folder.
 */
using System;
using System.Web.UI;
using System.Collections.Generic;
using Valnonex.Web.UI.Controls;
using System.Web.UI.WebControls;
using Valnonex.BizLogic.Common;
using talnerex.SPS.Contracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Attachments;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class SpsAttachmentGrid : AttachmentList
    {
        private ObjectInfo _dataObject;

        public ObjectInfo DataObject
        {
            // When no object has been assigned, each read builds a new ObjectInfo from the
            // container, so the two reads in OnLoad make two container lookups.
            get { return _dataObject ?? GetObjectInfo(); }
            set { _dataObject = value; }
        }

        protected virtual ObjectInfo GetObjectInfo()
        {
            var container = GetContainer();
            return new ObjectInfo
            {
                ObjectId = container.ObjectID,
                TypeId = container.ObjectTypeID
            };
        }

        private ISPSBoundControlsContainer GetContainer()
        {
            ISPSBoundControlsContainer ContainerItem = SPSBoundControlsContainerHelper.GetContainer(this);

            if (ContainerItem == null)
            {
                // Reached when no container encloses the control and no DataObject was set, so the
                // grid cannot work out which object's attachments to show.
                throw new InvalidOperationException("Control was not placed in a properly initialized SPSBoundControlsContainer.");
            }

            return ContainerItem;
        }

        private bool HasBoundContainer()
        {
            ISPSBoundControlsContainer ContainerItem = SPSBoundControlsContainerHelper.GetContainer(this);

            return (ContainerItem != null);
        }

        protected virtual bool IsReadOnly()
        {
            // Uses the control's own ReadOnly value when it sits outside any container, so a
            // standalone grid does not throw here.
            return HasBoundContainer() 
                ? GetContainer().ReadOnly
                : ReadOnly;
        }
        private ISessionDataContainer SessionManager
        {
            get
            {
                return SPSSessionDataContainerHelper.GetContainer(this);
            }
        }


        private Dictionary<string, AttachmentsCleaner> AttachmentsCleanerCollection
        {
            get
            {
                // On first access the dictionary is created and stored in session under
                // "AttachmentsCleaner", so later reads find it there.
                return SessionManager.GetSessionData<Dictionary<string, AttachmentsCleaner>>("AttachmentsCleaner") ??
                        SessionManager.SetSessionData("AttachmentsCleaner", new Dictionary<string, AttachmentsCleaner>());
            }
        }
        private AttachmentsCleaner AttachmentsCleaner
        {
            set { AttachmentsCleanerCollection[this.Folder] = value; }
        }

        #region Constructor
        public SpsAttachmentGrid()
            : base()
        {
            this.Width = Unit.Parse("100%");
            this.Height = Unit.Parse("100%");

        }

        #endregion

        #region Events

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
        }
       
        protected override void OnLoad(System.EventArgs e)
        {
            this.Folder = GetFolderForSpsObject(DataObject.TypeId, DataObject.ObjectId);
            base.OnLoad(e);
            ReadOnly = IsReadOnly();
        }
        //PreRender is maintained and delegated to AttachmentList
        #endregion

        #region Public Methods

        public override void RaisePostBackEvent(string eventArgument)
        {
            base.RaisePostBackEvent(eventArgument);
            if(eventArgument == "RELOAD")
            {
                if (SessionManager != null)
                {
                    // Replaces any cleaner previously stored for this Folder.
                    AttachmentsCleaner = new AttachmentsCleaner(Folder);
                }
            }
        }

        #endregion

    }
}
