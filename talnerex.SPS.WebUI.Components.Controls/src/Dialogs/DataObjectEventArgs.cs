/*
 * Event argument with a single Cancel flag, false on construction, that handlers can set to true.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class DataObjectEventArgs
    {
        private bool _Cancel;
        public bool Cancel
        {
            get
            {
                return _Cancel;
            }
            set
            {
                _Cancel = value;
            }
        }

        public DataObjectEventArgs()
        {
            this._Cancel = false;
        }
    }
}
