/*
 * Exercises the settings Provider against a temporary SPS.config. The tests cover typed reads with
 * defaults, keys that ignore case, failures on unparsable values, writes and removals that reach
 * the file in protected form, connection-string password protection, and a wrapper mode that sends
 * reads and writes to an ISpsConfigSource. The file is written by a static initializer that also
 * points Provider.Instance at it, and every test goes through the Settings property so that
 * initializer has run first. Provider is shared static state, so tests that add values or switch
 * modes undo that afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using Valnonex.Common;
using Xunit;

namespace talnerex.SPS.Config.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// Set when the class is first used; the Settings getter reads it, so the file override is
        /// in place before Provider.Settings is touched.
        /// </summary>
        private static readonly string ConfigFile = CreateConfigFile();

        private static string CreateConfigFile()
        {
            // A new directory per run keeps repeated runs from sharing one file.
            var dir = Path.Combine(Path.GetTempPath(), "sps013-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "SPS.config");
            // A key such as talnerex.SPS.Console-gridPageSize is read from the gridPageSize
            // attribute of the talnerex.SPS.Console element. badInt and badBool hold values that
            // cannot be parsed.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n" +
                "  <talnerex.SPS.Console gridPageSize=\"25\" enableSts=\"true\" badInt=\"x\" badBool=\"yes\" />\n" +
                "  <talnerex.SPS.DataLayer databaseConnectString=\"Data Source=localhost;User ID=sa;Password=secret\" />\n" +
                "</configuration>");
            Provider.Instance.OverrideConfigurationFileName = file;
            return file;
        }

        private static Provider Settings
        {
            get
            {
                // Reading ConfigFile forces the static initializer, and with it the override,
                // before the shared settings are used.
                Assert.NotNull(ConfigFile);
                return Provider.Settings;
            }
        }

        [Fact]
        public void ReadsTypedSettingsFromTheFileOrTheDefault()
        {
            // A present key gives its value (25); a missing one gives the default (15).
            Assert.Equal(25, Settings.GetInt("talnerex.SPS.Console-gridPageSize", 15));
            Assert.Equal(15, Settings.GetInt("talnerex.SPS.Console-pageSize", 15));
            Assert.True(Settings.GetBoolean("talnerex.SPS.Console-enableSts", false));
            Assert.Equal("~/Help", Settings.GetString("valnonex.WPM.Documentation-LocalDocumentationBaseUrl", "~/Help"));
            // Indexer lookups ignore case and return the raw string.
            Assert.Equal("25", Settings["TALNEREX.SPS.CONSOLE-GRIDPAGESIZE"]);

            IConfigurationProvider provider = new DefaultConfigurationProvider();
            Assert.Equal(25, provider.GetInt("talnerex.SPS.Console-gridPageSize", 15));
        }

        [Theory]
        [InlineData("talnerex.SPS.Console-badInt", false)]
        [InlineData("talnerex.SPS.Console-badBool", true)]
        public void UnparsableValueThrowsInsteadOfDefault(string key, bool asBoolean)
        {
            // A value that exists but cannot be parsed throws rather than falling back to the
            // default; the cast to object only lets both branches share one lambda.
            Assert.Throws<InvalidCastException>(() => asBoolean ? Settings.GetBoolean(key, false) : (object)Settings.GetInt(key, 1));
        }

        [Fact]
        public void WrittenAndRemovedSettingsReachTheFile()
        {
            Settings["talnerex.SPS.Mail-host"] = "localhost";
            Settings.SetValues(new Dictionary<string, string> { { "talnerex.SPS.Console-typeAheadPageSize", "30" } });
            Assert.Equal("localhost", Settings["talnerex.SPS.Mail-host"]);
            Assert.Equal(30, Settings.GetInt("talnerex.SPS.Console-typeAheadPageSize", 15));
            // A key without a dash cannot be split into element and attribute, so it is rejected
            // in file mode.
            Assert.Throws<ConfigurationErrorsException>(() => Settings["noDash"] = "x");

            var doc = new XmlDocument();
            doc.Load(ConfigFile);
            // App.config turns encryption on: values are written protected.
            Assert.True(Provider.ConfigUseEncryption);
            var host = ((XmlElement)doc.GetElementsByTagName("talnerex.SPS.Mail")[0]).GetAttribute("host");
            // The stored host is not the plain text written. enableSts was never set by this test,
            // yet it is no longer plain either: saving writes existing values protected as well.
            Assert.NotEqual("localhost", host);
            Assert.NotEqual("true", ((XmlElement)doc.GetElementsByTagName("talnerex.SPS.Console")[0]).GetAttribute("enableSts"));

            // Remove reports true for an existing key and also deletes the attribute from the
            // file.
            Assert.True(Settings.Remove("talnerex.SPS.Mail-host"));
            Assert.Null(Settings["talnerex.SPS.Mail-host"]);
            doc.Load(ConfigFile);
            Assert.False(((XmlElement)doc.GetElementsByTagName("talnerex.SPS.Mail")[0]).HasAttribute("host"));
        }

        [Fact]
        public void ConnectionStringPasswordIsProtectedAndReadBackPlain()
        {
            // Reading the stored connection string gives it back plain, compared ignoring case.
            Assert.Equal("Data Source=localhost;User ID=sa;Password=secret", Settings["talnerex.SPS.DataLayer-databaseConnectString"], ignoreCase: true);

            // Only the password part is hidden: the data source stays readable, and
            // UnprotectConnectionString restores the password.
            var protectedValue = Settings.ProtectConnectionString("Data Source=localhost;User ID=sa;Password=secret");
            Assert.DoesNotContain("secret", protectedValue);
            Assert.Contains("localhost", protectedValue);
            Assert.Contains("password=secret", Settings.UnprotectConnectionString(protectedValue), StringComparison.OrdinalIgnoreCase);

            // A missing connection string is not cached: once written, it is read back.
            Assert.Null(Settings["talnerex.SPS.Reports-connectionString"]);
            Settings["talnerex.SPS.Reports-connectionString"] = "Data Source=reports";
            Assert.Equal("Data Source=reports", Settings["talnerex.SPS.Reports-connectionString"]);
            // Removed again so the file ends as it was for later tests.
            Assert.True(Settings.Remove("talnerex.SPS.Reports-connectionString"));
        }

        [Theory]
        [InlineData("Data Source=localhost;Integrated Security=SSPI")]
        [InlineData("Data Source=localhost;User ID=sa;Password=")]
        public void ConnectionStringWithoutPasswordStaysAsGiven(string connectionString)
        {
            // With no password, or an empty one, there is nothing to protect and the string comes
            // back unchanged.
            Assert.Equal(connectionString, Settings.ProtectConnectionString(connectionString));
        }

        [Fact]
        public void WrapperModeHandsReadsAndWritesToTheExternalSource()
        {
            var source = new DictionarySource();
            source.Values["talnerex.SPS.Console-gridPageSize"] = "99";
            // From here on reads and writes go to the source; ResetWrapperMode in finally brings
            // file reads back for other tests.
            Settings.InitializeAsWrapper(source);
            try
            {
                Assert.Equal(99, Settings.GetInt("talnerex.SPS.Console-gridPageSize", 15));
                // Even a key without a dash, which file mode rejects, is passed straight to the
                // source.
                Settings["nodash"] = "kept";
                Assert.Equal("kept", source.Values["nodash"]);
            }
            finally
            {
                Settings.ResetWrapperMode();
            }
            // After the reset the file value is read, not the source's 99.
            Assert.NotEqual(99, Settings.GetInt("talnerex.SPS.Console-gridPageSize", 15));
        }

        /// <summary>
        /// Dictionary-backed source; values that are present but unparsable throw, as int.Parse and
        /// bool.Parse do.
        /// </summary>
        private class DictionarySource : ISpsConfigSource
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public string GetString(string key, string defaultVal) => Values.TryGetValue(key, out var v) ? v : defaultVal;
            public bool GetBoolean(string key, bool defaultVal) => bool.Parse(GetString(key, defaultVal.ToString()));
            public int GetInt(string key, int defaultVal) => int.Parse(GetString(key, defaultVal.ToString()));
            public void SetString(string key, string value) => Values[key] = value;
            public bool Remove(string key) => Values.Remove(key);
        }
    }
}
