/*
 * Exercises the configuration encryption. The key-file and machine-key string protectors
 * round-trip values, and ProtectedConfigurationProvider swaps a section's content for an
 * EncryptedData element and restores it. A ConfigurationManagerBase subclass reads sections from a
 * config file given by path. Both plain and non-ASCII text are covered, and the tests that write
 * files use fresh temp paths.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using talnerex.SPS.Config.Encryption.Protectors;
using Xunit;

namespace talnerex.SPS.Config.Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// Each value is checked three ways. It is encrypted and decrypted by the same protector,
        /// decrypted by a second protector built on the same base path, and passed to Decrypt
        /// unencrypted, which must hand it back unchanged.
        /// </summary>
        [Theory]
        [InlineData("pass word")]
        [InlineData("x_____2020-01-31T14:05:09")]
        public void CryptographyKeyProtectorRoundTripsAndPassesPlainTextThrough(string value)
        {
            var basePath = Path.Combine(Path.GetTempPath(), "sps013-" + Guid.NewGuid().ToString("N"));
            var protector = new ConfigSecurityCryptographyKeyProtector(basePath);

            var encrypted = protector.Encrypt(value);
            Assert.DoesNotContain(value, encrypted);
            Assert.True(File.Exists(Path.Combine(basePath, "bin", "SPS.key")));
            Assert.Equal(value, protector.Decrypt(encrypted));
            // A new instance on the same base path must still decrypt, so the key it uses has to
            // match the first instance's.
            Assert.Equal(value, new ConfigSecurityCryptographyKeyProtector(basePath).Decrypt(encrypted));
            Assert.Equal(value, protector.Decrypt(value));
        }

        [Fact]
        public void MachineKeyProtectorRoundTripsNonAsciiText()
        {
            var protector = new ConfigSecurityMachineKeyProtector();
            Assert.Equal("Paßwört", protector.Decrypt(protector.Encrypt("Paßwört")));
        }

        [Fact]
        public void ProtectedSectionRoundTrips()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<connectionStrings><add name=\"db\" connectionString=\"Data Source=localhost\" /></connectionStrings>");
            var section = doc.DocumentElement;
            var provider = new ProtectedConfigurationProvider();

            // The section is passed as both arguments. Afterwards its first child is an
            // EncryptedData element, and the connection string text is gone from its markup.
            provider.Encrypt(ProtectedConfigurationProvider.ProviderType.ProtectedConfigurationProvider, section, section);
            Assert.DoesNotContain("localhost", section.OuterXml);
            Assert.Equal("EncryptedData", section.FirstChild.Name);

            // TryDecrypt gives back the restored section. Given that result, which holds no
            // EncryptedData, it returns null.
            var decrypted = provider.TryDecrypt(section);
            Assert.Equal("Data Source=localhost", ((XmlElement)decrypted.FirstChild).GetAttribute("connectionString"));
            Assert.Null(provider.TryDecrypt(decrypted));
        }

        [Fact]
        public void ProtectedSectionRoundTripsNonAsciiText()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<connectionStrings><add name=\"db\" connectionString=\"Password=Müller\" /></connectionStrings>");
            var section = doc.DocumentElement;
            var provider = new ProtectedConfigurationProvider();

            provider.Encrypt(ProtectedConfigurationProvider.ProviderType.ProtectedConfigurationProvider, section, section);
            var decrypted = provider.TryDecrypt(section);
            Assert.Equal("Password=Müller", ((XmlElement)decrypted.FirstChild).GetAttribute("connectionString"));
        }

        [Fact]
        public void ConfigurationManagerBaseReadsSectionsOfItsFile()
        {
            // The name ends in .dll.Config, the suffix a DLL's own configuration file carries.
            var file = Path.Combine(Path.GetTempPath(), "sps013-" + Guid.NewGuid().ToString("N") + ".dll.Config");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"k\" value=\"v\" /></appSettings></configuration>");

            var section = (AppSettingsSection)new FileConfiguration(file).GetSection("appSettings");
            Assert.Equal("v", section.Settings["k"].Value);
        }

        /// <summary>
        /// Derives from ConfigurationManagerBase and adds nothing, so the test can build one
        /// straight from a file path.
        /// </summary>
        private class FileConfiguration : ConfigurationManagerBase
        {
            public FileConfiguration(string filePath) : base(filePath)
            {
            }
        }
    }
}
