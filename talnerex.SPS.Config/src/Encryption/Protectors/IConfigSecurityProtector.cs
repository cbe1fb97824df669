/*
 * Declares a two-way string transform with paired Encrypt and Decrypt methods.
 */
namespace talnerex.SPS.Config.Encryption.Protectors
{
    public interface IConfigSecurityProtector
    {
        string Encrypt(string value);

        string Decrypt(string value);
    }
}
