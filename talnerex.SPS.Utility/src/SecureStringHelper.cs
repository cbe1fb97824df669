using System;
using System.Runtime.InteropServices;
using System.Security;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Converts between plain strings and SecureString.
    /// </summary>
    public static class SecureStringHelper
    {
        /// <summary>
        /// Returns a SecureString from an instance of string
        /// </summary>
        /// <param name="source">The given string</param>
        /// <returns>The converted SecureString</returns>
        /// <exception cref="SecurityException"></exception>
        public static SecureString ToSecureString(this string source)
        {
            // Null, empty or whitespace-only input gives null rather than an empty SecureString.
            if (string.IsNullOrWhiteSpace(source)) return null;
            SecureString result = new SecureString();
            foreach (char character in source)
                result.AppendChar(character);
            return result;
        }

        /// <summary>
        /// Returns a string from an instance of SecureString.
        /// </summary>
        /// <param name="value">The given instance</param>
        /// <param name="exceptionAction">Invoked with the exception if the conversion fails</param>
        /// <returns>The string</returns>
        /// <exception cref="ExternalException"></exception>
        /// <exception cref="SecurityException"></exception>
        public static string SecureStringToString(SecureString value, Action<Exception> exceptionAction = null)
        {
            // A null SecureString gives an empty string, the same as a failed conversion, so
            // callers cannot tell the two apart.
            if (value == null) return string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            catch (Exception e)
            {
                exceptionAction?.Invoke(e);
                return string.Empty;
            }
            finally
            {
                // The unmanaged copy is zeroed and freed in every case, including after an
                // exception.
                if (ptr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
