using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Valnonex.Common
{
    [Serializable]
    public class PandoraException : ApplicationException
    {
        /// <summary>
        /// Key prefix from the declaring type: its namespace, or the type name with the generic
        /// arity suffix removed. For Repo`1 in Valnonex.Data the prefix is Valnonex.Data.Repo. Null
        /// when there is no declaring type.
        /// </summary>
        private static string GetPrefix(MethodBase method, bool nameSpaceBasedKey)
        {
            var declaringType = method?.DeclaringType;

            if (declaringType == null)
                return null;

            return nameSpaceBasedKey
                ? declaringType.Namespace
                : declaringType.IsGenericType
                    ? $"{declaringType.Namespace}.{Regex.Match(declaringType.Name, @"^[\w\d]+").Value}"
                    : declaringType.FullName;
        }

        /// <summary>
        /// Should never ever be used. Only for backward compatability with existing
        /// exception catchers
        /// </summary>
        public PandoraException(Exception exception) : base(exception.Message, exception)
        {
        }

        public PandoraException(string message) : base(message) { }

        public PandoraException(string message, Exception exception) : base(message, exception) { }

        [SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        protected PandoraException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public PandoraException(
            bool nameSpaceBasedKey,
            string errorKey, string message) : this(nameSpaceBasedKey, errorKey, message, null, null)
        { }

        public PandoraException(
            bool nameSpaceBasedKey,
            string errorKey,
            string message,
            Exception exception) : this(nameSpaceBasedKey, errorKey, message, exception, null)
        { }

        public PandoraException(
            bool nameSpaceBasedKey,
            string errorKey,
            string message,
            params object[] args) : this(false, false, nameSpaceBasedKey, errorKey, message, null, args)
        { }

        public PandoraException(
            bool nameSpaceBasedKey,
            string errorKey,
            string message,
            Exception exception,
            params object[] args) : this(false, false, nameSpaceBasedKey, errorKey, message, exception, args)
        { }

        public PandoraException(
            string errorKey,
            string message) : this(errorKey, message, null, null)
        { }

        public PandoraException(
            string errorKey,
            string message,
            Exception exception) : this(errorKey, message, exception, null)
        { }

        public PandoraException(
            string errorKey,
            string message,
            params object[] args) : this(errorKey, message, null, args)
        { }

        /// <summary>
        /// A key of two or more dot-separated word segments counts as direct. Any other key that is not a
        /// single word counts as legacy and is used as a format string.
        /// </summary>
        public PandoraException(
            string errorKey,
            string message,
            Exception exception,
            params object[] args) : this(
                Regex.IsMatch(errorKey, @"^(?!.*[.*]{2})[\w]+(?:\.[\w]+)+$", RegexOptions.Singleline),
                !Regex.IsMatch(errorKey, @"^[\w]+(?:\.[\w]+)*$", RegexOptions.Singleline),
                false, errorKey, message, exception, args)
        { }

        /// <summary>
        /// Message was not localized yet. keyify it
        /// </summary>
        private PandoraException(
            bool isDirectKey,
            bool isLegacy,
            bool nameSpaceBasedKey,
            string errorKey,
            string message,
            Exception exception, params object[] args)
            : base(isLegacy
                ? string.Format(errorKey, args == null ? new object[] { message } : new object[] { message }.Concat(args).ToArray())
                : message,
                exception)
        {
            // Legacy: errorKey was formatted with the message as {0} and args after it, so
            // "Failed: {0}" with "x" gives "Failed: x". ErrorKey and Arguments stay null.
            if (isLegacy)
                return;

            if (isDirectKey)
            {
                ErrorKey = errorKey;
            }
            else
            {
                // The first frame that is not a constructor is taken as the thrower, so chained
                // and derived constructors are skipped.
                var st = new System.Diagnostics.StackTrace();
                var sf = st.GetFrames()?.FirstOrDefault(f => f.GetMethod().Name != ".ctor");

                if (sf != null)
                {
                    var method = sf.GetMethod();
                    var prefix = GetPrefix(method, nameSpaceBasedKey);
                    // A null prefix is dropped. Key NotFound thrown from Valnonex.Data.UserStore
                    // gives Valnonex.Data.UserStore.NotFound, or Valnonex.Data.NotFound when
                    // namespace based.
                    ErrorKey = string.Join(".", new[] { prefix, errorKey }.Where(w => w != null));
                }
                else
                {
                    ErrorKey = errorKey;
                }
            }

            Arguments = args;
        }

        public string ErrorKey { get; }

        public object[] Arguments { get; }
    }
}
