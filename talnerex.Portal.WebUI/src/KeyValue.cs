/*
 * Serializable pairing of a name string with an untyped object value.
 */
using System;

namespace talnerex.Portal.WebUI
{

    [Serializable]
    public class KeyValue
    {
        public string BaseName { get; set; }

        public object Value { get; set; }
    }
}
