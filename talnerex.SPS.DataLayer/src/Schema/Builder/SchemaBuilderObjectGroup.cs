/*
 * Keeps group membership in the data engine schema in step on two sides: the internal ObjectGroup
 * objects held by the schema manager, and the SPSGroup objects held by the schema builder. Adding
 * a primary member first takes it out of its previous primary group on both sides, then points it
 * at the new group. Secondary membership is simply appended, and other groups are not touched.
 * Each membership change ends with UpdateSelf on the schema manager's write context. Creating a
 * group turns the builder members into internal member objects before the ObjectGroup is built.
 * The group collection is checked by name but removed from by ID.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

#endregion

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Schema Builder for object groups
    /// </summary>
    internal class SchemaBuilderObjectGroup : SchemaBuilderPublicSchemaClass
    {
        #region SchemaBuilderObjectGroup(SchemaManager schemaManager, SPSTransaction tr, SchemaBuilder sb)

        /// <summary>
        /// Constructor (schemaManager, transaction, schemaBuilder)
        /// </summary>
        /// <param name="schemaManager"></param>
        /// <param name="spsTransaction"></param>
        /// <param name="schemaBuilder"></param>
        internal SchemaBuilderObjectGroup(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
            : base (schemaManager, spsTransaction, schemaBuilder)
        {}

        #endregion

        #region SchemaBuilderObjectGroup(SchemaBuilderSchemaClass baseClass)

        /// <summary>
        /// Constructor (schemaBuilderSchemaClass)
        /// </summary>
        /// <param name="schemaBuilderSchemaClass"></param>
        internal SchemaBuilderObjectGroup(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base (schemaBuilderSchemaClass)
        {}
        #endregion

        #region internal void AddMemberToGroup(ISPSGroupMember newSPSClass, ObjectGroup objectGroup, GroupMembershipType groupMembershipType)

        /// <summary>
        /// Add a group member to a given group
        /// </summary>
        /// <param name="newSPSClass"></param>
        /// <param name="objectGroup"></param>
        /// <param name="groupMembershipType"></param>
        internal void AddMemberToGroup(ISPSGroupMember newSPSClass,
            ObjectGroup objectGroup, GroupMembershipType groupMembershipType)
        {
            // A member whose base class has no internal object has not been put into the schema
            // yet. It cannot join a group, and the cast below depends on that internal object.
            if (newSPSClass.BaseClass.InternalObject == null)
            {
                throw new SPSSchemaBuilderException(typeof (SchemaBuilderObjectGroup), "GroupAddClassNotInSchema");
            }

            // Group collections store the member's internal schema object rather than the builder
            // wrapper, and that object also carries the link to its primary group.
            IObjectGroupMemberWrite objectGroupMember = newSPSClass.BaseClass.InternalObject as IObjectGroupMemberWrite;
            switch (groupMembershipType)
            {
                case GroupMembershipType.Primary:
                        // A member already listed as primary here is left as it is, but the group
                        // is still updated at the end of the method.
                        if (!objectGroup.PrimaryMembers.Contains(newSPSClass.ID))
                        {
                            // If the member's link already points at this group but the group's
                            // collection lacks it, the replacement is skipped and only the add
                            // below runs.
                            if (objectGroupMember.PrimaryGroup != objectGroup)
                            {
                                // Primary Groups can be replaced!
                                // delete the given class from its old primary group
                                if (objectGroupMember.PrimaryGroup != null)
                                {
                                    // If the old primary group is loaded in the builder, its
                                    // SPSGroup holds its own member collection, and that
                                    // collection has to be cleaned as well.
                                    if (_schemaBuilder.Groups.Contains(objectGroupMember.PrimaryGroup.ID))
                                    {
                                        // The builder group is looked up by the old primary
                                        // group's ID, so both sides refer to the same group.
                                        SPSGroup schemaBuilderGroup = _schemaBuilder.Groups[objectGroupMember.PrimaryGroup.ID];
                                        if (schemaBuilderGroup.PrimaryMembers.Contains(objectGroupMember.ID))
                                        {
                                            // remove not only from collection
                                            // (will be same as primary group)
                                            RemoveMemberFromGroup(newSPSClass.ID,
                                                schemaBuilderGroup.SchemaObjectGroup,
                                                GroupMembershipType.Primary);
                                            // manually remove copy of internal group
                                            schemaBuilderGroup.PrimaryMembers.RemoveOnlyFromCollection(objectGroupMember.ID);
                                        }
                                    }
                                    // remove from internal group
                                    if (objectGroupMember.PrimaryGroup.PrimaryMembers.Contains(objectGroupMember.ID))
                                        RemoveMemberFromGroup(objectGroupMember.ID, objectGroupMember.PrimaryGroup, GroupMembershipType.Primary);
                                }
                                // This must come after the removals above, because they find the
                                // old group through objectGroupMember.PrimaryGroup. Setting it
                                // earlier would make them search the new group instead.
                                objectGroupMember.PrimaryGroupSet = objectGroup;
                            }
                            // The add runs whether or not the link was just changed, so a member
                            // that pointed here but was missing from the collection gets listed.
                            objectGroup.PrimaryMembers.Add(objectGroupMember);
                        }
                    break;
                case GroupMembershipType.Secondary:
                        // A member ID already present as secondary is skipped, so no duplicate is
                        // added. Primary membership elsewhere is left untouched.
                        if (!objectGroup.SecondaryMembers.Contains(newSPSClass.ID))
                            objectGroup.SecondaryMembers.Add(objectGroupMember);
                    break;
            }
            // Runs even when nothing changed, for example on a duplicate add, and also for any
            // membership type not matched by the switch.
            objectGroup.UpdateSelf(_schemaManager.WriteContext);
        }
        #endregion

        #region public void AddSPSGroup(SPSGroup newSPSGroup)

        /// <summary>
        /// Adds a group (SPSGroup) to the schema of the data engine
        /// </summary>
        /// <param name="newSPSGroup"></param>
        public void AddSPSGroup(SPSGroup newSPSGroup)
        {
            // Group names must be unique in the schema manager. The check uses the name, not the
            // ID.
            if (_schemaManager.ObjectGroups.Contains(newSPSGroup.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectGroup), "GroupWithNameExists", new object[] { newSPSGroup.Name });
            }

            // The array stays null when the builder group has no primary members, so
            // CreateNewObjectGroup receives null rather than an empty array.
            IObjectGroupMemberWrite[] primaryMembers = null;
            if (newSPSGroup.PrimaryMembers.Count > 0)
            {
                // The array length equals the collection count, so the running index i fills it
                // exactly.
                primaryMembers = new IObjectGroupMemberWrite[newSPSGroup.PrimaryMembers.Count];
                int i = 0;
                foreach (ISPSGroupMember groupMember in newSPSGroup.PrimaryMembers)
                {
                    // Each builder member is replaced by its internal schema object, kept in the
                    // order the collection enumerates them.
                    primaryMembers[i++] = groupMember.BaseClass.InternalObject as IObjectGroupMemberWrite;
                }
            }
            // Secondary members follow the same rule: null when there are none, otherwise one
            // internal object per member.
            IObjectGroupMemberWrite[] secondaryMembers = null;
            if (newSPSGroup.SecondaryMembers.Count > 0)
            {
                secondaryMembers = new IObjectGroupMemberWrite[newSPSGroup.SecondaryMembers.Count];
                int i = 0;
                foreach (ISPSGroupMember groupMember in newSPSGroup.SecondaryMembers)
                {
                    secondaryMembers[i++] = groupMember.BaseClass.InternalObject as IObjectGroupMemberWrite;
                }
            }

            // The internal group takes the builder group's ID and name, so later lookups by either
            // key find it.
            ObjectGroup schemaClass = ObjectGroup.CreateNewObjectGroup(newSPSGroup.ID, newSPSGroup.Name,
                primaryMembers, secondaryMembers, _schemaManager.WriteContext, _schemaManager);
            SetInfosToSchemaClass(newSPSGroup, schemaClass);
            // The group is registered only after creation and SetInfosToSchemaClass have both
            // succeeded.
            _schemaManager.ObjectGroups.Add(schemaClass);
            // The builder group is linked to its internal object last. An exception earlier in the
            // method leaves the builder group without one.
            newSPSGroup.InternalObject = schemaClass;
        }
        #endregion

        #region internal void RemoveMemberFromGroup(Guid memberId, ObjectGroup objectGroup, GroupMembershipType groupMembershipType)

        /// <summary>
        /// Remove a group member from a given group
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="objectGroup"></param>
        /// <param name="groupMembershipType"></param>
        internal void RemoveMemberFromGroup(Guid memberId,
            ObjectGroup objectGroup, GroupMembershipType groupMembershipType)
        {
            // Removal is by member ID. An ID that is not present is skipped without error.
            switch (groupMembershipType)
            {
                case GroupMembershipType.Primary:
                    if (objectGroup.PrimaryMembers.Contains(memberId))
                        objectGroup.PrimaryMembers.Remove(memberId);
                    break;
                case GroupMembershipType.Secondary:
                    if (objectGroup.SecondaryMembers.Contains(memberId))
                        objectGroup.SecondaryMembers.Remove(memberId);
                    break;
            }
            // The group is persisted even if no member was removed.
            objectGroup.UpdateSelf(_schemaManager.WriteContext);
        }
        #endregion

        /// <summary>
        /// Removes a member ID from every internal group, both primary and secondary lists. It then
        /// removes the same ID from the matching builder group collections using
        /// RemoveOnlyFromCollection.
        /// </summary>
        internal void RemoveFromEachGroup(Guid memberID) {
            // RemoveMemberFromGroup changes only a group's member lists, never the ObjectGroups
            // collection that is being enumerated here.
            foreach (ObjectGroup objectGroup in _schemaManager.ObjectGroups) {
                // A member can appear in both lists of one group, so both are checked
                // independently.
                if (objectGroup.PrimaryMembers.Contains(memberID)) {
                    RemoveMemberFromGroup(memberID, objectGroup, GroupMembershipType.Primary);
                }
                if (objectGroup.SecondaryMembers.Contains(memberID)) {
                    RemoveMemberFromGroup(memberID, objectGroup, GroupMembershipType.Secondary);
                }
                // Only groups that are also loaded in the builder have a SPSGroup copy to clean.
                if (_schemaBuilder.Groups.Contains(objectGroup.ID)) {
                    SPSGroup spsGroup = _schemaBuilder.Groups[objectGroup.ID];
                    if (spsGroup.PrimaryMembers.Contains(memberID))
                        spsGroup.PrimaryMembers.RemoveOnlyFromCollection(memberID);
                    if (spsGroup.SecondaryMembers.Contains(memberID))
                        spsGroup.SecondaryMembers.RemoveOnlyFromCollection(memberID);
                }
            }
        }

        #region public void RemoveSPSGroup(SPSGroup deleteSPSGroup)

        /// <summary>
        /// Removes a group (SPSGroup) from the schema of the data engine
        /// </summary>
        /// <param name="spsGroup"></param>
        public void RemoveSPSGroup(SPSGroup spsGroup)
        {
            if (!_schemaManager.ObjectGroups.Contains(spsGroup.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectGroup), "GroupNotFoundDelete");
            }

            // The group is deleted through the write context before it is dropped from the
            // in-memory collection.
            spsGroup.SchemaObjectGroup.DeleteSelf(_schemaManager.WriteContext);
            _schemaManager.ObjectGroups.Remove(spsGroup.ID);
        }
        #endregion

        #region internal void RenameSPSGroup(SPSGroup spsGroup, string newName)
        /// <summary>
        /// renames a SPSGroup 
        /// </summary>
        /// <param name="spsGroup">SPSGroup</param>
        /// <param name="newName">new Name</param>
        internal void RenameSPSGroup(SPSGroup spsGroup, string newName)
        {
            // get my internal group 
            ObjectGroup group = _schemaManager.ObjectGroups[spsGroup.ID];
            // if names are equal do nothing
            if (group.Name == newName) return;
            // check for existence of def with new name
            if (_schemaManager.ObjectGroups.Contains(newName))
                throw new SPSSchemaBuilderException(typeof(SchemaBuilderObjectGroup), "GroupWithNameExists", new object[] { newName });
            // temporary remove from schema
            _schemaManager.ObjectGroups.Remove(group.ID);
            // rename
            group.Name = newName;
            // save changes to database
            group.UpdateSelf(_schemaManager.WriteContext);
            // put into schema again
            _schemaManager.ObjectGroups.Add(group);
            // also update Group in SPSBuilder
            spsGroup.Name = newName;
        }
        #endregion
    }
}
