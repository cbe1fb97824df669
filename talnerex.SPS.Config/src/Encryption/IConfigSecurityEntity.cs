/*
 * Declares string encryption as two matched encrypt and decrypt pairs, one for each kind of key
 * named in the methods.
 */
using talnerex.SPS.Config.Encryption.Protectors;

namespace talnerex.SPS.Config.Encryption
{
    public interface IConfigSecurityEntity
    {
        string EncryptWithMachineKey(string value);

        string DecryptWithMachineKey(string value);

        string EncryptWithCryptographyKey(string value);

        string DecryptWithCryptographyKey(string value);
    }
}
