/*
 * A plain key, value and type triple with no behavior of its own.
 */
using System;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class FrontEndConfiguration
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }
    }
}
