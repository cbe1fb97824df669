/*
 * Validates a single email address or a comma-separated list of them against a grammar assembled
 * from the regex fragment strings below, where each fragment is built from the ones declared
 * before it. Before matching, parenthesized comments are stripped by repeated replacement. A
 * string is valid only if it matches the whole-address or list pattern and also passes a separate
 * per-character check. Each instance creates its regexes lazily on first use, all with the
 * instance's timeout, and Default is one instance shared through the static field.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Valnonex.Common
{
    /// <summary>
    /// More details can be found at: https://social.msdn.microsoft.com/Forums/vstudio/en-US/6cdff823-3630-4956-9bf3-d373d42ffd9e/net-email-address-validation-sucks?forum=netfxbcl#51f3619b-4f27-4c98-84b5-b7158728ce8c
    /// </summary>
    internal sealed class EmailValidator
    {
        private static readonly string _lwsp = @"(?:(?:\r\n)?[ \t])";
        private static readonly string _char = @"(?:[\x00-\x7F]|\p{L})";
        private static readonly string _specials = "()<>@,;:\\\\\".\\[\\]";
        private static readonly string _controls = @"\x00-\x1F\x7F";
        private static readonly string _dtext = @"[^\[\]\r\\]";
        private static readonly string _domainLiteral = @"\[(?:" + _dtext + @"|\\.)*\]" + _lwsp + "*";
        private static readonly string _quotedString = @"""(?:[^\""\r\\]|\\.|" + _lwsp + @")*\""" + _lwsp + "*";
        /// <summary>
        /// An atom is a run of characters that are not specials, space or controls, and it must be
        /// followed by whitespace, end of input, or a lookahead for a quote, bracket or special, so
        /// that it ends cleanly at a delimiter.
        /// </summary>
        private static readonly string _atom = @"[^" + _specials + " " + _controls + @"]+(?:" + _lwsp + @"+|\Z|(?=[\[""" + _specials + @"]))";
        private static readonly string _word = "(?:" + _atom + "|" + _quotedString + ")";
        private static readonly string _localPart = _word + @"(?:\." + _lwsp + "*" + _word + ")*";
        private static readonly string _subDomain = "(?:" + _atom + "|" + _domainLiteral + ")";
        private static readonly string _domain = _subDomain + @"(?:\." + _lwsp + "*" + _subDomain + ")*";
        private static readonly string _addrSpec = _localPart + "@" + _lwsp + "*" + _domain;
        private static readonly string _phrase = _word + "*";
        private static readonly string _route = @"(?:@" + _domain + "(?:,@" + _lwsp + "*" + _domain + ")*:" + _lwsp + "*)";
        private static readonly string _routeAddr = "<" + _lwsp + "*" + _route + "?" + _addrSpec + ">" + _lwsp + "*";
        private static readonly string _mailbox = "(?:" + _addrSpec + "|" + _phrase + _routeAddr + ")";
        private static readonly string _group = _phrase + ":" + _lwsp + @"*(?:" + _mailbox + @"(?:,\s*" + _mailbox + @")*)?;\s*";
        private static readonly string _address = "(?:" + _mailbox + "|" + _group + ")";
        private static readonly string _emailAddress = _lwsp + "*" + _address;

        /// <summary>
        /// Used when no timeout is passed to the constructor; a match that runs longer throws
        /// RegexMatchTimeoutException instead of returning false.
        /// </summary>
        private static readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(1.0);

        private static EmailValidator _defaultInstance;
        private readonly TimeSpan _timeout;
        private Regex _commentRegex;
        private Regex _charRegex;
        private Regex _emailAddressRegex;
        private Regex _emailAddressListRegex;

        public EmailValidator(TimeSpan? timeout = null)
        {
            _timeout = timeout ?? _defaultTimeout;
        }

        public static EmailValidator Default => _defaultInstance ?? (_defaultInstance = new EmailValidator());

        private Regex CharRegex => _charRegex ?? (_charRegex = new Regex("^" + _char + "*$", RegexOptions.Compiled | RegexOptions.CultureInvariant, _timeout));

        /// <summary>
        /// Group 1 captures everything before the last parenthesized comment that lies outside
        /// double quotes, so the replacement keeps that prefix and turns the comment into a space.
        /// </summary>
        private Regex CommentRegex => _commentRegex ?? (_commentRegex = new Regex(@"^((?:[^""\\]|\\.)*(?:""(?:[^""\\]|\\.)*""(?:[^""\\]|\\.)*)*)\((?:[^()\\]|\\.)*\)", RegexOptions.CultureInvariant | RegexOptions.Singleline, _timeout));

        private Regex EmailRegex => _emailAddressRegex ?? (_emailAddressRegex = new Regex("^" + _emailAddress + "$", RegexOptions.Compiled | RegexOptions.CultureInvariant, _timeout));

        /// <summary>
        /// Every list entry is optional, so an empty string or empty entries between commas still
        /// match.
        /// </summary>
        private Regex EmailListRegex => _emailAddressListRegex ?? (_emailAddressListRegex = new Regex("^(?:" + _emailAddress + ")?(?:,(?:" + _emailAddress + ")?)*$", RegexOptions.Compiled | RegexOptions.CultureInvariant, _timeout));

        public bool IsValidEmailAddress(string email)
        {
            string stripped = StripComments(email);
            // The grammar alone would accept any non-special character in an atom; CharRegex
            // further limits every character to ASCII or a Unicode letter.
            return EmailRegex.IsMatch(stripped) && CharRegex.IsMatch(stripped);
        }

        public bool IsValidEmailAddressList(string emailList)
        {
            string stripped = StripComments(emailList);
            return EmailListRegex.IsMatch(stripped) && CharRegex.IsMatch(stripped);
        }

        private string StripComments(string email)
        {
            Regex regex = CommentRegex;
            string old;
            // Each pass removes one comment that holds no parentheses, so nested comments need
            // several passes: "x(a(b))" becomes "x(a )" and then "x ", and the loop stops once a
            // pass changes nothing.
            do
            {
                old = email;
                email = regex.Replace(email, @"$1 ");
            } while (!old.Equals(email, StringComparison.Ordinal));
            return email;
        }
    }
}
