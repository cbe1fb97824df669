/*
 * Joins strings with a separator placed only between items: {"a","b","c"} with ", " gives "a, b,
 * c", and an empty array gives "".
 */
namespace talnerex.SPS.WebUI.Components.Logic
{
    public class StringFormat
    {
        public static string DumpSeparatedList(string[] inputString, string separator)
        {
            bool addSeparator = false;
            string returnValue = "";

            foreach (string s in inputString)
            {
                if (addSeparator)
                {
                    returnValue += separator;
                }
                returnValue += s;
                addSeparator = true;
            }
            return returnValue;
        }
    }
}
