/*
 * Hosts an edit control for one fragment of an object held in an object-writer session, letting
 * the control edit a separate in-memory copy. On the first request the query string is read, and a
 * new object of the same type is made holding one fragment, either new or copied from the session
 * object. That copy is kept in session data under this page's own session key, and postbacks fetch
 * it back from there. OK and Apply raise BeforeSavingFragment, copy the fragment's columns back
 * into the session object and raise FragmentSaved. The client receives 'refresh' once anything was
 * saved, else null.
 */
using System;
using System.Web.UI;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.BizLayer.Client;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	public class FragmentDialogContainer : DlgBase, ISPSBoundControlsContainer, ISessionDataContainer
	{
		#region Events
		public event FragmentEventHandler BeforeSavingFragment;
		public event FragmentEventHandler FragmentSaved;
		#endregion
		#region Fields
		protected HtmlTableCell tdEditControl;
		protected DialogHeader DialogHeader;
		private FormAction _action;
		private Guid _sessionID;
		private Guid _classID;
		private Guid _fragmentID;
		private string _editControlPath;
		private bool _isSaved;
		/// <summary>
		/// Exposed as ReadOnly and carried across postbacks in view state.
		/// </summary>
		private bool _readOnly;
		//edit control will bind with it
		private SPSObject _fakeObject;
		#endregion
		/// <summary>
		/// Session-data key of the copy object; it is stored under ObjectSessionID, not under the
		/// object-writer session ID from the request.
		/// </summary>
		private const string _subKeyFakeObject = "FragmentSPSObject";
		#region Properties
		public FormAction CurrentAction
		{
			get
			{
				return _action;
			}
		}
		public Guid CurrentClassID
		{
			get
			{
				return _classID;
			}
		}
		public DataRow CurrentFragment
		{
			get
			{
				if (_fakeObject == null || _classID == Guid.Empty)
				{
					return null;
				}
				// The copy holds one fragment of the class, so the class name alone selects it.
				return _fakeObject[SPSDataEngineSchemaReader.ClassGetNameFromID(_classID)];
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Stores under the request's object-writer session ID, unlike the generic overload, which
		/// uses ObjectSessionID.
		/// </summary>
		public void SetSessionData(string subKey, object obj)
		{
			SessionDataContainerHelper.SetSessionData<object>(_sessionID, subKey, obj);
		}
		#endregion
		#region Event handlers
		protected override void OnInit(EventArgs e)
		{
			// set the std Dialog Control bar
			stdDlgControlBar = this.DialogHeader.DlgControlBar;
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				if (!IsPostBack)
				{
					// Only the first request reads the query string; postbacks get the same values
					// from view state in LoadViewState.
					ReadRequest();
					// Retain fake SPS Object 
					LoadData();
					SetSessionData<SPSObject>(_subKeyFakeObject, _fakeObject);
				}
				else
				{
					if (_fakeObject == null)
					{
						// LoadViewState normally restores the copy already; this fetch covers
						// postbacks where it did not.
						_fakeObject = (SPSObject)GetSessionData(_subKeyFakeObject);
					}
					if (_fakeObject == null)
						throw new Exception(GetPageString("NoFakeObject"));
				}
				// The edit control is added on every request, as dynamically added controls must
				// be recreated on each postback to keep their state and events.
				System.Web.UI.Control editControl = LoadControl(_editControlPath);
				this.tdEditControl.Controls.Clear();
				this.tdEditControl.Controls.Add(editControl);
				SetDialogHeader();
				SetDialogWindowTitle();
				this.EnableCreateNewObject = false;
				this.EnableApplyNewObject = false;

			}
			catch (Exception ex)
			{
				// Any failure is shown to the user as an alert rather than ending the request.
				RegisterStartupAlert(ex);
			}
		}
		protected override void OnPreRender(EventArgs e)
		{
			try
			{
				RegisterScriptFile("/SPS/Workspaces/DialogOverlay.js", false, new string[] { "isOverlayDialog" }, new string[] { "true" });
				RegisterScriptFile("/SPS/Controls/Dialogs/PropertyDialogs/FragmentDialogContainer.js", false);
			}
			catch (Exception exception)
			{
				RegisterStartupAlert(exception);
			}
			finally
			{
				base.OnPreRender(e);
			}
		}
		protected override void SetTitle(string title)
		{
			// Skips registration when the title is empty or matches the Title query value,
			// compared ignoring case.
			if (string.IsNullOrEmpty(title) || title.Equals(Request.QueryString["Title"], StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			// The title is encoded as a JavaScript string before insertion and is also set on the
			// top window when one exists.
			this.ClientScript.RegisterClientScriptBlock(this.GetType(), "Title", string.Format("<script type=\"text/javascript\">\r\n\t\t\t\t\t\tdocument.title='{0}';\r\n\t\t\t\t\t\tif ( typeof window.top !== 'undefined' ) window.top.document.title='{0}';\r\n\t\t\t\t\t</script>", HtmlEncoder.JavaScriptStringEncode(title, false)));
		}
		protected override bool OnOK()
		{
			try
			{
				if (BeforeSavingFragment != null)
				{
					BeforeSavingFragment(this, null);
				}
				StoreData();
				if (FragmentSaved != null)
				{
					FragmentSaved(this, null);
				}
				this.ClientSideReturnValue = BuildReturnValue();
			}
			catch (Exception exception)
			{
				RegisterStartupAlert(exception);
				// Returning false on failure skips the base OK handling.
				return false;
			}
			return base.OnOK();
		}

		protected override bool OnApply()
		{
			try
			{
				if (BeforeSavingFragment != null)
				{
					BeforeSavingFragment(this, null);
				}
				StoreData();
				if (FragmentSaved != null)
				{
					FragmentSaved(this, null);
				}
			}
			catch (Exception exception)
			{
				RegisterStartupAlert(exception);
				return false;
			}
			return base.OnApply();
		}
		protected override bool OnCancel()
		{
			// After an earlier successful Apply, cancelling still returns 'refresh'.
			this.ClientSideReturnValue = BuildReturnValue();
			return base.OnCancel();
		}
		#region Aux methods
		private string BuildReturnValue()
		{
			return this._isSaved ? "'refresh'" : "null";
		}
		private void ReadRequest()
		{
			// Any Action other than create, ignoring case and including a missing one, means
			// modify.
			if (string.Compare(this.Request["Action"], "create", true) == 0)
			{
				_action = FormAction.Create;
			}
			else
			{
				_action = FormAction.Modify;
			}
			_sessionID = ConvertHelper.ParseGuid(this.Request["ObjectSessionID"], Guid.Empty);
			if (_sessionID == Guid.Empty)
				throw new Exception(GetPageString("NoSessionID"));
			_classID = ConvertHelper.ParseGuid(this.Request["ObjectClassID"], Guid.Empty);
			if (_classID == Guid.Empty)
				throw new Exception(GetPageString("NoClassID"));

			_fragmentID = ConvertHelper.ParseGuid(this.Request["MultiFragmentModifiedID"], Guid.Empty);
			// A fragment ID is required only when modifying an existing fragment.
			if (_fragmentID == Guid.Empty && _action == FormAction.Modify)
				throw new Exception(GetPageString("NoFragmentID"));

			_editControlPath = ConvertHelper.ParseString(this.Request["EditControl"], null);
			if (string.IsNullOrEmpty(_editControlPath))
				throw new Exception(GetPageString("NoControlPath"));
		}
		private void SetDialogHeader()
		{
			DisplayExpressionGetter getter = new DisplayExpressionGetter(_fakeObject.TypeID, _fakeObject.ID, false);
			this.DialogHeader.DialogTitle.InnerText = getter.GetClassTitle(_classID, _fragmentID, _action == FormAction.Create);
			this.DialogHeader.DialogIcon.Src = getter.GetClassIcon(_classID);
		}
		private void SetDialogWindowTitle()
		{
			string objectType = SPSDataEngineSchemaReader.TypeGetCultureInfo(this._fakeObject.TypeID);
			string className = SPSDataEngineSchemaReader.ClassGetCultureInfo(_classID);
			// Produces a title of the form "type - class" from the culture names of the object
			// type and the fragment class.
			this.SetTitle(string.Format("{0} - {1}", objectType, className));
		}
		private void LoadData()
		{
			SPSObject currentObject = GetObjectFromSession(_sessionID);
			if (currentObject == null)
				throw new Exception(GetPageString("NoObject"));

			// The copy is a fresh object of the session object's type, so edits stay off the
			// session object until StoreData.
			_fakeObject = ObjectRequest.CreateObject(currentObject.TypeID);
			string className = SPSDataEngineSchemaReader.ClassGetNameFromID(_classID);
			DataRow newFragment;
			if (_action == FormAction.Create)
			{
				newFragment = _fakeObject.CreateFragment(className);
			}
			else
			{
				DataRow currentFragment = currentObject[className, _fragmentID];
				if (currentFragment == null)
					throw new Exception(GetPageString("NoFragment", _fragmentID));
				// The copy's fragment reuses the existing fragment ID so StoreData can find the
				// original by it.
				newFragment = _fakeObject.CreateFragment(className, _fragmentID);
				CopyRow(currentFragment, currentObject, newFragment, _fakeObject, className);
			}
			_fakeObject.AddFragment(className, newFragment);
		}
		private void StoreData()
		{
			SPSObject currentObject = GetObjectFromSession(_sessionID);
			if (currentObject == null)
				throw new Exception(GetPageString("NoObject"));
			string className = SPSDataEngineSchemaReader.ClassGetNameFromID(_classID);
			DataRow fakeFragment = _fakeObject[className];
			if (_action == FormAction.Create)
			{
				// The new fragment takes the copy's ID, keeping the two fragments paired.
				DataRow newFragment = currentObject.CreateFragment(className, (Guid)fakeFragment["ID"]);
				CopyRow(fakeFragment, _fakeObject, newFragment, currentObject, className);
				currentObject.AddFragment(className, newFragment);
				_fragmentID = (Guid)newFragment["ID"];
				// Switching to Modify with the new ID makes a later Apply or OK update this
				// fragment instead of adding another.
				_action = FormAction.Modify;
			}
			else
			{
				DataRow currentFragment = currentObject[className, _fragmentID];
				if (currentFragment == null)
					throw new Exception(GetPageString("NoFragment", _fragmentID));
				CopyRow(fakeFragment, _fakeObject, currentFragment, currentObject, className);
			}
			// Makes BuildReturnValue return 'refresh' from now on, including on cancel.
			_isSaved = true;
		}

		private static SPSObject GetObjectFromSession(Guid sessionID)
		{
			SPSObject currentObject = null;
			if (sessionID != Guid.Empty)
			{
				// The session is released straight after the object is fetched, so each call
				// acquires and releases it once.
				currentObject = ObjectWriter.Instance.GetSessionObject(sessionID, 10000);
				ObjectWriter.Instance.ReleaseSession(sessionID);
			}
			return currentObject;
		}

		/// <summary>
		/// Copies writable columns that exist in both class tables, skipping Expression-ObjectID,
		/// TimeStamp and columns starting with UsedInType, all matched ignoring case; used in both
		/// directions between the session object and the copy.
		/// </summary>
		private static void CopyRow(DataRow sourceRow, SPSObject sourceObject, DataRow destRow, SPSObject destObject, string className)
		{
			DataTable sourceTable = sourceObject.ClassTable[className];
			DataTable destTable = destObject.ClassTable[className];
			foreach (DataColumn colum in sourceTable.Columns)
			{
				if (colum.ReadOnly)
					continue;
				if (!destTable.Columns.Contains(colum.ColumnName))
					continue;
				if (string.Compare(colum.ColumnName, "Expression-ObjectID", true) == 0)
					continue;
				if (colum.ColumnName.StartsWith("UsedInType", StringComparison.OrdinalIgnoreCase))
					continue;
				if (string.Compare(colum.ColumnName, "TimeStamp", true) == 0)
					continue;
				destRow[colum.ColumnName] = sourceRow[colum.ColumnName];
			}
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			try
			{
				// A missing entry makes its cast throw; the exception becomes an alert and the
				// remaining fields keep their prior values.
				this._action = (FormAction)this.ViewState["FormAction"];
				this._sessionID = (Guid)this.ViewState["SessionID"];
				this._classID = (Guid)this.ViewState["ClassID"];
				this._fragmentID = (Guid)this.ViewState["FragmentID"];
				this._editControlPath = (string)this.ViewState["EditControl"];
				this._isSaved = (bool)this.ViewState["IsSaved"];
				this._readOnly = (bool)this.ViewState["ReadOnly"];
				// This works because base.LoadViewState has already restored the view-state entry
				// behind ObjectSessionID, the key the copy is stored under.
				this._fakeObject = (SPSObject)GetSessionData(_subKeyFakeObject);
			}
			catch (Exception exception)
			{
				RegisterStartupAlert(exception);
			}
		}
		protected override object SaveViewState()
		{
			try
			{

				// Fields are written before base.SaveViewState so they are part of the state it
				// saves.
				this.ViewState["FormAction"] = _action;
				this.ViewState["SessionID"] = _sessionID;
				this.ViewState["ClassID"] = _classID;
				this.ViewState["FragmentID"] = _fragmentID;
				this.ViewState["EditControl"] = _editControlPath;
				this.ViewState["IsSaved"] = _isSaved;
				this.ViewState["ReadOnly"] = _readOnly;
			}
			catch (Exception exception)
			{
				RegisterStartupAlert(exception);
			}
			return base.SaveViewState();
		}
		#endregion
		#endregion
		#region SPSBoundControlsContainer Members

		public string Key
		{
			get { return null; }
		}

		#region Data Members

		/// <summary>
		/// All the SpsControls will determine what they are bound to according to this property
		/// </summary>
		public SPSObject SpsObject
		{
			get
			{
				return _fakeObject;
			}
		}


		/// <summary>
		/// get the ObjectID
		/// </summary>
		public Guid ObjectID
		{
			get
			{
				return _fakeObject == null ? Guid.Empty : _fakeObject.ID;
			}
		}


		/// <summary>
		/// get the ObjectTypeID
		/// </summary>
		public Guid ObjectTypeID
		{
			get
			{
				return _fakeObject == null ? Guid.Empty : _fakeObject.TypeID;
			}
		}
		public int FragmentIndex
		{
			get
			{
				// Bound controls work on the copy, which holds one fragment of the class, at index
				// 0.
				return 0;
			}
		}
		public bool ReadOnly
		{
			get
			{
				return _readOnly;
			}
			set
			{
				_readOnly = value;
			}
		}
		public void WriteSpsObject()
		{
			if (DataObjectChanged != null)
			{
			}
		}
		public void LoadSpsObject()
		{ }
		public bool CheckSecurity(ISPSAttributeControl control)
		{
			// Returns true for read-only: the control's own flag, forced true when its class or
			// attribute name is empty or the data object's rights lack Read; a control with no
			// data object also counts as read-only.
			bool readOnly = (control is ISPSControl) ? ((ISPSControl)control).ReadOnly : false;
			if (control.DataObject == null) return true;
			AccessRights right = (!(string.IsNullOrEmpty(control.SpsClass) || string.IsNullOrEmpty(control.SpsAttribute)))
				? control.DataObject.AccessRights[control.SpsClass, control.SpsAttribute] : 0;
			if ((right & AccessRights.Read) == 0) readOnly = true;
			return readOnly;
		}
		#endregion

		#region Attached object members
		public SPSObject AttachedObject
		{
			get
			{
				return null;
			}
		}
		#endregion

		public event DataObjectChangedEventHandler DataObjectChanged;

		#endregion
		#region ISessionDataContainer Members
		public T GetSessionData<T>(string key)
		{
			return SessionDataContainerHelper.GetSessionData<T>(this.ObjectSessionID, key);
		}

		public object GetSessionData(string subKey)
		{
			return GetSessionData<object>(subKey);
		}

		public T SetSessionData<T>(string key, T sessionData)
		{
			return SessionDataContainerHelper.SetSessionData<T>(this.ObjectSessionID, key, sessionData);
		}

		/// <summary>
		/// Returns the object ObjectSessionID
		/// </summary>
		public Guid ObjectSessionID
		{
			get
			{
				// A new sequential Guid is created on first access and kept in view state, so
				// later postbacks use the same session-data key.
				Guid? sessionID = this.ViewState["ObjectSessionID"] as Guid?;
				if (sessionID == null)
					this.ViewState["ObjectSessionID"] = SequentialGuid.NewSqlGuid();
				return (Guid)this.ViewState["ObjectSessionID"];
			}
		}
		#endregion

		protected virtual void ClearTemporarySessionData()
		{
			// Removes session data stored under ObjectSessionID, including the stored copy object.
			SessionDataContainerHelper.Clear(this.ObjectSessionID);
		}
	}
}
