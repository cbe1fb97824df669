using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Diagnostics;
using talnerex.SPS.Contracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Resources;
using Strings = talnerex.SPS.Utility.ConvertHelper;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// The radiobutton list is an extension to the Asp.Net RadioButtonList control 
	/// and provices the same support as <see cref="SpsListControl"/> for binding to 
	/// SPS object attributes. 
	/// </summary>
	[ToolboxData("<{0}:SpsRadioButtonList runat=server></{0}:SpsRadioButtonList>")]
	public class SpsRadioButtonList : RadioButtonList, ISPSAttributeControl, ISPSControl
	{
		// **************************************************************
		// *** Fields
		private ListControlPickupItemsProvider _itemsProvider;
		
		private string objectTypeName;
		private string objectClassName;
		private string objectAttributeName;

		// **************************************************************
		// *** Constructor
		public SpsRadioButtonList()
		{
			// Fills the width of the parent by default; markup can still override it.
			Width = Unit.Percentage(100);
		}
		
		// **************************************************************
		// *** Properties
		#region Properties
		/// <summary>
		/// The object type that is bound to the control.
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
			get
			{
				return objectTypeName;
			}
			set
			{
				objectTypeName = value;
			}
		}

		/// <summary>
		/// The class that is bound to the control
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
		{
			get
			{
				return objectClassName;
			}
			set
			{
				objectClassName = value;
			}
		}

		/// <summary>
		/// The attribute that is bound to the control
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The attribute to be bound to the control.")]
		public string SpsAttribute
		{
			get
			{
				return objectAttributeName;
			}
			set
			{
				objectAttributeName = value;
			}
		}

		/// <summary>
		/// Whether the binding expression of the control is valid
		/// </summary>
		public bool IsValid
		{
			get
			{
				return SPSObjectBoundValidator.IsValid(this);
			}
		}

		/// <summary>
		/// The where clause to use with the <see cref="ListControlPickupItemsProvider"/> class.
		/// </summary>
		/// <value>The where clause for filtering the pickup items.</value>
		[Browsable(true), Category("SPS Behavior"), Description("A where clause filtering the values displayed in drop down (Classic ADO.NET syntax!).")]
		public string WhereClause
		{
			get
			{
				// Returns null when nothing was set, which the items provider receives unchanged.
				return (string) ViewState["WhereClause"];
			}
			set
			{
				ViewState["WhereClause"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [read only].
		/// </summary>
		/// <value><c>true</c> if [read only]; otherwise, <c>false</c>.</value>
		[Browsable(true), DefaultValue(false), Category("SPS Behavior"), Description("True if the control cannot be changed.")]
		public bool ReadOnly
		{
			get
			{
				// ReadOnly is only a view of Enabled, so anything that sets Enabled also changes
				// ReadOnly.
				return !Enabled;
			}
			set
			{
				Enabled = !value;
			}
		}
		#endregion

		// **************************************************************
		// *** Public Methods

		/// <summary>
		/// Refreshes control with currently selected item value.
		/// </summary>
		public virtual void RefreshControl()
		{
			// when the control is validating, this should be already dealt with
			if(!Page.IsCallback)
			{
				if(IsValid)
				{
					ReadSelectedValueFromDataObject();
				}
				else
				{
					ReadOnly = true;
				}
			}
		}

		/// <summary>
		/// Gets the current <see cref="SPSObject"/> that contains the instance of the class that the
		/// control property using its expression points to. If the <see cref="SPSObject"/> is not found,
		/// a <c>null</c> is returned.
		/// </summary>
		/// <value>The current <see cref="SPSObject"/>.</value>
		/// <exception cref="SPSBoundControlException">Container of type ISPSBoundControlContainer not found</exception>
		public SPSObject DataObject
		{
			get
			{
				return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
			}
		}
		
		#region Properties
		protected ISPSBoundControlsContainer Container
		{
			get { return SPSBoundControlsContainerHelper.GetContainer(this); }
		}

	    public PickupSortType SortBy
        {
            get
            {
                var sortBy = ViewState["_SortBy"];
                // Defaults to sorting by display string when no sort order was stored in
                // ViewState.
                return (sortBy != null) ? (PickupSortType)sortBy : PickupSortType.DisplayString;
            }
            set
            {
                ViewState["_SortBy"] = value;
            }
        }

        #endregion

        #region Events

        protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			Load			+= new EventHandler(SpsRadioButtonList_Load);
			SelectedIndexChanged	+= new EventHandler(SpsRadioButtonList_SelectedIndexChanged);

			// initialize the pickup items provider
			if (!IsValid)
			{
				ReadOnly = true;
				return;
			}
			ObjectAttribute attr = SPSDataEngineSchemaReader.ObjectClasses[objectClassName].AttributeTable[objectAttributeName];
			// A provider is created only for attributes that relate to another class; for any
			// other attribute _itemsProvider stays null and the Load handler fails when the list
			// is empty.
			if (attr != null && attr.RelationOtherSide != null)
			{
				// initialize the provider
				_itemsProvider = new ListControlPickupItemsProvider(this, attr);
			}
		}

		/// <summary>
		/// This method performs the following actions:
		/// - it registers the ContainerDataObjectChanged event handler.
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnLoad Event</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// register the changed events for 
			if (Container != null)
			{
				// Subscribed on every load, so Apply and Refresh on the container re-read the
				// selection from the data object.
				Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
			}
		}

		/// <summary>
		/// Exception handling is performed if there is a faulty expression string in the control property.
		/// In this case the control is displayed as a readonly, and an tooltip is set to display the error.
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnPreRender Event</param>
		protected override void OnPreRender(EventArgs e)
		{
			if(!IsValid)
			{
				string errorMessage = SPSObjectBoundValidator.GetErrorMessage(this.ID,this);
				ReadOnly = true;
				this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(errorMessage);
				Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression")+ errorMessage,"BOUNDCONTROL");
			}
			base.OnPreRender (e);
		}
		#endregion

		// **************************************************************
		// *** CSharp EventMethods	
		#region event handlers

		/// <summary>
		/// Bind the control to the SPS and add items to the selection list.
		/// </summary>
		private void SpsRadioButtonList_Load(object sender, EventArgs e)
		{
			//Don't bind of control is invalid
			if(!IsValid)
			{
				ReadOnly = true;
				return;
			}

			try
			{
				// A posted selection wins over the stored attribute value, so user input is not
				// overwritten on postback.
				string curItemValue = (!string.IsNullOrEmpty(SelectedValue)) ? SelectedValue : Strings.ParseString(DataObject[objectClassName][objectAttributeName]);
			
				// Items are built only once; after that they come back from ViewState, so the
				// where clause and sort order only take effect on the first build.
				if (Items.Count == 0)
				{
					_itemsProvider.Value = curItemValue;
					_itemsProvider.WhereClause = WhereClause;
					_itemsProvider.SortType = SortBy;
					Items.AddRange(_itemsProvider.ListItems);
				}

				// record the current value - might be null
				if (DataObject[objectClassName][objectAttributeName] == DBNull.Value && SelectedIndex != -1)
				{
					DataObject[objectClassName][objectAttributeName] = Items[SelectedIndex].Value;
				}

				ReadSelectedValueFromDataObject();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID, SpsClass, SpsAttribute, ex),"BOUNDCONTROL");
				ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}
			//set readonly depending of user rights
			ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
		}

		private void ReadSelectedValueFromDataObject()
		{
			// When no item matches the stored value, FindByValue returns null and IndexOf gives
			// -1, which clears the selection.
			ListItem curItem = Items.FindByValue(DataObject[objectClassName][objectAttributeName].ToString());
			SelectedIndex = Items.IndexOf(curItem);
		}

		/// <summary>
		/// Handles the DataObjectChanged event of the Container control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Dialogs.DataObjectChangedEventArgs"/> instance containing the event data.</param>
		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
			{
				// re-read item from data object
				RefreshControl();
			}
		}


		/// <summary>
		/// Selects the index changed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void SpsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// update property value
			DataObject[objectClassName][objectAttributeName] = SelectedItem.Value;
		}
		#endregion
	
	}
}
