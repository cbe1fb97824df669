/*
 * Binds a date picker to one attribute of the data object held by the enclosing bound-controls
 * container. On load it subscribes to the container's DataObjectChanged event, then either turns
 * read-only when the binding fails validation or copies the stored value into SelectedDate and
 * takes its read-only state from the container's security check. Edits go back through
 * OnValueChanged, which writes to the data object only after a load has succeeded, and puts write
 * failures in front of the row's RowError. Apply and refresh events from the container re-run the
 * load, except during callbacks.
 */
using System;
using System.Web.UI;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// SPS control that shows a date picker input control with a button to display the drop-down calendar.
    /// </summary>
    public class SpsDatePicker : BaseSpsDatePicker, ISPSAttributeControl, ISPSControl
    {

    	/// <summary>
    	/// Set only when LoadDate reads the data object without an exception; while it is false,
    	/// OnValueChanged does not write changes back.
    	/// </summary>
    	private bool _isBound;
		#region Public Properties

        /// <summary>
        /// Check if control is bound to a valid entry
        /// </summary>
        public bool IsValid
        {
            get { return SPSObjectBoundValidator.IsValid(this); }
        }

        /// <summary>
        /// Gets the data object asociated with this control.
        /// </summary>
        public SPSObject DataObject
        {
            // Unlike Container, this dereferences the helper's result directly, so it throws when
            // the control has no bound-controls container.
            get { return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject; }
        }

        /// <summary>
        /// Refreshes the control
        /// </summary>
        public void RefreshControl()
        {
            // A callback request leaves the control's value and read-only state as they are.
            if (Page.IsCallback) 
                return;
            if (!IsValid)
                ReadOnly = true;
            else
                LoadDate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the SelectedDate from the relevant DataObject property.
        /// </summary>
        private void LoadDate()
        {
            try
            {
                // The row is looked up by class name alone, without a fragment index; DBNull
                // clears the selection, and any other value goes to the overridable
                // LoadDataObjectValue.
                var value = DataObject[SpsClass][SpsAttribute];
                if (value == DBNull.Value)
                    SelectedDate = null;
                else
                    LoadDataObjectValue(value);
    		    // Reached only when the read and the assignment both succeed.
    		    _isBound = true;
            }
            catch (Exception ex)
            {
                // The failure is traced and shown in the tooltip rather than thrown, and _isBound
                // keeps its previous value.
                System.Diagnostics.Trace.WriteLine(string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID, SpsClass, SpsAttribute, ex), "BOUNDCONTROL" );
                ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
            }
        }

        /// <summary>
        /// Handle when the current container's data object is changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An instance of SpsDataObjectEventArgs which provides information about the event that occurred.</param>
        private void ContainerOnDataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            //Refresh when SpsState is DataObject changed
            if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
            {
                RefreshControl();
            }
        }

        #region overridable methods

        protected ISPSBoundControlsContainer Container => SPSBoundControlsContainerHelper.GetContainer(this);

	    /// <summary>
	    /// The cast throws for a value that is not a DateTime, and LoadDate catches that;
	    /// SelectedDate is assigned only when it differs from the stored value.
	    /// </summary>
	    protected virtual void LoadDataObjectValue(object value)
        {
            var valueAsDateTime = (DateTime) value;
            if(SelectedDate != valueAsDateTime)
                SelectedDate = valueAsDateTime;
        }

        /// <summary>
        /// Override point for subclasses that store the date differently; OnValueChanged calls it
        /// only for a non-null selection.
        /// </summary>
        protected virtual void SaveDataObjectValue(DateTime date)
        {
            DataObject[SpsClass][SpsAttribute] = date;
        }

        #endregion overridable methods

        #endregion

        #region Events

        /// <summary>
        /// The base handler runs first, and the write-back happens only after a successful load.
        /// </summary>
        protected override void OnValueChanged(DateTime? newDate)
        {
            base.OnValueChanged(newDate);
            if (!_isBound)
                return;

            try
            {
                if (SelectedDate != null)
                    SaveDataObjectValue(SelectedDate.Value);
                else
                    DataObject[SpsClass][SpsAttribute] = DBNull.Value;
            }
            catch (Exception exception)
            {
                // The message is prefixed with a newline and put before the existing errors unless
                // RowError already contains it; for example, RowError "\nA" and message "B" give
                // "\nB\n\nA".
                var error = string.Format("\n{0}", exception.Message);
                var rowErrors = DataObject[SpsClass].RowError;
                if (rowErrors.IndexOf(error) < 0)
                {
                    error += string.Format("\n{0}", rowErrors);
                    DataObject[SpsClass].RowError = error;
                }
            }
        }

        #endregion Events

        #region Page Life Cycle

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPSBoundControlsHelper.UpdateRequiredState(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Attach the event handler that informs when the DataObject has changed
            if (Container != null)
            {
                // The subscription is made on each load that finds a container.
                Container.DataObjectChanged += ContainerOnDataObjectChanged;
            }
            if (!IsValid)
                ReadOnly = true;
            else
            {
                // After loading, the read-only state is taken from the container's CheckSecurity
                // result.
                LoadDate();
                //use bound container fragment index property
                ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
            }
        }

        protected override void DescribeComponent(ScriptComponentDescriptor descriptor)
        {
            base.DescribeComponent(descriptor);
            // The client-side _globalVar property is only added for a valid binding.
            if (IsValid)
                descriptor.AddProperty("_globalVar", DatePickerClientVariable);
        }

        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/GlobalControl.js", false);
            // A valid binding emits a script that declares a global variable named by
            // DatePickerClientVariable, holding SelectedDate as a string or an empty string;
            // otherwise the validator's message is traced and shown in the tooltip.
            if (IsValid)
                ScriptManager.RegisterStartupScript(this, GetType(), "SetGlobalDatePickerVariable" + ClientID,
                    string.Format("<script>var {0} = \"{1}\";</script>", DatePickerClientVariable, (SelectedDate != null ? SelectedDate.ToString() : string.Empty)), false);
            else
            {
                var errMessage = SPSObjectBoundValidator.GetErrorMessage(ID, this);
                System.Diagnostics.Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression") + errMessage, "BOUNDCONTROL");
                ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(errMessage);
            }
            base.OnPreRender(e);
        }
        #endregion

		#region ISPSAttributeControl Members

		/// <summary>
		/// These explicit implementations forward to the properties inherited from the base picker.
		/// </summary>
		string ISPSAttributeControl.SpsType => SpsType;

	    string ISPSAttributeControl.SpsClass => SpsClass;

	    string ISPSAttributeControl.SpsAttribute => SpsAttribute;

	    #endregion

		#region ISPSControl Members

		/// <summary>
		/// Exposes the inherited ReadOnly property through ISPSControl.
		/// </summary>
		bool ISPSControl.ReadOnly
		{
			get { return ReadOnly; }
			set { ReadOnly = value; }
		}

		#endregion
	}    
}
