/*
 * Gives each concrete entity two protectors, one using the machine store and one using a key found
 * under the provider's application base path. The four encrypt and decrypt methods are left to
 * subclasses.
 */
using talnerex.SPS.Config.Encryption.Protectors;

namespace talnerex.SPS.Config.Encryption
{
  public abstract class ConfigSecurityEntityBase : IConfigSecurityEntity
  {
    protected readonly IConfigSecurityProtector MachineKeyProtector;
    protected readonly IConfigSecurityProtector CryptographyKeyProtector;

    protected ConfigSecurityEntityBase()
    {
      MachineKeyProtector = new ConfigSecurityMachineKeyProtector();
      // Reads Provider.Instance, so creating an entity creates the provider singleton if needed; a
      // null base path throws ArgumentNullException here.
      CryptographyKeyProtector = new ConfigSecurityCryptographyKeyProtector(Provider.Instance.ApplicationBasePath);
    }

    public abstract string DecryptWithCryptographyKey(string value);
    public abstract string DecryptWithMachineKey(string value);
    public abstract string EncryptWithCryptographyKey(string value);
    public abstract string EncryptWithMachineKey(string value);
  }
}
