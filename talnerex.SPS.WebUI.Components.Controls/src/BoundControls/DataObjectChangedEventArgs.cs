#region using

using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// These are event arguments which are raised by bound controls when an update request is send (bound grid) or when an object reference has changed (bound textboxlink).
    /// </summary>
    /// <remarks> The SPSObject provides both, then new object reference or the changed attribute. </remarks>
    public class DataObjectChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Kind of event which is fired.
        /// </summary>
        /// <remarks> Default is ApplyFired.</remarks>
        public ControlEvent ControlEvent;
        /// <summary>
        /// SPS data object reference.
        /// </summary>
        /// <remarks> To be modified by an event handler. </remarks>
        public SPSObject DataObject;

        /// <summary>
        /// Neither constructor sets this, so it keeps its type's default until a handler assigns
        /// it.
        /// </summary>
        public UpdateDataResult UpdateResult
        {
            get { return _updateResult; }
            set { _updateResult = value; }
        }

        private UpdateDataResult _updateResult;


        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <remarks> Constructor initializes members with default or given values.</remarks>
        /// <param name="dataObject">References the object to show or to set data to.</param>
        public DataObjectChangedEventArgs(SPSObject dataObject)
        {
            // ApplyFired is the default, as the remarks on ControlEvent state.
            ControlEvent = ControlEvent.ApplyFired;
            DataObject = dataObject;
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <remarks> Constructor initializes members with default or given values.</remarks>
        /// <param name= "controlEvent">The kind of event which is fired: apply or cancel.</param>
        /// <param name="dataObject">References the object to show or to set data to.</param>
        public DataObjectChangedEventArgs(ControlEvent controlEvent, SPSObject dataObject)
        {
            // dataObject is not checked for null, and handlers may replace it through the public
            // field.
            ControlEvent = controlEvent;
            DataObject = dataObject;
        }
    }
}
