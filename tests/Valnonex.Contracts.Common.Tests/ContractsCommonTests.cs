/*
 * Tests contract types shared across the platform: script filtering in
 * PackageSetupDirectives.GetScripts, BackgroundProcess callbacks and state, argument checks in
 * ValueLocalizationInfo, and PackageException wrapping. The Script helper casts the enum values to
 * int because SetupDirectiveScriptInfo stores its type fields as integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Contracts.Common;
using Valnonex.Contracts.Common.BackgroundProcessing;
using Valnonex.Contracts.Common.ConfigurationProject;
using Xunit;

namespace Valnonex.Contracts.Common.Tests
{
    public class ContractsCommonTests
    {
        private static SetupDirectiveScriptInfo Script(string content, SetupDirectiveScriptTypes type, SetupDirectiveScriptInstallationTypes installation)
        {
            return new SetupDirectiveScriptInfo { Content = content, ScriptType = (int)type, ScriptInstallationType = (int)installation };
        }

        [Fact]
        public void GetScriptsYieldsOnlyNonBlankScriptsOfTheAskedKind()
        {
            var sql = SetupDirectiveScriptTypes.Sql;
            var pre = SetupDirectiveScriptInstallationTypes.PreInstallation;
            var wanted = Script("select 1", sql, pre);
            // Only the first script matches. The others are blank, of another script type, or
            // meant for another installation phase.
            var directives = new PackageSetupDirectives
            {
                Scripts = new List<SetupDirectiveScriptInfo>
                {
                    wanted,
                    Script("  ", sql, pre),
                    Script("Get-Item", SetupDirectiveScriptTypes.PowerShell, pre),
                    Script("select 2", sql, SetupDirectiveScriptInstallationTypes.PostInstallation),
                }
            };

            Assert.Equal(new[] { wanted }, directives.GetScripts(sql, pre).ToArray());
            // With no script list, GetScripts yields an empty sequence instead of throwing.
            directives.Scripts = null;
            Assert.Empty(directives.GetScripts(sql, pre));
        }

        [Fact]
        public void BackgroundProcessRunsItsCallbacksAndTracksCancelable()
        {
            var calls = new List<string>();
            var process = new BackgroundProcess();
            // Update and Cancel without actions must do nothing and not throw, and without a
            // CancelAction the process is not cancelable.
            process.Update();
            process.Cancel();
            Assert.False(process.Cancelable);

            // UpdateAction receives the process itself, so it reads the Progress value set next.
            process.UpdateAction = p => calls.Add("update " + p.Progress);
            process.CancelAction = p => calls.Add("cancel");
            process.Progress = 40;
            process.Update();
            process.Cancel();
            Assert.True(process.Cancelable);
            Assert.Equal(new[] { "update 40", "cancel" }, calls);

            // Cancelable follows CancelAction, so clearing it makes the process non-cancelable
            // again.
            process.CancelAction = null;
            Assert.False(process.Cancelable);
            Assert.False(process.IsFinished);
            // IsFinished turns true once FinishTime is set.
            process.FinishTime = DateTime.Now;
            Assert.True(process.IsFinished);
        }

        [Fact]
        public void LocalizationInfoKeepsTheSimpleAssemblyNameAndRequiresAKey()
        {
            // The constructor stores the assembly's simple name rather than its full display name.
            var info = new ValueLocalizationInfo(typeof(ContractsCommonTests).Assembly, "AzureAD_UpdatingSettings", new[] { "x" });
            Assert.Equal("Valnonex.Contracts.Common.Tests", info.AssemblyName);
            Assert.Equal("AzureAD_UpdatingSettings", info.Key);
            Assert.Equal(new[] { "x" }, info.Arguments);

            Assert.Throws<ArgumentNullException>(() => new ValueLocalizationInfo(null, "key"));
            // A key of only whitespace counts as missing.
            Assert.Throws<ArgumentException>(() => new ValueLocalizationInfo(typeof(ContractsCommonTests).Assembly, " "));
        }

        [Fact]
        public void PackageExceptionWrapsTheCauseAndKeepsTheCode()
        {
            var code = PackageWarningCode.RequiredByOtherPackages;
            var cause = new InvalidOperationException("broken package");
            var wrapped = new PackageException(cause, code);
            // The wrapper takes over the message of the exception it wraps.
            Assert.Equal("broken package", wrapped.Message);
            Assert.Same(cause, wrapped.InnerException);
            Assert.Equal(code, wrapped.Code);
            // Code is nullable and stays null when the exception is built from a message alone.
            Assert.Null(new PackageException("plain").Code);
        }
    }
}
