/*
 * Binds a drop-down list to one attribute of the SPS data object that the enclosing bound-controls
 * container supplies, showing the stored value as the selection and writing selection changes
 * back. OnInit resolves the schema attribute and builds the pickup items provider. The Load
 * handler matches the posted or stored value against the items that Reload fills, and the
 * container's Apply and Refresh events repeat that match through RefreshControl. Reload always
 * puts a placeholder with the value "null" at index 0. When the stored value has no matching item,
 * the IsItemNull and FirstItem view-state entries keep it, so SelectedValue still returns it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Util;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer.Schema.Internal;
using Valnonex.Web.UI.Controls.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsDropDown : System.Web.UI.WebControls.DropDownList, ISPSAttributeControl, ISPSControl
	{
		/// <summary>
		/// Shared resource helper for this type; Reload takes the placeholder's display text from
		/// it.
		/// </summary>
		private static readonly talnerex.SPS.WebUI.Resources.ResHelper Res = talnerex.SPS.WebUI.Resources.GRM.GetHelper(typeof (SpsDropDown));

		#region Variables
		protected string ObjectTypeName;
		protected string ObjectClassName;
		protected string ObjectAttributeName;

		/// <summary>
		/// The value the Load handler selects when nothing was posted, or the posted value it
		/// adopts; Reload also hands it to the items provider. It is not kept across requests.
		/// </summary>
		private string _presetValue;
		/// <summary>
		/// Created in OnInit from the schema attribute, so Reload cannot work before OnInit has
		/// run.
		/// </summary>
		private ListControlPickupItemsProvider _itemsProvider = null;
		#endregion

		#region Properties

		[
			System.ComponentModel.Browsable(true),
			System.ComponentModel.Category("SPS Data Source"),
			System.ComponentModel.Description("The object type within the SPS database that is to be bound to the control.")
		]
		public string SpsType
		{
			get
			{
				return ObjectTypeName;
			}
			set
			{
				ObjectTypeName = value;
			}
		}

		[
			System.ComponentModel.Browsable(true),
			System.ComponentModel.Category("SPS Data Source"),
			System.ComponentModel.Description("The object class that contains the attribute to be bound to the control.")
		]
		public string SpsClass
		{
			get
			{
				return ObjectClassName;
			}
			set
			{
				ObjectClassName = value;
			}
		}

		[
			System.ComponentModel.Browsable(true),
			System.ComponentModel.Category("SPS Data Source"),
			System.ComponentModel.Description("The attribute to be bound to the control.")
		]
		public string SpsAttribute
		{
			get
			{
				return ObjectAttributeName;
			}
			set
			{
				ObjectAttributeName = value;
			}
		}

		public bool IsValid
		{
			get
			{
				return SPSObjectBoundValidator.IsValid(this);
			}
		}
		
		public PickupSortType SortBy
		{
			get
			{
				// Kept in view state, and sorts by display string when it has never been set.
				return (PickupSortType)(ViewState["_SortBy"] ?? PickupSortType.DisplayString);
			}
			set
			{
				ViewState["_SortBy"] = value;
			}
		}

		[
			System.ComponentModel.Browsable(true),
			System.ComponentModel.Category("SPS Behavior"),
			System.ComponentModel.Description("A where clause filtering the values displayed in drop down (Classic ADO.NET syntax!).")
		]
		public string WhereClause
		{
			get
			{
				// Kept in view state so it survives postbacks; Reload passes it to the items
				// provider on every reload.
				return ViewState["WhereClause"] as string;
			}
			set
			{
				ViewState["WhereClause"] = value;
			}
		}

		public SPSObject DataObject
		{
			get
			{
				// The container is looked up again on every access; no reference to it is cached.
				return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
			}
		}

		protected ISPSBoundControlsContainer Container
		{
			get
			{
				return SPSBoundControlsContainerHelper.GetContainer(this);
			}
		}

		[
			System.ComponentModel.Browsable(true),
			System.ComponentModel.DefaultValue(false),
			System.ComponentModel.Category("SPS Behavior"),
			System.ComponentModel.Description("True if the control cannot be changed.")
		]
		public bool ReadOnly
		{
			get
			{
				// Read-only is simply the inverse of Enabled, so disabling the control by any
				// route also makes it read-only.
				return !Enabled;
			}
			set
			{
				Enabled = !value;
			}
		}
		#endregion Properties
    
		#region Methods
		
		/// <summary>
		/// Invalidates the control to read it again from SPS data object.
		/// </summary>
		public virtual void RefreshControl()
		{
			// Client callbacks are skipped. Otherwise the items are rebuilt and the stored value
			// is selected again.
			if (!Page.IsCallback)
			{
				if (this.IsValid)
				{
					Reload();

					object dbValue = this.SelectedDbValue;
					string dbString = dbValue == null || dbValue is System.DBNull ? null : dbValue.ToString();
					// Example: a stored 7 with items only for 3 and 5 finds no match, so FirstItem
					// becomes "7" and the placeholder at index 0 is selected. The SelectedIndex
					// setter then passes SelectedValue, which returns "7", to AssignValue.
					// AssignValue finds it equal to the stored value and writes nothing, so the
					// unlisted value survives.
					ListItem item = dbString != null ? Items.FindByValue(dbString) : null;
					if (item == null)
					{
						IsItemNull = true;
						FirstItem = dbString;
						this.SelectedIndex = 0;
					}
					else
					{
						this.SelectedIndex = Items.IndexOf(item);
					}

				}
				else
				{
					ReadOnly = true;
				}
			}
		}

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);

			this.CssClass = "SPSDropDown";

			Load += new EventHandler(SpsDropDown_Load);
			SelectedIndexChanged += new EventHandler(SpsDropdown_SelectedIndexChanged);

			// ObjectClassName and ObjectAttributeName must already be set at this point, normally
			// from markup, because this schema lookup uses them.
			ObjectAttribute attribute = SPSDataEngineSchemaReader.ObjectClasses[ObjectClassName].AttributeTable[ObjectAttributeName];

			_itemsProvider = new ListControlPickupItemsProvider(this, attribute);

			SPSBoundControlsHelper.UpdateRequiredState(this, null);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			// base.OnLoad raises Load first, so the Load handler has already run before this
			// subscription is made.
			if (this.Container != null)
			{
				this.Container.DataObjectChanged += new DataObjectChangedEventHandler(this.Container_DataObjectChanged);
			}
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			if(!IsValid)
			{
				ReadOnly = true;
				string message = SPSObjectBoundValidator.GetErrorMessage(this.ID, this);
				this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(message);
				System.Diagnostics.Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression")+message, "BOUNDCONTROL");
			}
			else
			{
				ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsDropdown.js", false);
				// Firefox gets a change listener through a startup script; other browsers get an
				// onpropertychange attribute instead.
				if (ClientRequestHelper.IsFirefox(Page))
				{
					RegisterFfOnPropertyChangeScript();
				}
				else
				{
					Attributes.Add("onpropertychange", "OnChangeHandlerDropDown(this)");
				}
                // Example: class Client and attribute Name give GlobalVar = g_Client_Name, which
                // the client script reads together with AttributeName and ClassName.
                string rvar = string.Format("g_{0}_{1}", SpsClass, SpsAttribute);

                Attributes.Add("GlobalVar", rvar);
				Attributes.Add("AttributeName", SpsAttribute);
				Attributes.Add("ClassName", SpsClass);
			}
			base.OnPreRender(e);
		}

		private void RegisterFfOnPropertyChangeScript()
		{
			// The key includes ClientID, so each drop-down registers its own listener once. The
			// doubled braces are literal braces for string.Format, and the final true wraps the
			// code in script tags.
			Page.ClientScript.RegisterStartupScript(GetType(), "RegisterOnPropertyChangeEvent" + ClientID,
													string.Format(
														@"var oElement = document.getElementById('{0}');
				if (oElement)
				{{
					oElement.addEventListener('change', function () 
					{{ 
						ChangeHandlerDropDown(this);
					}},false);
				}}", ClientID), true);
		}

		private string FirstItem
		{
			get
			{
				// A null entry reads as the empty string. So when RefreshControl stores a null
				// FirstItem, SelectedValue returns "", which AssignValue treats like the
				// placeholder.
				return (ViewState["FirstItem"] ?? String.Empty) as string;
			}
			set
			{
				ViewState["FirstItem"] = value;
			}
		}

		private bool IsItemNull
		{
			get
			{
				// True when the placeholder at index 0 stands for the stored value rather than for
				// a chosen item. It is kept in view state across postbacks.
				return (bool)(ViewState["IsItemNull"] ?? false);
			}
			set
			{
				ViewState["IsItemNull"] = value;
			}
		}

		private void SpsDropDown_Load(object sender, System.EventArgs e)
		{
			if(!IsValid)
			{
				ReadOnly = true;
			}
			else
			{
				try
				{
					// Browsers do not submit a disabled select, so a read-only control takes its
					// posted value from a form field named UniqueID plus HiddenField.
					string selectedValue = ReadOnly ? Page.Request.Form[UniqueID + "HiddenField"] : Page.Request.Form[UniqueID];
					// The placeholder posts the literal string null, which counts as nothing
					// posted.
					if (selectedValue == "null") selectedValue = null;

					// "First item is null" feature. Gets preset value from db.
					if (selectedValue == null)
					{
						object dbValue = SelectedDbValue;
						if (dbValue == DBNull.Value)
						{
							IsItemNull = true;
						}
						else
						{
							_presetValue = dbValue.ToString();
						}
					}
					else if (IsItemNull || (ReadOnly && FirstItem != selectedValue))
					{
						// Affects postback mechanism when the drop down list is readonly.
						_presetValue = selectedValue;
					}

					// On postback the items normally come back from view state, so the list is
					// rebuilt only when it is empty; Reload passes the preset chosen above to the
					// provider.
					if (Items.Count == 0)
						Reload();

					if (selectedValue == null)
					{
						// With nothing posted, the preset from the database is selected. If no
						// item has that value, the placeholder is chosen and FirstItem keeps the
						// preset, so SelectedValue still reports it.
						ListItem li = Items.FindByValue(_presetValue);
						if (li == null)
						{
							IsItemNull = true;
							FirstItem = _presetValue;
							SelectedIndex = 0;
						}
						else
						{
							SelectedIndex = Items.IndexOf(li);
						}
						

					}
					else if (IsItemNull || (ReadOnly && FirstItem != selectedValue))
					{
						// A posted value is adopted when the placeholder was standing in, or when
						// a read-only control posts something other than FirstItem. Its item is
						// selected and the value is written to the data object.
						IsItemNull = false;
						ListItem li = Items.FindByValue(_presetValue);
						SelectedIndex = Items.IndexOf(li);
						AssignValue(SelectedValue);
					}

					// The container's security check decides the final read-only state, overriding
					// whatever was set earlier.
					ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
				}
				catch(Exception ex)
				{
					Trace.WriteLine(String.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", this.ID, SpsClass, SpsAttribute, ex), "BOUNDCONTROL");
					this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
				}
			}
		}

		public void Reload()
		{
			Items.Clear();
			// The placeholder always sits at index 0 with the value null, which AssignValue turns
			// into DBNull.
			Items.Add(new ListItem((string)Res.GetTypeString("SelectValue"), "null"));

			_itemsProvider.Value = _presetValue;
			_itemsProvider.WhereClause = WhereClause;
			_itemsProvider.SortType = SortBy;

			// The items are copied into a list so FilterItems handlers can add or remove entries
			// before they reach the control.
			List<ListItem> items = new List<ListItem>(_itemsProvider.ListItems);

			RaiseFilterItems(new ListItemsEventArgs(items));

			Items.AddRange(items.ToArray());
		}

		#endregion Methods

		#region Event Handlers
		private void SpsDropdown_SelectedIndexChanged(object sender, EventArgs e)
		{
			AssignValue(SelectedValue);
		}

		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			// Only Apply and Refresh events reload the control; other container events are
			// ignored.
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
			{
				RefreshControl();
			}
		}

		private void AssignValue(string value)
		{
			try
			{
				// A write happens only when the value differs from the stored one, so selecting
				// the current value again leaves the data object untouched.
				if (!(SelectedDbValue != DBNull.Value && SelectedDbValue.ToString() == value))
				{
					if (value == "null" || string.IsNullOrEmpty(value))
					{
						// Constraint checking is switched off for the whole dataset of the data
						// object, not just this attribute, before DBNull is stored.
						DataObject.ObjectDataSet.EnforceConstraints = false;
						SelectedDbValue = DBNull.Value;
					}
					else
					{
						SelectedDbValue = value;
					}
				}
			}
			catch (Exception ex)
			{
				// A write failure is only traced, and the selection stays as chosen.
				System.Diagnostics.Trace.WriteLine("Cannot write drop down value.\n" + ex, "BOUNDCONTROL");
			}
		}
		#endregion Event Handlers

		#region Filter
		public event EventHandler<ListItemsEventArgs> FilterItems;

		protected virtual void RaiseFilterItems(ListItemsEventArgs e)
		{
			// Copying the delegate first means the null check and the call use the same handler
			// list.
			EventHandler<ListItemsEventArgs> events = FilterItems;
			if (events != null)
			{
				events(this, e);
			}
		}
		#endregion

		public object SelectedDbValue
		{
			get
			{
				return DataObject[ObjectClassName][ObjectAttributeName];
			}
			// The setter is private and only AssignValue calls it, so every write to the bound
			// attribute goes through AssignValue's comparison.
			private set
			{
				DataObject[ObjectClassName][ObjectAttributeName] = value;
			}
		}

		public override int SelectedIndex
		{
			get
			{
				return base.SelectedIndex;
			}
			set
			{
				base.SelectedIndex = value;
				// Index 0 is the placeholder, so selecting it sets IsItemNull. Every index change
				// is also written to the data object.
				IsItemNull = value == 0;
				AssignValue(SelectedValue);

			}
		}

		public override string SelectedValue
		{
			get
			{
				// While the placeholder stands in, the remembered FirstItem is returned instead of
				// the placeholder's null value.
				if (IsItemNull)
				{
					return FirstItem;
				}
				return base.SelectedValue;
			}
			set
			{
				base.SelectedValue = value;
				// Only a value that has a matching item clears the flag and is written, through
				// the SelectedIndex setter and then AssignValue.
				ListItem item = Items.FindByValue(value);
				if (item != null)
				{
					IsItemNull = false;
					SelectedIndex = Items.IndexOf(item);

					AssignValue(value);

				}
			}
		}
	}
}
