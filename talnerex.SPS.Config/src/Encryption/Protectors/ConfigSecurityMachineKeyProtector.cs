/*
 * Protects strings with a machine-store DataProtector. Encryption salts the text, encodes it as
 * UTF-8, encrypts it and Base64-encodes the bytes; decryption reverses those steps and then
 * removes the salt. Errors from the protector are rethrown as ConfigurationErrorsException with
 * the original as inner exception.
 */
using System;
using System.Configuration;
using System.Text;
using Valnonex.Security.Cryptography;

namespace talnerex.SPS.Config.Encryption.Protectors
{
  public class ConfigSecurityMachineKeyProtector : ConfigSecurityProtectorBase, IConfigSecurityProtector
  {
    private readonly DataProtector _protector;

    public ConfigSecurityMachineKeyProtector()
    {
      // One protector instance is reused for every call on this object.
      _protector = new DataProtector(DataProtector.Store.USE_MACHINE_STORE);
    }

    public string Encrypt(string value)
    {
      return EncryptInternal(ToSalted(value));
    }

    public string Decrypt(string value)
    {
      return FromSalted(DecryptInternal(value));
    }

    private string DecryptInternal(string base64String)
    {
      // Non-Base64 input skips decryption, but Decrypt still applies FromSalted to it.
      if (!IsBase64String(base64String))
      {
        return base64String;
      }

      try
      {
        var bytes = Convert.FromBase64String(base64String);
        // UTF-8 decoding matches the encoding used when encrypting, so all characters survive a
        // round trip.
        return Encoding.UTF8.GetString(_protector.Decrypt(bytes, null));
      }
      catch (Exception exception)
      {
        throw new ConfigurationErrorsException("Failed to decrypt using cryptographic data protector.", exception);
      }
    }

    private string EncryptInternal(string value)
    {
      // A blank salted value is returned as it is, without encryption.
      if (string.IsNullOrWhiteSpace(value))
      {
        return value;
      }
      try
      {
        var bytes = Encoding.UTF8.GetBytes(value);
        // The Base64 output is what DecryptInternal looks for to tell encrypted values from plain
        // ones.
        return Convert.ToBase64String(_protector.Encrypt(bytes, null));
      }
      catch (Exception exception)
      {
        throw new ConfigurationErrorsException("Failed to apply cryptographic data protector.", exception);
      }
    }
  }
}
