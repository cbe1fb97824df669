/*
 * Supplies base classes for wizard step controls, which share state through the nearest enclosing
 * WizardControl found by walking up the parent chain. The first class forwards the task data
 * context id to that wizard and provides step hooks. Its cancel and finish hooks report to and
 * release the task context, and it emits a client ReleaseContext function. The second class keeps
 * one SPSObject in the wizard's UserData hashtable. On first load it fills that object from an
 * ObjectID, a task context, an object session or a new object; on postback it refills it from a
 * session when one is named. On finish it writes the object, sets window.returnValue through
 * script, reports Apply and clears the temporary session data.
 */
using System;
using System.Collections;
using System.Data;

using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.BizLayer.Objects;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards
{
	public class BaseWizardUserControl : BaseUserControl
	{
		/// <summary>
		/// Caches the wizard lookup. It stays null, and the walk repeats on each access, while no
		/// WizardControl ancestor exists.
		/// </summary>
		private WizardControl _wizard;

		/// <summary>
		/// Reads and writes go to the wizard. Without a wizard the getter returns Guid.Empty and
		/// the setter does nothing.
		/// </summary>
		protected System.Guid DataContextId
		{
			get { return this.Wizard != null ? this.Wizard.DataContextId : Guid.Empty; }
			set
			{
				if (this.Wizard != null) this.Wizard.DataContextId = value;
			}
		}

		public WizardControl Wizard
		{
			get
			{
				if (_wizard == null)
				{
					System.Web.UI.Control parent = this;
					// The loop does not stop at the first match and runs to the top of the tree,
					// so the outermost WizardControl ancestor is the one kept.
					while (parent.Parent != null)
					{
						parent = parent.Parent;
						if (parent is WizardControl)
						{
							_wizard = (WizardControl) parent;
						}
					}
				}
				return _wizard;
			}
		}


		/// <summary>
		/// Each hook returns its answer to the wizard. The base versions always return true, and
		/// only cancel and finish also act on the data context.
		/// </summary>
		public virtual bool OnBack()
		{
			return true;
		}

		public virtual bool OnNext()
		{
			return true;
		}

		public virtual bool OnCancel()
		{
			if (this.DataContextId != Guid.Empty)
			{
				TaskManager.Instance.ReleaseContext(this.DataContextId);
			}
			return true;
		}

		public virtual bool OnFinish()
		{
			// Finish reports Apply while the context is still held and only then releases it.
			// Cancel releases without reporting any result.
			if (this.DataContextId != Guid.Empty)
			{
				TaskManager.Instance.ReportActionResult(this.DataContextId, TaskExecutionResult.Apply);
				TaskManager.Instance.ReleaseContext(this.DataContextId);
			}
			return true;
		}

		public virtual bool OnLeave()
		{
			return true;
		}

		public void RegisterReturnValueScript(string returnValue, bool enclose)
		{
			// With enclose set, the value is wrapped in double quotes, so "5" gives
			// window.top.returnValue = "5". With enclose false it gives = 5. The fixed key allows
			// one such script per control type on a page.
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "BrowseObjCloser", string.Format("window.top.returnValue = {1}{0}{1};", returnValue, enclose ? "\"" : string.Empty),true);
		}

		public void RegisterReturnValueScript(string returnValue)
		{
			RegisterReturnValueScript(returnValue, true);
		}

		#region Overridden Members

		protected override void OnInit(EventArgs e)
		{
			// The script is built during Init, so it uses whatever DataContextId the wizard holds
			// at that moment. If that is Guid.Empty, the generated ReleaseContext has an empty
			// body.
			RegisterContextScriptBlock();

			base.OnInit(e);
		}
		#endregion
		
		#region Private Members

		private void RegisterContextScriptBlock()
		{
			// The doubled braces are literal braces in the format string. The function body calls
			// DataContextManager.ReleaseContext with the id and ReleaseContext_CallBack.
			this.Page.ClientScript.RegisterClientScriptBlock
			(
				this.GetType(), "DataContext", string.Format
					(
					@"function ReleaseContext()
		                                                                {{
                                                                            {0}
		                                                                }}",
		                                                                 this.DataContextId != Guid.Empty
                                                                             ? string.Format("DataContextManager.ReleaseContext('{0}',ReleaseContext_CallBack);", this.DataContextId)
                                                                             : string.Empty
                                                                 ),
				true
			);
		}
		#endregion
	}

	/// <summary>
	/// Its bound-container members return fixed values: Key is null, FragmentIndex is 0, ReadOnly
	/// is false and CheckSecurity always denies. ObjectID and ObjectTypeID need spsObject to be
	/// non-null.
	/// </summary>
	public class WizardBoundControlsContainerBase : BaseWizardUserControl, ISPSBoundControlsContainer, ISessionDataContainer
	{
		#region Public Members

		public event DataObjectChangedEventHandler DataObjectChanged;

		public string Key
		{
			get { return null; }
		}

		public SPSObject SpsObject
		{
			get { return spsObject; }
		}

		public System.Guid ObjectID
		{
			get { return spsObject.ID; }
		}

		public System.Guid ObjectTypeID
		{
			get { return spsObject.TypeID; }
		}

		public int FragmentIndex
		{
			get { return 0; }
		}

		public bool ReadOnly
		{
			get { return false; }
			// ReadOnly cannot be changed, so any assignment throws with a resource message.
			set { throw new Exception(GRM.GetString("ErrorMessage12")); }
		}

		public bool CheckSecurity(ISPSAttributeControl control)
		{
			return false;
		}

		public SPSObject AttachedObject
		{
			get { return SpsObject; }
		}


		#endregion

		#region Overridden Members

		protected string requestedResultClass;

		/// <summary>
		/// The object lives in the wizard's UserData under "SPSObject", so every step under the
		/// same WizardControl sees the same instance.
		/// </summary>
		protected SPSObject spsObject
		{
			get { return (SPSObject)UserData["SPSObject"]; }
			set { UserData["SPSObject"] = value; }
		}

		#region Overridden Methods

		/// <summary>
		/// Subclasses must override this. OnLoad calls it before its try block, so the base
		/// exception is not turned into a startup alert.
		/// </summary>
		public virtual Guid GetObjectTypeID()
		{
			throw new Exception(GRM.GetString("ErrorMessage56"));
		}

		#endregion
		#region Overridden Event Handlers
		protected override void OnLoad(EventArgs e)
		{
			Guid objectTypeID = GetObjectTypeID();
			try
			{
				requestedResultClass = Request["NeedResultClass"];

				bool useContextObject = false;
				// UseContextObject defaults to false. An unparseable value falls back to that same
				// default.
				if (!string.IsNullOrEmpty(Request["UseContextObject"]))
				{
					useContextObject = ConvertHelper.ParseBool(Request["UseContextObject"], useContextObject);
				}
				// At the first loading of this web form we need to fill up the Xml form data with the object informatio from the data base
				if (!IsPostBack)
				{
					#region Tasks Integration
					// The task context is used only when it exists and UseContextObject is true.
					// Otherwise the object comes from the request parameters.
					GenericContext context = GetContext();
					if(context == null || !useContextObject)
					{
						// Loads the desired type first
						PrepareSPSObject(objectTypeID); 
					}
					else
					{
						// This should create an spsobject using the selected type and object in the context (only if the context contains one object)
						PrepareContextSPSObject(context);
					}
					#endregion

					UserData["SPSObject"] = spsObject;

					// Set null value the temporaly session object.
					ClearTemporarySessionData();
				}
				else
				{
					// On postback, the object is refilled only when ObjectSessionID is given.
					// Otherwise spsObject is whatever UserData already holds.
					if (!String.IsNullOrEmpty(Request["ObjectSessionID"]))
					{
						PrepareSessionSPSObject(new Guid(Request["ObjectSessionID"]));
					}
				}


			}
			catch (Exception exc)
			{
				// Any failure while preparing the object is shown as a startup alert. The finally
				// block makes sure base.OnLoad still runs.
				RegisterStartupAlert(exc);
			}
			finally
			{
				base.OnLoad(e);
			}

		}

		protected virtual void PrepareSessionSPSObject(Guid sessionID)
		{
			ObjectSessionID = sessionID;
			// The session object is fetched and then released at once. UseSessionObject = true
			// later makes WriteSpsObject skip the database update and adds the session id to the
			// return value.
			spsObject = ObjectWriter.Instance.GetSessionObject(ObjectSessionID, 500000);
			ObjectWriter.Instance.ReleaseSession(ObjectSessionID);
			UserData["SPSObject"] = spsObject;
			UseSessionObject = true;
		}

		protected virtual void PrepareContextSPSObject(GenericContext context)
		{
			// Only a context with exactly one type and one object is used. Otherwise spsObject is
			// left as it was. Unparseable ids become Guid.Empty.
			if (context.SelectedTypes.Length == 1 && context.SelectedObjects.Length == 1)
			{
				Guid typeID = ConvertHelper.ParseGuid(context.SelectedTypes[0], Guid.Empty);
				Guid objectID = ConvertHelper.ParseGuid(context.SelectedObjects[0], Guid.Empty);
				spsObject = talnerex.SPS.DataLayer.ObjectRequest.GetSPSObject(typeID, objectID);
			}
		}

		protected virtual void PrepareSPSObject(System.Guid objectTypeID)
		{
			// The sources are tried in order: an ObjectID loads from the data layer, an
			// ObjectSessionID loads from the session, and otherwise a new object is created with a
			// sequential id.
			if (!string.IsNullOrEmpty(Request["ObjectID"]))
			{
				Guid objectID = ConvertHelper.ParseGuid(Request["ObjectID"], Guid.Empty);
				spsObject = SPS.DataLayer.ObjectRequest.GetSPSObject(objectTypeID, objectID);
			}
			else
			{
				if (!String.IsNullOrEmpty(Request["ObjectSessionID"]))
				{
					PrepareSessionSPSObject(new Guid(Request["ObjectSessionID"]));
				}
				else
				{
					spsObject = CreateSpsObject(objectTypeID, SequentialGuid.NewSqlGuid());
				}
			}
		}
		#endregion
		#region Context Management

		private GenericContext GetContext()
		{
			GenericContext context = null;

			if (String.IsNullOrEmpty(Request.QueryString[TaskManager.DataContextField]))
			{
				// Return and continue working
				return null;
			}
			else
			{
				// DataContextId is set as soon as a non-empty id parses, even when the context
				// then turns out to be missing or to have no selected objects and null is
				// returned.
				Guid contextId = ConvertHelper.ParseGuid(Request.QueryString[TaskManager.DataContextField], Guid.Empty);
				if (contextId == Guid.Empty) return null;

				this.DataContextId = contextId;

				context = (GenericContext)TaskManager.Instance.GetContext(contextId);

				if (context == null || context.SelectedObjects == null || context.SelectedObjects.Length == 0) return null;
			}

			return context;
		}

		#endregion

		/// <summary>
		/// Creates the default spsObject for a specific SpsObject type.
		/// This method should be called only when an spsObject should be newly created
		/// and we don't have it in session yet. This is the typical situation
		/// when new object is started to be created and the standard (non context)
		/// BOUnit used.
		/// </summary>
		/// <param name="typeID"></param>
		/// <param name="objectID"></param>
		/// <returns></returns>
		protected SPSObject CreateSpsObject(Guid typeID, Guid objectID)
		{
			SPSObject spsObj = ObjectRequest.CreateObject(typeID, objectID);
			#region Event Handling
			// The OnCreate event is sent only when it is defined. Its arguments carry the new
			// object's id, type and the object itself.
			if (EventService.Instance.EventDefinitions.Contains(GenericObjectEvents.OnCreate))
			{
				EventObject oceArgs = (EventObject)EventService.Instance.EventDefinitions[GenericObjectEvents.OnCreate].CreateInstance();
				oceArgs.ObjectID = spsObj.ID;
				oceArgs.ObjectTypeID = spsObj.TypeID;
				oceArgs.SpsObject = spsObj;
				EventService.Instance.SendEvent(oceArgs);
			}
			#endregion
			return spsObj;
		}

		#region Overridden Event Handlers

		public override bool OnFinish()
		{
			// If this is a new object creation (via task, session was not used), save first, then Finish the task
			WriteSpsObject();

			bool results = base.OnFinish();

			ClearTemporarySessionData();

			return results;
		}

		public override bool OnCancel()
		{
			bool results = base.OnCancel();

			ClearTemporarySessionData();

			return results;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The object ids are exposed as script variables, with Guid.Empty when no object is
			// loaded.
			this.Page.ClientScript.RegisterClientScriptBlock
				(
					this.GetType(),
					"ObjectIDVariables",
					"<script>" +
					"var SpsObjectModifiedID = \"" + (spsObject != null ? ObjectID : Guid.Empty).ToString() + "\";" +
					"var SpsObjectModifiedTypeID = \"" + (spsObject != null ? ObjectTypeID : Guid.Empty).ToString() + "\";" +
					"</script>"
				);
			base.OnPreRender(e);
		}

		#endregion

		#region Public/Protected Methods

		public void LoadSpsObject()
		{
			// The object is reloaded from the data layer by its current type and id, which needs
			// spsObject to be non-null.
			spsObject = ObjectRequest.GetSPSObject(spsObject.TypeID, spsObject.ID);
		}

		public virtual void WriteSpsObject()
		{
			if (!UseSessionObject)
			{
				// With EnforceConstraints set, the DataSet checks its constraints and throws if
				// they are broken. DataObjectChanged is raised only after a successful update. The
				// return value is built in either case.
				spsObject.ObjectDataSet.EnforceConstraints = true;
				ObjectBroker.UpdateObject(SpsObject.TypeID, SpsObject);
				OnDataObjectChanged(new DataObjectChangedEventArgs(ControlEvent.OkFired, SpsObject));

			}

			BuildClientSideReturnValue();
		}

		protected void BuildClientSideReturnValue()
		{
			string returnValue = "";

			// Without NeedResultClass the result is ["objectId"]. With it, the result is
			// ["objectId","classId"], plus the session id when a session object is used. A class
			// given as "{guid}" is first resolved to its name. The class ID comes from
			// spsObject[name], or else from the first row of that table, or stays Guid.Empty. An
			// exception leaves returnValue empty.
			if (requestedResultClass != null)
			{
				try
				{
					string requestedClassName = "";

					if (requestedResultClass.StartsWith("{"))
					{
						requestedClassName = SPSDataEngineSchemaReader.ClassGetNameFromID(new Guid(requestedResultClass));
					}
					else requestedClassName = requestedResultClass;

					Guid requestedClassID = Guid.Empty;

					if (spsObject[requestedClassName] == null)
					{
                        if (spsObject.ObjectDataSet.Tables.Contains(requestedClassName) &&
                            spsObject.ObjectDataSet.Tables[requestedClassName].Rows.Count > 0 &&
                            spsObject.ObjectDataSet.Tables[requestedClassName].Rows[0]["ID"] != DBNull.Value)
						{
                            requestedClassID = (Guid) spsObject.ObjectDataSet.Tables[requestedClassName].Rows[0]["ID"];
						}
					}
					else
					{
						requestedClassID = (Guid) spsObject[requestedClassName]["ID"];
					}

					if (UseSessionObject)
					{
						returnValue = String.Format("[\"{0}\",\"{1}\",\"{2}\"]", ObjectID, requestedClassID, ObjectSessionID);
					}
					else
					{
						returnValue = String.Format("[\"{0}\",\"{1}\"]", ObjectID, requestedClassID);
					}
				}
				catch
				{
				}
			}
			else
			{
				returnValue = String.Format("[\"{0}\"]", ObjectID);
			}


			this.Page.ClientScript.RegisterStartupScript
				(
					this.GetType(),
					"SetReturnValue",
					"<script>window.returnValue = " + returnValue + " </script>"
				);
		}

		protected virtual void OnDataObjectChanged(DataObjectChangedEventArgs args)
		{
			if (DataObjectChanged != null) DataObjectChanged(this, args);
		}
		#endregion
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// InitializeComponent is empty. base.OnInit then registers the ReleaseContext script
		/// block.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}

		#endregion

		#region Session Handling
		public bool UseSessionObject
		{
			// The value defaults to false until a session object is prepared.
			get { return (bool)(UserData["UseSessionObject"] ?? false); }
			protected set { UserData["UseSessionObject"] = value; }
		}

		public T GetSessionData<T>(string key)
		{
			return Dialogs.SessionDataContainerHelper.GetSessionData<T>(ObjectSessionID, key);
		} 
		public T SetSessionData<T>(string key, T sessionData)
		{
			return Dialogs.SessionDataContainerHelper.SetSessionData<T>(ObjectSessionID, key, sessionData);
		}

		public Guid ObjectSessionID
		{
			// With no stored session id, the getter falls back to spsObject.ObjectID, so spsObject
			// must be set in that case.
			get { return (Guid) (UserData["SessionObjectID"] ?? spsObject.ObjectID); }
			protected set { UserData["SessionObjectID"] = value; }
		}


		protected virtual void ClearTemporarySessionData()
		{
			SessionDataContainerHelper.Clear(ObjectSessionID);
		}
		#endregion

		#region Page-like Maintenance
		public virtual bool IsPostBack
		{
			get { return base.IsPostBack; }}
		protected System.Collections.Hashtable UserData
		{
			// The hashtable is created on the wizard the first time it is needed. This requires a
			// WizardControl ancestor, since Wizard is otherwise null.
			get
			{
				if (Wizard.UserData == null)
				{
					Wizard.UserData = new Hashtable();
				}
				return (Hashtable)Wizard.UserData;
			}
		}
		#endregion

	}
}
