using System;
using System.Activities;
using System.Linq;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities.Components
{
    /// <summary>
    /// Localizations of a component version's text resources (its localization matrix), as the workflow
    /// host's XAML component service keeps them.
    /// </summary>
    internal static class XamlComponentLocalizationManager
    {
        public static ResourceLocalizationCollection<string> GetComponentVersionResouceLocalizations(Guid componentVersionId, string resourceKey, ActivityContext context)
        {
            return context.GetExtension<IExtensionExecutor>().Execute<IXamlComponentService, ResourceLocalizationCollection<string>>(
                svc => GetResourceLocalizations(svc, componentVersionId, resourceKey));
        }

        /// <summary>
        /// The version's localized texts under resourceKey, one per culture, as new objects (callers render them in place); a name of its own, so that Mono can bind it without System.Activities.
        /// </summary>
        internal static ResourceLocalizationCollection<string> GetResourceLocalizations(IXamlComponentService service, Guid componentVersionId, string resourceKey)
        {
            var result = new ResourceLocalizationCollection<string>();
            result.AddRange(service.GetComponentVersionLocalizedStrings(componentVersionId).Where(item => item.Key == resourceKey)
                .Select(item => new ResourceLocalization<string> { Culture = item.Culture, Localization = item.Localization }));
            return result;
        }
    }
}
