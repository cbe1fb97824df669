/*
 * Holds one Cancel flag, false until set, that any code holding the args object can read or
 * change.
 */
namespace talnerex.SPS.WebUI.Components.Controls
{
    public class ActionArgs
    {
        bool _Cancel = false;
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
    }
}
