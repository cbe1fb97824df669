/*
 * Kinds of string content: plain, e-mail, URL, and ProneText.
 */
namespace talnerex.Portal.UI.GridTemplates
{
    internal enum StringType
    {
        PureText=0,
        EmailText=1,
        UrlText=2,
        ProneText=3
    }
}
