using System.Security.Cryptography;

namespace Valnonex.Security.Cryptography
{
  /// <summary>
  /// Data protection API wrapper: with the machine store, data protected on one machine can be
  /// unprotected by any account of that machine, but not on another machine.
  /// </summary>
  public class DataProtector
  {
    public enum Store
    {
      USE_MACHINE_STORE = 1
    }

    private readonly DataProtectionScope _scope;

    public DataProtector(Store store)
    {
      _scope = store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
    }

    public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
    {
      return ProtectedData.Protect(plainText, optionalEntropy, _scope);
    }

    public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
    {
      return ProtectedData.Unprotect(cipherText, optionalEntropy, _scope);
    }
  }
}
