/*
 * Encrypts and decrypts strings with TripleDES in ECB mode, using a key made from the MD5 hash of
 * a fixed key string, and carries the ciphertext as Base64. Encrypt and Decrypt each set the key
 * and mode on the shared provider before creating a transform, so the two can be called in any
 * order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace talnerex.SPS.Config
{
    public class License
    {
        #region private member
        
        string myKey;
        private TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
        private MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
        
        #endregion private member
        
        #region constructors
        /// <summary>
        /// Class Constructor
        /// </summary>
        public License()
        {
            myKey = "LICENSE_KEY_PLACEHOLDER";
        }

        #endregion constructors
        
        #region public methods

        /// <summary>
        /// Encode passed string to its encrypted equivalent
        /// </summary>
		public string Encrypt(string data)
        {
            // MD5 gives 16 bytes, which TripleDES accepts as a key; Decrypt derives the key the
            // same way, so the two methods reverse each other.
            des.Key = hashmd5.ComputeHash(Encoding.ASCII.GetBytes(myKey));
            des.Mode = CipherMode.ECB;
            ICryptoTransform transform = des.CreateEncryptor();
            // ASCII encoding turns each non-ASCII character into '?', so such input does not
            // decrypt back to the original string.
            byte[] plain = Encoding.ASCII.GetBytes(data);
            // TransformFinalBlock pads the last block, so the ciphertext length is a multiple of 8
            // bytes; for example, 5 input bytes become 8 bytes, which is 12 Base64 characters.
            return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
        }

        /// <summary>
        /// Decode the encrypted string to its counterpart
        /// </summary>
		public string Decrypt(string data)
        {
            des.Key = hashmd5.ComputeHash(Encoding.ASCII.GetBytes(myKey));
            des.Mode = CipherMode.ECB;
            ICryptoTransform transform = des.CreateDecryptor();
            // Throws FormatException when the input is not valid Base64.
            byte[] cipher = Convert.FromBase64String(data);

            return Encoding.ASCII.GetString(transform.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        #endregion public methods
    }
}
