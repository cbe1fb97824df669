/*
 * Base package settings that PackageInfo inherits: the setup directives and a sandboxed flag.
 */
namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class GeneralPackageInfo
    {
        public PackageSetupDirectives SetupDirectives { get; set; }

        public bool Sandboxed { get; set; }
    }
}
