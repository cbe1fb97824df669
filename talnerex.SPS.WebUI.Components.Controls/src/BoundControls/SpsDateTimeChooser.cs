/*
 * Binds a date-time chooser to one attribute of the data object held by the enclosing
 * bound-controls container. On load it subscribes to the container's DataObjectChanged event and
 * then either turns read-only when the binding fails validation, or copies the stored value into
 * DateTimeEditor and takes its read-only state from the container's security check. OnValueChanged
 * writes edits back only when the base accepts the change and a load has succeeded, converting
 * local time to UTC when ConvertToLocalTime is set, and puts write failures in front of the row's
 * RowError. Apply and refresh events reload the value outside callbacks, and pre-render registers
 * the client script and a GlobalVar attribute.
 */
using System;
using Infragistics.WebUI.WebDataInput;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.DateChooser;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Bound control that edits a date and time attribute of the container's data object.
    /// </summary>
    public class SpsDateTimeChooser : DateTimeChooser, ISPSAttributeControl
    {
        #region Fields

        /// <summary>
        /// Backing fields for SpsType, SpsClass and SpsAttribute; protected, so subclasses can read
        /// them directly.
        /// </summary>
        protected string objectTypeName;
        protected string objectClassName;
        protected string objectAttributeName;
        /// <summary>
        /// Becomes true only after LoadDateTime succeeds; until then OnValueChanged does not write
        /// to the data object.
        /// </summary>
        private bool isBound;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor, initializes the control.
        /// </summary>
        public SpsDateTimeChooser()
        {
            isBound = false;
        }

        #endregion


        #region Member Functions

        /// <summary>
        ///    Refreshes the control
        /// </summary>
        public virtual void RefreshControl()
        {
            // A callback request leaves the control's value and read-only state as they are.
            if (Page.IsCallback) return;
            if (!IsValid)
            {
                ReadOnly = true;
            }
            else
            {
                LoadDateTime();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the object type name of the object to show in this control.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("SPS Data Source")]
        [System.ComponentModel.Description("The object type within the SPS database that is to be bound to the control.")]
        public string SpsType
        {
            get { return objectTypeName; }
            set { objectTypeName = value; }
        }

        /// <summary>
        /// Gets or sets the object class name of the object to show in this control.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("SPS Data Source")]
        [System.ComponentModel.Description("The object class that contains the attribute to be bound to the control.")]
        public string SpsClass
        {
            get { return objectClassName; }
            set { objectClassName = value; }
        }

        /// <summary>
        /// Gets or sets the object attribute name of the object to show in this control.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("SPS Data Source")]
        [System.ComponentModel.Description("The attribute to be bound to the control.")]
        public string SpsAttribute
        {
            get { return objectAttributeName; }
            set { objectAttributeName = value; }
        }

        /// <summary>
        /// Check if control is bound to a valid entry
        /// </summary>
        public bool IsValid
        {
            get
            {
                return SPSObjectBoundValidator.IsValid(this);
            }
        }

        /// <summary>
        /// Gets the data object asociated with this control.
        /// </summary>
        public SPSObject DataObject
        {
            get
            {                
                // Unlike Container, this dereferences the helper's result directly, so it throws
                // when the control has no container.
                return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
            }
        }

		/// <summary>
		///    checks if control is in an DataObjectContainer
		///    if so returns the containers. Otherwise returns null.
		/// </summary>
		protected ISPSBoundControlsContainer Container
		{
			get
			{
                return SPSBoundControlsContainerHelper.GetContainer(this);
			}
		}

        #endregion

        #region Protected Properties

        /// <summary>
        /// Returs the script variable that has the initialization parameters.
        /// </summary>
		protected override string InitScript => "$(function(){{SpsDateTimeChooserInitialized(" + ClientID + ");}});";

	    #endregion

        #region Controls management
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

			// Runs after the base initialization.
			SPSBoundControlsHelper.UpdateRequiredState(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Attach the event handler that informs when the DataObject has changed
            if (Container != null)
            {
                // The subscription is made on each load that finds a container.
                Container.DataObjectChanged += Container_DataObjectChanged;
            }
			if (!IsValid)
				ReadOnly = true;
			else
			{
				// The value is loaded first, and then the read-only state is taken from the
				// container's CheckSecurity result.
				LoadDateTime();
				ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
			}
		}

        #endregion

		#region Member Functions

		private void LoadDateTime()
		{
			try
			{
				// DBNull clears the editor. A stored DateTime is copied as a Utc-kind value with
				// the same ticks. Any other stored value is assigned unchanged.
				if (DataObject[objectClassName][objectAttributeName] != DBNull.Value)
				{
					// When both sides already hold DateTime values, the editor is only reassigned
					// if they differ; DateTime equality compares ticks and ignores Kind.
					if ((DateTimeEditor).Value is DateTime && DataObject[objectClassName][objectAttributeName] is DateTime)
					{
						// Only the Kind is changed and the clock reading is not shifted; for
						// example, a stored 10:30 of unspecified kind becomes 10:30 marked Utc.
						if (
							((DateTime)(DateTimeEditor).Value)
							!= (DateTime)DataObject[objectClassName][objectAttributeName])
							(DateTimeEditor).Value = new DateTime(((DateTime)DataObject[objectClassName][objectAttributeName]).Ticks, DateTimeKind.Utc);
					}
					else
					{
						if (DataObject[objectClassName][objectAttributeName] is DateTime)
							(DateTimeEditor).Value =
								new DateTime(((DateTime)DataObject[objectClassName][objectAttributeName]).Ticks, DateTimeKind.Utc);
						else
						{
							(DateTimeEditor).Value = DataObject[objectClassName][objectAttributeName];
						}
					}
				}
				else
					(DateTimeEditor).Value = null;
				// Skipped when any step above throws, so a failed load keeps later edits from
				// being saved.
				isBound = true;
			}
			catch (Exception ex)
			{
				// The failure is traced and shown in the tooltip rather than thrown.
				System.Diagnostics.Trace.WriteLine(
					string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID, SpsClass,
								  SpsAttribute, ex), "BOUNDCONTROL");
				ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}
		}

	    private void RegisterFFOnPropertyChangeScript()
	    {
            // Wires the 'input' and 'change' events of the element whose id is ClientID plus
            // "_TimeEditor_t" to ChangeHandlerDateTimeChoser, and does nothing when that element
            // is absent; OnPreRender calls this only for Firefox.
            Page.ClientScript.RegisterStartupScript(GetType(), "RegisterOnPropertyChangeEvent" + ClientID,
                $@"var oElement = document.getElementById('{ClientID + "_TimeEditor_t"}');
				if (oElement)
				{{
					oElement.addEventListener('input', function () 
					{{ 
						ChangeHandlerDateTimeChoser(oElement);
					}},false);
					oElement.addEventListener('change', function () 
					{{ 
						ChangeHandlerDateTimeChoser(oElement);
					}},false);
				}}", true);
	    }

	    #endregion

        #region ValueChaneEvent

        /// <summary>
        /// Holds the handlers added through the ValueChange event's explicit accessors.
        /// </summary>
        ValueChangeHandler _valueChangeHandler;
        #region ValueChangeHandler

        /// <summary>
        /// Raised when the value has changed.
        /// </summary>
        public event ValueChangeHandler ValueChange
        {
            add
            {
                _valueChangeHandler += value;
            }
            remove
            {
                _valueChangeHandler -= value;
            }

        }

        #endregion
        /// <summary>
        /// The base result is returned unchanged; the data object is written only when that result
        /// is true and isBound is set.
        /// </summary>
        protected override bool OnValueChanged(object sender, ValueChangeEventArgs e)
        {
            bool result = base.OnValueChanged(sender, e);
            if (result)
            {
                if (isBound)
                {
                    try
                    {
                        if (e.Value is DateTime)
                        {
                            // With ConvertToLocalTime, the edited DateTime is treated as local
                            // time and stored as UTC; otherwise it is stored as entered.
                            if (ConvertToLocalTime)
                            {
                                DataObject[objectClassName][objectAttributeName] =
                                    ConvertHelper.LocalTimeToUTC((DateTime)e.Value);
                            }
                            else
                            {
                                DataObject[objectClassName][objectAttributeName] = e.Value;
                            }
                        }
                        else
                            if (e.Value == null || e.Value == DBNull.Value)
                                DataObject[objectClassName][objectAttributeName] = DBNull.Value;
                            else
                                System.Diagnostics.Trace.WriteLine("BOUNDCONTROLS: Invalid date retrieved in SpsDateChooser control.", "ERROR");
                    }
                    catch (Exception ex)
                    {
                        // The message is prefixed with a newline and put in front of the existing
                        // RowError unless RowError already contains it.
                        string errorString = string.Format("\n{0}", ex.Message);
                        if (DataObject[objectClassName].RowError.IndexOf(errorString) < 0)
                        {
                            errorString += string.Format("\n{0}", DataObject[objectClassName].RowError);
                            DataObject[objectClassName].RowError = errorString;
                        }

                    }
                }
            }
            return result;
        }
        #endregion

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

        #region Page Life Cycle
        protected override void OnPreRender(EventArgs e)
        {
            // The base pre-render runs before this control adds its own script and attributes.
            base.OnPreRender(e);

            // For an invalid binding, the validator's message is traced and shown in the tooltip,
            // and no script is registered.
            if (!IsValid)
            {
                string errMessage = SPSObjectBoundValidator.GetErrorMessage(ID, this);
                System.Diagnostics.Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression") + errMessage, "BOUNDCONTROL");
                ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(errMessage);
            }
            else
            {
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsDateTimeChooser.js", false);
                // Firefox gets the extra input and change listeners plus a blur handler on the
                // editor.
                if(ClientRequestHelper.IsFirefox(Page))
                {
                    RegisterFFOnPropertyChangeScript();
                    DateTimeEditor.ClientSideEvents.Blur = "OnDateTimeChooserBlur";
                }

                // The attribute value is built from the class and attribute names; for example,
                // class Order and attribute Due give "g_Order_Due".
                Attributes.Add("GlobalVar",$"g_{SpsClass}_{SpsAttribute}");
            }
        }
        #endregion
    }
}
