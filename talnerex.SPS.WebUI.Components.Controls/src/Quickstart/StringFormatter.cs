#region Using Directives

using System.Collections;
using System.Collections.Generic;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    /// <summary>
    /// Allows to get text formated like
    /// SOME LONG SOME LONG SOME LONG SOME LONG SOME LONG
    /// SOME LONG ...
    /// </summary>
    public class StringFormatter
    {
        /// <summary>
        /// A line is closed once adding the next word plus a space would reach 63 characters.
        /// </summary>
        private const int SimbolsMaxCount = 63;
        private const int LinesMaxCount = 2;
        private const int LastLineIndex = LinesMaxCount - 1;
        private const string EllipsisCharecter = " ...";

        public static string AddEllipsisCharecter(string text)
        {
            return Format(DivideToLines(text));
        }

        private static List<string> DivideToLines(string text)
        {
            var lines = new List<string>();
            var words = new Words(text);

            var currentSubStr = string.Empty;
            foreach (var word in words)
            {
                // Every word, the first included, is preceded by a space, so the first line always
                // starts with a space.
                if (currentSubStr.Length + word.Length + 1 < SimbolsMaxCount)
                {
                    currentSubStr = currentSubStr + " " + word;
                    continue;
                }
                // A single word longer than the limit still becomes its own line, left
                // unshortened.
                lines.Add(currentSubStr);
                currentSubStr = word;
            }
            lines.Add(currentSubStr);

            return lines;
        }

        private static string Format(List<string> lines)
        {
            // The ellipsis is added only when text exceeds two lines; exactly two lines pass
            // through unchanged.
            if (lines.Count > LinesMaxCount)
            {
                var lineToUpdate = lines[LastLineIndex];
                // The second line is kept whole if it plus " ..." fits within 63 characters.
                if ((lineToUpdate.Length <= SimbolsMaxCount - EllipsisCharecter.Length))
                {
                    lines[LastLineIndex] = lineToUpdate + EllipsisCharecter;
                }
                else
                {
                    // Otherwise it is cut to 59 characters so that with the ellipsis it totals 63;
                    // for example a 62 character line loses 3 characters.
                    lines[LastLineIndex] = lineToUpdate.Substring(0,
                                                                  lineToUpdate.Length -
                                                                  (lineToUpdate.Length -
                                                                   SimbolsMaxCount + EllipsisCharecter.Length)) +
                                           EllipsisCharecter;
                }
                return string.Join("<br>", lines.ToArray(), 0, LinesMaxCount);
            }
            return string.Join("<br>", lines.ToArray());
        }

        private class Words : IEnumerable<string>
        {
            private readonly List<string> _words;

            public Words(string text)
            {
                // Empty or null text gives no words and so renders as an empty string.
                _words = !string.IsNullOrEmpty(text)
                             ? new List<string>(text.Split(' '))
                             : new List<string>();
            }

            #region Implementation of IEnumerable

            /// <summary>
            /// Returns an enumerator that iterates through the collection.
            /// </summary>
            /// <returns>
            /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
            /// </returns>
            public IEnumerator<string> GetEnumerator()
            {
                foreach (string word in _words)
                {
                    yield return word;
                }
            }

            /// <summary>
            /// Returns an enumerator that iterates through a collection.
            /// </summary>
            /// <returns>
            /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
            /// </returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return _words.GetEnumerator();
            }

            #endregion
        }
    }
}
