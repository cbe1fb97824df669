/*
 * Checks how ConnectionString reads key=value pairs into typed properties under more than one key
 * name (Server or Data Source, Database or Initial Catalog), how Integrated Security clears the
 * login and password, how ToString hides the password while Value keeps it, and which message
 * Validate gives for each missing or bad part. Strings are built either by assigning a literal or
 * through the constructor.
 */
using Valnonex.Common.Db;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void ParsesAliasesAndMasksPassword()
        {
            // Assigning a plain string yields a parsed ConnectionString; the keys Server and
            // Database fill the same properties that other tests fill through Data Source and
            // Initial Catalog.
            ConnectionString cs = "Server=db1;Database=Main;User ID=sa;Password=secret;Connect Timeout=30";
            Assert.Equal("db1", cs.Server);
            Assert.Equal("Main", cs.Database);
            Assert.Equal("sa", cs.Login);
            Assert.Equal(30, cs.ConnectTimeout);
            Assert.False(cs.IntegratedSecurity);
            // ToString is the masked form and Value the full string, so checking both tells them
            // apart.
            Assert.DoesNotContain("secret", cs.ToString());
            Assert.Contains("secret", cs.Value);
            Assert.True(cs.Validate(out var error));
            Assert.Null(error);
        }

        [Fact]
        public void IntegratedSecurityDropsCredentials()
        {
            // Integrated Security=SSPI counts as true, and the User ID and Password given next to
            // it read back as null.
            var cs = new ConnectionString("Data Source=.;Initial Catalog=Main;Integrated Security=SSPI;User ID=sa;Password=x");
            Assert.True(cs.IntegratedSecurity);
            Assert.Null(cs.Login);
            Assert.Null(cs.Password);
            // The server "." reads back as localhost once it is set through the property.
            cs.Server = ".";
            Assert.Equal("localhost", cs.Server);
        }

        [Theory]
        [InlineData("yes", true)]
        [InlineData("no", false)]
        public void IntegratedSecurityAcceptsYesAndNo(string value, bool expected)
        {
            var cs = new ConnectionString("Data Source=s;Initial Catalog=Main;User ID=sa;Password=x;Integrated Security=" + value);
            Assert.Equal(expected, cs.IntegratedSecurity);
            // With "yes" the login is dropped as with SSPI; with "no" the User ID stays, so Login
            // is sa.
            Assert.Equal(expected ? null : "sa", cs.Login);
        }

        [Fact]
        public void PasswordIsMaskedAlsoWithIntegratedSecurity()
        {
            var cs = new ConnectionString("Data Source=s;Initial Catalog=Main;Integrated Security=true");
            // The password is set after parsing, when Integrated Security is already true, and
            // ToString must still mask it.
            cs.Password = "secret";
            Assert.DoesNotContain("secret", cs.ToString());
        }

        [Theory]
        [InlineData("Initial Catalog=Main;User ID=sa", "Data Source required.")]
        [InlineData("Data Source=s;User ID=sa", "Initial Catalog required.")]
        [InlineData("Data Source=s;Initial Catalog=1bad;User ID=sa", "Invalid Initial Catalog value.")]
        [InlineData("Data Source=s;Initial Catalog=Main", "UserID is required, if IntegratedSecurity=False.")]
        public void ValidateNamesEachMissingPart(string value, string message)
        {
            // Each case leaves out or spoils one part, such as the catalog 1bad; the message is
            // trimmed before it is compared.
            Assert.False(new ConnectionString(value).Validate(out var error));
            Assert.Equal(message, error.Trim());
        }

        [Fact]
        public void NoTrustServerCertificateStripsTheKey()
        {
            var cs = new ConnectionString("Data Source=s;Initial Catalog=Main;Integrated Security=true;TrustServerCertificate=true");
            // Turning NoTrustServerCertificate on removes the key from Value although the parsed
            // string set it to true.
            cs.NoTrustServerCertificate = true;
            Assert.DoesNotContain("TrustServerCertificate", cs.Value);
        }

        [Fact]
        public void SetAttributeSetsTrustServerCertificate()
        {
            var cs = new ConnectionString("Data Source=s;Initial Catalog=Main;Integrated Security=true");
            // SetAttribute returns an object whose TrustServerCertificate shows the new value, so
            // it can be read at once.
            Assert.True(cs.SetAttribute(ConnectionStringAttribute.TrustServerCertificate, true).TrustServerCertificate);
        }
    }
}
