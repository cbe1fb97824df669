/*
 * Modes that choose which links are included, as each member names.
 */
namespace talnerex.SPS.WebUI.Components.Controls
{
    public enum TemplateLinkMode
    {
        AllLinks,
        CustomLinkOnly,
        ExcludePortalLinks
    }
}
