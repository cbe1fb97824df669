/*
 * Holds four string settings: a display expression, plus the destination class, attribute and
 * control ID it targets. Each property just reads and writes its own private field with no checks,
 * so null and empty values pass through unchanged.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class DefaultValue
    {
        #region Private members

        /// <summary>
        /// Every backing field starts null until its setter assigns it.
        /// </summary>
        private string _DisplayExpression;
        private string _DestinationClass;
        private string _DestinationAttribute;
        private string _DestinationControlID;
        #endregion

        #region Public properties

        public string DisplayExpression
        {
            get { return _DisplayExpression; }
            set { _DisplayExpression = value; }
        }

        public string DestinationClass
        {
            get { return _DestinationClass; }
            set { _DestinationClass = value; }
        }

        public string DestinationAttribute
        {
            get { return _DestinationAttribute; }
            set { _DestinationAttribute = value; }
        }

        public string DestinationControlID
        {
            get { return _DestinationControlID; }
            set { _DestinationControlID = value; }
        }

        #endregion
    }
}
