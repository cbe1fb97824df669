namespace talnerex.SPS.Utility.Security
{
    /// <summary>
    /// Which pages may frame the product's pages (X-Frame-Options / frame-ancestors).
    /// </summary>
    public enum PageEmbeddabilityType
    {
        SameOrigin,
        Deny,
        AllowedOrigin
    }
}
