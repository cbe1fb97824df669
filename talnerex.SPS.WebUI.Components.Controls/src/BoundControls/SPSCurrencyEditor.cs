#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.WebDataInput;
using log4net;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.Currency;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// Bound control that edits a currency amount attribute of the container's data object.
	/// </summary>
	public class SPSCurrencyEditor : CurrencyEditor, ISPSAttributeControl
	{
		#region Fields
		private static ResHelper _res = GRM.GetHelper(typeof (SPSCurrencyEditor));
		/// <summary>
		///    Type name of the object for the sps control
		/// </summary>
		private string _objectTypeName;

		/// <summary>
		///    Class name of the object for the sps control
		/// </summary>
		private string _objectClassName;

		/// <summary>
		///    Attribute name of the sps control
		/// </summary>
		private string _objectAttributeName;

		#endregion

		#region Public Properties

		/// <summary>
		///    Gets or sets the object type name of the object to show in this control.
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
			get { return _objectTypeName; }
			set { _objectTypeName = value; }
		}

		/// <summary>
		///    Gets or sets the object class name of the object to show in this control.
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
		{
			get { return _objectClassName; }
			set { _objectClassName = value; }
		}

		/// <summary>
		///    Gets or sets the object attribute name of the object to show in this control.
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The attribute to be bound to the control.")]
		public string SpsAttribute
		{
			get { return _objectAttributeName; }
			set { _objectAttributeName = value; }
		}

		/// <summary>
		///    Check if control is bound to a valid entry
		/// </summary>
		public bool IsValid
		{
			get { return SPSObjectBoundValidator.IsValid(this); }
		}

		/// <summary>
		///    Gets the data object asociated with this control.
		/// </summary>
		public SPSObject DataObject
		{
			get
			{
				var container = SPSBoundControlsContainerHelper.GetContainer(this);
				return container != null ? container.SpsObject : null;
			}
		}

		/// <summary>
		///     Refreshes the control
		/// </summary>
		public virtual void RefreshControl()
		{
			if (Page.IsCallback) return;
			if (!IsValid)
			{
				ReadOnly = true;
			}
			else
			{
				ReadValueFromDataObject();
			}
		}

		#endregion

		public int FragmentIndex
		{
			get { return SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex; }
		}

		protected override void OnLoad(EventArgs e)
		{
			// Only a postback raised by the client-side "ChangedGlobalCurrencySymbol" event with a
			// code that differs from the current one is applied. The new code is pushed to both
			// this control and the shared currency container, so sibling editors pick it up.
			if (!string.IsNullOrEmpty(Page.Request["__EVENTTARGET"]) &&
				Page.Request["__EVENTTARGET"]=="ChangedGlobalCurrencySymbol" &&
			    Page.Request["__EVENTARGUMENT"] != CurrencyCode)
			{
				CurrencyCode= CurrencyManagerHelper.GetContainer(this).CurrencyCode = Page.Request["__EVENTARGUMENT"];
			}
			// The handler is attached on every request because event subscriptions do not survive
			// the postback.
			if (Container != null)
			{
				Container.DataObjectChanged += Container_DataObjectChanged;
			}
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The client script finds the editor through this global variable name, built from
			// class and attribute, for example "g_Incident_Cost" for class Incident and attribute
			// Cost.
			WebCurrencyEdit.Attributes.Add("GlobalVar",$"g_{SpsClass}_{SpsAttribute}");
			Attributes.Add("AttributeName", SpsAttribute);
			Attributes.Add("ClassName", SpsClass);

			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SPSCurrencyEditor.js", false);
			// The script key includes ClientID so each editor on the page registers its own change
			// handler instead of the first one suppressing the rest.
			Page.ClientScript.RegisterStartupScript(GetType(),
				$"RegisterCurrencyControlChanged{ClientID}", $"$(function() " +
															  $"{{  " +
															  $"	ChangeHandlerCurrencyEditor('{WebCurrencyEdit.ClientID}');" +
															  $"}}); ",true);
			base.OnPreRender(e);
		}

		#region Member Functions

		/// <summary>
		/// Inside a DataObjectDlg the dialog's Action decides. Elsewhere only an "Action=Create"
		/// query or form value means Create, and anything else, including a missing value, means
		/// Modify.
		/// </summary>
		protected FormAction FormAction
		{
			get
			{
				if (Page is DataObjectDlg)
				{
					if (((DataObjectDlg) Page).Action == FormAction.Create)
					{
						return FormAction.Create;
					}
					return FormAction.Modify;
				}
				if (!string.IsNullOrEmpty(Page.Request["Action"]))
				{
					if (Page.Request["Action"] == "Create")
					{
						return FormAction.Create;
					}
				}

				return FormAction.Modify;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// The Load handler is wired before base.OnInit so it is in place before the Load phase
			// runs.
			Load += SPSCurrencyEditor_Load;
			base.OnInit(e);

			// The required state is refreshed after base initialisation, once the control's
			// settings are applied.
			SPSBoundControlsHelper.UpdateRequiredState(this);
		}

		protected override void OnCurrencyChanged()
		{
			try
			{
				// The chosen currency is stored on the shared container so other bound controls
				// and later reads see the same code.
				CurrencyManagerHelper.GetContainer(this).CurrencyCode = CurrencyCode;
			}
			catch (Exception ex)
			{
				TraceException(ex);
				ToolTip = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
			}

			base.OnCurrencyChanged();
		}

		protected override void OnValueChanged()
		{
			try
			{
				var schemaAttribute = GetSchemaAttribute(_objectAttributeName);
				try
				{
					// Null, empty text and NaN all count as "no value". They are written as DBNull
					// unless the schema attribute disallows nulls.
					object userData = Value;
					if (userData == null || string.IsNullOrEmpty(Convert.ToString(userData)) || (userData is double && Double.IsNaN((double) userData)))
					{
						// Empty or null value --> check if the value is nullable
						if (schemaAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
							throw new Exception(String.Format(GRM.GetString("BoundControls.SpsTextBox.DBNullNotAllowed"), GetAttributeDisplayName(schemaAttribute)));

						WriteTextBoxValue(DBNull.Value); //Write null value to SPS
					}
					else
					{
						decimal value;
						// TryParse uses the current culture, so a value the editor formats
						// differently from that culture is rejected as not decimal.
						bool isValid=decimal.TryParse(userData.ToString(),out value);
						if (isValid)
						{
							WriteTextBoxValue(value); //Write value to SPS
						}
						else
						{
							throw new Exception( userData + " " + GRM.GetString("BoundControls.SpsTextBox.NotDecimal"));
						}
					}
				}
				catch (Exception ex)
				{
					// On a conversion or write failure the editor is reset to the stored value and
					// the error is added to the row instead of being thrown.
					WriteTextBoxValueRollBack();
					var errorString = String.Format("\n{0}\n{1} = '{2}', {3} = '{4}'. ({5}.{6})", ex.Message,
						GRM.GetString("BoundControls.SpsTextBox.ClassName"), _objectClassName,
						GRM.GetString("BoundControls.SpsTextBox.AttributeName"), GetAttributeDisplayName(schemaAttribute),
						_objectClassName, _objectAttributeName);
					SetDataSetError(errorString);
				}

				// The base event runs only after the data object has been updated, or after the
				// error has been recorded.
				base.OnValueChanged();
			}
			catch (Exception ex)
			{
				WriteTextBoxValueRollBack();
				TraceException(ex);
				ToolTip = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
			}
		}

		/// <summary>
		/// For a new record the currency is either the global default, locked, or the user's
		/// profile currency, editable. The user currency is used only when the type's
		/// "UseUserCurrency" meta info parses as true. For an existing record only the lock state
		/// is set.
		/// </summary>
		private void CheckCurrency(FormAction action)
		{
			if (DataObject != null)
			{
				var useUserCurrency =
					 SPSDataEngineSchemaReader.TypeGetMetaInfo(DataObject.TypeID, "UseUserCurrency");

				if (action == FormAction.Create)
				{
					if (string.IsNullOrEmpty(useUserCurrency))
					{
						InitCurrency(GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode, true);
					}
					else
					{
						if (!ConvertHelper.ParseBool(useUserCurrency, false))
						{
							InitCurrency(GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode, true);
						}
						else
						{
							InitCurrency(UserProfileManager.Instance.GetUserProfile(Guid.Empty).Currency, false);
						}
					}
				}
				else
				{
					if (string.IsNullOrEmpty(useUserCurrency))
					{
						DisableChangeCurrency = true;
					}
					else
					{
						if (!ConvertHelper.ParseBool(useUserCurrency, false))
						{
							DisableChangeCurrency = true;
						}
						else
						{
							DisableChangeCurrency = false;
						}
					}
				}
			}
		}

		protected void SPSCurrencyEditor_Load(object sender, EventArgs e)
		{
			try
			{
				// On the first request with no container currency yet, the form's real action
				// decides. If the container already has a code, another editor has set it, so this
				// one is treated as Modify and only the lock state is set.
				if (!IsPostBack && string.IsNullOrEmpty(CurrencyManagerHelper.GetContainer(this).CurrencyCode))
					  CheckCurrency(FormAction);
				 else
				{
					if (!IsPostBack && !string.IsNullOrEmpty(CurrencyManagerHelper.GetContainer(this).CurrencyCode))
					{
						CheckCurrency(FormAction.Modify);
					}
				}
				AddClientField("_userIsChangingCurrencyMessage", _res.GetTypeString("userIsChangingCurrencyMessage"));

				// When the editor's field is absent from the posted form (first load, or posted by
				// another control), the value comes from the data object. Otherwise the posted
				// value is kept and only the shared currency code is applied.
				if (Page.Request.Form[WebCurrencyEdit.UniqueID] == null)
				{
					ReadValueFromDataObject();
				}
				else
				{
					var currencyCode = CurrencyManagerHelper.GetContainer(this).CurrencyCode;
					if (!string.IsNullOrEmpty(currencyCode))
					{
						CurrencyCode = currencyCode;
					}
				}
				var useUserCurrency =
					 SPSDataEngineSchemaReader.TypeGetMetaInfo(DataObject.TypeID, "UseUserCurrency");
				bool bUseUserCurrency;
				// An unparsable or missing meta value leaves bUseUserCurrency false, so the
				// currency code is cleared on the first request.
				bool.TryParse(useUserCurrency, out bUseUserCurrency);
				if (!bUseUserCurrency && !IsPostBack)
				{
					CurrencyCode = string.Empty;
				}
				// use bound container fragmentIndex property
				ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);

				var attribute = GetSchemaAttribute(_objectAttributeName);
				if (attribute != null)
				{
					// The editor's decimal places follow the schema attribute's precision.
					Precision = attribute.Precision;
				}
			}
			catch (Exception ex)
			{
				TraceException(ex);
				ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}
		}


		private void ReadValueFromDataObject()
		{            
			// An empty-string value is treated like null, so the editor shows no amount.
			var value = DataObject[_objectClassName, FragmentIndex][_objectAttributeName];
			if (value != null && !(value.ToString()==String.Empty))
			{
				Value = value;
			}
			else
			{
				Value = null;
			}
			var currencyCode = CurrencyManagerHelper.GetContainer(this).CurrencyCode;
			if (!string.IsNullOrEmpty(currencyCode))
			{
				CurrencyCode = currencyCode;
			}
			else
			{
				// Without a shared currency, the record's own code is read from the companion
				// attribute named with a "__CC" suffix, for example "Cost__CC".
				var newCurrencyCode =  Convert.ToString(DataObject[_objectClassName, FragmentIndex][$"{_objectAttributeName}__CC"]);
				if (!string.IsNullOrEmpty(newCurrencyCode))
				{
					CurrencyCode = newCurrencyCode;                    
				}
			}
		}

		protected override string DisplayName
		{
			get
			{
				SPSReaderAttribute schemaAttribute = GetSchemaAttribute(this._objectAttributeName);
				if (schemaAttribute != null)
				{
					return schemaAttribute.CultureInfo();
				}
				return base.DisplayName;
			}
		}

		/// <summary>
		/// Handle when the current container's data object is changed.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An instance of SpsDataObjectEventArgs which provides information about the event that occurred.</param>
		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			//Refresh when SpsState is DataObject changed
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
			{
				RefreshControl();
			}
		}

		/// <summary>
		///    checks if control is in an DataObjectContainer
		///    if so returns the containers. Otherwise returns null.
		/// </summary>
		protected ISPSBoundControlsContainer Container
		{
			get { return SPSBoundControlsContainerHelper.GetContainer(this); }
		}

		/// <summary>
		///    Gets the attribute schema of the control
		/// </summary>
		protected SPSReaderAttribute GetSchemaAttribute(string objectAttributeName)
		{
			try
			{
				//Read attribute information
				SPSReaderAttributeCollection attributesSchema =
					SPSDataEngineSchemaReader.ClassAttributeCollection(_objectClassName);
				SPSReaderAttribute schemaAttribute = attributesSchema[objectAttributeName];
				return schemaAttribute;
			}
			catch (Exception ex)
			{
				TraceException(ex);
				ReadOnly = true;
				return null;
			}
		}

		/// <summary>
		///    Write the input value in the TextControl to DataObject
		/// </summary>
		protected void WriteTextBoxValue(object userData)
		{
			// The value is written between BeginEdit and EndEdit so the change is committed as a
			// row edit.
			DataObject[_objectClassName, FragmentIndex].BeginEdit();
			DataObject[_objectClassName, FragmentIndex][_objectAttributeName] = userData;
			// this is necessary for client change events to be raised, otherwise DataObject[_objectClassName][_objectAttributeName] == userData returns true
			DataObject[_objectClassName, FragmentIndex].EndEdit();
		}

		/// <summary>
		///    Write current value to text box in case of an error
		/// </summary>
		private void WriteTextBoxValueRollBack()
		{
			if (!String.IsNullOrEmpty(_objectClassName) && !String.IsNullOrEmpty(_objectAttributeName))
			{
				try
				{
					var result = DataObject[_objectClassName, FragmentIndex][_objectAttributeName];
					Value = result;
				}
				catch (Exception ex)
				{
					SetDataSetError(ex.Message);
				}
			}
		}

		/// <summary>
		///    Set the error message to a dataset
		/// </summary>
		/// <param name="errorString">Error message</param>
		protected void SetDataSetError(string errorString)
		{
			errorString = string.Format("\n{0}", errorString);
			// The message is prepended only if the row does not already contain it, which stops
			// repeated postbacks from stacking the same error. For example, RowError "\nB" with
			// new error "A" becomes "\nA\n\nB".
			if (DataObject[_objectClassName, FragmentIndex].RowError.IndexOf(errorString) < 0)
			{
				errorString = errorString + "\n" + DataObject[_objectClassName, FragmentIndex].RowError;
				DataObject[_objectClassName, FragmentIndex].RowError = errorString;
			}
		}

		/// <summary>
		///    Get display name of an schema attribute
		/// </summary>
		/// <param name="schemaAttribute">Schema valid attribute</param>
		/// <returns>Display name of the attribute</returns>
		protected string GetAttributeDisplayName(SPSReaderAttribute schemaAttribute)
		{
			string displayName = string.Empty;

			//Attempt to get the display name for the last error
			try
			{
				// A missing display name is only traced, and an empty string is returned. A null
				// schemaAttribute also ends up here through the catch.
				displayName = schemaAttribute.CultureInfo();
				if (displayName == string.Empty)
					throw new Exception("No display name was defined for this attribute");
			}
			catch (Exception ex)
			{
				TraceException(ex);
			}

			return displayName;
		}

		private void TraceException(Exception exception)
		{
			Trace.WriteLine(
				string.Format("Failed to get attribute display name. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID,
					SpsClass, SpsAttribute, exception.Message + ". " + exception), "BOUNDCONTROL");
		}

		/// <summary>
		/// Initializes the Currency given the Currency Code.
		/// </summary>
		private void InitCurrency(string currencyCode, bool disable)
		{
			DisableChangeCurrency = disable;
			ChangeCurrencyCode(currencyCode);
		}
		#endregion
	}
}
