/*
 * Four kinds of structure; Unknown is zero, the enum's default.
 */
namespace talnerex.SPS.WebUI.Components.Logic
{
    public enum StructureType
    {
        Unknown,
        Static,
        Dynamic,
        Custom
    }
}
