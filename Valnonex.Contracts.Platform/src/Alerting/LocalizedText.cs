namespace Valnonex.Contracts.Platform.Alerting
{
    /// <summary>
    /// Defines the Language and value of the linked parameter
    /// </summary>
    public class LocalizedText
    {
        public LocalizedText(int lcid, string text)
        {
            LCID = lcid;
            Text = text;
        }

        /// <summary>
        /// the Language ID for which the parameter should be changed. Useful when sending the mail
        /// to multiple recipients with different languages
        /// </summary>
        public int LCID { get; private set; }

        /// <summary>
        /// The new value of the parameter for the specified LCID
        /// </summary>
        public string Text { get; private set; }

    }
}
