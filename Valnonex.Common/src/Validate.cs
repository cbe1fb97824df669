using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Valnonex.Common
{
    /// <summary>
    /// Common validation methods
    /// </summary>
    public static class Validate
    {
        /// <summary>
        /// Database names may consist of any combination of characters, numbers, spaces, and underscores,
        /// contain from 1 to 128 characters,
        /// cannot start with a digit but can contain any alpha-numeric characters,
        /// must not end with a trailing space,
        /// must be unique in the instance of SQL Server.
        /// </summary>
        /// <param name="value">Database name value to validate</param>
        /// <returns>True if value is a correct database name</returns>
        public static bool DatabaseName(string value)
        {
            // Null input throws ArgumentNullException, as with the other regex checks below.
            return DbNameRegex.IsMatch(value);
        }

        /// <summary>
        /// Validates if <paramref name="value"/> string can be a path
        /// </summary>
        /// <param name="value">Path value to validate</param>
        /// <returns>True if value can be a path</returns>
        public static bool Path(string value)
        {
            return PathRegex.IsMatch(value);
        }

        /// <summary>
        /// Validates if <paramref name="value"/> string can be a file name
        /// </summary>
        /// <param name="value">File name value to validate</param>
        /// <returns>True if value can be a file name</returns>
        public static bool Filename(string value)
        {
            return FilenameRegex.IsMatch(value);
        }

        /// <summary>
        /// Validates email address
        /// </summary>
        /// <param name="value">Email address value to validate</param>
        /// <returns>True if value is a valid email</returns>
        public static bool Email(string value)
        {
            return EmailRegex.IsMatch(value);
        }

        /// <summary>
        /// Validate host name by <see cref="Uri"/>'s Host property
        /// </summary>
        /// <param name="uri"><see cref="Uri"/> to get Host property from</param>
        /// <returns>True if value is a valid host name</returns>
        public static bool Hostname(Uri uri)
        {
            // A relative Uri has no Host and throws InvalidOperationException here.
            var result = Uri.CheckHostName(uri.Host);
            return result != UriHostNameType.Unknown;
        }

        /// <summary>
        /// Validates host name
        /// </summary>
        /// <param name="hostname">Host name to validate</param>
        /// <returns>True if value is a valid host name</returns>
        public static bool Hostname(string hostname)
        {
            // Null or empty text gives Unknown and so false; IPv4, IPv6 and DNS names pass.
            var result = Uri.CheckHostName(hostname);
            return result != UriHostNameType.Unknown;
        }

        /// <summary>
        /// First character a letter or underscore, then letters, digits, underscores and spaces.
        /// "_db 1" matches, "1db" does not.
        /// </summary>
        private static readonly Regex DbNameRegex = new Regex(
            @"^[A-Za-z_][A-Za-z0-9_ ]*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled
        );

        /// <summary>
        /// Built once from the invalid path characters of the running platform. Escaping keeps each
        /// one literal inside the character class; at least one character is required.
        /// </summary>
        private static readonly Regex PathRegex = new Regex(
            "^[^" + string.Join("", Array.ConvertAll(
                System.IO.Path.GetInvalidPathChars(), x => Regex.Escape(x.ToString(CultureInfo.InvariantCulture)))) + "]+$",
            RegexOptions.Compiled
        );

        private static readonly Regex FilenameRegex = new Regex(
            "^[^" + string.Join("", Array.ConvertAll(
                System.IO.Path.GetInvalidFileNameChars(), x => Regex.Escape(x.ToString(CultureInfo.InvariantCulture)))) + "]+$",
            RegexOptions.Compiled
        );

        private static readonly Regex EmailRegex = new Regex(
        @"^[^<>\s\@]+(\@[^<>\s\@]+(\.[^<>\s\@]+)+)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled
        );
    }
}
