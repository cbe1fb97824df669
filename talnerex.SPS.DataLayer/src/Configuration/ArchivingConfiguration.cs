/*
 * Reads the archiving transaction batch size from the schema-backed configuration values on each
 * access, resolving the schema manager only then through the supplied getter and falling back to
 * 100.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Configuration
{
    internal class ArchivingConfiguration
    {
        private readonly Func<SchemaManager> _schemaManagerGetter;

        public ArchivingConfiguration( Func<SchemaManager> schemaManagerGetter) => _schemaManagerGetter = schemaManagerGetter;
        
        public int TransactionBatchSize => new PdrDwpConfigValues(_schemaManagerGetter()).GetValue("ArchivingBatchSize", 100);
    }
}
