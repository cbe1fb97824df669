/*
 * Shows one attribute of the SPS data object from the enclosing bound-controls container as the
 * text of a link button. The Load handler sets the read-only state from the container's security
 * check, then fills the text through RefreshControl. After load, the control subscribes to the
 * container so its Apply and Refresh events fill the text again. Invalid bindings and read errors
 * show up as an error tooltip, and invalid bindings also make the button read-only.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using System.Text;
using System.Web.SessionState;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsLinkButton : LinkButton, ISPSAttributeControl, ISPSControl
	{
		#region Variables

		private string objectTypeName;			// Object (ObjectTypeName) of SPSObject
		private string objectClassName;	// Class (Client, Locations, ...) of SPSObject
		private string objectAttributeName;		// Attribute name (Name, First_name, ...) of SPSEntity

		#endregion Variables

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
			// During client callbacks the control is left untouched.
			if (Page.IsCallback)
                return;

			if (!this.IsValid)
			{
				// The validator message is HTML-encoded into the tooltip, and the button is
				// disabled.
				this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(SPSObjectBoundValidator.GetErrorMessage(this.ID, this));
				ReadOnly = true;
			}
			else
			{
				try
				{
					// The value is HTML-encoded before it becomes the link text, so markup
					// characters in the data appear as plain text.
					Text = HtmlEncoder.HtmlEncode(DataObject[objectClassName][objectAttributeName].ToString());
				}
				catch (Exception ex)
				{
					// A read failure keeps the previous text and shows the message in the tooltip.
					this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
				}
			}
		}

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);

			Load += new System.EventHandler(this.SpsLinkButton_Load);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			// base.OnLoad raises Load first, so the Load handler has filled the text before this
			// subscription is made.
			if (this.Container != null)
			{
				this.Container.DataObjectChanged += new DataObjectChangedEventHandler(this.Container_DataObjectChanged);
			}
		}

        #endregion Methods


		#region Event Handlers

		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			// Only Apply and Refresh events fill the text again; other container events are
			// ignored.
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
			{
				RefreshControl();
			}
		}
        
		private void SpsLinkButton_Load(object sender, System.EventArgs e)
		{
			// Security is checked before the text is filled. Afterwards, RefreshControl can only
			// make the button more restricted, and only when the binding is invalid.
			ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);

			RefreshControl();
		}

		#endregion Event Handlers
	}
}
