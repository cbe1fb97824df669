/*
 * One inline setup script, whose int codes hold SetupDirectiveScriptTypes and
 * SetupDirectiveScriptInstallationTypes values.
 */
namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class SetupDirectiveScriptInfo
    {
        public string Content { get; set; }

        public int ScriptType { get; set; }

        public int ScriptInstallationType { get; set; }
    }
}
