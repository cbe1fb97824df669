/*
 * Loads parts of the schema model into a SchemaManager on demand: classes picked by ID, name,
 * attribute or object type, plus data connectors, object type IDs and object tree structures. Each
 * class load builds a SQL batch that fills the temporary table #ids, derives attribute, relation,
 * index and group IDs from it, and returns a fixed sequence of result sets. ReadClassData consumes
 * those sets in that order. Each ReadNew step creates only objects the manager does not hold yet
 * and links them to objects registered by earlier steps. All reads run inside an
 * SPSTransactionScope that is completed after the last row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
    /// <summary>
    /// Holds no state besides the connection fabric; each method creates, runs and disposes its own
    /// command, so calls share no reader or command with each other.
    /// </summary>
    internal class PartialSchemaLoader
    {
        /// <summary>
        /// SQL batch that reads the schema for the classes whose IDs are stored in the temporary table #ids.
        /// </summary>
        private const string BaseSqlForClass = @"create table #attributeIds (attributeId uniqueidentifier primary key)
create table #relationIds (relationId uniqueidentifier primary key)

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute where BelongsToSchemaObjectClass in (SELECT id from #ids) and Obsolete <>1

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute
where BelongsToSchemaObjectClass in (SELECT LanguageClass from dbo.SchemaObjectClass c inner join #ids i on i.id=c.ID)
and BelongsToSchemaObjectClass not in (SELECT id from #ids) and Obsolete <>1

insert into #relationIds (relationId)
select id from dbo.SchemaObjectRelation r
where
RightAttribute in (select attributeId from #attributeIds)  and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
RightNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1

select c.id, c.name, ClassType, LanguageClass, ArchiveSchema, ProtectionLevel, IsSchemaObject from dbo.SchemaObjectClass c
where c.id in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id) and c.Obsolete <>1

select id,[Name], BelongsToSchemaObjectClass,ValueType, AllowNull,
	[IsTimeStamp], [IDForVirtualRelation],[PrimaryKey],
	[DefaultValue], [Scale], [AttributeLength],
	[Precision], [IsSchemaObject], [LanguageDependent]
      ,[DisableHistory], [ReadOnly], [ProtectionLevel], [DataProtectionIgnored]  from dbo.SchemaObjectAttribute a
	  where a.id in (select attributeId from #attributeIds)

select id,name, RelationClass, RightAttribute, LeftAttribute, LeftNMAttribute,RightNMAttribute, ProtectionLevel,
RelationCascade, DBRelationName, DBLeftRelationName, DBRightRelationName, DBRelation, IsSchemaObject from dbo.SchemaObjectRelation r
where r.ID in (select relationId from #relationIds)

SELECT ID, [Name] ,[BelongsToRelation], [BelongsToAttribute], [BelongsToClass], [BelongsToType], [Value] ,[CustomValue] ,[Deleted]
  FROM [dbo].[Schema-MetaInfo] m
  where [BelongsToRelation] in 
(select relationId from #relationIds)
or [BelongsToAttribute] in 
(select o.attributeId from #attributeIds o)
or [BelongsToClass] in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id)

select id,name, StoredInSchemaDataConnector, IsSchemaObject from dbo.SchemaDataTable t
where t.id in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)

select id,name, BelongsToSchemaObjectAttribute, StoredInSchemaDataTable, IsSchemaObject, Precision, Scale, DataValueType, DataValueTypeLength from SchemaDataAttribute a
where a.BelongsToSchemaObjectAttribute in (select attributeId from #attributeIds)

select t.id,t.name,t.DefiningSchemaObjectClass, t.ArchiveSchema, t.ProtectionLevel, t.IsSchemaObject, t2c.RelatedSchemaObjectClass, t2c.Cardinality, t2c.OnDemandLoad,
t2c.ProtectionLevel, t2c.ID from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
where ((t.Id in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or t.DefiningSchemaObjectClass in (select id from #ids)) and t.Obsolete <>1)

SELECT [ID], [BelongsToDataTable], [BelongsToDataAttribute], [BelongsToObjectType], [RuleType], [SchemaRuleType], [DbName], [Name] FROM dbo.SchemaDataTableRule r
WHERE r.[BelongsToDataTable] in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToDataAttribute] in (select a.ID from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToObjectType] in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or r.[BelongsToObjectType] in (SELECT ID from dbo.SchemaObjectType WHERE DefiningSchemaObjectClass in (select id from #ids))

create table #indexIds (indexId uniqueidentifier primary key)

insert into #indexIds (indexId)
select ContainsAttribute from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)
union
select IncludedAttribute from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

select id, name, IndexType, DBName, IsSchemaObject from dbo.SchemaDataIndex
where id in (select indexId from #indexIds)

select UsedInIndex, ContainsAttribute, Ordinal
from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)

select IncludedInIndex, IncludedAttribute
from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

create table #groupIds (groupId uniqueidentifier primary key)

-- Groups via class membership (primary + secondary NM)
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null
union
select SecondaryClassMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Groups via type membership (primary + secondary NM)
-- Types loaded in this batch = types related to #ids classes
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null
and PrimaryGroup not in (select groupId from #groupIds)

insert into #groupIds (groupId)
select SecondaryTypeMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)
and SecondaryTypeMembers not in (select groupId from #groupIds)

-- Result: group records
select id, name from dbo.SchemaObjectGroup
where id in (select groupId from #groupIds)

-- Result: secondary class memberships (only for classes in #ids)
select SecondaryClassMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Result: secondary type memberships (only for types in this batch)
select SecondaryTypeMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)

-- Result: primary class memberships (only for classes in #ids)
select ID, PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null

-- Result: primary type memberships (only for types in this batch)
select ID, PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null

drop table #groupIds
drop table #indexIds
drop table #relationIds
drop table #attributeIds
drop table #ids";

        /// <summary>
        /// Source of every DbCommand and every table-valued parameter used here; set by the
        /// constructor and not reassigned anywhere in this class.
        /// </summary>
        private IM42ConnectionFabric _connectionFabric;

        public PartialSchemaLoader(IM42ConnectionFabric connectionFabric)
        {
            // Stores the fabric as given, with no check, so the first load call is the first place
            // it is used.
            _connectionFabric = connectionFabric;
        }

        /// <summary>
        /// Loads the listed classes plus what the batch derives from them: their attributes,
        /// attributes of their language classes, relations, meta info, data tables and attributes,
        /// types, table rules, indexes and groups. Duplicate IDs collapse in SQL through DISTINCT,
        /// and classes already loaded are skipped while reading, so repeating a call adds nothing
        /// already present.
        /// </summary>
        public void LoadClasses(SchemaManager schemaManager, List<Guid> classIds)
        {
            // The using declaration disposes the command when the method returns, after
            // ReadClassData has drained and disposed its reader.
            using var command = _connectionFabric.CreateCommand();
            // Preparation has to come first: it sets CommandText and adds the @classIds table
            // parameter that the batch selects from.
            PrepareCommandForClassIds(classIds, command);
            ReadClassData(schemaManager, command);
        }

        /// <summary>
        /// Same flow as the ID overload, but #ids is filled by matching the names against
        /// non-obsolete classes; names without a match contribute nothing, and an empty list yields
        /// empty result sets throughout.
        /// </summary>
        public void LoadClasses(SchemaManager schemaManager, List<string> classNames)
        {
            using var command = _connectionFabric.CreateCommand();
            PrepareCommandForClassNames(classNames, command);
            ReadClassData(schemaManager, command);
        }

        /// <summary>
        /// Loads the class that owns the given attribute, if the attribute is not obsolete, with
        /// the same related schema as a class-ID load; an unknown ID leaves #ids empty, so every
        /// result set is empty and nothing is added.
        /// </summary>
        public void LoadClassByAttributeId(SchemaManager schemaManager, Guid attributeId)
        {
            using var command = _connectionFabric.CreateCommand();
            PrepareCommandForAttributeId(attributeId, command);
            ReadClassData(schemaManager, command);
        }

        /// <summary>
        /// Loads all data connectors from the DB that are not yet in the schema manager.
        /// </summary>
        public void LoadDataConnectors(SchemaManager schemaManager)
        {
            using var command = _connectionFabric.CreateCommand();
            // Every connector row is selected with no filter; comparison with what the manager
            // already holds happens per row below.
            command.CommandText = "SELECT [id], [name], [ConnectorType], [DatabaseName], [IsSchemaObject], [CompatibilityLevel] FROM [dbo].[SchemaDataConnector]";
            // The scope spans the whole read; Complete is reached only after the last row, so an
            // exception while reading leaves it uncompleted when it is disposed.
            using var ts = new SPSTransactionScope();
            using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager);
            while (reader.Read())
            {
                var id = reader.GetGuid(0);
                // Column 1 is the [name] column; its value is both compared with the two built-in
                // names and used as Name of a newly built connector.
                var connectorTypeName = reader.GetString(1);

                // Rows whose ID is already registered are skipped, so a second call only adds
                // connectors that are new since the first.
                if (schemaManager.DataConnectorTable.Contains(id))
                    continue;

                SchemaDataConnector connector;
                // A row maps to the shared DefaultDataConnector when its name is one of the two
                // built-in names or when SPSDataEngine has no creator registered under that name;
                // otherwise a new SchemaDataConnector is built from the row.
                if ((connectorTypeName == "SchemaConnector" || connectorTypeName == "DataConnector") ||
                    SPSDataEngine.Instance().GetConnectorCreatorByName(connectorTypeName) == null)
                {
                    // Use default connector for default connector types
                    int compatibilityLevel = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
                    // The row's compatibility level, with NULL read as 0, overwrites the level on
                    // the shared default connector; when several rows take this branch, the last
                    // one read decides the value.
                    schemaManager.DefaultDataConnector.CompatibilityLevel = (SqlCompatibilityLevel)compatibilityLevel;
                    connector = schemaManager.DefaultDataConnector;
                }
                else
                {
                    // Column 2 (ConnectorType) goes to the constructor and may be NULL,
                    // DatabaseName may be NULL, and CompatibilityLevel reads NULL as 0 just like
                    // the default branch.
                    connector = new SchemaDataConnector(id,
                        reader.IsDBNull(2) ? null : reader.GetString(2),
                        null, schemaManager)
                    {
                        Name = connectorTypeName,
                        DatabaseName = reader.IsDBNull(3) ? null : reader.GetString(3),
                        IsSchemaObject = (InternalType)reader.GetInt32(4),
                        CompatibilityLevel = (SqlCompatibilityLevel)(reader.IsDBNull(5) ? 0 : reader.GetInt32(5))
                    };
                }

                // Checked by connector.ID, not by the row ID: in the default branch this is the
                // default connector's own ID, so the default connector is added at most once
                // however many rows map to it.
                if (!schemaManager.DataConnectorTable.Contains(connector.ID))
                    schemaManager.DataConnectorTable.Add(connector);
            }
            // Marks the scope complete only after every row has been handled.
            ts.Complete();
        }

        /// <summary>
        /// Loads the IDs of all objecttypes from the database.
        /// </summary>
        public void LoadTypeIds(SchemaManager schemaManager)
        {
            using var command = _connectionFabric.CreateCommand();
            // Selects every object type ID, without the Obsolete filter the class batches use;
            // only the IDs are read, and the types themselves are loaded later through LoadType.
            command.CommandText = "Select Id from dbo.SchemaObjectType";
            using var ts = new SPSTransactionScope();
            // The reader shares the ambient SPSTransaction.Current opened by the scope above.
            using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager);
            while (reader.Read())
            {
                // Each ID is passed to ObjectTypeIds.Add as it is read; this method does no
                // duplicate check of its own.
                schemaManager.ObjectTypeIds.Add(reader.GetGuid(0));
            }
            ts.Complete();
        }

        /// <summary>
        /// Loads the required (not yet loaded) related classes of the type with the given ID and fully loads the given type.
        /// </summary>
        internal void LoadType(List<Guid> forIds, SchemaManager schemaManager)
        {
            // A type counts as needed when it is not loaded or is loaded but not fully loaded,
            // such as one created by ReadNewTypes during a class load, which starts with
            // IsFullyLoaded false. Example: forIds {T1, T2} with T1 fully loaded gives neededTypes
            // {T2}.
            var neededTypes = new List<Guid>(forIds.Where(id => !schemaManager.ObjectTypes.TryGetValueFromLoaded(id, out var ot) || !ot.IsFullyLoaded));
            // With nothing needed the method returns before any database round trip.
            if (neededTypes.Count == 0)
                return;

            // A separate query fetches the related and defining class IDs of the needed types, so
            // classes already in memory can be kept out of the large batch.
            var allRelatedClasses = GetRelatedClassesIds(neededTypes, schemaManager);
            // These IDs become @classIds, which the batch removes from #ids, so their attributes,
            // relations and indexes are not read again. If every class is skipped, #ids is empty
            // and every result set comes back empty.
            var skipClasses = allRelatedClasses.Where(schemaManager.ObjectClasses.LoadedContains).ToList();

            using var command = _connectionFabric.CreateCommand();
            PrepareCommandForTypeId(neededTypes, skipClasses, command);
            ReadClassData(schemaManager, command);
            // Runs after ReadClassData so that types created by ReadNewTypes in this call are
            // present when flagged.
            neededTypes.ForEach(id =>
            {
                // Only types now present in the manager are flagged; an ID with no row, such as an
                // unknown or obsolete type, stays absent and is passed over without error.
                if (schemaManager.ObjectTypes.TryGetValueFromLoaded(id, out var ot))
                {
                    ot.IsFullyLoaded = true;
                }
            });
        }

        /// <summary>
        /// Unlike the ID overload there is no early exit for a type that is already fully loaded:
        /// the lookup query and the batch run on every call.
        /// </summary>
        internal void LoadType(string name, SchemaManager schemaManager)
        {
            // The name-based lookup returns related classes only, so the defining class is never
            // in the skip list; the batch still puts it in #ids, and ReadNewClasses skips it if it
            // is already loaded.
            var relatedClassIds = GetRelatedClassesIds(name, schemaManager);
            var skipClassIds = relatedClassIds.Where(schemaManager.ObjectClasses.LoadedContains).ToList();

            using var command = _connectionFabric.CreateCommand();

            // The type name goes in as @typeName and the skip list as @classIds; both are
            // referenced by the #ids fill at the top of the batch.
            PrepareCommandForTypeName(name, skipClassIds, command);
            ReadClassData(schemaManager, command);
            // Looked up by name after reading; when no type of that name was read now or earlier,
            // nothing is flagged.
            if (schemaManager.ObjectTypes.TryGetValueFromLoaded(name, out var type))
            {
                type.IsFullyLoaded = true;
            }
        }

        /// <summary>
        /// Consumes the result sets in exactly the order the batch emits them: classes, attributes,
        /// relations, meta info, data tables, data attributes, types, table rules, indexes, index
        /// key links, index include links, then five group sets. Each step resolves references
        /// against objects registered by earlier steps, e.g. attributes need their class and
        /// relations need attributes, so moving a step or a select out of step misaligns readers
        /// and columns.
        /// </summary>
        private static void ReadClassData(SchemaManager schemaManager, DbCommand command)
        {
            using var ts = new SPSTransactionScope();
            // CommandBehavior.Default keeps all result sets of the batch reachable through
            // NextResult; the reader is disposed when the method ends.
            using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default, schemaManager);
            ReadNewClasses(schemaManager, reader);
            // The return value of NextResult is ignored; the step sequence alone assumes the batch
            // supplies each result set in turn.
            reader.NextResult();
            ReadNewAttributes(schemaManager, reader);
            reader.NextResult();
            // Relations come after attributes so their four attribute ends can be resolved against
            // attributes registered in the step before.
            ReadNewRelations(schemaManager, reader);
            reader.NextResult();
            // Meta info is read before types, so a row whose parent type is new in this call
            // cannot find that type yet.
            ReadNewMetaInfo(schemaManager, reader);
            reader.NextResult();
            // Only tables created in this call come back, and only those are handed to the
            // data-attribute step.
            var dataTables = ReadNewDataTables(schemaManager, reader);
            reader.NextResult();
            ReadNewDataAttributes(schemaManager, reader, dataTables);
            reader.NextResult();
            // Types are read once classes are registered, so links from a type to its related
            // classes can resolve to class objects.
            ReadNewTypes(schemaManager, reader);
            reader.NextResult();
            // Rules follow types and data tables because both passes of ReadNewDataTableRules look
            // up tables, data attributes and object types registered by then.
            ReadNewDataTableRules(schemaManager, reader);
            reader.NextResult();
            ReadNewIndexes(schemaManager, reader);
            reader.NextResult();
            // Index key and include rows refer to the indexes from the set just read and to
            // attributes registered above; rows naming either a missing index or a missing
            // attribute are skipped.
            ReadNewIndexKeyAttributes(schemaManager, reader);
            reader.NextResult();
            ReadNewIndexIncludeAttributes(schemaManager, reader);
            reader.NextResult();
            // The group data spans five result sets, and ReadNewGroupData advances through them
            // itself.
            ReadNewGroupData(schemaManager, reader);
            ts.Complete();
        }

        /// <summary>
        /// Registers new groups, buffers four membership lists, then wires every (group, member)
        /// pair on both the group and the member. A pair is skipped unless the group, the member
        /// and the member's IObjectGroupMemberWrite view are all available, so pairs naming objects
        /// not registered by this or earlier loads are dropped.
        /// </summary>
        private static void ReadNewGroupData(SchemaManager schemaManager, IDataReader reader)
        {
            // Result set 1: group records
            while (reader.Read())
            {
                var groupId = reader.GetGuid(0);
                // A group already registered is reused as it is; only an unknown ID creates a new
                // ObjectGroup from columns 0 and 1.
                if (!schemaManager.ObjectGroups.Contains(groupId))
                    schemaManager.ObjectGroups.Add(new ObjectGroup(groupId, reader.GetString(1), schemaManager));
            }

            // Result sets 2-5: membership pairs
            var secondaryClassLinks = new List<(Guid groupId, Guid classId)>();
            // Every list holds (group, member) tuples regardless of the column order of its
            // select.
            var secondaryTypeLinks = new List<(Guid groupId, Guid typeId)>();
            var primaryClassLinks = new List<(Guid groupId, Guid classId)>();
            var primaryTypeLinks = new List<(Guid groupId, Guid typeId)>();

            // All four membership sets are drained before any wiring, so the reader sits on the
            // last result set when the loops below run. For both secondary sets column 0 is taken
            // as the group ID and column 1 as the member ID.
            reader.NextResult();
            while (reader.Read()) secondaryClassLinks.Add((reader.GetGuid(0), reader.GetGuid(1)));

            reader.NextResult();
            while (reader.Read()) secondaryTypeLinks.Add((reader.GetGuid(0), reader.GetGuid(1)));

            // The primary selects return (ID, PrimaryGroup), so the columns are swapped into the
            // (group, member) shape: a row (C1, G1) becomes (G1, C1).
            reader.NextResult();
            while (reader.Read()) primaryClassLinks.Add((reader.GetGuid(1), reader.GetGuid(0)));

            reader.NextResult();
            while (reader.Read()) primaryTypeLinks.Add((reader.GetGuid(1), reader.GetGuid(0)));

            // --- Wire up secondary class memberships ---
            foreach (var (groupId, classId) in secondaryClassLinks)
            {
                // A pair whose group is not among the loaded groups is skipped rather than wired
                // to a missing object.
                if (!schemaManager.ObjectGroups.TryGetValueFromLoaded(groupId, out var group))
                    continue;
                if (!schemaManager.ObjectClasses.TryGetValueFromLoaded(classId, out var cls))
                    continue;
                // Members that do not implement IObjectGroupMemberWrite have no writable group
                // collections and are skipped.
                if (cls is not IObjectGroupMemberWrite writable)
                    continue;

                // The group-side check by member ID keeps a pair from being added twice when the
                // same class is loaded again.
                if (!group.SecondaryMembers.Contains(classId))
                {
                    group.SecondaryMembers.Add(writable);
                    // Removing by group ID before adding leaves the member holding this group
                    // object for that ID, with no second entry for the same group.
                    writable.SecondaryGroups.Remove(groupId);
                    writable.SecondaryGroups.Add(group);
                }
            }

            // --- Wire up secondary type memberships ---
            foreach (var (groupId, typeId) in secondaryTypeLinks)
            {
                // Same checks as the class loop, but the member is looked up among object types.
                if (!schemaManager.ObjectGroups.TryGetValueFromLoaded(groupId, out var group))
                    continue;
                if (!schemaManager.ObjectTypes.TryGetValueFromLoaded(typeId, out var type))
                    continue;
                if (type is not IObjectGroupMemberWrite writable)
                    continue;

                // Guarded by type ID on the group side, so repeated loads do not add the same type
                // twice.
                if (!group.SecondaryMembers.Contains(typeId))
                {
                    group.SecondaryMembers.Add(writable);
                    writable.SecondaryGroups.Remove(groupId);
                    writable.SecondaryGroups.Add(group);
                }
            }

            // --- Wire up primary class memberships ---
            foreach (var (groupId, classId) in primaryClassLinks)
            {
                // Primary class pairs come from classes in #ids with a non-null PrimaryGroup,
                // already swapped to (group, class) above.
                if (!schemaManager.ObjectGroups.TryGetValueFromLoaded(groupId, out var group))
                    continue;
                if (!schemaManager.ObjectClasses.TryGetValueFromLoaded(classId, out var cls))
                    continue;
                if (cls is not IObjectGroupMemberWrite writable)
                    continue;

                // Primary membership is single-valued on the member: PrimaryGroupSet is
                // overwritten with this group, while the group collects its members in
                // PrimaryMembers.
                if (!group.PrimaryMembers.Contains(classId))
                {
                    group.PrimaryMembers.Add(writable);
                    writable.PrimaryGroupSet = group;
                }
            }

            // --- Wire up primary type memberships ---
            foreach (var (groupId, typeId) in primaryTypeLinks)
            {
                // Same single-valued primary wiring as for classes, applied to loaded object
                // types.
                if (!schemaManager.ObjectGroups.TryGetValueFromLoaded(groupId, out var group))
                    continue;
                if (!schemaManager.ObjectTypes.TryGetValueFromLoaded(typeId, out var type))
                    continue;
                if (type is not IObjectGroupMemberWrite writable)
                    continue;

                if (!group.PrimaryMembers.Contains(typeId))
                {
                    group.PrimaryMembers.Add(writable);
                    writable.PrimaryGroupSet = group;
                }
            }
        }

        /// <summary>
        /// Each row is one type-to-class link from the join with SchemaObjectTypeToClass, so a type
        /// appears once per related class. A row creates the type if needed, fills
        /// SchemaObjectClass, and either completes a link to a loaded class or keeps a pending link
        /// holding only the class ID. Relation attributes are set only after all rows, once for
        /// each collected (type, class) pair.
        /// </summary>
        private static void ReadNewTypes(SchemaManager schemaManager, IDataReader reader)
        {
            // Maps each type seen in this result set to the related class objects resolved for it
            // during this call.
            var relationRelatedClassIds = new Dictionary<ObjectType, List<ObjectClass>>();

            while (reader.Read())
            {
                ObjectClass relatedClass;
                // A type already registered is reused, and its own columns are not read again;
                // only its link columns are processed.
                if (!schemaManager.ObjectTypes.TryGetValueFromLoaded(reader.GetGuid(0), out ObjectType type))
                {
                    // New types start with IsFullyLoaded false; LoadType sets the flag after a
                    // type-specific load.
                    type = new ObjectType(reader.GetGuid(0), reader.GetString(1), schemaManager)
                    {
                        SchemaObjectClassId = reader.GetGuid(2),
                        HasArchiveSchema = reader.GetInt32(3) == 1,
                        IsFullyLoaded = false,
                        ProtectionLevel = (ProtectionLevel)reader.GetInt32(4),
                        IsSchemaObject = (InternalType)reader.GetInt32(5)
                    };
                    schemaManager.ObjectTypes.Add(type);
                }

                // Filled only while still unset and only when the defining class is registered;
                // otherwise it stays null until a later call finds the class.
                if (type.SchemaObjectClass == null &&
                    schemaManager.ObjectClasses.TryGetValueFromLoaded(reader.GetGuid(2), out var schemaObjectClass))
                {
                    type.SchemaObjectClass = schemaObjectClass;
                }

                // Every type gets an entry, even one whose rows resolve no class, so the final
                // loop visits it with an empty list.
                if (!relationRelatedClassIds.ContainsKey(type))
                {
                    relationRelatedClassIds.Add(type, new List<ObjectClass>());
                }
                var relatedClasses = relationRelatedClassIds[type];
                // Column 6 is the related class of this link row.
                Guid relatedClassId = reader.GetGuid(6);

                // A class already in RelatedClasses is only recorded for the final
                // SetRelationAttributes pass; no new link is built for it.
                if (type.RelatedClasses.Contains(relatedClassId))
                    relatedClasses.Add(type.RelatedClasses[relatedClassId]);
                else
                {
                    bool created = false;
                    // A pending link left by an earlier call is found by class ID and reused, so
                    // repeat loads do not stack duplicate link objects.
                    ObjectTypeToClass link = type.ObjectTypeToClass
                        .FirstOrDefault(o => o.RelatedClassId == relatedClassId);
                    if (link == null)
                    {
                        // Cardinality, on-demand flag, protection level and link ID (columns 7 to
                        // 10) are taken only when a new link object is created; a reused link
                        // keeps its earlier values.
                        created = true;
                        link = new ObjectTypeToClass(schemaManager)
                        {
                            OnDemandLoad = (OnDemandLoad)reader.GetInt32(8),
                            RelatedClassCardinality = (Cardinality)reader.GetInt32(7),
                            ProtectionLevel = (ProtectionLevel)reader.GetInt32(9),
                            ID = reader.GetGuid(10)
                        };
                    }

                    relatedClass = null;
                    // The class lookup goes through ObjectClasses.DontLoad; when it yields a
                    // class, the link is completed and registered through
                    // AddObjectTypeToClassRelation, otherwise it stays pending with only
                    // RelatedClassId set.
                    if (schemaManager.ObjectClasses.DontLoad(c => c.TryGetValue(relatedClassId, out relatedClass)))
                    {
                        link.RelatedClass = relatedClass;
                        relatedClasses.Add(relatedClass);
                        type.AddObjectTypeToClassRelation(link);
                    }
                    else
                    {
                        // A pending link is marked not fully loaded and appended to
                        // ObjectTypeToClass only if it was just created, since a reused one is
                        // already in that list.
                        link.IsFullyLoaded = false;
                        link.RelatedClassId = relatedClassId;
                        if (created)
                            type.ObjectTypeToClass.Add(link);
                    }
                    // Set in both branches, so every link handled here points back to its
                    // containing type.
                    link.ContainingType = type;
                }
            }

            // Runs after every row, so each type has all its link rows from this result set
            // applied first. Example: rows (T, C1) and (T, C2) with both classes loaded give
            // T.SetRelationAttributes(C1) followed by T.SetRelationAttributes(C2).
            foreach (var typeRelation in relationRelatedClassIds)
            {
                foreach (var relatedClass in typeRelation.Value)
                {
                    typeRelation.Key.SetRelationAttributes(relatedClass);
                }
            }
        }

        /// <summary>
        /// Adds indexes not yet in DataIndexTable; an index already present keeps its current
        /// values. DBName may be NULL.
        /// </summary>
        private static void ReadNewIndexes(SchemaManager schemaManager, IDataReader reader)
        {
            while (reader.Read())
            {
                if (schemaManager.DataIndexTable.Contains(reader.GetGuid(0)))
                    continue;

                var index = new SchemaDataIndex(reader.GetGuid(0), reader.GetString(1), (AttributeIndexType)reader.GetInt32(2), schemaManager)
                {
                    DBName = reader.IsDBNull(3) ? null : reader.GetString(3),
                    IsSchemaObject = (InternalType)reader.GetInt32(4)
                };
                schemaManager.DataIndexTable.Add(index);
            }
        }

        /// <summary>
        /// Links key attributes to indexes, taking column 0 as the attribute ID, column 1 as the
        /// index ID and column 2 as the ordinal. Rows naming an index or attribute that is not
        /// registered are skipped.
        /// </summary>
        private static void ReadNewIndexKeyAttributes(SchemaManager schemaManager, IDataReader reader)
        {
            while (reader.Read())
            {
                Guid attributeId = reader.GetGuid(0);
                Guid indexId = reader.GetGuid(1);
                int ordinal = reader.GetInt32(2);

                if (!schemaManager.DataIndexTable.Contains(indexId) || !schemaManager.ObjectAttributes.Contains(attributeId))
                    continue;

                var parentIndex = schemaManager.DataIndexTable[indexId];
                // An occupied ordinal is replaced by the current key count. Example: keys at
                // ordinals 0 and 1 and an incoming ordinal 1 give Count 2, so the attribute is
                // stored at ordinal 2.
                if (parentIndex.ObjectAttributes.ContainsKey(ordinal))
                    ordinal = parentIndex.ObjectAttributes.Count;
                parentIndex.ObjectAttributes.Add(ordinal, schemaManager.ObjectAttributes[attributeId]);

                // The reverse link is checked by index ID, so an attribute lists each index at
                // most once.
                if (!schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Contains(indexId))
                    schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Add(parentIndex);
            }
        }

        /// <summary>
        /// Same lookups and skips as the key pass, without ordinals; column 0 is taken as the
        /// attribute ID and column 1 as the index ID.
        /// </summary>
        private static void ReadNewIndexIncludeAttributes(SchemaManager schemaManager, IDataReader reader)
        {
            while (reader.Read())
            {
                Guid attributeId = reader.GetGuid(0);
                Guid indexId = reader.GetGuid(1);

                if (!schemaManager.DataIndexTable.Contains(indexId) || !schemaManager.ObjectAttributes.Contains(attributeId))
                    continue;

                var parentIndex = schemaManager.DataIndexTable[indexId];
                var objectAttribute = schemaManager.ObjectAttributes[attributeId];
                // Checked by object, so loading the same class again adds no second include entry.
                if (!parentIndex.IncludedObjectAttributes.Contains(objectAttribute))
                    parentIndex.IncludedObjectAttributes.Add(objectAttribute);

                // Uses the same BelongsToIndex list as key attributes, so an attribute that is
                // both key and included still lists the index once.
                if (!schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Contains(indexId))
                    schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Add(parentIndex);
            }
        }

        /// <summary>
        /// Builds data attributes only for rows whose table (column 3) was created in this call;
        /// rows for tables loaded earlier are skipped even when the data attribute itself is new.
        /// Each new data attribute is linked both ways with its object attribute from column 2.
        /// </summary>
        private static void ReadNewDataAttributes(SchemaManager schemaManager, IDataReader reader,
            Dictionary<Guid, SchemaDataTable> dataTables)
        {
            while (reader.Read())
            {
                if (!dataTables.ContainsKey(reader.GetGuid(3)))
                    continue;

                // Precision and Scale read NULL as 0; the remaining columns are read as they are.
                var newDataAttribute = new SchemaDataAttribute(reader.GetGuid(0), reader.GetString(1),
                    dataTables[reader.GetGuid(3)], schemaManager)
                {
                    IsSchemaObject = (InternalType)reader.GetInt32(4),
                    Precision = reader.IsDBNull(5) ? (short)0 : reader.GetInt32(5),
                    Scale = reader.IsDBNull(6) ? (short)0 : reader.GetInt32(6),
                    DataValueType = reader.GetString(7),
                    DataValueTypeLength = reader.GetInt32(8)
                };
                // The indexer lookup relies on the object attribute having been registered by
                // ReadNewAttributes in this or an earlier call.
                schemaManager.ObjectAttributes[reader.GetGuid(2)].StoredInSchemaDataAttribute = newDataAttribute;
                newDataAttribute.StoresSchemaObjectAttribute = schemaManager.ObjectAttributes[reader.GetGuid(2)];
            }
        }

        /// <summary>
        /// Reads every rule row first, then attaches rules in two passes: to data tables and data
        /// attributes, and then to object types through the class of the type's auto-number
        /// attribute. The three owner columns become null Guid? values when NULL.
        /// </summary>
        private static void ReadNewDataTableRules(SchemaManager schemaManager, IDataReader reader)
        {
            var newRules = new List<SchemaDataTableRule>();
            while (reader.Read())
            {
                newRules.Add(new SchemaDataTableRule(schemaManager)
                {
                    ID = reader.GetGuid(0),
                    BelongsToDataTableId = reader.IsDBNull(1) ? default(Guid?) : reader.GetGuid(1),
                    BelongsToDataAttributeId = reader.IsDBNull(2) ? default(Guid?) : reader.GetGuid(2),
                    BelongsToObjectTypeId = reader.IsDBNull(3) ? default(Guid?) : reader.GetGuid(3),
                    RuleType = (RuleType)reader.GetInt32(4),
                    SchemaRuleTarget = (SchemaRuleTarget)reader.GetInt32(5),
                    DbName = reader.GetString(6),
                    Name = reader.GetString(7)
                });
            }

            // A rule attaches to any registered data table, not only to tables new in this call.
            newRules.ForEach(newRule =>
            {
                if (!newRule.BelongsToDataTableId.HasValue ||
                    !schemaManager.DataTableTable.Contains(newRule.BelongsToDataTableId.Value))
                    return;

                var dataTable = schemaManager.DataTableTable[newRule.BelongsToDataTableId.Value];
                // TryAdd keyed by rule ID keeps a rule already on the table, while the new rule
                // object is still pointed at the table on the next line.
                dataTable.DataTableRules.TryAdd(newRule.ID, newRule);
                newRule.BelongsToDataTable = dataTable;

                // The data attribute is resolved through this table, so a rule whose attribute is
                // not found there stays attached to the table only.
                if (!newRule.BelongsToDataAttributeId.HasValue ||
                    dataTable.GetDataAttribute(newRule.BelongsToDataAttributeId.Value) == null)
                    return;

                newRule.BelongsToDataAttribute = dataTable.GetDataAttribute(newRule.BelongsToDataAttributeId.Value);
                newRule.BelongsToDataAttribute.DataTableRules.TryAdd(newRule.ID, newRule);
            });

            // Runs after the first pass, so table rule dictionaries are filled. A rule with an
            // object type ID leads to that type's auto-number attribute, then to that attribute's
            // class's FirstTable, where the rule stored under the same ID gets UsedInObjectType.
            // Unregistered types and types without an auto-number attribute are skipped.
            newRules.ForEach(r =>
            {
                if (!r.BelongsToObjectTypeId.HasValue ||
                    !schemaManager.ObjectTypes.TryGetValueFromLoaded(r.BelongsToObjectTypeId.Value, out var ot) ||
                    ot.AutoNumberAttribute == null)
                    return;

                var firstClass = ot.AutoNumberAttribute.BelongsToSchemaObjectClass;
                // The out variable is the rule stored in FirstTable's dictionary, which can be an
                // instance from an earlier call rather than r itself.
                if (firstClass.FirstTable.DataTableRules.TryGetValue(r.ID, out var table))
                {
                    table.UsedInObjectType = ot;
                }
            });
        }

        /// <summary>
        /// Tables are matched by name, not ID: a row whose name is already in DataTableTable is
        /// skipped. Each new table points to its connector when that is registered and to
        /// DefaultDataConnector otherwise, so whether LoadDataConnectors ran first decides which
        /// connector objects tables receive.
        /// </summary>
        private static Dictionary<Guid, SchemaDataTable> ReadNewDataTables(SchemaManager schemaManager, IDataReader reader)
        {
            var newDataTables = new Dictionary<Guid, SchemaDataTable>();
            while (reader.Read())
            {
                if (schemaManager.DataTableTable.Contains(reader.GetString(1)))
                    continue;

                var dataConnectorId = reader.GetGuid(2);
                var dataTable = new SchemaDataTable(reader.GetGuid(0), reader.GetString(1), schemaManager)
                {
                    StoredIn = schemaManager.DataConnectorTable.Contains(dataConnectorId)
                        ? schemaManager.DataConnectorTable[dataConnectorId]
                        : schemaManager.DefaultDataConnector,
                    IsSchemaObject = (InternalType)reader.GetInt32(3)
                };
                schemaManager.DataTableTable.Add(dataTable);
                // The returned dictionary is keyed by table ID and holds only tables created here;
                // ReadNewDataAttributes relies on that to decide which rows to build.
                newDataTables.Add(dataTable.ID, dataTable);
            }
            return newDataTables;
        }

        /// <summary>
        /// Picks one parent per row from columns 2 to 5; each later match overrides an earlier one,
        /// so the order of precedence is type, class, attribute, relation. Example: a row carrying
        /// both an attribute ID and a class ID, both loaded, attaches to the class.
        /// </summary>
        private static void ReadNewMetaInfo(SchemaManager schemaManager, IDataReader reader)
        {
            while (reader.Read())
            {
                BasicSchemaPublicClass parent = null;
                if (!reader.IsDBNull(2) && schemaManager.ObjectRelations.TryGetValueFromLoaded(reader.GetGuid(2), out ObjectRelation relation))
                    parent = relation;

                if (!reader.IsDBNull(3) && schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(3), out ObjectAttribute attribute))
                    parent = attribute;

                if (!reader.IsDBNull(4) && schemaManager.ObjectClasses.TryGetValueFromLoaded(reader.GetGuid(4), out ObjectClass objectClass))
                    parent = objectClass;

                if (!reader.IsDBNull(5) && schemaManager.ObjectTypes.TryGetValueFromLoaded(reader.GetGuid(5), out ObjectType objectType))
                    parent = objectType;

                // Rows with no registered parent are dropped, and a name already present on the
                // parent keeps the existing entry, so names stay unique per parent.
                if (parent == null || parent.MetaInfo.ContainsKey(reader.GetString(1)))
                    continue;

                // IsPersistedToDb is set for every entry read here; Value and CustomValue may be
                // NULL, and Deleted counts only when its byte is 1, with NULL read as false.
                var metaInfo = new SchemaMetaInfo(parent, schemaManager)
                {
                    Name = reader.GetString(1),
                    ID = reader.GetGuid(0),
                    OriginalValue = reader.IsDBNull(6) ? null : reader.GetString(6),
                    CustomValue = reader.IsDBNull(7) ? null : reader.GetString(7),
                    IsDeleted = !reader.IsDBNull(8) && reader.GetByte(8) == 1,
                    IsPersistedToDb = true
                };
                parent.MetaInfo.Add(metaInfo.Name, metaInfo);
            }
        }

        /// <summary>
        /// Resolves the four attribute ends against registered attributes, then creates or reuses
        /// the relation and applies ends and roles. The select lists Right, Left, LeftNM and
        /// RightNM as columns 3 to 6.
        /// </summary>
        private static void ReadNewRelations(SchemaManager schemaManager, IDataReader reader)
        {
            while (reader.Read())
            {
                ObjectAttribute nmClassRightAttribute = null;
                ObjectAttribute nmClassLeftAttribute = null;

                // An ID with no registered attribute leaves the out variable null; the left and
                // right columns are read without a NULL check.
                schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(3), out var foundRightAttribute);
                schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(4), out var foundLeftAttribute);

                if (!reader.IsDBNull(5))
                {
                    schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(5), out nmClassLeftAttribute);
                }

                if (!reader.IsDBNull(6))
                {
                    schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(6), out nmClassRightAttribute);
                }

                ObjectRelation relation;
                // A relation already registered keeps its scalar values, but the end assignments
                // below still run for it.
                if (schemaManager.ObjectRelations.Contains(reader.GetGuid(0)))
                {
                    relation = schemaManager.ObjectRelations[reader.GetGuid(0)];
                }
                else
                {
                    // New relations start not fully loaded; NM end IDs read NULL as Guid.Empty,
                    // cascade and DBRelation read NULL as 0, and the three DB names may be NULL.
                    relation = new ObjectRelation(schemaManager)
                    {
                        ID = reader.GetGuid(0),
                        Name = reader.GetString(1),
                        IsFullyLoaded = false,
                        LeftAttributeId = reader.GetGuid(4),
                        RightAttributeId = reader.GetGuid(3),
                        LeftNmAttributeId = !reader.IsDBNull(5) ? reader.GetGuid(5) : Guid.Empty,
                        RightNmAttributeId = !reader.IsDBNull(6) ? reader.GetGuid(6) : Guid.Empty,
                        ProtectionLevel = (ProtectionLevel)reader.GetInt32(7),
                        RelationCascade = (RelationCascade)(reader.IsDBNull(8) ? 0 : reader.GetInt32(8)),
                        DBRelationName = reader.IsDBNull(9) ? null : reader.GetString(9),
                        DBLeftRelationName = reader.IsDBNull(10) ? null : reader.GetString(10),
                        DBRightRelationName = reader.IsDBNull(11) ? null : reader.GetString(11),
                        DBRelation = (DBRelation)(reader.IsDBNull(12) ? 0 : reader.GetInt32(12)),
                        IsSchemaObject = (InternalType)reader.GetInt32(13)
                    };
                    schemaManager.ObjectRelations.Add(relation);
                }

                // Assigned on every row, so an end not resolved in this call becomes null, on a
                // reused relation as well; RelationClass is likewise refreshed from column 2.
                relation.LeftAttribute = foundLeftAttribute;
                relation.LeftNMAttribute = nmClassLeftAttribute;
                relation.RightAttribute = foundRightAttribute;
                relation.RightNMAttribute = nmClassRightAttribute;
                relation.RelationClass = (ObjectRelationType)reader.GetInt32(2);

                // Role setters run only for ends that resolved, in the order right NM, left NM,
                // left, right.
                if (nmClassRightAttribute != null)
                    relation.SetRightNMRelationRole();
                if (nmClassLeftAttribute != null)
                    relation.SetLeftNMRelationRole();
                if (foundLeftAttribute != null)
                    relation.SetLeftAttributeRelationRole();
                if (foundRightAttribute != null)
                    relation.SetRightAttributeRelationRole();
            }
        }

        /// <summary>
        /// Builds attributes only for rows whose owning class (column 2) is known to ObjectClasses
        /// and whose ID is not yet loaded, collects them, and registers them after the read loop.
        /// </summary>
        private static void ReadNewAttributes(SchemaManager schemaManager, IDataReader reader)
        {
            var newAttributes = new List<ObjectAttribute>();
            while (reader.Read())
            {
                // Both this check and the class lookup in the constructor call go through
                // ObjectClasses.DontLoad; a row failing the check is skipped entirely, including
                // its default value and virtual-relation link.
                if (!schemaManager.ObjectClasses.DontLoad(c => c.Contains(reader.GetGuid(2))))
                    continue;
                if (schemaManager.ObjectAttributes.TryGetValueFromLoaded(reader.GetGuid(0), out ObjectAttribute _))
                    continue;

                var attribute = new ObjectAttribute(reader.GetGuid(0), reader.GetString(1),
                    schemaManager.ObjectClasses.DontLoad(c => c[reader.GetGuid(2)]),
                    (AttributeType)reader.GetInt32(3), AttributeProxyRole.NotForProxy,
                    (AttributeAllowNull)reader.GetInt32(4), schemaManager)
                {
                    // Scale, Precision and LanguageDependent read NULL as 0,
                    // IDForVirtualRelationId reads NULL as Guid.Empty; DisableHistory needs a byte
                    // of exactly 1, while ReadOnly becomes 1 for any non-zero byte.
                    IsTimeStamp = (AttributeTimeStamp)reader.GetInt32(5),
                    IDForVirtualRelationId = reader.IsDBNull(6) ? Guid.Empty : reader.GetGuid(6),
                    PrimaryKey = (AttributePrimaryKey)reader.GetInt32(7),
                    Scale = reader.IsDBNull(9) ? 0 : reader.GetInt32(9),
                    AttributeLength = reader.GetInt32(10),
                    Precision = reader.IsDBNull(11) ? 0 : reader.GetInt32(11),
                    IsSchemaObject = (InternalType)reader.GetInt32(12),
                    LanguageDependent = (LanguageDependent)(reader.IsDBNull(13) ? 0 : reader.GetInt32(13)),
                    DisableHistory = !reader.IsDBNull(14) && reader.GetByte(14) == 1,
                    ReadOnly = (AttributeReadOnly)(!reader.IsDBNull(15) && reader.GetByte(15) != 0 ? 1 : 0),
                    ProtectionLevel = (ProtectionLevel)reader.GetInt32(16),
                    DataProtectionIgnored = (AttributeDataProtection)reader.GetInt32(17)
                };

                if (!reader.IsDBNull(8))
                {
                    // Set after construction because GetDefaultFromString takes the attribute's
                    // AttributeValueType, which exists only once the attribute has been built.
                    attribute.DefaultValue = ObjectAttribute.GetDefaultFromString(reader.GetString(8), attribute.AttributeValueType);
                }
                newAttributes.Add(attribute);
            }

            // First pass: add all attributes to the schema manager.
            // Done in a separate pass (rather than inside the read loop) so that
            // IDForVirtualRelation cross-references can resolve attributes
            // within the same batch.
            newAttributes.ForEach(a => schemaManager.ObjectAttributes.Add(a));

            // The indexer resolves the virtual-relation target among attributes registered in this
            // batch or earlier; Guid.Empty leaves the property unset.
            newAttributes.ForEach(a =>
            {
                if (a.IDForVirtualRelationId != Guid.Empty)
                {
                    a.IDForVirtualRelation = schemaManager.ObjectAttributes[a.IDForVirtualRelationId];
                }
            });
        }

        /// <summary>
        /// Creates classes not loaded yet, marks them fully loaded, links language classes to their
        /// owners inside this batch, registers them, and adds the pickup-value classes to
        /// PickupObjectClasses.
        /// </summary>
        private static void ReadNewClasses(SchemaManager schemaManager, IDataReader reader)
        {
            // The select filters with c.id in (...), so each class arrives once and Add meets no
            // duplicate key.
            var classes = new Dictionary<Guid, ObjectClass>();
            while (reader.Read())
            {
                // A class already loaded is neither refreshed nor part of the language linking
                // below.
                if (schemaManager.ObjectClasses.TryGetValueFromLoaded(reader.GetGuid(0), out ObjectClass _))
                    continue;

                var newClass = new ObjectClass(reader.GetGuid(0), reader.GetString(1), schemaManager)
                {
                    ClassType = (ObjectClassType)reader.GetInt32(2),
                    LanguageClassID = reader.IsDBNull(3) ? Guid.Empty : reader.GetGuid(3),
                    HasArchiveSchema = reader.GetInt32(4) != 0,
                    ProtectionLevel = (ProtectionLevel)reader.GetInt32(5),
                    IsSchemaObject = (InternalType)reader.GetInt32(6),
                    IsFullyLoaded = true
                };
                classes.Add(newClass.ID, newClass);
            }

            // Link language classes to their owners.
            foreach (var langClass in classes.Values.Where(c => c.LanguageClassID != Guid.Empty && classes.ContainsKey(c.LanguageClassID)))
            {
                // Example: new class A with LanguageClassID L, with L also new here, sets
                // L.OwnerOfLanguageClass to A. When L was loaded earlier it is not in the
                // dictionary and no link is made.
                classes[langClass.LanguageClassID].OwnerOfLanguageClass = langClass;
            }

            // Register all classes (language classes already have their owner set above).
            foreach (var cls in classes.Values)
            {
                // AddClass runs after the owner links, so language classes enter the manager with
                // OwnerOfLanguageClass already set.
                schemaManager.AddClass(cls);
            }

            // Only classes new in this call with class type PickupValueClass are added; classes
            // loaded earlier are not reconsidered.
            classes.Values.Where(c => c.ClassType == ObjectClassType.PickupValueClass).ToList()
                .ForEach(schemaManager.PickupObjectClasses.Add);
        }

        private void PrepareCommandForClassIds(List<Guid> classIds, DbCommand command)
        {
            command.CommandText = @"
create table #ids (id uniqueidentifier)
insert into #ids (id) (SELECT DISTINCT ID FROM @classIds)

" + BaseSqlForClass;
            // The table-valued parameter uses the dbo.uniqueidentifier_id_list table type with the
            // single id column that CreateIdList builds.
            var table = _connectionFabric.GetStructuredParameter("@classIds", "dbo.uniqueidentifier_id_list",
                CreateIdList(classIds));
            command.Parameters.Add(table);
        }

        /// <summary>
        /// Fills #ids with the owning class of the given attribute, excluding obsolete attributes;
        /// the statements after that match BaseSqlForClass, so the result sets arrive in the order
        /// ReadClassData reads them.
        /// </summary>
        private void PrepareCommandForAttributeId(Guid attributeId, DbCommand command)
        {
            // A plain Guid parameter suffices because only one ID is passed.
            var parameterId = command.CreateParameter();
            parameterId.ParameterName = "@attributeId";
            parameterId.DbType = DbType.Guid;
            parameterId.Value = attributeId;

            command.CommandText = @"
create table #ids (id uniqueidentifier)
insert into #ids (id) (SELECT [BelongsToSchemaObjectClass] FROM dbo.SchemaObjectAttribute where ID= @attributeId and Obsolete <>1)

create table #attributeIds (attributeId uniqueidentifier primary key)
create table #relationIds (relationId uniqueidentifier primary key)

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute where BelongsToSchemaObjectClass in (SELECT id from #ids) and Obsolete <>1

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute
where BelongsToSchemaObjectClass in (SELECT LanguageClass from dbo.SchemaObjectClass c inner join #ids i on i.id=c.ID)
and BelongsToSchemaObjectClass not in (SELECT id from #ids) and Obsolete <>1

insert into #relationIds (relationId)
select id from dbo.SchemaObjectRelation r
where
RightAttribute in (select attributeId from #attributeIds)  and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
RightNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1

select c.id, c.name, ClassType, LanguageClass, ArchiveSchema, ProtectionLevel, IsSchemaObject from dbo.SchemaObjectClass c
where c.id in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id) and c.Obsolete <>1

select id,[Name], BelongsToSchemaObjectClass,ValueType, AllowNull,
	[IsTimeStamp], [IDForVirtualRelation],[PrimaryKey],
	[DefaultValue], [Scale], [AttributeLength],
	[Precision], [IsSchemaObject], [LanguageDependent]
      ,[DisableHistory], [ReadOnly], [ProtectionLevel], [DataProtectionIgnored]  from dbo.SchemaObjectAttribute a
	  where a.id in (select attributeId from #attributeIds)

select id,name, RelationClass, RightAttribute, LeftAttribute, LeftNMAttribute,RightNMAttribute, ProtectionLevel,
RelationCascade, DBRelationName, DBLeftRelationName, DBRightRelationName, DBRelation, IsSchemaObject from dbo.SchemaObjectRelation r
where r.ID in (select relationId from #relationIds)

SELECT ID, [Name] ,[BelongsToRelation], [BelongsToAttribute], [BelongsToClass], [BelongsToType], [Value] ,[CustomValue] ,[Deleted]
  FROM [dbo].[Schema-MetaInfo] m
  where [BelongsToRelation] in 
(select relationId from #relationIds)
or [BelongsToAttribute] in 
(select o.attributeId from #attributeIds o)
or [BelongsToClass] in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id)

select id,name, StoredInSchemaDataConnector, IsSchemaObject from dbo.SchemaDataTable t
where t.id in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)

select id,name, BelongsToSchemaObjectAttribute, StoredInSchemaDataTable, IsSchemaObject, Precision, Scale, DataValueType, DataValueTypeLength from SchemaDataAttribute a
where a.BelongsToSchemaObjectAttribute in (select attributeId from #attributeIds)

select t.id,t.name,t.DefiningSchemaObjectClass, t.ArchiveSchema, t.ProtectionLevel, t.IsSchemaObject, t2c.RelatedSchemaObjectClass, t2c.Cardinality, t2c.OnDemandLoad,
t2c.ProtectionLevel, t2c.ID from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
where ((t.Id in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or t.DefiningSchemaObjectClass in (select id from #ids)) and t.Obsolete <>1)

SELECT [ID], [BelongsToDataTable], [BelongsToDataAttribute], [BelongsToObjectType], [RuleType], [SchemaRuleType], [DbName], [Name] FROM dbo.SchemaDataTableRule r
WHERE r.[BelongsToDataTable] in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToDataAttribute] in (select a.ID from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToObjectType] in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or r.[BelongsToObjectType] in (SELECT ID from dbo.SchemaObjectType WHERE DefiningSchemaObjectClass in (select id from #ids))

create table #indexIds (indexId uniqueidentifier primary key)

insert into #indexIds (indexId)
select ContainsAttribute from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)
union
select IncludedAttribute from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

select id, name, IndexType, DBName, IsSchemaObject from dbo.SchemaDataIndex
where id in (select indexId from #indexIds)

select UsedInIndex, ContainsAttribute, Ordinal
from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)

select IncludedInIndex, IncludedAttribute
from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

create table #groupIds (groupId uniqueidentifier primary key)

-- Groups via class membership (primary + secondary NM)
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null
union
select SecondaryClassMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Groups via type membership (primary + secondary NM)
-- Types loaded in this batch = types related to #ids classes
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null
and PrimaryGroup not in (select groupId from #groupIds)

insert into #groupIds (groupId)
select SecondaryTypeMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)
and SecondaryTypeMembers not in (select groupId from #groupIds)

-- Result: group records
select id, name from dbo.SchemaObjectGroup
where id in (select groupId from #groupIds)

-- Result: secondary class memberships (only for classes in #ids)
select SecondaryClassMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Result: secondary type memberships (only for types in this batch)
select SecondaryTypeMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)

-- Result: primary class memberships (only for classes in #ids)
select ID, PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null

-- Result: primary type memberships (only for types in this batch)
select ID, PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null

drop table #groupIds
drop table #indexIds
drop table #relationIds
drop table #attributeIds
drop table #ids";
            command.Parameters.Add(parameterId);
        }

        private void PrepareCommandForTypeName(string name, List<Guid> skipClassIds, DbCommand command)
        {
            command.CommandText = @"create table #ids (id uniqueidentifier)
		insert into #ids (id) (select t2c.RelatedSchemaObjectClass from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
Where t.Name=@typeName and t2c.RelatedSchemaObjectClass not in (select id from @classIds) and t.Obsolete <>1
union select t.DefiningSchemaObjectClass from dbo.SchemaObjectType t
Where t.Name=@typeName and t.DefiningSchemaObjectClass not in (select id from @classIds) and t.Obsolete <>1)

create table #attributeIds (attributeId uniqueidentifier primary key)
create table #relationIds (relationId uniqueidentifier primary key)

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute where BelongsToSchemaObjectClass in (SELECT id from #ids) and Obsolete <>1

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute
where BelongsToSchemaObjectClass in (SELECT LanguageClass from dbo.SchemaObjectClass c inner join #ids i on i.id=c.ID)
and BelongsToSchemaObjectClass not in (SELECT id from #ids) and Obsolete <>1

insert into #relationIds (relationId)
select id from dbo.SchemaObjectRelation r
where
RightAttribute in (select attributeId from #attributeIds)  and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
RightNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1

select c.id, c.name, ClassType, LanguageClass, ArchiveSchema, ProtectionLevel, IsSchemaObject from dbo.SchemaObjectClass c
where c.id in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id) and c.Obsolete <>1

select id,[Name], BelongsToSchemaObjectClass,ValueType, AllowNull,
	[IsTimeStamp], [IDForVirtualRelation],[PrimaryKey],
	[DefaultValue], [Scale], [AttributeLength],
	[Precision], [IsSchemaObject], [LanguageDependent]
      ,[DisableHistory], [ReadOnly], [ProtectionLevel], [DataProtectionIgnored]  from dbo.SchemaObjectAttribute a
	  where a.id in (select attributeId from #attributeIds)

select id,name, RelationClass, RightAttribute, LeftAttribute, LeftNMAttribute,RightNMAttribute, ProtectionLevel,
RelationCascade, DBRelationName, DBLeftRelationName, DBRightRelationName, DBRelation, IsSchemaObject from dbo.SchemaObjectRelation r
where r.ID in (select relationId from #relationIds)

SELECT ID, [Name] ,[BelongsToRelation], [BelongsToAttribute], [BelongsToClass], [BelongsToType], [Value] ,[CustomValue] ,[Deleted]
  FROM [dbo].[Schema-MetaInfo] m
  where [BelongsToRelation] in 
(select relationId from #relationIds)
or [BelongsToAttribute] in 
(select o.attributeId from #attributeIds o)
or [BelongsToClass] in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id)

select id,name, StoredInSchemaDataConnector, IsSchemaObject from dbo.SchemaDataTable t
where t.id in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)

select id,name, BelongsToSchemaObjectAttribute, StoredInSchemaDataTable, IsSchemaObject, Precision, Scale, DataValueType, DataValueTypeLength from SchemaDataAttribute a
where a.BelongsToSchemaObjectAttribute in (select attributeId from #attributeIds)

select t.id,t.name,t.DefiningSchemaObjectClass, t.ArchiveSchema, t.ProtectionLevel, t.IsSchemaObject, t2c.RelatedSchemaObjectClass, t2c.Cardinality, t2c.OnDemandLoad,
t2c.ProtectionLevel, t2c.ID from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
where ((t.Id in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or t.DefiningSchemaObjectClass in (select id from #ids)) and t.Obsolete <>1)

SELECT [ID], [BelongsToDataTable], [BelongsToDataAttribute], [BelongsToObjectType], [RuleType], [SchemaRuleType], [DbName], [Name] FROM dbo.SchemaDataTableRule r
WHERE r.[BelongsToDataTable] in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToDataAttribute] in (select a.ID from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToObjectType] in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or r.[BelongsToObjectType] in (SELECT ID from dbo.SchemaObjectType WHERE DefiningSchemaObjectClass in (select id from #ids))

create table #indexIds (indexId uniqueidentifier primary key)

insert into #indexIds (indexId)
select ContainsAttribute from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)
union
select IncludedAttribute from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

select id, name, IndexType, DBName, IsSchemaObject from dbo.SchemaDataIndex
where id in (select indexId from #indexIds)

select UsedInIndex, ContainsAttribute, Ordinal
from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)

select IncludedInIndex, IncludedAttribute
from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

create table #groupIds (groupId uniqueidentifier primary key)

-- Groups via class membership (primary + secondary NM)
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null
union
select SecondaryClassMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Groups via type membership (primary + secondary NM)
-- Types loaded in this batch = types related to #ids classes
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null
and PrimaryGroup not in (select groupId from #groupIds)

insert into #groupIds (groupId)
select SecondaryTypeMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)
and SecondaryTypeMembers not in (select groupId from #groupIds)

-- Result: group records
select id, name from dbo.SchemaObjectGroup
where id in (select groupId from #groupIds)

-- Result: secondary class memberships (only for classes in #ids)
select SecondaryClassMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Result: secondary type memberships (only for types in this batch)
select SecondaryTypeMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)

-- Result: primary class memberships (only for classes in #ids)
select ID, PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null

-- Result: primary type memberships (only for types in this batch)
select ID, PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null

drop table #groupIds
drop table #indexIds
drop table #relationIds
drop table #attributeIds
drop table #ids";
            // @typeName is a DbType.String parameter compared with t.Name in both branches of the
            // #ids fill.
            var typeParam = command.CreateParameter();
            typeParam.ParameterName = "@typeName";
            typeParam.DbType = DbType.String;
            typeParam.Value = name;
            command.Parameters.Add(typeParam);

            // The skip list is passed even when empty, because the batch references @classIds in
            // both branches; CreateIdList turns an empty list into a zero-row table.
            command.Parameters.Add(_connectionFabric.GetStructuredParameter("@classIds", "dbo.uniqueidentifier_id_list",
                CreateIdList(skipClassIds)));
        }

        private void PrepareCommandForTypeId(List<Guid> typeIds, List<Guid> skipClassIds, DbCommand command)
        {
            command.CommandText = @"
		create table #typeIds (id uniqueidentifier)
		insert into #typeIds (id) (SELECT DISTINCT ID FROM @typeIds)
create table #ids (id uniqueidentifier)
		insert into #ids (id) (select t2c.RelatedSchemaObjectClass from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
Where t.Id in (select id from #typeIds) and t2c.RelatedSchemaObjectClass not in (select id from @classIds) and t.Obsolete <>1
union select t.DefiningSchemaObjectClass from dbo.SchemaObjectType t
Where t.Id in (select id from #typeIds) and t.DefiningSchemaObjectClass not in (select id from @classIds) and t.Obsolete <>1
)

create table #attributeIds (attributeId uniqueidentifier primary key)
create table #relationIds (relationId uniqueidentifier primary key)

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute where BelongsToSchemaObjectClass in (SELECT id from #ids) and Obsolete <>1

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute
where BelongsToSchemaObjectClass in (SELECT LanguageClass from dbo.SchemaObjectClass c inner join #ids i on i.id=c.ID)
and BelongsToSchemaObjectClass not in (SELECT id from #ids) and Obsolete <>1

insert into #relationIds (relationId)
select id from dbo.SchemaObjectRelation r
where
RightAttribute in (select attributeId from #attributeIds)  and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
RightNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1

select c.id, c.name, ClassType, LanguageClass, ArchiveSchema, ProtectionLevel, IsSchemaObject from dbo.SchemaObjectClass c
where c.id in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id) and c.Obsolete <>1

select id,[Name], BelongsToSchemaObjectClass,ValueType, AllowNull,
	[IsTimeStamp], [IDForVirtualRelation],[PrimaryKey],
	[DefaultValue], [Scale], [AttributeLength],
	[Precision], [IsSchemaObject], [LanguageDependent]
      ,[DisableHistory], [ReadOnly], [ProtectionLevel], [DataProtectionIgnored]  from dbo.SchemaObjectAttribute a
	  where a.id in (select attributeId from #attributeIds)

select id,name, RelationClass, RightAttribute, LeftAttribute, LeftNMAttribute,RightNMAttribute, ProtectionLevel,
RelationCascade, DBRelationName, DBLeftRelationName, DBRightRelationName, DBRelation, IsSchemaObject from dbo.SchemaObjectRelation r
where r.ID in (select relationId from #relationIds)

SELECT ID, [Name] ,[BelongsToRelation], [BelongsToAttribute], [BelongsToClass], [BelongsToType], [Value] ,[CustomValue] ,[Deleted]
  FROM [dbo].[Schema-MetaInfo] m
  where [BelongsToRelation] in 
(select relationId from #relationIds)
or [BelongsToAttribute] in 
(select o.attributeId from #attributeIds o)
or [BelongsToClass] in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id)

select id,name, StoredInSchemaDataConnector, IsSchemaObject from dbo.SchemaDataTable t
where t.id in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)

select id,name, BelongsToSchemaObjectAttribute, StoredInSchemaDataTable, IsSchemaObject, Precision, Scale, DataValueType, DataValueTypeLength from SchemaDataAttribute a
where a.BelongsToSchemaObjectAttribute in (select attributeId from #attributeIds)

select t.id,t.name,t.DefiningSchemaObjectClass, t.ArchiveSchema, t.ProtectionLevel, t.IsSchemaObject, t2c.RelatedSchemaObjectClass, t2c.Cardinality, t2c.OnDemandLoad,
t2c.ProtectionLevel, t2c.ID from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
where ((t.Id in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or t.DefiningSchemaObjectClass in (select id from #ids)) and t.Obsolete <>1)

SELECT [ID], [BelongsToDataTable], [BelongsToDataAttribute], [BelongsToObjectType], [RuleType], [SchemaRuleType], [DbName], [Name] FROM dbo.SchemaDataTableRule r
WHERE r.[BelongsToDataTable] in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToDataAttribute] in (select a.ID from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToObjectType] in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or r.[BelongsToObjectType] in (SELECT ID from dbo.SchemaObjectType WHERE DefiningSchemaObjectClass in (select id from #ids))

create table #indexIds (indexId uniqueidentifier primary key)

insert into #indexIds (indexId)
select ContainsAttribute from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)
union
select IncludedAttribute from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

select id, name, IndexType, DBName, IsSchemaObject from dbo.SchemaDataIndex
where id in (select indexId from #indexIds)

select UsedInIndex, ContainsAttribute, Ordinal
from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)

select IncludedInIndex, IncludedAttribute
from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

create table #groupIds (groupId uniqueidentifier primary key)

-- Groups via class membership (primary + secondary NM)
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null
union
select SecondaryClassMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Groups via type membership (primary + secondary NM)
-- Types loaded in this batch = types related to #ids classes
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null
and PrimaryGroup not in (select groupId from #groupIds)

insert into #groupIds (groupId)
select SecondaryTypeMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)
and SecondaryTypeMembers not in (select groupId from #groupIds)

-- Result: group records
select id, name from dbo.SchemaObjectGroup
where id in (select groupId from #groupIds)

-- Result: secondary class memberships (only for classes in #ids)
select SecondaryClassMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Result: secondary type memberships (only for types in this batch)
select SecondaryTypeMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)

-- Result: primary class memberships (only for classes in #ids)
select ID, PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null

-- Result: primary type memberships (only for types in this batch)
select ID, PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null

drop table #groupIds
drop table #indexIds
drop table #relationIds
drop table #attributeIds
drop table #ids";

            // Both structured parameters share the dbo.uniqueidentifier_id_list table type and its
            // id column.
            var typeParam = _connectionFabric.GetStructuredParameter("@typeIds", "dbo.uniqueidentifier_id_list",
                CreateIdList(typeIds));
            command.Parameters.Add(typeParam);
            command.Parameters.Add(_connectionFabric.GetStructuredParameter("@classIds", "dbo.uniqueidentifier_id_list",
                CreateIdList(skipClassIds)));
        }

        private void PrepareCommandForClassNames(List<string> classNames, DbCommand command)
        {
            command.CommandText = @"
create table #ids (id uniqueidentifier)
insert into #ids (id) (SELECT ID FROM dbo.SchemaObjectClass where name in (select id from @classNames) and Obsolete <>1)

create table #attributeIds (attributeId uniqueidentifier primary key)
create table #relationIds (relationId uniqueidentifier primary key)

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute where BelongsToSchemaObjectClass in (SELECT id from #ids) and Obsolete <>1

insert into #attributeIds (attributeId)
select id from dbo.SchemaObjectAttribute
where BelongsToSchemaObjectClass in (SELECT LanguageClass from dbo.SchemaObjectClass c inner join #ids i on i.id=c.ID)
and BelongsToSchemaObjectClass not in (SELECT id from #ids) and Obsolete <>1

insert into #relationIds (relationId)
select id from dbo.SchemaObjectRelation r
where
RightAttribute in (select attributeId from #attributeIds)  and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
RightNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1
union
select id from dbo.SchemaObjectRelation r
where
LeftNMAttribute in (select attributeId from #attributeIds) and Obsolete <>1

select c.id, c.name, ClassType, LanguageClass, ArchiveSchema, ProtectionLevel, IsSchemaObject from dbo.SchemaObjectClass c
where c.id in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id) and c.Obsolete <>1

select id,[Name], BelongsToSchemaObjectClass,ValueType, AllowNull,
	[IsTimeStamp], [IDForVirtualRelation],[PrimaryKey],
	[DefaultValue], [Scale], [AttributeLength],
	[Precision], [IsSchemaObject], [LanguageDependent]
      ,[DisableHistory], [ReadOnly], [ProtectionLevel], [DataProtectionIgnored]  from dbo.SchemaObjectAttribute a
	  where a.id in (select attributeId from #attributeIds)

select id,name, RelationClass, RightAttribute, LeftAttribute, LeftNMAttribute,RightNMAttribute, ProtectionLevel,
RelationCascade, DBRelationName, DBLeftRelationName, DBRightRelationName, DBRelation, IsSchemaObject from dbo.SchemaObjectRelation r
where r.ID in (select relationId from #relationIds)

SELECT ID, [Name] ,[BelongsToRelation], [BelongsToAttribute], [BelongsToClass], [BelongsToType], [Value] ,[CustomValue] ,[Deleted]
  FROM [dbo].[Schema-MetaInfo] m
  where [BelongsToRelation] in 
(select relationId from #relationIds)
or [BelongsToAttribute] in 
(select o.attributeId from #attributeIds o)
or [BelongsToClass] in 
(select a.BelongsToSchemaObjectClass from dbo.SchemaObjectAttribute a
inner join #attributeIds o on o.attributeId=a.id)

select id,name, StoredInSchemaDataConnector, IsSchemaObject from dbo.SchemaDataTable t
where t.id in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)

select id,name, BelongsToSchemaObjectAttribute, StoredInSchemaDataTable, IsSchemaObject, Precision, Scale, DataValueType, DataValueTypeLength from SchemaDataAttribute a
where a.BelongsToSchemaObjectAttribute in (select attributeId from #attributeIds)

select t.id,t.name,t.DefiningSchemaObjectClass, t.ArchiveSchema, t.ProtectionLevel, t.IsSchemaObject, t2c.RelatedSchemaObjectClass, t2c.Cardinality, t2c.OnDemandLoad,
t2c.ProtectionLevel, t2c.ID from dbo.SchemaObjectType t
inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType=t.ID
where ((t.Id in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or t.DefiningSchemaObjectClass in (select id from #ids)) and t.Obsolete <>1)

SELECT [ID], [BelongsToDataTable], [BelongsToDataAttribute], [BelongsToObjectType], [RuleType], [SchemaRuleType], [DbName], [Name] FROM dbo.SchemaDataTableRule r
WHERE r.[BelongsToDataTable] in (select a.StoredInSchemaDataTable from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToDataAttribute] in (select a.ID from dbo.SchemaDataAttribute a inner join #attributeIds o on a.BelongsToSchemaObjectAttribute=o.attributeId)
OR r.[BelongsToObjectType] in (select t2ci.RelatedSchemaObjectType from #ids ids inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass=ids.id)
or r.[BelongsToObjectType] in (SELECT ID from dbo.SchemaObjectType WHERE DefiningSchemaObjectClass in (select id from #ids))

create table #indexIds (indexId uniqueidentifier primary key)

insert into #indexIds (indexId)
select ContainsAttribute from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)
union
select IncludedAttribute from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

select id, name, IndexType, DBName, IsSchemaObject from dbo.SchemaDataIndex
where id in (select indexId from #indexIds)

select UsedInIndex, ContainsAttribute, Ordinal
from [dbo].[SchemaRelation-SchemaObjectAttribute2SchemaDataIndex]
where UsedInIndex in (select attributeId from #attributeIds)

select IncludedInIndex, IncludedAttribute
from [dbo].[SchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex]
where IncludedInIndex in (select attributeId from #attributeIds)

create table #groupIds (groupId uniqueidentifier primary key)

-- Groups via class membership (primary + secondary NM)
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null
union
select SecondaryClassMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Groups via type membership (primary + secondary NM)
-- Types loaded in this batch = types related to #ids classes
insert into #groupIds (groupId)
select PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null
and PrimaryGroup not in (select groupId from #groupIds)

insert into #groupIds (groupId)
select SecondaryTypeMembers
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)
and SecondaryTypeMembers not in (select groupId from #groupIds)

-- Result: group records
select id, name from dbo.SchemaObjectGroup
where id in (select groupId from #groupIds)

-- Result: secondary class memberships (only for classes in #ids)
select SecondaryClassMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass]
where SecondaryGroups in (select id from #ids)

-- Result: secondary type memberships (only for types in this batch)
select SecondaryTypeMembers, SecondaryGroups
from [dbo].[SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType]
where SecondaryGroups in (
    select t2ci.RelatedSchemaObjectType from #ids ids
    inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id
    union
    select ID from dbo.SchemaObjectType where DefiningSchemaObjectClass in (select id from #ids)
)

-- Result: primary class memberships (only for classes in #ids)
select ID, PrimaryGroup from dbo.SchemaObjectClass
where id in (select id from #ids) and PrimaryGroup is not null

-- Result: primary type memberships (only for types in this batch)
select ID, PrimaryGroup from dbo.SchemaObjectType
where (
    ID in (select t2ci.RelatedSchemaObjectType from #ids ids
           inner join dbo.SchemaObjectTypeToClass t2ci on t2ci.RelatedSchemaObjectClass = ids.id)
    or DefiningSchemaObjectClass in (select id from #ids)
)
and PrimaryGroup is not null

drop table #groupIds
drop table #indexIds
drop table #relationIds
drop table #attributeIds
drop table #ids";
            // Names use the dbo.nvarchar_id_list table type; CreateIdList gives its column the
            // type string.
            command.Parameters.Add(_connectionFabric.GetStructuredParameter("@classNames", "dbo.nvarchar_id_list", CreateIdList(classNames)));
        }

        /// <summary>
        /// Builds a one-column DataTable whose column id has type T, one row per item in
        /// enumeration order. Duplicates are kept, and the SQL copes with them through DISTINCT,
        /// UNION or IN. Example: ids {A, A, B} gives three rows.
        /// </summary>
        private static DataTable CreateIdList<T>(IEnumerable<T> ids)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("id", typeof(T));
            foreach (T id in ids)
            {
                dataTable.Rows.Add(id);
            }

            return dataTable;
        }

        /// <summary>
        /// Returns the non-obsolete related classes of the given types plus each non-obsolete
        /// type's defining class; UNION removes duplicates, and the defining-class branch does not
        /// check the class's Obsolete flag.
        /// </summary>
        private List<Guid> GetRelatedClassesIds(IEnumerable<Guid> typeIds, SchemaManager schemaManager)
        {
            using var command = _connectionFabric.CreateCommand();
            command.CommandText = @"
		create table #ids (id uniqueidentifier)
		insert into #ids (id) (SELECT DISTINCT ID FROM @typeIds)

		select t2c.RelatedSchemaObjectClass from dbo.SchemaObjectType t
		inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType = t.ID
		inner join SchemaObjectClass c on c.ID = t2c.RelatedSchemaObjectClass
		Where t.Id in (select id from #ids) and t.Obsolete <>1 and c.Obsolete <> 1
		union select t.DefiningSchemaObjectClass from dbo.SchemaObjectType t
		Where t.Id in (select id from #ids)  and t.Obsolete <>1";
            var param = _connectionFabric.GetStructuredParameter("@typeIds", "dbo.uniqueidentifier_id_list",
                CreateIdList(typeIds));
            command.Parameters.Add(param);

            return GetClassesIdsFromReader(schemaManager, command);
        }

        /// <summary>
        /// Returns only related classes, without the defining class, for non-obsolete types of this
        /// name and non-obsolete classes.
        /// </summary>
        private List<Guid> GetRelatedClassesIds(string name, SchemaManager schemaManager)
        {
            using var command = _connectionFabric.CreateCommand();
            command.CommandText = @"select t2c.RelatedSchemaObjectClass from dbo.SchemaObjectType t
		inner join dbo.SchemaObjectTypeToClass t2c on t2c.RelatedSchemaObjectType = t.ID
		inner join SchemaObjectClass c on c.ID = t2c.RelatedSchemaObjectClass
		Where t.Name = @typeName  and t.Obsolete <>1 and c.Obsolete <> 1";
            var param = command.CreateParameter();
            param.ParameterName = "@typeName";
            param.DbType = DbType.String;
            param.Value = name;
            command.Parameters.Add(param);

            return GetClassesIdsFromReader(schemaManager, command);
        }

        /// <summary>
        /// Runs the command inside its own transaction scope and returns column 0 of every row; no
        /// rows gives an empty list.
        /// </summary>
        private static List<Guid> GetClassesIdsFromReader(SchemaManager schemaManager, DbCommand command)
        {
            using var ts = new SPSTransactionScope();
            using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default,
                schemaManager);

            var result = new List<Guid>();
            while (reader.Read())
            {
                result.Add(reader.GetGuid(0));
            }

            ts.Complete();
            return result;
        }

        /// <summary>
        /// Reads the tree structure whose ParentObjectAttribute is the given attribute and
        /// registers it. When several rows match, each overwrites the locals, so the last row read
        /// wins; when none match, id stays Guid.Empty and nothing is added.
        /// </summary>
        public void LoadObjectTreeStructureByAttribute(SchemaManager schemaManager, Guid attributeId)
        {
            Guid id = Guid.Empty;
            string name = "";
            Guid forObjectTypeId = Guid.Empty;
            Guid pathClassId = Guid.Empty;
            Guid parentChildClassId = Guid.Empty;

            // The command, scope and reader live only inside this block and are disposed before
            // the structure object is built.
            using (var command = _connectionFabric.CreateCommand())
            {
                command.CommandText = @"
SELECT [ID] ,[Name] ,[ForObjectType] ,[PathClass]
  ,[ParentChildClass] FROM [dbo].[BasicSchemaObjectTreeStructure]
  where [ParentObjectAttribute]=@Id
		                      ";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@Id";
                parameter.DbType = DbType.Guid;
                parameter.Value = attributeId;
                command.Parameters.Add(parameter);

                using var ts = new SPSTransactionScope();
                using var reader = DirectDbCommand.ExecuteReader(command, SPSTransaction.Current, CommandBehavior.Default,
                    schemaManager);
                // ForObjectType, PathClass and ParentChildClass are read without NULL checks.
                while (reader.Read())
                {
                    id = reader.GetGuid(0);
                    name = reader.GetString(1);
                    forObjectTypeId = reader.GetGuid(2);
                    pathClassId = reader.GetGuid(3);
                    parentChildClassId = reader.GetGuid(4);
                }

                ts.Complete();
            }

            // Guid.Empty here means the query returned no row.
            if (id == Guid.Empty)
                return;

            var oTreeS = new ObjectTreeStructure(id, name, schemaManager)
            {
                ParentObjectAttributeId = attributeId,
                ForObjectTypeId = forObjectTypeId,
                PathClassId = pathClassId,
                ParentChildClassId = parentChildClassId
            };

            // ObjectTreeStructures.Add is called without first checking for an entry with this ID.
            schemaManager.ObjectTreeStructures.Add(oTreeS);
        }
    }
}
