namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// A container that renders its content for printing; controls inside it render their print view.
    /// </summary>
    public interface IPrintContainer
    {
    }
}
