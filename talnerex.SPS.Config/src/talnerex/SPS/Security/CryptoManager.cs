using System;
using System.IO;
using System.Security.Cryptography;
using talnerex.SPS.Config;
using talnerex.SPS.Security.Cryptography;

namespace talnerex.SPS.Security
{
  /// <summary>
  /// Holds the application's cryptography key in the file SPS.key beside SPS.config (bin folder
  /// under the application base path). The first use on an installation without a key file
  /// creates it with a new random key.
  /// </summary>
  public sealed class CryptoManager
  {
    private const string KeyFileName = "SPS.key";
    private const int KeySize = 32;
    private static readonly object KeyLock = new object();
    private static readonly CryptoManager _instance = new CryptoManager();

    private CryptoManager()
    {
    }

    public static CryptoManager Instance => _instance;

    public static byte[] GetKeyFromPath(string basePath)
    {
      var keyFile = Path.Combine(basePath, "bin", KeyFileName);
      lock (KeyLock)
      {
        if (File.Exists(keyFile))
        {
          return Convert.FromBase64String(File.ReadAllText(keyFile).Trim());
        }
        var key = new byte[KeySize];
        using (var random = RandomNumberGenerator.Create())
        {
          random.GetBytes(key);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
        File.WriteAllText(keyFile, Convert.ToBase64String(key));
        return key;
      }
    }

    /// <summary>
    /// Decrypts text stored encrypted in the database with the application's key; null or empty
    /// text is returned as it is.
    /// </summary>
    public string DecryptDBText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return text;
      }
      return new SymmetricCryptographer(GetKeyFromPath(Provider.Instance.ApplicationBasePath)).Decrypt(text);
    }
  }
}
