/*
 * Encrypts and decrypts salted strings with a symmetric key that is loaded from the stored base
 * path on every call, so each call reads the key again.
 */
using System;
using talnerex.SPS.Security;
using talnerex.SPS.Security.Cryptography;

namespace talnerex.SPS.Config.Encryption.Protectors
{
  public class ConfigSecurityCryptographyKeyProtector : ConfigSecurityProtectorBase, IConfigSecurityProtector
  {
    private readonly string _cryptoBasePath;

    public ConfigSecurityCryptographyKeyProtector(string cryptoBasePath)
    {
      _cryptoBasePath = cryptoBasePath ?? throw new ArgumentNullException(nameof(cryptoBasePath));
    }

    public string Decrypt(string value)
    {
      // Input that fails IsBase64String is returned as it is, so plain-text values read through
      // this method unchanged.
      if (!IsBase64String(value))
        return value;

      var key = CryptoManager.GetKeyFromPath(_cryptoBasePath);
      var cryptographer = new SymmetricCryptographer(key);
      return FromSalted(cryptographer.Decrypt(value));
    }

    public string Encrypt(string value)
    {
      var key = CryptoManager.GetKeyFromPath(_cryptoBasePath);
      var cryptographer = new SymmetricCryptographer(key);
      // ToSalted here and FromSalted in Decrypt must stay paired, or decrypted values keep their
      // salt.
      return cryptographer.Encrypt(ToSalted(value));
    }
  }
}
