namespace Valnonex.Web.UI.Controls
{
    /// <summary>The web UI's regular expression validator (the pages' markup names this type).</summary>
    public class RegularExpressionValidator : System.Web.UI.WebControls.RegularExpressionValidator
    {
    }
}
