using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Schema
{
    using talnerex.SPS.DataLayer.Persistence;

    /// <summary xml:lang="de">
    /// 	<para>
    ///  Der Namespace <see cref="talnerex.SPS.DataLayer.Schema"/> enthaelt alle Klassen und Schnittstellen des
    ///  Schema Layers.
    /// 	</para>
    /// </summary>
    internal class NamespaceDoc
    {
        /// <summary>
        /// To suppress C#-Compiler warning.
        /// </summary>
        public NamespaceDoc()
        {
        }

    }
}
