/*
 * Binds a hyperlink's target URL to one attribute of the SPS data object from the enclosing
 * bound-controls container. The Load handler sets NavigateUrl from the attribute and decides the
 * read-only state from the container and the object's access rights. After load, the control
 * subscribes to the container so its Apply and Refresh events set the URL again through
 * RefreshControl. When validation fails, the link is made read-only and an error Tooltip attribute
 * is added at prerender.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsHyperLink : HyperLink, ISPSAttributeControl, ISPSControl
	{
		#region Variables

		protected string objectTypeName;			// Object (ObjectTypeName) of SPSObject
		protected string objectClassName;	// Class (Client, Locations, ...) of SPSObject
		protected string objectAttributeName;		// Attribute name (Name, First_name, ...) of SPSEntity

		#endregion Variables

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public SpsHyperLink()
		{
		}

		#endregion Constructors

		#region Properties

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The object type within the SPS database that is to be bound to the control.")
        ]
		public string SpsType
		{
			get { return objectTypeName; }
			set { objectTypeName = value; }
		}

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The object class that contains the attribute to be bound to the control.")
        ]
		public string SpsClass
		{
			get { return objectClassName; }
			set	{ objectClassName = value; }
		}

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The attribute to be bound to the control.")
        ]
		public string SpsAttribute
		{
			get { return objectAttributeName; }
			set { objectAttributeName = value; }
		}

		public bool IsValid
		{
			get
			{
				return SPSObjectBoundValidator.IsValid(this);
			}
		}

		public SPSObject DataObject
		{
			get
			{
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

		// Defines readonly status of the control
        [
            Browsable(true),
            DefaultValue(false),
            Category("SPS Behavior"),
            Description("True if the control cannot be changed.")
        ]
		public bool ReadOnly
		{
			// Read-only is the inverse of Enabled.
			get { return !Enabled; }
			set { Enabled = !value; }
		}

		#endregion Properties
    
		#region Methods
		/// <summary>
		/// Invalidates the control to read it again from SPS data object.
		/// </summary>
		public virtual void RefreshControl()
		{
			// Client callbacks are skipped. Only the URL is set here; the read-only state stays as
			// the Load handler left it.
			if (!Page.IsCallback)
			{
				if (this.IsValid)
				{
					// The attribute value's string form becomes the URL unchanged.
					NavigateUrl = DataObject[objectClassName][objectAttributeName].ToString();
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

			Load += new EventHandler(SpsHyperLink_Load);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			// base.OnLoad has already raised Load, so the Load handler runs before this
			// subscription is made.
			if (this.Container != null)
			{
				this.Container.DataObjectChanged += new DataObjectChangedEventHandler(this.Container_DataObjectChanged);
			}
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			if (!IsValid)
			{
				ReadOnly = true;
				string message = SPSObjectBoundValidator.GetErrorMessage(this.ID, this);
				// The error is written as a raw Tooltip HTML attribute, with the validator message
				// HTML-encoded.
				this.Attributes["Tooltip"] = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(message);
				System.Diagnostics.Trace.WriteLine("Error evaluating expression:" + message, "BOUNDCONTROL");
			}
			base.OnPreRender(e);
		}
		#endregion Methods

		#region Event Handlers
		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
			{
				RefreshControl();
			}
		}
                
		private void SpsHyperLink_Load(object sender, System.EventArgs e)
		{
			if (!IsValid)
			{
				ReadOnly = true;
			}
			else
			{
				try
				{
					NavigateUrl = DataObject[objectClassName][objectAttributeName].ToString();
				}
				catch (Exception ex)
				{
					// A failed read leaves NavigateUrl unchanged and puts the message in the
					// Tooltip attribute; the read-only checks below still run.
					this.Attributes["Tooltip"] = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
				}

				// The |= can only turn read-only on: a read-only container forces it, but a
				// writable container never clears an existing read-only state.
				ReadOnly |= SPSBoundControlsContainerHelper.GetContainer(this).ReadOnly;

				// Example: class rights 7 and attribute rights 6 give 7 & 1 = 1 and 6 & 1 = 0, so
				// the attribute check makes the link read-only. Both values need their lowest bit
				// set for the link to stay editable.
				if (!ReadOnly)
					if (((int)DataObject.AccessRights[SpsClass.ToString()] & 1) == 0 || ((int)DataObject.AccessRights[SpsClass.ToString(), SpsAttribute.ToString()] & 1) == 0)
						ReadOnly = true;
			}
		}
		#endregion Event Handlers
	}
}
