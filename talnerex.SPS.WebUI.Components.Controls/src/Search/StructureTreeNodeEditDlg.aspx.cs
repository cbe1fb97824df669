/*
 * Dialog page that hosts the structure node editor and acts as its bound-controls container.
 * OnLoad reads ObjectID, ObjectTypeID, SelectedNodeID and Action from the query string. It loads
 * the SPSObject only on the first request, and view state carries the object afterwards, so the
 * child control's edits accumulate in one data set across postbacks. OK, Apply, and a Delete
 * action at pre-render all save through WriteSpsObject. WriteSpsObject raises the update event,
 * persists the object, notifies listeners and prepares a value for the calling page's script.
 */
using System;
using System.Collections;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer.Services;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.Security;
using SessionManager = talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
	public class StructureTreeNodeEditDlg : DlgBase, talnerex.SPS.WebUI.Components.Controls.BoundControls.ISPSBoundControlsContainer
    {
		protected Guid selectedNodeID;
		protected string action;
        
        protected SPSObject spsObject;

        protected string boundControlsContainerKey;

		public Guid SelectedNodeID
		{
			get
			{
				return selectedNodeID;
			}
		}

		public string Action
		{
			get
			{
				return action;
			}
		}

        public event talnerex.SPS.WebUI.Components.Controls.BoundControls.DataObjectChangedEventHandler DataObjectChanged;

        public string Key
        {
            get
            {
                return boundControlsContainerKey;
            }
        }

        public SPSObject SpsObject
        {
            get
            {
                return spsObject;
            }
        }

        public Guid ObjectID
        {
            get
            {
                return Guid.Empty;
            }
        }

        public Guid ObjectTypeID
        {
            get
            {
                return Guid.Empty;
            }
        }

        public int FragmentIndex
        {
            get
            {
                return 0;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return false;
            }
            // Setting ReadOnly always throws, and the getter always reports false, so the dialog
            // stays editable.
            set
            {
                throw new Exception(Resources.GRM.GetString("ErrorMessage50"));
            }
        }

        public bool CheckSecurity(talnerex.SPS.WebUI.Components.Controls.BoundControls.ISPSAttributeControl control)
        {
            return false;
        }

        public SPSObject AttachedObject
        {
            get
            {
                return this.SpsObject;
            }
        }

        /// <summary>
        /// Set in the constructor, before any view state is handled; SaveViewState and
        /// LoadViewState below keep the whole SPSObject in view state.
        /// </summary>
        public StructureTreeNodeEditDlg()
        {
            this.UseViewStateSerialization = true;
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);

            // Restores the object loaded on the first request; OnLoad does not reload it on
            // postback, so view state is its only source after the first request.
            this.spsObject = (SPSObject)ViewState["SpsObject"];
        }

        protected override object SaveViewState()
        {
            // Stored before calling the base so the value is part of the saved state.
            ViewState["SpsObject"] = spsObject;

            return base.SaveViewState();
        }

        protected override void OnLoad(EventArgs e)
        {
            Guid typePersistenceID = Guid.Empty;
            Guid objectID = Guid.Empty;

            try
            {
                // A malformed Guid throws FormatException, which reaches the same catch as the
                // missing-parameter check below.
                if (Request.QueryString["ObjectID"] != null) objectID = new Guid(Request.QueryString["ObjectID"]);
                if (Request.QueryString["ObjectTypeID"] != null) typePersistenceID = new Guid(Request.QueryString["ObjectTypeID"]);

                if (Request.QueryString["SelectedNodeID"] != null)
                {
                    this.selectedNodeID = new Guid(Request.QueryString["SelectedNodeID"]);
                }

                if (Request.QueryString["Action"] != null)
                {
                    this.action = Request.QueryString["Action"];
                }

                // All three ids are required, while Action is optional.
                if (typePersistenceID == Guid.Empty ||
                    objectID == Guid.Empty ||
					this.selectedNodeID == Guid.Empty)
				{
					throw new Exception
						(
						string.Format(Resources.GRM.GetString("ErrorMessage51"), 
						objectID.ToString(), 
						typePersistenceID.ToString(),
						this.selectedNodeID.ToString())
						);
				}

                if (!Page.IsPostBack)
                {
                    spsObject = ObjectRequest.GetSPSObject(typePersistenceID, objectID);
                }
            }
            catch (Exception exc)
            {
                // On failure the error page is shown and base.OnLoad is skipped, so the page's
                // Load handlers do not run.
                TransferError(
                    GetPageString("Text382"),
                    GetPageString("Text383"),
                    GetPageString("Text384"),
                    exc
                );
				
                return;
            }

            base.OnLoad(e);
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
        }

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        protected override bool OnApply()
        {
            WriteSpsObject();
            
            return base.OnApply();
        }

        protected override bool OnOK()
        {
            WriteSpsObject();

            return base.OnOK();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // For Delete, the node edit control has already removed the node in its Load handler,
            // so the save happens here at once without waiting for OK.
            if (this.Action != null && this.Action.ToUpper() == "DELETE")
            {
                this.OnOK();
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Ladet die Struktur aus der Datenbank
        /// </summary>
        public void LoadSpsObject()
        {
            spsObject = ObjectRequest.GetSPSObject(spsObject.TypeID, spsObject.ID);
        }

        public void WriteSpsObject()
        {
            // With EnforceConstraints on, the data set validates its keys and constraints now, and
            // throws before any event is sent or anything is saved if the edits broke them.
            spsObject.ObjectDataSet.EnforceConstraints = true;

            // The OnUpdate event is sent only when such an event is defined, and it goes out
            // before Update, carrying the unsaved object.
            if (BizLayer.Services.Events.EventService.Instance.EventDefinitions.Contains(BizLayer.Objects.GenericObjectEvents.OnUpdate))
            {
                BizLayer.Services.Events.EventObject eventObject = (BizLayer.Services.Events.EventObject)BizLayer.Services.Events.EventService.Instance.EventDefinitions[BizLayer.Objects.GenericObjectEvents.OnUpdate].CreateInstance();
                eventObject.ObjectID = this.spsObject.ID;
                eventObject.ObjectTypeID = this.spsObject.TypeID;
                eventObject.SpsObject = this.spsObject;

                BizLayer.Services.Events.EventService.Instance.SendEvent(eventObject);
            }

            spsObject.Update();

            if (this.DataObjectChanged != null)
            {
                this.DataObjectChanged(
                    this,
                    new talnerex.SPS.WebUI.Components.Controls.BoundControls.DataObjectChangedEventArgs(
                    PendingControlEvent.FireEvent,
                    spsObject
                    )
                );
            }

            // ClientSideReturnValue is null unless the request carries NeedResultClass.
            this.ClientSideReturnValue = BuildClientSideReturnValue();
        }

        private string BuildClientSideReturnValue()
        {
            if (Request["NeedResultClass"] != null)
            {
                try
                {
                    string
                        needResult = this.Request["NeedResultClass"],
                        needResultClassName = "";

                    // A value starting with a brace is read as a class id in braced Guid form and
                    // mapped to its class name; any other value is used as the class name
                    // directly.
                    if (needResult.StartsWith("{"))
                    {
                        needResultClassName = SPSDataEngineSchemaReader.ClassGetNameFromID(new Guid(needResult));
                    }
                    else
                        needResultClassName = needResult;

                    return ReturnPersitenceID((Guid)this.SpsObject[needResultClassName]["ID"]);
                }
                catch (Exception exc)
                {
                    // Any failure, such as an unknown class or a missing ID column, is rethrown
                    // wrapped with the ErrorMessage18 text.
                    throw new Exception(Resources.GRM.GetString("ErrorMessage18"), exc);
                }
            }

            return null;
        }

        protected string ReturnPersitenceID(Guid structureID)
        {
            // A fresh sequential key names the session entry, the Hashtable maps the static
            // structure row's ID to itself, and the key is returned wrapped in single quotes for
            // use in client script.
            Guid returnID = DataLayer.SequentialGuid.NewSqlGuid();
            Hashtable personData = new Hashtable();

            personData.Add(SpsObject["SPSContentClassStructureStatic"]["ID"], SpsObject["SPSContentClassStructureStatic"]["ID"]);

            SessionManager.GlobalDataManager.SetData<Hashtable>(returnID.ToString(), personData);

            return string.Format("'{0}'", returnID);
        }
    }
}
