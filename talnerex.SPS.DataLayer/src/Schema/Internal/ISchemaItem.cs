/*
 * Common read-only surface of schema items. It covers identity, the owning ISchemaManager,
 * internal and protection status, a version timestamp, and display names and descriptions in
 * general, per LCID and for the current culture. It also covers meta info and change flags.
 */
using System;
using System.Collections.Generic;


namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface ISchemaItem
  {
    Guid ID { get; }
    string Name { get; }

    ISchemaManager SchemaManager { get; }
    string InstanceClassName { get; }

    /// <summary>
    /// Returns InternalType, whose Unknown is 99; IsInternalSchema below is a separate bool.
    /// </summary>
    InternalType IsSchemaObject { get; }
    bool IsInternalSchema { get; }
    ProtectionLevel ProtectionLevel { get; }

    DateTime VersionTimeStamp { get; }

    string OriginalDisplayName { get; }
    string CustomDisplayName { get; }

    /// <summary>
    /// Gibt an, ob der DisplayName fuer alle Sprachen zurueck gesetzt wurde.
    /// </summary>
    bool IsDeletedDisplayName { get; }

    /// <summary>
    /// ReadOnly Dictionary of Meta Info.
    /// </summary>
    IDictionaryBase<string, IMetaInfo> MetaInfo { get; }

    /// <summary>
    /// Each per-LCID getter has a Contains check beside it for the same LCID.
    /// </summary>
    string GetDescription(int lcid);
    bool ContainsDescription(int lcid);
    string GetDisplayName(int lcid);
    bool ContainsDisplayName(int lcid);

    IEnumerable<int> CultureValueLCIDs { get; }

    string Description { get; }
    string DisplayName { get; }
    string CurrentCultureDisplayName { get; }
    string CurrentCultureDescription { get; }

    bool MetaInfoChanged { get; }

    bool DisplayNameChanged { get; }
  }
}
