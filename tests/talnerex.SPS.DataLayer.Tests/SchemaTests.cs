/*
 * Covers three parts of the schema layer. A versioned file cache must give up its build lock so
 * another thread can build the next version, bit defaults must be parsed from their saved text,
 * and a new index must pass its schema-object mark to the write context it inserts through.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    public class SchemaStoreTests
    {
        [Fact]
        public void FileCache_FreesItsLockForTheNextBuild()
        {
            string dir = Path.Combine(Path.GetTempPath(), "schemacache-" + Guid.NewGuid().ToString("N"));
            var cache = new VersionedFileCache<string>(dir, "cache", "cache-" + Guid.NewGuid().ToString("N"), TimeSpan.FromSeconds(2));
            // The version provider and the builder both echo the version, the loader reads the
            // file text and the writer stores the string as UTF-8. The returned flag is false when
            // the data had to be built and true when it came from an existing cache file.
            bool Load(string version) => cache.TryLoadFromCacheOrBuildFromDb(() => version, () => (version, version), File.ReadAllText,
                (data, stream) => stream.Write(Encoding.UTF8.GetBytes(data), 0, data.Length), out _);
            try
            {
                // No file exists for version 1 yet, so it is built and written.
                Assert.False(Load("1"));
                // Another thread finds no file for version 2 and has to take the lock to build it.
                Assert.False(Task.Run(() => Load("2")).Result);
                // The worker thread has already written version 2, so this call finds its file and
                // reads it instead of building.
                Assert.True(Load("2"));
            }
            finally
            {
                // The directory is deleted recursively, taking the cache files with it.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BitDefault_IsReadBackAsSaved()
        {
            // A bit default is saved as "1" or "0".
            Assert.Equal(1, ObjectAttribute.GetDefaultFromString("1", AttributeType.BitType));
            Assert.Equal(0, ObjectAttribute.GetDefaultFromString("0", AttributeType.BitType));
        }

        [Fact]
        public void NewIndex_IsInsertedWithItsSchemaObjectMark()
        {
            var context = new InsertRecorder();

            // The index has no attributes, and the recorder stands in for the schema store, so
            // only the insert call is observed.
            SchemaDataIndex.CreateNewDataIndex(Guid.NewGuid(), "Ix", true, new System.Collections.Generic.List<ObjectAttribute>(), null, AttributeIndexType.Index, context, TestSchema.Instance.Manager);

            Assert.Equal(InternalType.Internal, context.Inserted);
        }

        /// <summary>
        /// Write context that keeps only the IsSchemaObject value of the inserted object and
        /// ignores every other write.
        /// </summary>
        private sealed class InsertRecorder : ISchemaWriteContext
        {
            /// <summary>
            /// Stays null until Insert runs, so an index that is never inserted fails the assertion
            /// rather than passing by default.
            /// </summary>
            internal InternalType? Inserted;
            public void Insert(BasicSchemaClass schemaObject) => Inserted = schemaObject.IsSchemaObject;
            public void Update(BasicSchemaClass schemaObject) { }
            public void Update(BasicSchemaClass schemaObject, string columnName, object value) { }
            public void Delete(BasicSchemaClass schemaObject) { }
            public void InsertRelationRow(string tableName, DictionaryWriter columns) { }
            public void DeleteRelationRows(string tableName, string columnName, Guid value) { }
            public void ClearColumn(string tableName, string columnName, Guid value) { }
            public void SyncRelationRows(string tableName, string parentColumn, Guid parentId, string memberColumn,
                System.Collections.Generic.IEnumerable<Guid> memberIds, Func<Guid, DictionaryWriter> rowFactory) { }
        }
    }
}
