/*
 * Models a schema group that keeps two member collections, primary and secondary, each holding
 * classes or types. Initialize fills both collections from the underlying ObjectGroup by looking
 * up each member ID, first among the builder's classes and then among its types. The Check, Member
 * and After methods each take the collection involved. They compare it by reference against the
 * two owned collections to choose primary or secondary handling. Together they validate a change,
 * send builder commands once the group exists in the schema, and keep the member's own primary
 * group and secondary-group list in step.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
  /// <summary>
  /// Class representing a group of classes and grouptypes.
  /// </summary>
  public class SPSGroup : SPSBase
  {
    /// <summary>
    /// Created only in Init, so for a group built from an ObjectGroup both collections stay null
    /// until Initialize runs.
    /// </summary>
    private SPSGroupMemberCollection secondary;
    private SPSGroupMemberCollection primary;

    /// <summary>
    /// Creates a new group with the specified ID and name.
    /// </summary>
    /// <param name="id">ID of the new group.</param>
    /// <param name="name">Name of the new group.</param>
    public SPSGroup(Guid id, string name)
      : this(id, name, InternalType.NotInternal)
    {
    }

    internal SPSGroup(Guid id, string name, InternalType internalType)
      : base(id, name, internalType)
    {
      // A group created by ID and name gets empty collections at once; the ObjectGroup constructor
      // leaves this to Initialize.
      Init();
    }

    internal SPSGroup(Internal.ObjectGroup objectGroup, SchemaBuilder builder, SchemaManager manager)
      : base(objectGroup, builder, manager)
    {
    }

    private void Init()
    {
      secondary = new SPSGroupMemberCollection(Manager, Builder, this);
      primary = new SPSGroupMemberCollection(Manager, Builder, this);
    }

    internal override void Initialize()
    {
      Init();
      // A class match wins over a type with the same ID, and an ID found in neither is skipped
      // without error.
      foreach (IObjectGroupMember member in SchemaObjectGroup.PrimaryMembers)
      {
        if (Builder.Classes.Contains(member.ID))
        {
          PrimaryMembers.AddOnlyToCollection(Builder.Classes[member.ID]);
        }
        else
        {
          if (Builder.Types.Contains(member.ID))
          {
            PrimaryMembers.AddOnlyToCollection(Builder.Types[member.ID]);
          }
        }
      }
      foreach (IObjectGroupMember member in SchemaObjectGroup.SecondaryMembers)
      {
        if (Builder.Classes.Contains(member.ID))
        {
          SecondaryMembers.AddOnlyToCollection(Builder.Classes[member.ID]);
        }
        else
        {
          if (Builder.Types.Contains(member.ID))
          {
            SecondaryMembers.AddOnlyToCollection(Builder.Types[member.ID]);
          }
        }
      }
    }

    /// <summary>
    /// Points the existing collections at the current Builder and Manager instead of recreating
    /// them, so their members are kept; Init must already have run.
    /// </summary>
    internal override void ReInit()
    {
      secondary.Builder = Builder;
      secondary.Manager = Manager;
      primary.Builder = Builder;
      primary.Manager = Manager;
    }

    internal ObjectGroup SchemaObjectGroup
    {
      get
      {
        return (ObjectGroup) InternalObject;
      }
      set
      {
        InternalObject = value;
      }
    }

    /// <summary>
    /// Changes the name of the group. This method is only available for custom
    /// group. 
    /// </summary>
    /// <param name="newName">The new name of the group.</param>
    /// <exception cref="SPSSchemaBuilderException">Thrown, when the group is internal.</exception>
    public void RenameSPSClassGroup(string newName)
    {
      if (newName == null)
        throw new ArgumentNullException("newName");
      // The comparison ignores case, so renaming "Sales" to "SALES" returns without changing
      // anything.
      if (string.Compare(Name, newName, true) == 0)
      {
        return;
      }
      // With no schema object yet, only the local name changes and no command is sent.
      if (SchemaObjectGroup == null)
      {
        Name = newName;
      }
      else
      {
        // Internal and BasicInternal groups reject renaming; any other kind updates Name and then
        // records the change through a GroupPropertyChanger command.
        if (SchemaObjectGroup.IsSchemaObject == InternalType.Internal ||
          SchemaObjectGroup.IsSchemaObject == InternalType.BasicInternal)
        {
          throw new SPSSchemaBuilderException(typeof(SPSGroup), "RenameInternalClassGroups");
        }
        else
        {
          Name = newName;
          SetProperty();
        }
      }
    }

    private void SetProperty()
    {
      Builder.ExecuteCommand(new GroupPropertyChanger(Manager, Builder, this));
    }

    /// <summary>
    /// Gets a collection for the secondary members of the group.
    /// </summary>
    public SPSGroupMemberCollection SecondaryMembers
    {
      get
      {
        return secondary;
      }
    }

    /// <summary>
    /// Gets a collection for the primary members of this group.
    /// </summary>
    public SPSGroupMemberCollection PrimaryMembers
    {
      get
      {
        return primary;
      }
    }

    /// <summary>
    /// Gets the Indexer for the Display names.
    /// </summary>
    public SPSBase.DisplayNameLanguageIndexer DisplayNameLCID
    {
      get
      {
        return DisplayNameIndexer;
      }
    }

    /// <summary>
    /// Gets or sets the display name of the group in the current language.
    /// </summary>
    public string DisplayName
    {
      get
      {
        return InternalDisplayName;
      }
      set
      {
        InternalDisplayName = value;
      }
    }

    /// <summary>
    /// Gets a collection of the CultureInfo's used by this group.
    /// </summary>
    public SPSCultureInfoCollection SPSCultureInfo
    {
      get
      {
        return CultureInfo;
      }
    }

    /// <summary>
    /// Uses reference equality, so any collection that is not one of this group's two yields
    /// Undefined.
    /// </summary>
    private GroupMembershipType GetGroupMembershipTypeForCollection(SPSGroupMemberCollection collection)
    {
      if (collection == secondary)
        return GroupMembershipType.Secondary;
      if (collection == primary)
        return GroupMembershipType.Primary;
      return GroupMembershipType.Undefined;
    }

    internal void MemberAdd(ISPSGroupMember addedClass, SPSGroupMemberCollection toCollection)
    {
      //Only add the class, if it has been written to the schema until now.
      if (addedClass.BaseClass.InternalObject == null)
      {
        throw new SPSSchemaBuilderException(typeof(SPSGroup), "GroupAddMemberNotInSchema");
      }

      // A command is sent only when the group has a schema object, the target collection does not
      // yet hold the member's ID, and that collection belongs to this group; otherwise nothing
      // happens.
      if ((SchemaObjectGroup != null) &&
        (!toCollection.Contains(addedClass.ID)) && (GetGroupMembershipTypeForCollection(toCollection) != GroupMembershipType.Undefined))
      {
        Builder.ExecuteCommand(new MemberToGroupAdd(Manager, Builder, this, addedClass, 
          GetGroupMembershipTypeForCollection(toCollection)));
      }
    }

    internal void MemberRemove(ISPSGroupMember removedClass, SPSGroupMemberCollection fromCollection)
    {
      // Needs both a Manager and a schema object; the membership type comes from the collection
      // exactly as GetGroupMembershipTypeForCollection returns it.
      if (Manager != null && SchemaObjectGroup != null)
      {
        Builder.ExecuteCommand(new MemberFromGroupRemove(Manager, Builder, this, removedClass,
          GetGroupMembershipTypeForCollection(fromCollection)));
      }
    }

    internal void CheckInsert(ISPSGroupMember addedClass, SPSBaseCollection toCollection)
    {
      // Collections flagged IsInternalUpdate skip every check below.
      if (!toCollection.IsInternalUpdate)
      {
        // Adding to an internal-schema group is refused only while the data engine reports itself
        // protected.
        if (IsInternalSchema && SPSDataEngine.Instance().IsProtected)
        {
          throw new SPSSchemaBuilderException(typeof(SPSGroup), "SchemaGroupIllegalAdd");
        }
        if (!SchemaBuilder.IsValidName(addedClass.Name))
        {
          throw new SPSSchemaBuilderException(typeof(SPSGroup), "ClassNameInvalid", addedClass.Name);
        }
      }
    }

    internal void CheckRemove(ISPSGroupMember removedClass, SPSBaseCollection fromCollection)
    {
      if (!fromCollection.IsInternalUpdate)
      {
        // Removal from Internal or BasicInternal groups is refused whatever the protection state,
        // unlike insertion.
        if (InternalType == InternalType.BasicInternal || InternalType == InternalType.Internal)
        {
          throw new SPSSchemaBuilderException(typeof(SPSGroup), "SchemaGroupIllegalRemove");
        }
      }
    }

    internal void AfterInsert(ISPSGroupMember insertedObject, SPSGroupMemberCollection fromCollection)
    {
      SPSGroupMember member = insertedObject as SPSGroupMember;

      switch (GetGroupMembershipTypeForCollection(fromCollection))
      {
        // For the primary collection, the member records this group as its primary group.
        case GroupMembershipType.Primary:
          member.InternalPrimaryGroup = this;
          break;
        case GroupMembershipType.Secondary:
          // For the secondary collection, the group is added to the member's SecondaryGroups
          // unless the member's CurrentlyInserted flag is set.
          if (!member.CurrentlyInserted)
            member.SecondaryGroups.AddOnlyToCollection(this);
          break;
        default:
          break;
      }
    }

    internal void AfterRemove(ISPSGroupMember removedObject, SPSGroupMemberCollection fromCollection)
    {
      SPSGroupMember member = removedObject as SPSGroupMember;

      switch (GetGroupMembershipTypeForCollection(fromCollection))
      {
        case GroupMembershipType.Primary:
          // Clears the member's primary group so it no longer points at this group.
          member.InternalPrimaryGroup = null;
          break;
        case GroupMembershipType.Secondary:
          // Removes this group from the member's secondary list by the group's ID.
          member.SecondaryGroups.RemoveOnlyFromCollection(ID);
          break;
        default:
          break;
      }
    }
  }
}
