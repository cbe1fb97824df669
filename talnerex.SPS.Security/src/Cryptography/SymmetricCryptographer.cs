/*
 * Encrypt and Decrypt share one layout, the IV followed by the cipher text and Base64-encoded, so
 * Decrypt must read back exactly the IV length that Encrypt wrote.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace talnerex.SPS.Security.Cryptography
{
  /// <summary>
  /// AES with the given key; each encryption draws a new IV, which is written in front of the
  /// cipher text, and the whole is returned as Base64.
  /// </summary>
  public class SymmetricCryptographer
  {
    private readonly byte[] _key;

    public SymmetricCryptographer(byte[] key)
    {
      _key = key ?? throw new ArgumentNullException(nameof(key));
    }

    public string Encrypt(string plainText)
    {
      using (var aes = Aes.Create())
      {
        aes.Key = _key;
        aes.GenerateIV();
        using (var encryptor = aes.CreateEncryptor())
        using (var stream = new MemoryStream())
        {
          stream.Write(aes.IV, 0, aes.IV.Length);
          var plain = Encoding.UTF8.GetBytes(plainText);
          var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
          stream.Write(cipher, 0, cipher.Length);
          return Convert.ToBase64String(stream.ToArray());
        }
      }
    }

    public string Decrypt(string cipherText)
    {
      var data = Convert.FromBase64String(cipherText);
      using (var aes = Aes.Create())
      {
        aes.Key = _key;
        // BlockSize is 128 bits for AES, so the first 16 bytes are taken as the IV, the same
        // length Encrypt writes in front.
        var iv = new byte[aes.BlockSize / 8];
        // Input no longer than the IV holds no cipher text; a wrong key or damaged data is only
        // caught, if at all, by the padding check in TransformFinalBlock.
        if (data.Length <= iv.Length)
        {
          throw new CryptographicException("The cipher text is too short.");
        }
        Array.Copy(data, iv, iv.Length);
        aes.IV = iv;
        using (var decryptor = aes.CreateDecryptor())
        {
          return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
        }
      }
    }
  }
}
