/*
 * Enumerations for the search controls: tree kind and condition comparison.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public enum TreeType
    {
        Static,
        Generic
    }

    /// <summary>Comparison of a search condition row.</summary>
    public enum ComparerOperation
    {
        Equal,
        NotEqual,
        Less,
        LessEqual,
        More,
        MoreEqual,
        Like,
        NotLike,
        Contains,
        Equality,
        Mathematic
    }
}
