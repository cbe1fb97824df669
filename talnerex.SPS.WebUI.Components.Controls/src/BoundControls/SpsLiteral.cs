using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

using talnerex.SPS.WebUI.Components;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using System.Diagnostics;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// A simple label/literal control, with no background or foreground, that can bind to an SPS 
	/// object attribute
	/// </summary>
	public class SpsLiteral : Literal, ISPSAttributeControl
	{
		private string objectTypeName;
		private string objectClassName;
		private string objectAttributeName;


		#region Properties
		/// <summary>
		/// The object type that is bound to the control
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

        public SPSObject DataObject
        {
            get
            {                
                // The value is read from the fragment given by FragmentIndex, so each repeated
                // fragment shows its own row.
                return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
            }
        }

        public int FragmentIndex
        {
            get
            {
                return SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex;
            }
        }

		#endregion
	


		#region Events

        // **************************************************************
		// *** CSharp EventMethods	
		#region event handlers
		/// <summary>
		/// initialize the control - this performs the following actions:
		/// - it registers the event handler for the page load event.
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnInit Event</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			Load			+= new EventHandler(SpsTextBox_Load);
		}

		/// <summary>
		/// Exception handling is performed if there is a faulty expression string in the control property. 
		/// Than the exception message ist displayed in the Label's Text property to inforn the developer.
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnPreRender Event</param>
		protected override void OnPreRender(EventArgs e)
		{
			if(!IsValid)
			{
				string errorMessage = SPSObjectBoundValidator.GetErrorMessage(ID,this);
				Text = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(errorMessage);
				Trace.WriteLine("Error evaluating expression:" + errorMessage,"BOUNDCONTROL");
			}

			base.OnPreRender (e);
		}
		#endregion
	
		#endregion

		#region EventMethods

		/// <summary>
		/// Despite its name, this is the Load handler of the literal; it is wired up in OnInit.
		/// </summary>
		private void SpsTextBox_Load(object sender, EventArgs e)
		{
			//Don't bind of control is invalid
			if(!IsValid)return;

			try
			{
				object val = DataObject[objectClassName,FragmentIndex][objectAttributeName];
			
				if(val != null)
					Text = HtmlEncoder.HtmlEncode(val.ToString());
				else
					Text = "";
			}
			catch(Exception ex)
			{
				// Binding errors are shown in the literal itself so a faulty expression shows up
				// on the page.
				Text = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
			}			
		}

		#endregion

	}
}
