using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps.Queries
{
    /// <summary>
    /// SQL for creating software records from catalog templates. Every query works from the
    /// #LisNewSoftware temp table.
    /// </summary>
    internal static class CreateSoftwareQueries
    {
        private const string NewSoftwareTempTableName = "#LisNewSoftware";

        public static string GetRelatedMandatoryClassRecordsCreateQuery(string relatedTableName)
        {
            return string.Format(CreateRelatedMandatoryClassRecordsQuery, relatedTableName);
        }

        /// <summary>
        /// If the test package expression is null or empty, "1=1" is used, so no templates are
        /// filtered out.
        /// </summary>
        public static string GetNewSoftwareTempTableCreateQuery(string testPackageExpression)
        {
            if (string.IsNullOrEmpty(testPackageExpression))
                return string.Format(CreateNewSoftwareTempTableQuery, "1=1");
            else
                return string.Format(CreateNewSoftwareTempTableQuery, testPackageExpression);
        }

        // this is a list of all Mandatory SPSSoftwareClassBase classes that should have a related record
        // will get different names depending on the MDR version
        public const string SelectRelatedMandatoryTablesQuery = @"
                    SELECT c.Name
                    FROM SchemaObjectClass c
                    INNER JOIN SchemaObjectTypeToClass o2c on o2c.RelatedSchemaObjectClass = c.ID
                    INNER JOIN SchemaObjectType so on so.ID = o2c.RelatedSchemaObjectType
                    WHERE so.Name = 'SPSSoftwareType' and o2c.Cardinality = 0 and c.Name NOT IN ('" + DataSchemaHelper.SPSSoftwareClassBaseName + "', 'SPSCommonClassBase')";

        // Create a temp table for new software.
        private static readonly string CreateNewSoftwareTempTableQuery = string.Format(@"
                    SELECT NEWID() AS [Expression-ObjectID], 
                    ISNULL(Name, '') AS Name, 
	                CASE WHEN LEN(isnull(Version, '')) > 0 THEN Version ELSE 'Non-specific' END AS Version, 
	                Publisher AS Manufacturer,
	                ProductFamily,
	                LicenseModel,
	                ISNULL(ProductGroup, 0) AS ProductGroup,
	                ID AS Template,
	                0 AS ToLicense,
	                0 AS AutomaticApproval,
	                {0} AS LisState
                    INTO {1}
                    FROM LISSoftwareProductClassBase
                    WHERE NOT PID LIKE 'IGN%' 
                            AND Obsolete = 0 
                            AND NOT EXISTS(SELECT '' FROM SPSSoftwareClassBase WHERE Template = LISSoftwareProductClassBase.ID)
                            AND {{0}}", 4, NewSoftwareTempTableName);

        // Create a SPSSoftwareType class for new software.
        public static readonly string CreateSoftwareObjectsQuery = @"
                    INSERT INTO " + DataSchemaHelper.SPSSoftwareTypeName + @" (ID)
                    SELECT [Expression-ObjectID]
                    FROM " + NewSoftwareTempTableName;

        // Create a SPSCommonClassBase class for new software.
        public static readonly string CreateSoftwareCommonClassesQuery = @"
                    INSERT INTO SPSCommonClassBase (UsedInType, TypeID)
                    SELECT [Expression-ObjectID], 'BBDD33AC-EE6D-41D6-9A20-B962C69C00D0'
                    FROM " + NewSoftwareTempTableName;

        // Create a SPSSoftwareClassBase class for new software.
        public static readonly string CreateSoftwareClassesQuery = @"
                    INSERT INTO " + DataSchemaHelper.SPSSoftwareClassBaseName + @" (Name, Version, Manufacturer, ProductFamily, LicenseModel, ProductGroup, Template, ToLicense, AutomaticApproval, UsedInTypeSPSSoftwareType, LisState, NonSpecificVersion)
                    SELECT Name, 
	                LEFT(Version, 100), 
	                Manufacturer,
	                ProductFamily,
	                LicenseModel,
	                ProductGroup,
	                Template,
	                ToLicense,
	                AutomaticApproval,
	                [Expression-ObjectID],
	                LisState,
                    case when Version = 'Non-specific' then 1 else 0 end
                    FROM " + NewSoftwareTempTableName;

        // need to loop through the list of mandatory class tables and create records for them
        // otherwise the SPSSoftwareType is considered corrupt by the DataProcessingEngine
        // will get different names depending on the MDR version
        private static readonly string CreateRelatedMandatoryClassRecordsQuery = @"
                    INSERT INTO {0}(UsedInTypeSPSSoftwareType)
                    SELECT [Expression-ObjectID]
                    FROM " + NewSoftwareTempTableName;
    }
}
