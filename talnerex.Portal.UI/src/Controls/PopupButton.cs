/*
 * Holds the settings of one popup dialog button: its label or the resource id that supplies the
 * label, a tag, a client click handler and progress bar texts. Popup reads these when it renders
 * each button and falls back to TextResourceID only when Text is empty, while
 * PopupButtonCollection copies every property to and from view state.
 */
namespace talnerex.Portal.UI.Controls
{
    public class PopupButton
    {
        /// <summary>
        /// Text, Tag and TextResourceID start empty, and their getters turn a stored null back into
        /// an empty string, so Popup can call Length or IsNullOrEmpty on them directly.
        /// </summary>
        private string _text = string.Empty;
        private string _tag = string.Empty;
        private string _textResourceID = string.Empty;
        private string _onClientClick = string.Empty;
        /// <summary>
        /// The four progress bar fields have no initial value, so their getters return null until
        /// set; Popup copies them unchanged onto the rendered PortalButton.
        /// </summary>
        private string _progressBarTitleResourceID;
        private string _progressBarTitle;
        private string _progressBarDescriptionResourceID;
        private string _progressBarDescription;

        public string Text
        {
            get { return _text ?? string.Empty; }
            set { _text = value; }
        }

        public string Tag
        {
            get { return _tag ?? string.Empty; }
            set { _tag = value; }
        }

        public string TextResourceID
        {
            get { return _textResourceID ?? string.Empty; }
            set { _textResourceID = value; }
        }

        public string OnClientClick
        {
            get { return _onClientClick; }
            set { _onClientClick = value; }
        }

        public string ProgressBarTitleResourceID
        {
            get { return _progressBarTitleResourceID; }
            set { _progressBarTitleResourceID = value; }
        }

        public string ProgressBarTitle
        {
            get { return _progressBarTitle; }
            set { _progressBarTitle = value; }
        }

        public string ProgressBarDescriptionResourceID
        {
            get { return _progressBarDescriptionResourceID; }
            set { _progressBarDescriptionResourceID = value; }
        }

        public string ProgressBarDescription
        {
            get { return _progressBarDescription; }
            set { _progressBarDescription = value; }
        }
    }
}
