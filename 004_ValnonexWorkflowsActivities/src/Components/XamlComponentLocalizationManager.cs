using System;
using System.Activities;
using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace Valnonex.Workflows.Activities.Components
{
    /// <summary>
    /// Localizations of a component version's text resources (its localization matrix).
    /// </summary>
    internal static class XamlComponentLocalizationManager
    {
        /// <summary>
        /// The matrix is kept by the repository's XAML component service, which this build leaves
        /// out (003 IXamlComponentService); so no localization is found, and callers render the
        /// resource descriptor's own value for the default language.
        /// </summary>
        public static ResourceLocalizationCollection<string> GetComponentVersionResouceLocalizations(Guid componentVersionId, string resourceKey, ActivityContext context)
        {
            return new ResourceLocalizationCollection<string>();
        }
    }
}
