/*
 * Wraps a schema manager in public collections. Init builds one wrapper per class, type, relation,
 * group, index and security type group, then attaches handlers so that later inserts and deletes
 * of classes and groups run as schema commands through ExecuteCommand. CheckInsert vets a new
 * class before its command runs. Security type groups come from rows of a table in the manager's
 * data set rather than from a manager collection.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    /// Public view of a schema for reading and editing: collections of classes, types, relations,
    /// groups, indexes and security type groups built from a schema manager. Changes made through
    /// the collections run as schema commands.
    /// </summary>
    public class SchemaBuilder
    {
        /// <summary>
        /// Matches "Server_01" and "net-item", rejects "1Server" and "my server".
        /// </summary>
        private static readonly Regex ValidNameRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_\-]*$", RegexOptions.Compiled);

        private SchemaManager _schemaManager;
        private SPSClassCollection _classes;
        private SPSTypeCollection _types;
        private SPSRelationCollection _relations;
        private SPSGroupCollection _groups;
        private SPSIndexCollection _index;
        private SPSSecurityTypeGroupCollection _securityTypeGroupCollection;

        internal SchemaBuilder(SchemaManager schemaManager)
        {
            Init(schemaManager);
        }

        /// <summary>
        /// (Re)builds every collection from the given schema manager.
        /// </summary>
        internal void Init(SchemaManager schemaManager)
        {
            // Calling Init again replaces every collection with a new one built from the manager's
            // current content.
            _schemaManager = schemaManager;

            _classes = new SPSClassCollection(schemaManager, this);
            foreach (ObjectClass objectClass in schemaManager.ObjectClasses)
            {
                _classes.AddOnlyToCollection(new SPSClass(objectClass, this, schemaManager));
            }
            // Handlers are attached only after the existing classes are added, so those loading
            // adds cannot reach CheckInsert or ClassAdd; groups follow the same order.
            _classes.InsertChecks += CheckInsert;
            _classes.InsertLayer += ClassAdd;
            _classes.DeleteLayer += ClassRemove;

            _types = new SPSTypeCollection(schemaManager, this);
            foreach (ObjectType objectType in schemaManager.ObjectTypes)
            {
                _types.AddOnlyToCollection(new SPSType(objectType, this, schemaManager));
            }

            _relations = new SPSRelationCollection(schemaManager, this);
            foreach (ObjectRelation objectRelation in schemaManager.ObjectRelations)
            {
                _relations.AddOnlyToCollection(new SPSRelation(objectRelation, this, schemaManager));
            }

            _groups = new SPSGroupCollection(schemaManager, this);
            foreach (ObjectGroup objectGroup in schemaManager.ObjectGroups)
            {
                _groups.AddOnlyToCollection(new SPSGroup(objectGroup, this, schemaManager));
            }
            _groups.InsertLayer += GroupAdd;
            _groups.DeleteLayer += GroupRemove;

            _index = new SPSIndexCollection(schemaManager, this);
            foreach (SchemaDataIndex dataIndex in schemaManager.DataIndexTable)
            {
                _index.AddOnlyToCollection(new SPSIndex(dataIndex, this, schemaManager));
            }

            _securityTypeGroupCollection = new SPSSecurityTypeGroupCollection(schemaManager, this);
            // With no data set or no such table, the collection stays empty.
            DataTable securityTypeGroupTable = schemaManager.SchemaDataSet?.Tables[SecurityConstants.SecurityTypeGroupClassName];
            if (securityTypeGroupTable != null)
            {
                foreach (DataRow row in securityTypeGroupTable.Rows)
                {
                    // Deleted rows are skipped; in ADO.NET their current values cannot be read.
                    if (row.RowState == DataRowState.Deleted) continue;
                    _securityTypeGroupCollection.AddOnlyToCollection(new SPSSecurityTypeGroup(row, this, schemaManager));
                }
            }
        }

        internal SchemaManager SchemaManager => _schemaManager;

        public SPSClassCollection Classes => _classes;

        public SPSTypeCollection Types => _types;

        public SPSRelationCollection Relations => _relations;

        public SPSGroupCollection Groups => _groups;

        public SPSIndexCollection Index => _index;

        public SPSSecurityTypeGroupCollection SecurityTypeGroupCollection => _securityTypeGroupCollection;

        /// <summary>
        /// A schema name starts with a letter or underscore and holds only letters, digits,
        /// underscores and hyphens.
        /// </summary>
        public static bool IsValidName(string name)
        {
            // The null check comes first because Regex.IsMatch throws on null; an empty name is
            // rejected here too.
            return !string.IsNullOrEmpty(name) && ValidNameRegex.IsMatch(name);
        }

        internal void ExecuteCommand(BaseCommand command)
        {
            // Runs the command at once, so its exceptions reach whoever changed the collection.
            command.Execute();
        }

        /// <summary>
        /// A new class may not share its name with a class or a type.
        /// </summary>
        internal void CheckInsert(object source, SPSCollectionEventArgs eventArgs)
        {
            // Checks run in order (class name, type name, class id), and the first hit throws with
            // the offending value; classes and types therefore share one name space.
            var spsClass = (SPSClass)eventArgs.Argument;
            if (_schemaManager.ContainsClass(spsClass.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilder), "ClassWithNameExists", spsClass.Name);
            }
            if (_schemaManager.ObjectTypes.Contains(spsClass.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilder), "ClassWithNameExistsAsType", spsClass.Name);
            }
            if (_schemaManager.ContainsClass(spsClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilder), "ClassWithIDExists", spsClass.ID);
            }
        }

        internal void ClassAdd(object source, SPSCollectionEventArgs eventArgs)
        {
            // Runs after CheckInsert has accepted the class; the remaining handlers likewise wrap
            // the collection argument in the matching command.
            ExecuteCommand(new ClassAdd(_schemaManager, this, (SPSClass)eventArgs.Argument));
        }

        internal void ClassRemove(object source, SPSCollectionEventArgs eventArgs)
        {
            ExecuteCommand(new ClassRemove(_schemaManager, this, (SPSClass)eventArgs.Argument));
        }

        internal void GroupAdd(object source, SPSCollectionEventArgs eventArgs)
        {
            ExecuteCommand(new GroupAdd(_schemaManager, this, (SPSGroup)eventArgs.Argument));
        }

        internal void GroupRemove(object source, SPSCollectionEventArgs eventArgs)
        {
            ExecuteCommand(new GroupRemove(_schemaManager, this, (SPSGroup)eventArgs.Argument));
        }
    }
}
