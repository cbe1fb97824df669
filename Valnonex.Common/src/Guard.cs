/*
 * Argument checks that throw ArgumentNullException naming the argument and otherwise return the
 * value, so a check can sit inline in an assignment.
 */
using System;
using System.Diagnostics;

using JetBrains.Annotations;

namespace Valnonex.Common
{
    /// <summary>
    /// DP Helper class
    /// </summary>
    public static class Guard
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [DebuggerStepThrough]
        [ContractAnnotation("argValue:null => halt")]
        public static T NullArgument<T>(T argValue, string argName) where T : class
        {
            // When T is exactly string, empty and whitespace-only text is rejected like null, and
            // for any other T only null is rejected. A plain string argument normally binds to the
            // non-generic overload below instead.
            if (typeof(T) == typeof(string) ? string.IsNullOrWhiteSpace(argValue as string) : argValue == null)
                throw new ArgumentNullException(argName);

            return argValue;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [DebuggerStepThrough]
        [ContractAnnotation("argValue:null => halt")]
        public static string NullArgument(
            string argValue, string argName, bool throwIfEmpty = true)
        {
            // With throwIfEmpty false only null throws, so "" and "  " pass through unchanged.
            if (argValue == null || (throwIfEmpty && string.IsNullOrWhiteSpace(argValue)))
                throw new ArgumentNullException(argName);

            return argValue;
        }
    }
}
