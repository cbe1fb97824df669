/*
 * Loads the data protection settings stored as rows of the SchemaDataProtection schema class into
 * the schema manager's ProtectedDataItems collection. The collection is reset first. One fragment
 * query then reads seven columns, inside the caller's transaction or a serializable one of its
 * own. Each row becomes up to two protected items: one keyed by DdId with its ClassId and relation
 * attribute, and one keyed by CiId with its TypeId.
 */
using System;
using System.Data;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DataLayer.Schema.Internal.Factory;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Internal.DataProtection;

internal class DataProtectionLoader
{
    /// <summary>
    /// Identifiers and names of that schema class, its columns and its two indexes; the query below
    /// selects seven of these columns by name.
    /// </summary>
    internal static readonly Guid ClassId = new Guid("{D7C6B3BD-3AA2-4E06-9D02-2CDF6E084C93}");
    internal static readonly string ClassName = "SchemaDataProtection";
    internal static readonly Guid TypeIdColumnId = new Guid("{F692EF9A-7F8A-4AB5-BEEB-2C22E7448E51}");
    internal static readonly string TypeIdColumnName = "TypeId";
    internal static readonly Guid ClassIdColumnId = new Guid("{82E54D76-CEC7-4ECD-B632-22C76F308BFE}");
    internal static readonly string ClassIdColumnName = "ClassId";
    internal static readonly Guid CiIdColumnId = new Guid("{957D937F-B116-4578-8223-83B7C5785DCA}");
    internal static readonly string CiIdColumnName = "CiId";
    internal static readonly Guid DdIdColumnId = new Guid("{89ED9772-5B75-461B-B005-707D51B4F7DF}");
    internal static readonly string DdIdColumnName = "DdId";
    internal static readonly Guid ProtectionStateColumnId = new Guid("{962550F7-3422-47DE-98EE-A1C26199D132}");
    internal static readonly string ProtectionStateColumnName = "ProtectionState";
    internal static readonly Guid UniqueColumnId = new Guid("{FB16138C-5BB3-47EF-9E0C-176D2E060372}");
    internal static readonly string UniqueColumnName = "Unique";
    internal static readonly Guid RelationAttributeColumnId = new Guid("{49ED8CA8-7752-4C6E-84F9-22B59464D7F1}");
    internal static readonly string RelationAttributeColumnName = "RelationAttribute";
    internal static readonly Guid IndexDdId = new Guid("{C94DE8D6-A332-4F8A-AF19-67464C9DDC4F}");
    internal static readonly string IndexDdName = "IX_Dd";
    internal static readonly Guid IndexCiId = new Guid("{4524E5D0-DABA-4018-8548-4F7541AAB57C}");
    internal static readonly string IndexCiName = "IX_Ci";
    internal static readonly Guid DataProtectionIgnoredColumnId = new Guid("{8886DC7B-6FBF-4F37-B089-9974B629B5BD}");
    internal static readonly string DataProtectionIgnoredColumnName = "DataProtectionIgnored";

    internal void LoadProtectedDataItems(SchemaManager schemaManager, IM42ConnectionFabric connectionFabric, SPSTransaction transaction)
    {
        // Reset runs before the class check, so a schema without the protection class ends with an
        // empty collection instead of keeping earlier items.
        schemaManager.ProtectedDataItems.Reset(connectionFabric);
        if (!schemaManager.ContainsClass(ClassId))
        {
            return;
        }

        // Asks for exactly the seven columns read below as one comma-separated list, with the
        // security columns and the type id helper column suppressed.
        var fragmentRequest = new FragmentRequestBase(schemaManager.GetClass(ClassId), ColumnSelectOption.List,
                string.Join(",", [ClassIdColumnName, DdIdColumnName, ProtectionStateColumnName, UniqueColumnName, RelationAttributeColumnName, TypeIdColumnName, CiIdColumnName]))
        {
            IsSecured = Security.IsSecured.Unsecured,
            SuppressSecurityColumns = true,
            SuppressTypeIDHelperColumn = true,
            IsTrivial = true
        };
        // Without a caller transaction, a serializable one is created for this load only.
        // Consistent is set after Load returns, so if Load throws, the transaction is disposed
        // without that flag.
        if (transaction == null)
        {
            using var ts = new SPSTransaction(null, System.Data.IsolationLevel.Serializable, schemaManager.SchemaContext);
            fragmentRequest.Load(ts);
            ts.Consistent = true;
        }
        else
        {
            fragmentRequest.Load(transaction);
        }
        if (fragmentRequest.DataSet.Tables[0].Rows.Count <= 0)
        {
            return;
        }
        foreach (DataRow row in fragmentRequest.DataSet.Tables[0].Rows)
        {
            // A row yields a class-based item when both ClassId and DdId are set; its type id is
            // Guid.Empty, and RelationAttribute becomes null when that column is null.
            if (!row.IsNull(ClassIdColumnName) && !row.IsNull(DdIdColumnName))
            {
                schemaManager.ProtectedDataItems.AddProtectedItem((Guid)row[DdIdColumnName], Guid.Empty, (Guid)row[ClassIdColumnName],
                        (DataProtectionState)row[ProtectionStateColumnName], (int)row[UniqueColumnName] == 1,
                        row.IsNull(RelationAttributeColumnName) ? null : row[RelationAttributeColumnName] as string, schemaManager);
            }
            // The same row can also yield a type-based item keyed by CiId, with class Guid.Empty
            // and no relation attribute; a Unique value of 1 maps to true and any other number to
            // false.
            if (!row.IsNull(TypeIdColumnName) && !row.IsNull(CiIdColumnName))
            {
                schemaManager.ProtectedDataItems.AddProtectedItem((Guid)row[CiIdColumnName], (Guid)row[TypeIdColumnName], Guid.Empty,
                        (DataProtectionState)row[ProtectionStateColumnName], (int)row[UniqueColumnName] == 1, null, schemaManager);
            }
        }
    }
}
