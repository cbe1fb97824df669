/*
 * Hands attribute values straight to the base class's machine-key or cryptography-key protector
 * with no parsing, so each whole value is encrypted or decrypted as one string.
 */
using talnerex.SPS.Config.Encryption.Protectors;

namespace talnerex.SPS.Config.Encryption
{
  public class ConfigSecurityAttributeEntity : ConfigSecurityEntityBase
  {
    public override string EncryptWithCryptographyKey(string value)
    {
      return CryptographyKeyProtector.Encrypt(value);
    }

    public override string EncryptWithMachineKey(string value)
    {
      return MachineKeyProtector.Encrypt(value);
    }

    public override string DecryptWithCryptographyKey(string value)
    {
      return CryptographyKeyProtector.Decrypt(value);
    }

    public override string DecryptWithMachineKey(string value)
    {
      return MachineKeyProtector.Decrypt(value);
    }
  }
}
