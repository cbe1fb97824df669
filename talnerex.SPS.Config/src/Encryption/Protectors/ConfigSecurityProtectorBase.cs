/*
 * Gives protector subclasses helpers that screen text for likely ciphertext and add or remove a
 * timestamp suffix. ToSalted appends a delimiter and the local time in sortable form. FromSalted
 * strips that suffix only when the text after the last delimiter parses as a date.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace talnerex.SPS.Config.Encryption.Protectors
{
    public abstract class ConfigSecurityProtectorBase
    {
        private readonly Regex _regexBase64 = new Regex(@"^[a-zA-Z0-9\+/]*={0,3}$");

        private const int MinEncryptedBase64Length = 64;

        private const string SaltDelimiter = "_____";

        protected bool IsBase64String(string base64)
        {
            var base64Enc = base64.Trim();

            // Rejects text shorter than 64 characters or with a length that is not a multiple of
            // 4, so short plaintext that happens to look like Base64, such as "abcd", is not taken
            // as encrypted.
            if (base64Enc.Length < MinEncryptedBase64Length || base64Enc.Length % 4 != 0 ||
                !_regexBase64.IsMatch(base64Enc))
            {
                return false;
            }

            return true;
        }

        protected string ToSalted(string password)
        {
            return password + SaltDelimiter + DateTime.Now.ToString("s");
        }

        protected string FromSalted(string password)
        {
            if (string.IsNullOrEmpty(password) || password.IndexOf(SaltDelimiter, StringComparison.Ordinal) < 0)
            {
                return password;
            }
            else
            {
                var hasSaltingSuffix = DateTime.TryParse(password.Split(new[] {SaltDelimiter}, StringSplitOptions.None)
                    .LastOrDefault(), out _);

                return hasSaltingSuffix
                    ? password.Substring(0, password.LastIndexOf(SaltDelimiter, StringComparison.Ordinal))
                    : password;
            }
        }
    }
}
