/*
 * Represents a group of schema classes and types, and builds new groups together with their
 * membership. CreateNewObjectGroup writes the group's row first. It then links each primary member
 * by writing the group ID into the member's own PrimaryGroup column, and each secondary member by
 * inserting a row into a relation table chosen by the member's kind. Both sides are updated in
 * memory: the group's member tables and the member's PrimaryGroupSet or SecondaryGroups.
 */
using System;
using System.Diagnostics;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// A group of classes and types. Each member has one primary group and any number of
    /// secondary groups.
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public class ObjectGroup : BasicSchemaPublicClass
    {
        internal const string ClassName = "SchemaObjectGroup";
        internal const string DatabaseTable = "SchemaObjectGroup";

        // Ids of the schema class, attributes and relations that describe groups.
        internal static readonly Guid SchemaID = new Guid("{5EFED4C2-B0C5-4554-ACB2-5AD1A8744CBA}");
        internal static readonly Guid DiplayNameID = new Guid("{C6ACA615-0455-4336-AADE-14A1D7AD8335}");
        internal static readonly Guid SchemaAttributeNameID = new Guid("{CE9E0677-C087-4CDE-BEF9-9D5BE5000811}");
        internal static readonly Guid SchemaAttributeDescripionID = new Guid("{9524DA14-93FA-42DA-8F91-AB2CD4DFA86C}");
        internal static readonly Guid SchemaGroup2MetaRelationID = new Guid("{75292B59-1301-46E3-98C6-EA8CE49FB647}");
        internal static readonly Guid SchemaGroup2CultureRelationID = new Guid("{70C40590-A046-4AA9-8A4E-23E39A949A17}");

        /// <summary>
        /// Members keyed by ID and filled by CreateNewObjectGroup, whose ID check keeps duplicates
        /// out.
        /// </summary>
        private readonly SchemaClassTable<IObjectGroupMemberWrite> _primaryMembers;
        private readonly SchemaClassTable<IObjectGroupMemberWrite> _secondaryMembers;

        internal ObjectGroup(SchemaManager schemaManager)
            : base(schemaManager)
        {
            _primaryMembers = new SchemaClassTable<IObjectGroupMemberWrite>(schemaManager, false);
            _secondaryMembers = new SchemaClassTable<IObjectGroupMemberWrite>(schemaManager, false);
        }

        internal ObjectGroup(Guid id, string name, SchemaManager schemaManager)
            : this(schemaManager)
        {
            ID = id;
            Name = name;
        }

        /// <summary>
        /// Creates a group with its members, writes its row and the membership rows.
        /// </summary>
        internal static ObjectGroup CreateNewObjectGroup(Guid id, string name, IObjectGroupMemberWrite[] primaryMembers, IObjectGroupMemberWrite[] secondaryMembers, ISchemaWriteContext context, SchemaManager schemaManager)
        {
            // The group is built in memory with all its data, so it is marked fully loaded; its
            // row is inserted before any membership refers to its ID.
            var group = new ObjectGroup(id, name, schemaManager) { IsFullyLoaded = true };
            group.InsertSelf(context);
            // A null array counts as empty; null members and members already added by ID are
            // skipped, so each member gets one membership write.
            foreach (IObjectGroupMemberWrite member in primaryMembers ?? new IObjectGroupMemberWrite[0])
            {
                if (member == null || group._primaryMembers.Contains(member.ID)) continue;
                group._primaryMembers.Add(member);
                member.PrimaryGroupSet = group;
                // Primary membership is stored as a column on the member's own row rather than in
                // a relation table.
                WriteMembership(context, member, "PrimaryGroup", group.ID);
            }
            foreach (IObjectGroupMemberWrite member in secondaryMembers ?? new IObjectGroupMemberWrite[0])
            {
                if (member == null || group._secondaryMembers.Contains(member.ID)) continue;
                group._secondaryMembers.Add(member);
                // Removing by ID before adding leaves the member holding this group exactly once.
                member.SecondaryGroups.Remove(group.ID);
                member.SecondaryGroups.Add(group);
                var writer = new DictionaryWriter();
                // Each relation row gets a new sequential SQL GUID as its ID.
                writer.Write("ID", SequentialGuid.NewSqlGuid());
                writer.Write("SecondaryGroups", member.ID);
                writer.Write("SecondaryMembers", group.ID);
                context.InsertRelationRow(MembershipTable(member), writer);
            }
            return group;
        }

        /// <summary>
        /// ObjectType members use the type relation table; every other member kind uses the class
        /// relation table.
        /// </summary>
        private static string MembershipTable(IObjectGroupMemberWrite member)
        {
            return member is ObjectType
                ? "SchemaRelation-SchemaObjectGroup2BasicSchemaObjectType"
                : "SchemaRelation-SchemaObjectGroup2BasicSchemaObjectClass";
        }

        private static void WriteMembership(ISchemaWriteContext context, IObjectGroupMemberWrite member, string column, Guid groupId)
        {
            // A member that is not a BasicSchemaClass gets no row update.
            var memberObject = member as BasicSchemaClass;
            if (memberObject != null) context.Update(memberObject, column, groupId);
        }

        public override string InstanceClassName => ClassName;

        internal override string PrimaryTable => DatabaseTable;

        public override void AcceptVisitor(SchemaItemVisitor visitor)
        {
            visitor.Accept(this);
        }

        internal SchemaClassTable<IObjectGroupMemberWrite> PrimaryMembers => _primaryMembers;

        internal SchemaClassTable<IObjectGroupMemberWrite> SecondaryMembers => _secondaryMembers;

        /// <summary>
        /// A group has no columns of its own beyond the public info.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            WritePublicInfo(writer);
        }
    }
}
