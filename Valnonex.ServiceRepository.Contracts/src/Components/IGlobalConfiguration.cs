/*
 * Exposes global settings: the supported culture lists for the general, console, mail and portal
 * areas, the mail default culture, the supported and default languages, and the workflow engine
 * settings. Culture settings and engine settings each have their own Reload method to refresh
 * them.
 */
using System.Collections.Generic;
using Valnonex.ServiceRepository.Contracts.Components.Engine;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface IGlobalConfiguration
    {
        int[] SupportedCultures{get;}
        int[] ConsoleSupportedCultures { get; }
        int[] MailSupportedCultures { get; }
        int[] PortalSupportedCultures { get; }
        void ReloadCultureConfiguration();


        int MailDefaultCulture { get; }


        IEnumerable<Valnonex.Contracts.Platform.Globalization.LanguageInfo> SupportedLanguages { get; }

        Valnonex.Contracts.Platform.Globalization.LanguageInfo DefaultLanguage { get; }
        WorkflowEngineSettings WorkflowEngineSettings { get; }
        void ReloadWorkflowEngineSettings();
    }
}
