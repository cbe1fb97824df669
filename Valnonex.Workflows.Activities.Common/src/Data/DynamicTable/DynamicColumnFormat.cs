/*
 * Serializable pair of a Format string and an Example string. It has a parameterless constructor
 * for serializers and one that sets both values.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    [Serializable]
    public class DynamicColumnFormat
    {
        public DynamicColumnFormat()
        {
        }

        public DynamicColumnFormat(string format, string example)
        {
            this.Format = format;
            this.Example = example;
        }

        public string Format { get; set; }
        public string Example { get; set; }
    }
}
