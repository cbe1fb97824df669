/*
 * Encrypts or decrypts only the password inside a connection string and keeps the rest readable.
 * Each public method picks one of the base class's two protectors and passes it to a private
 * helper. The helper parses the string, replaces the password with the protector's output and
 * returns the rebuilt string.
 */
using System;
using Valnonex.Common.Db;
using talnerex.SPS.Config.Encryption.Protectors;

namespace talnerex.SPS.Config.Encryption
{
  public class ConfigSecurityConnectionStringEntity : ConfigSecurityEntityBase
  {
    public override string DecryptWithCryptographyKey(string connectionString)
    {
      return Decrypt(connectionString, CryptographyKeyProtector);
    }

    public override string DecryptWithMachineKey(string connectionString)
    {
      return Decrypt(connectionString, MachineKeyProtector);
    }

    public override string EncryptWithCryptographyKey(string connectionString)
    {
      return Encrypt(connectionString, CryptographyKeyProtector);
    }

    public override string EncryptWithMachineKey(string connectionString)
    {
      return Encrypt(connectionString, MachineKeyProtector);
    }

    private static string Encrypt(string connectionString, IConfigSecurityProtector protector)
    {
      // A cheap text check comes first: a blank string, or one without "password" in any case,
      // comes back unchanged and is never parsed.
      if (!string.IsNullOrWhiteSpace(connectionString) && connectionString.IndexOf("password", StringComparison.InvariantCultureIgnoreCase) != -1)
      {
        var connectionStringObj = new ConnectionString(connectionString);
        // A blank parsed password also returns the original input rather than a rebuilt string, so
        // nothing is encrypted.
        if (!string.IsNullOrWhiteSpace(connectionStringObj.Password))
        {
          connectionStringObj.Password = protector.Encrypt(connectionStringObj.Password);
          return connectionStringObj.Value;
        }
      }
      return connectionString;
    }

    private static string Decrypt(string connectionString, IConfigSecurityProtector protector)
    {
      // Same guards as Encrypt, so strings without a password pass through untouched and only the
      // password value is fed to the protector.
      if (!string.IsNullOrWhiteSpace(connectionString) && connectionString.IndexOf("password", StringComparison.InvariantCultureIgnoreCase) != -1)
      {
        var connectionStringObj = new ConnectionString(connectionString);
        if (!string.IsNullOrWhiteSpace(connectionStringObj.Password))
        {
          connectionStringObj.Password = protector.Decrypt(connectionStringObj.Password);
          return connectionStringObj.Value;
        }
      }
      return connectionString;
    }
  }
}
