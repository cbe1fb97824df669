using talnerex.SPS.Engines;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.WebUI.DlgControls.Common
{
    /// <summary>
    /// This class adds defined methods that allows you to use portal services
    /// </summary>
    public class PortalPropertyDialogUserControlEx : PropertyDialogUserControlEx
    {
        /// <summary>
        /// Gets the selected service
        /// </summary>
        /// <returns>the service that is selected in the combobox</returns>
        protected static T GetService<T>()
        {
            // The cast throws InvalidCastException if the worker returned is not of type T.
            return (T)EngineProxy.GetWorker(typeof(T));
        }
    }
}
