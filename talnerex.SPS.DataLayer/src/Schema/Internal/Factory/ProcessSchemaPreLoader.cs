/*
 * Records, per process, which class and configuration-item schema ids were fully loaded, in the
 * SchemaPreLoadOptimization table, and reads them back as two id arrays. Both public methods do
 * nothing when no process id was given. GetPreloadSchemaIds reads the rows for the process and
 * splits them on the SchemaType byte: 0 goes to class ids and any other value goes to
 * configuration-item ids. SaveLoadedItems filters the loaded dictionaries and hands each id set to
 * Save, which sends the ids as a table-valued parameter built by GetIdTable.
 */
using Valnonex.DataLayer.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
    public class ProcessSchemaPreLoader
    {
        /// <summary>
        /// Process key that every read and write is scoped to; when null, both public methods
        /// return before any database access and leave the ref arrays as they were.
        /// </summary>
        private readonly Guid? _preloadProcessItem;
        private readonly SPSDataEngine _spsDataEngine;
        private List<Guid> _preloadCiIds;
        private List<Guid> _preloadClassIds;

        public ProcessSchemaPreLoader(Guid? preloadProcessItem, SPSDataEngine spsDataEngine)
        {
            _preloadProcessItem = preloadProcessItem;
            _spsDataEngine = spsDataEngine;
        }

        /// <summary>
        /// When a process id is set, both arrays are replaced with exactly the stored rows, so a
        /// process with no saved rows yields two empty arrays rather than the caller's originals.
        /// </summary>
        public void GetPreloadSchemaIds(ref Guid[] classIds, ref Guid[] ciIds)
        {
            if (!_preloadProcessItem.HasValue)
                return;

            _preloadClassIds = new List<Guid>();
            _preloadCiIds = new List<Guid>();

            using (var conn = _spsDataEngine.GetConnection())
            {
                conn.Open();

                var cmd = conn.CreateCommand();
                cmd.CommandText =
                    "SELECT [SchemaId], [SchemaType] FROM dbo.[SchemaPreLoadOptimization] WHERE [ProcessId] = @ProcessId";
                cmd.AddParameter("@ProcessId", _preloadProcessItem.Value);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        if (reader.GetByte(1) == 0) // class type
                            _preloadClassIds.Add(reader.GetGuid(0));
                        else
                            _preloadCiIds.Add(reader.GetGuid(0));
                    classIds = _preloadClassIds.ToArray();
                    ciIds = _preloadCiIds.ToArray();
                }
            }
        }

        public void SaveLoadedItems(IDictionarySchemaBase<ObjectClass> dataDefinitions,
            IDictionarySchemaBase<ObjectType> configurationItems)
        {
            if (!_preloadProcessItem.HasValue)
                return;

            // Language classes are never recorded, and only fully loaded entries are; type 0 marks
            // classes and 1 marks configuration items, matching the split made when reading.
            Save(dataDefinitions.Where(d => d.IsFullyLoaded && d.ClassType != ObjectClassType.LanguageClass)
                    .Select(d => d.ID),
                0);
            Save(configurationItems.Where(i => i.IsFullyLoaded).Select(c => c.ID), 1);
        }

        private void Save(IEnumerable<Guid> ids, byte schemaType)
        {
            var idTable = GetIdTable(ids);

            // An empty id set returns here without opening a connection.
            if (idTable.Rows.Count == 0)
                return;


            using (var conn = _spsDataEngine.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The NOT EXISTS check skips ids already stored for this process and schema
                    // type, so saving the same loaded items again adds no rows for them.
                    cmd.CommandText = @"INSERT INTO dbo.[SchemaPreLoadOptimization] ([ProcessId], [SchemaType], [SchemaId])
                                        SELECT @ProcessId, @SchemaType, Id 
                                        FROM @SchemaIds ids WHERE NOT EXISTS(SELECT * FROM dbo.[SchemaPreLoadOptimization] 
                                        WHERE [ProcessId] = @ProcessId AND [SchemaType] = @SchemaType AND [SchemaId] = Ids.ID)";
                    cmd.AddParameter("@ProcessId", _preloadProcessItem.Value);
                    cmd.AddParameter("@SchemaType", schemaType);

                    var structuredParameter =
                        SPSDataEngine.Instance().M42ConnectionFabric.GetStructuredParameter("@SchemaIds",
                            "dbo.uniqueidentifier_id_list", idTable);
                    cmd.Parameters.Add(structuredParameter);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        internal static DataTable GetIdTable<T>(IEnumerable<T> idEnum)
        {
            var table = new DataTable();

            // The column type follows T; three Guid ids give one column and three rows, while an
            // empty sequence gives zero rows, which Save treats as nothing to write.
            table.Columns.Add("id", typeof(T));
            
                foreach (var id in idEnum)
                    table.Rows.Add(id);
            

            return table;
        }
    }
}
