/*
 * Gives the license manager one place to read schema ids for the data types and classes it works
 * with. Most ids are resolved by name through SPSDataEngineSchemaReader in static field
 * initializers. These run in textual order the first time any member of the class is used, so the
 * schema reader must already be able to answer by then. A few ids are fixed GUID literals that
 * need no lookup, and some name strings are kept for callers that look up definitions by name. The
 * fields are public static but not readonly, so an assignment made anywhere is seen by every later
 * reader.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    /// <summary>
    /// Schema type and class ids, looked up by name when the type first initializes. If one lookup
    /// fails, it surfaces as a TypeInitializationException on first use of any member.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class DataSchemaHelper
    {
        #region GUIDs StaticData

        /// <summary>
        /// Each name must match a schema entry exactly.
        /// </summary>
        public static Guid LCMLicenseDemandTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseDemandType");
        /// <summary>
        /// Class ids come from ClassGetIDFromName and type ids from TypeGetIDFromName, and this
        /// block mixes the two. When adding or copying a line, pair each name with the matching
        /// call, because passing a class name to the type lookup is a different lookup.
        /// </summary>
        public static Guid SPSCommonClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase");
        public static Guid SPSComputerClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase");
        public static Guid SPSUserClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
        public static Guid LCMLicenseDemandClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase");
        public static Guid LCMLicenseDemandClassSourceId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource");
        public static Guid SPSApplicationClassUsageId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassUsage");
        public static Guid LCMLicenseModelClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseModelClassBase");
        public static Guid LCMDemandEntityClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMDemandEntityClassBase");
        public static Guid LCMLicenseDemandClassLicenseAssignmentId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment");
        public static Guid LCMCloudSubscriptionClassAccountId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMCloudSubscriptionClassAccount");
        public static Guid LCMLicensePoolClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicensePoolClassBase");
        public static Guid SPSAssetClassLicenseStateId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState");
        public static Guid LCMLicenseDemandClassStateId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassState");
        public static Guid SPSApplicationClassStateId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassState");
        public static Guid SPSOrgUnitClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSOrgUnitClassBase");
        public static Guid SPSLocationClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSLocationClassBase");
        public static Guid SPSCostCenterClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCostCenterClassBase");
        /// <summary>
        /// From here type lookups are interleaved with class lookups. Check which call each line
        /// uses before moving it, since the field name alone does not decide which lookup runs.
        /// </summary>
        public static Guid SPSUserTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSUserType");
        public static Guid SPSComputerTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSComputerType");
        public static Guid SPSOrgUnitTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSOrgUnitType");
        public static Guid SPSLocationTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSLocationType");
        public static Guid ASMComplexSystemTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("ASMComplexSystemType");
        /// <summary>
        /// The license type and the license class just below have nearly the same name but go
        /// through different calls, so each is kept in its own field.
        /// </summary>
        public static Guid SPSAssetTypeLicenseId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeLicense");
        public static Guid SPSAssetClassLicenseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense");
        public static Guid SPSAssetClassLicenseExclusiveUsageId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseExclusiveUsage");
        public static Guid SPSAssetClassLicenseBaseLicenseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense");
        public static Guid SPSAssetClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase");
        /// <summary>
        /// SPSSoftwareTypeName and SPSSoftwareClassBaseName further down hold the same text as
        /// these two lookups. The lookups use their own literals, though, so a rename has to be
        /// made in both places.
        /// </summary>
        public static Guid SPSSoftwareTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType");
        public static Guid SPSSoftwareClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase");
        public static Guid SPSSoftwareClassRelevantLicenseModelsId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassRelevantLicenseModels");
        public static Guid SPSApplicationTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSApplicationType");
        public static Guid SPSApplicationClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase");
        /// <summary>
        /// The name is spelled "SpsInventoryClassApplication", which differs in case from the
        /// others. Keep it as it is, because the lookup is by that name.
        /// </summary>
        public static Guid SPSInventoryClassApplicationId = SPSDataEngineSchemaReader.ClassGetIDFromName("SpsInventoryClassApplication");
        /// <summary>
        /// The demand rule type and its base class are looked up as a pair, in the same way as the
        /// demand type and class at the top of the block.
        /// </summary>
        public static Guid LCMLicenseDemandRuleTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseDemandRuleType");
        public static Guid LCMLicenseDemandRuleClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandRuleClassBase");
        public static Guid SVCServiceBookingClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase");
        public static Guid LISSoftwareProductClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LISSoftwareProductClassBase");
        public static Guid LISApplicationMatchEntryClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("LISApplicationMatchEntryClassBase");
        public static Guid SPSSoftwareClassADGroupId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassADGroup");
        public static Guid SPSSecurityGroupClassADId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSecurityGroupClassAD");
        /// <summary>
        /// The field name adds "ClassId" to the schema name, but the lookup still passes the schema
        /// name exactly as written.
        /// </summary>
        public static Guid SPSActivityClassUnitOfWorkClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassUnitOfWork");

        #endregion

        #region LicenseModel

        /// <summary>
        /// A fixed model id, not looked up from the schema.
        /// </summary>
        public static Guid DefaultLicenseModel = new Guid("3E2EC97F-814E-41A5-8950-E394E519E3F4");

        #endregion

        #region Oracle

        /// <summary>
        /// These class ids are fixed values rather than being resolved by name like the ones above.
        /// </summary>
        public static Guid ASMOracleInstanceClassBaseId = new Guid("95581d7c-a8a0-e411-5a82-c86000c4a56a");
        /// <summary>
        /// Like the instance id above, each of these is used as a fixed value. Changing any
        /// character produces a different class id, not an edited version of the same one.
        /// </summary>
        public static Guid ASMOracleOptionClassBaseId = new Guid("c9346ce8-bea0-e411-5a82-c86000c4a56a");
        public static Guid SPSApplicationClassInstanceId = new Guid("6e3bf4aa-bba0-e411-5a82-c86000c4a56a");
        public static Guid ASMOracleOptionClassUsageId = new Guid("54484012-4ca1-e411-5a82-c86000c4a56a");
        public static Guid ASMComplexSystemClassOracleLicenseEntryId = new Guid("b5c60738-a321-e611-9b82-c86000ce6141");

        #endregion

        /// <summary>
        /// These strings repeat the class names used for SPSAssetClassLicenseStateId,
        /// LCMLicenseDemandClassStateId and SPSApplicationClassStateId, so if one of those names
        /// changes, its string here must change with it.
        /// </summary>
        public static string LicenseStateDataDefinitionName = "SPSAssetClassLicenseState";
        /// <summary>
        /// These are static fields rather than constants, so callers read the current value from
        /// this class at run time.
        /// </summary>
        public static string DemandStateDataDefinitionName = "LCMLicenseDemandClassState";
        public static string FingerprintStateDataDefinitionName = "SPSApplicationClassState";
        /// <summary>
        /// These two are const, so their text is compiled into every assembly that uses them.
        /// Changing them here only reaches callers once those callers are rebuilt.
        /// </summary>
        public const string SPSSoftwareClassBaseName = "SPSSoftwareClassBase";
        public const string SPSSoftwareTypeName = "SPSSoftwareType";

        /// <summary>
        /// Resolved during the same type initialization as the fields above.
        /// </summary>
        public static Guid SCIApplicationTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SCIApplicationType");
        /// <summary>
        /// Field initializers run in order, so these lookups run last. If any earlier lookup
        /// throws, type initialization stops before these are reached, and they fail along with the
        /// rest.
        /// </summary>
        public static Guid SCIApplicationClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SCIApplicationClass");

        /// <summary>
        /// The usage type and its base class are resolved as a separate pair from the application
        /// type and class just above.
        /// </summary>
        public static Guid SCIApplicationUsageTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SCIApplicationUsageType");
        public static Guid SCIApplicationUsageClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SCIApplicationUsageClassBase");
    }
}
