using System;

namespace talnerex.SPS.Licensing
{
    /// <summary>
    /// A function was called whose product certificate is not installed or not valid.
    /// </summary>
    [Serializable]
    public class CertificateActivationException : Exception
    {
        public CertificateActivationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A licence catalog file does not carry a valid signature.
    /// </summary>
    [Serializable]
    public class FileNotSignedException : Exception
    {
        public FileNotSignedException() : base("The file is not signed.")
        {
        }
    }
}
