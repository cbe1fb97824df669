/*
 * Loads an embedded SQL script by its short name, requires it to begin with the UTF-16
 * little-endian byte order mark, and returns its text decoded as UTF-16.
 */
using System;
using System.Reflection;
using System.Text;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources
{
    internal class ScriptResources
    {
        internal static string ReadScriptResource(string name)
        {
            string commandText = String.Empty;
            Assembly assembly = typeof (ScriptResources).Assembly;
            // The short name becomes the full manifest resource name, so "X" looks up the resource
            // ending in ".Resources.X.sql".
            var stream = assembly.GetManifestResourceStream(String.Format("talnerex.SPS.DataLayer.Persistence.Connector.Sql.Resources.{0}.sql", name));
            if (stream == null)
            {
                throw new SPSDataEngineException(typeof(ScriptResources), "UnableReadResources");
            }
            var bom = new byte[2];
            stream.Read(bom, 0, 2);
            // Only the bytes FF FE pass; a script saved in any other encoding is rejected here
            // rather than decoded into garbled text.
            if (bom[0] != 0xff || bom[1] != 0xfe)
                throw new SPSDataEngineException(typeof (ScriptResources), "WrongEncoding");
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int) stream.Length);
            commandText = Encoding.Unicode.GetString(buffer);
            return commandText;
        }
    }
}
