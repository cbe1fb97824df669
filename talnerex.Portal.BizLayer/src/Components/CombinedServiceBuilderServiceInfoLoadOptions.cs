/*
 * Holds four independent flags that choose which parts of a combined service builder record are
 * loaded; each defaults to false, so a new instance requests none.
 */
namespace talnerex.Portal.Bizlayer.Components
{
    /// <summary>
    /// Options for loading the CombinedServiceBuilderServiceInfo
    /// </summary>
    public class CombinedServiceBuilderServiceInfoLoadOptions
    {
        public bool LoadBaseData { get; set; }

        public bool LoadState { get; set; }

        public bool LoadType { get; set; }

        public bool LoadLocalizedStrings { get; set; }
    }
}
