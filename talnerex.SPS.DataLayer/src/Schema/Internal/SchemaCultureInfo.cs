/*
 * Holds a fixed class name and a fixed schema Guid for the culture-info schema; instances carry no
 * state.
 */
using System;
using System.Globalization;

using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    internal class SchemaCultureInfo
    {
        public const String ClassName = "Schema-CultureInfo";

        public SchemaCultureInfo()
        {
        }

        public static Guid SchemaID = new Guid("{EAA64B63-E01C-4C78-A8CA-E4083C042F35}");
    }
}
