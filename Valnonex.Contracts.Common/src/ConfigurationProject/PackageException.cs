/*
 * A package error that may carry a PackageWarningCode. When it wraps another exception, it reuses
 * that message and keeps the original as the inner exception.
 */
using Valnonex.Common;
using System;

namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class PackageException : PandoraException
    {
        public PackageWarningCode? Code { get; }

        public PackageException(Exception exception, PackageWarningCode? code = null) : base(exception.Message, exception)
        {
            Code = code;
        }

        public PackageException(string message, PackageWarningCode? code = null) : base(message)
        {
            Code = code;
        }
    }
}
