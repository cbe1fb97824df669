/*
 * A template that, each time it is instantiated, adds one PortalButton with the stored text, URL
 * and major flag to the given container.
 */
namespace talnerex.Portal.UI.Components
{
    using System.Web.UI;
    using talnerex.Portal.UI.Controls;

    public class ButtonTemplate : ITemplate
    {
        /// <summary>
        /// Defaults to true, so the two-argument constructor makes a major button.
        /// </summary>
        private bool _isMajor = true;

        private string _text = string.Empty;

        private string _navigateUrl = string.Empty;

        protected bool IsMajor
        {
            get { return _isMajor; }
            set { _isMajor = value; }
        }

        protected string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        protected string NavigateUrl
        {
            get { return _navigateUrl; }
            set { _navigateUrl = value; }
        }

        public ButtonTemplate(string text, string navigateUrl)
        {
            _text = text;
            _navigateUrl = navigateUrl;
        }

        public ButtonTemplate(string text, string navigateUrl, bool isMajor) : this(text, navigateUrl)
        {
            _isMajor = isMajor;   
        }
        
        #region ITemplate Members

        /// <summary>
        /// Creates a new button on every call and copies the template's values onto it at that
        /// point.
        /// </summary>
        public void InstantiateIn(System.Web.UI.Control container)
        {
            PortalButton button = new PortalButton();

            button.Text = Text;
            button.IsMajor = IsMajor;
            button.NavigateUrl = NavigateUrl;

            container.Controls.Add(button);
        }

        #endregion
    }
}
