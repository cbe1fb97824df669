/*
 * Collects an HTML fragment in one StringBuilder. Plain text and format arguments are HTML-encoded
 * before they are appended, and AppendLine joins entries with a line break. The conversion
 * operators let a plain string be assigned as an encoded fragment and turn a fragment back into
 * its markup.
 */
using System.Text;
using System.Web;

namespace talnerex.SPS.BizLayer.ObjectDetails
{
    /// <summary>
    /// A piece of HTML markup of the object details view. Formatted arguments and plain text are
    /// HTML-encoded; markup passed with encode = false goes in as it is.
    /// </summary>
    public class ObjectDetailsPrimitive
    {
        private readonly StringBuilder _text = new StringBuilder();

        public ObjectDetailsPrimitive()
        {
        }

        /// <summary>
        /// Only the arguments are encoded; the format string is taken as markup.
        /// </summary>
        public ObjectDetailsPrimitive(string format, params object[] args)
        {
            Append(format, args);
        }

        public string Text
        {
            get { return _text.ToString(); }
        }

        public void Append(string text, bool encode)
        {
            _text.Append(encode ? HttpUtility.HtmlEncode(text) : text);
        }

        public void Append(string format, params object[] args)
        {
            // Each argument is encoded as its ToString text, and a null argument stays null, which
            // AppendFormat writes as nothing. For example, format "<b>{0}</b>" with the argument
            // "a<b" gives "<b>a&lt;b</b>".
            object[] encoded = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                encoded[i] = args[i] == null ? null : HttpUtility.HtmlEncode(args[i].ToString());
            }
            _text.AppendFormat(format, encoded);
        }

        public void AppendLine(string text)
        {
            // The break goes only between entries, so the first line of an empty fragment gets no
            // leading "<br />".
            if (_text.Length > 0)
            {
                _text.Append("<br />");
            }
            Append(text, true);
        }

        public void Clear()
        {
            // Setting Length to zero empties the builder but keeps its capacity for reuse.
            _text.Length = 0;
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// A string assigned where a fragment is expected is encoded, and null becomes an empty
        /// fragment.
        /// </summary>
        public static implicit operator ObjectDetailsPrimitive(string text)
        {
            ObjectDetailsPrimitive primitive = new ObjectDetailsPrimitive();
            primitive.Append(text ?? string.Empty, true);
            return primitive;
        }

        public static explicit operator string(ObjectDetailsPrimitive primitive)
        {
            // A null fragment gives null, not an empty string.
            return primitive == null ? null : primitive.Text;
        }
    }
}
