using System.Collections.Generic;
using System.Text;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Builds an SQL IN list with "-1" first so an empty sequence still gives "(-1)". Example:
        /// {3,5} gives "(-1,3,5)".
        /// </summary>
        public static string InList(this IEnumerable<int> list)
        {
            var builder = new StringBuilder();
            builder.Append("(");
            // Fix: Empty enumeration ... "()" is not possible (and does not work with an empty)
            builder.Append("-1");
            foreach (var c in list)
            {
                builder.Append(",");
                builder.Append(c);
            }

            builder.Append(")");

            return builder.ToString();
        }
    }
}
