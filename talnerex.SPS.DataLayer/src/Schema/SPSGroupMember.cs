namespace talnerex.SPS.DataLayer.Schema
{
    using System;

    #region Namespace Using Directives

    using talnerex.SPS.DataLayer.Schema.Internal;

    #endregion

    /// <summary>
    ///   Base class for groups members (groups and users).
    /// </summary>
    public abstract class SPSGroupMember : SPSBase, ISPSGroupMember
    {
        #region Fields

        /// <summary>
        ///   Stores the primary group of this group member.
        /// </summary>
        private SPSGroup primaryGroup;

        /// <summary>
        ///   Collection to store the secondary groups.
        /// </summary>
        private SPSGroupCollection secondaryGroups;

        /// <summary>
        /// Records whether the builder's group-delete handler is already attached, so that ReInit
        /// attaches it at most once.
        /// </summary>
        private bool hasBuilder;
        
        /// <summary>
        ///   Indicates wheter in the eventhandling the group gets already inserted.
        /// </summary>
        private bool currentlyInserted;

        #endregion

        #region Init Methods

        /// <summary>
        ///   Constructor for internal SchemaObjects.
        /// </summary>
        /// <param name = "id">Internal SchemaObject ID</param>
        /// <param name = "name">Internal SchemaObject Name</param>
        /// <param name = "internalType">Internal type of SchemaObject</param>
        internal SPSGroupMember(Guid id, string name, InternalType internalType)
            : base(id, name, internalType)
        {
            // The flag is cleared before Init, which sets it again only when a builder is present
            // at construction time.
            hasBuilder = false;
            this.Init();
        }

        /// <summary>
        ///   Constructor to use existing ObjectType.
        /// </summary>
        /// <param name = "objectType"> ObjectType Schema </param>
        internal SPSGroupMember(ObjectType objectType, SchemaBuilder builder, SchemaManager manager)
            : base(objectType, builder, manager)
        {
            hasBuilder = false;
            this.Init();
        }

        /// <summary>
        ///   Constructor to use existing ObjectClass.
        /// </summary>
        /// <param name = "objectClass"> ObjectClass Schema </param>
        internal SPSGroupMember(ObjectClass objectClass, SchemaBuilder builder, SchemaManager manager)
            : base(objectClass, builder, manager)
        {
            hasBuilder = false;
            this.Init();
        }

        /// <summary>
        ///   General initialization routine called from all constructors.
        /// </summary>
        private void Init()
        {
            // Without a builder the member is not subscribed to group deletion until ReInit
            // supplies one.
            if (this.Builder != null)
            {
                hasBuilder = true;
                // Deleting a group from the builder must also clear it from this member's primary
                // group and secondary groups.
                this.Builder.Groups.DeleteCollection += this.RemoveGroupBuilder;
            }

            // The secondary-group collection is given handlers, so inserts and deletes on it keep
            // the other side of the link in step.
            this.secondaryGroups = new SPSGroupCollection(this.Manager, this.Builder);
            this.secondaryGroups.InsertLayer += this.AddGroup;
            this.secondaryGroups.InsertChecks += this.CheckAddGroup;
            this.secondaryGroups.DeleteLayer += this.RemoveGroup;
            this.secondaryGroups.DeleteChecks += this.CheckRemoveGroup;

            // Starts false, and AddGroup sets it only while it is adding this member to a group's
            // secondary members.
            this.currentlyInserted = false;
        }

        /// <summary>
        /// Overrides base class abstract method.
        /// </summary>
        internal override void Initialize()
        {
            // All initialization is done in constructors
        }

        /// <summary>
        /// Attaches the builder-dependent parts that Init skipped when the member was created
        /// without a builder.
        /// </summary>
        internal override void ReInit()
        {
            // The hasBuilder check keeps the delete handler from being subscribed twice, which
            // would run RemoveGroupBuilder twice per deletion.
            if (this.Builder != null && !hasBuilder)
            {        
                this.secondaryGroups.Builder = this.Builder;
                this.Builder.Groups.DeleteCollection += this.RemoveGroupBuilder;
                this.secondaryGroups.Manager = this.Manager;
                hasBuilder = true;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The group-member-type (user or group)
        /// </summary>
        public virtual SPSGroupMemberType GroupMemberType
        {
            
            get
            {
                // Subclasses override this; the base class always reports Unknown.
                return SPSGroupMemberType.Unknown;
            }
        }

        /// <summary>
        /// Base class of the instance.
        /// </summary>
        public SPSBase BaseClass
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The primary group of the member.
        /// </summary>
        public SPSGroup PrimaryGroup
        {
            get
            {
                return this.primaryGroup;
            }

            set
            {
                // A primary group can only be set once the member exists in the schema.
                if (this.InternalObject == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSGroupMember), "GroupAddMemberNotInSchema");
                }

                // The old primary group's copy drops the member; the schema side is updated when
                // the new group takes it.
                if (this.primaryGroup != null && this.primaryGroup != value && this.primaryGroup.PrimaryMembers.Contains(this.ID))
                {
                    this.primaryGroup.PrimaryMembers.RemoveOnlyFromCollection(this.ID);
                }

                // Adds this member to the group's primary members unless its ID is already there,
                // so assigning the same group again adds no duplicate.
                if (!value.PrimaryMembers.Contains(this.ID))
                {
                    value.PrimaryMembers.Add(this);
                }

                this.primaryGroup = value;
            }
        }

        /// <summary>
        /// Collection of all secondary groups the member belongs too.
        /// </summary>
        public SPSGroupCollection SecondaryGroups
        {
            get
            {
                return this.secondaryGroups;
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Sets the field directly without the schema check or the group's primary-member update,
        /// so the caller has to keep both sides consistent.
        /// </summary>
        internal SPSGroup InternalPrimaryGroup
        {
            get
            {
                return this.primaryGroup;
            }

            set
            {
                this.primaryGroup = value;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Event handling method to update the remove action of its own from the builder.
        /// </summary>
        /// <param name="source">      Collection source, needs to be from the builder </param>
        /// <param name="eventArgs">   Contains SPSGroup to refresh in the SPSGroupMember</param>
        private void RemoveGroupBuilder(object source, SPSCollectionEventArgs eventArgs)
        {
            // The builder is expected to pass an SPSGroup; a null argument would fail on the ID
            // access below.
            SPSGroup spsGroup = eventArgs.Argument as SPSGroup;
            SPSGroupCollection groupCollection = source as SPSGroupCollection;

            // remove primary group, if exists
            if (this.primaryGroup == spsGroup)
            {
                this.primaryGroup = null;
            }

            // remove same members from local collection
            if (this.secondaryGroups.Contains(spsGroup.ID))
            {
                // Removes the group only from the local collection, so the collection's delete
                // handlers do not run for a group that is already being deleted.
                this.secondaryGroups.RemoveOnlyFromCollection(spsGroup.ID);
            }
        }

        /// <summary>
        /// Event handling method for adding groups to the group member.
        /// In adition updating the secondary collection from the given to that group
        /// </summary>
        /// <param name="source">      Collection source </param>
        /// <param name="eventArgs">   contains SPSGroup to refresh in the SPSGroupMember </param>
        private void AddGroup(object source, SPSCollectionEventArgs eventArgs)
        {
            SPSGroup spsGroup = eventArgs.Argument as SPSGroup;
            SPSGroupCollection groupCollection = source as SPSGroupCollection;
        
            // The Contains check stops the recursion when the group's collection adds the member
            // back to this one.
            if (!spsGroup.SecondaryMembers.Contains(this.ID))
            {
                try
                {
                    // The flag is set only for the duration of the Add call, and the finally block
                    // resets it even if Add throws.
                    this.currentlyInserted = true;
                    spsGroup.SecondaryMembers.Add(this);
                }
                finally
                {
                    this.currentlyInserted = false;
                }
            }
        }

        /// <summary>
        /// check of group insert
        /// </summary>
        /// <param name="source">      Collection source </param>
        /// <param name="eventArgs">   contains SPSGroup to refresh in the SPSGroupMember </param>
        private void CheckAddGroup(object source, SPSCollectionEventArgs eventArgs)
        {
            if (this.InternalObject == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSGroupMember), "GroupAddMemberNotInSchema");
            }
        }

        /// <summary>
        /// Eventhandling-method for removing a group from the collection.
        /// </summary>
        /// <param name="source">      Collection source </param>
        /// <param name="eventArgs">   contains SPSGroup to refresh in the SPSGroupMember </param>
        private void CheckRemoveGroup(object source, SPSCollectionEventArgs eventArgs)
        {
            SPSGroup spsGroup = eventArgs.Argument as SPSGroup;
            SPSGroupCollection groupCollection = source as SPSGroupCollection;
        }

        /// <summary>
        /// method for removing a group from the collection.
        /// </summary>
        /// <param name="source">      Collection source </param>
        /// <param name="eventArgs">   contains SPSGroup to refresh in the SPSGroupMember </param>
        private void RemoveGroup(object source, SPSCollectionEventArgs eventArgs)
        {

            SPSGroup spsGroup = eventArgs.Argument as SPSGroup;
            SPSGroupCollection groupCollection = source as SPSGroupCollection;
            if (spsGroup != null)
            {
                if (spsGroup.SecondaryMembers.Contains(this.ID))
                {
                    // Remove this object from secondary members of group
                    spsGroup.SecondaryMembers.Remove(this.ID);
                }
            }
        }

        /// <summary>
        /// Lets the group side see that the insert started from this member while the member is
        /// adding itself.
        /// </summary>
        internal bool CurrentlyInserted
        {
            get
            {
                return this.currentlyInserted;
            }
            set
            {
                this.currentlyInserted = value;
            }
        }

        #endregion
    }
}
