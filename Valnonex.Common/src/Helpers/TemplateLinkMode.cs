namespace Valnonex.Common.Helpers
{
    /// <summary>
    /// Which links a template text editor offers: only custom links, all links, or all but
    /// the portal links.
    /// </summary>
    public enum TemplateLinkMode
    {
        CustomLinkOnly,
        AllLinks,
        ExcludePortalLinks
    }
}
