/*
 * Assigns license records that have a manufacturer order number but no software to a software
 * product by matching that SKU against license catalog items. ProcessUnclassifiedLicenses loads
 * those licenses, runs ClassifyLicense on each, sets each license's state and then queues a cloud
 * subscription demand recalculation. ClassifyLicense loads one license for update and looks up
 * candidate catalog items, falling back to another license with the same order number. It then
 * picks one unambiguous row and copies its software, type, model, language and name onto the
 * license before saving. Type mismatches and ambiguous SKUs are reported as compliance rule events
 * rather than as failures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.License
{
    public class LicenseClassification
    {
        /// <summary>
        /// Private so that the single instance held by SingletonProvider is the only one; callers
        /// go through Instance.
        /// </summary>
        private LicenseClassification() { }

        public static LicenseClassification Instance => SingletonProvider._instance;

        /// <summary>
        /// Returns the fragment ids, not the object ids, of the licenses that ClassifyLicense
        /// reported as assigned.
        /// </summary>
        public virtual Guid[] ProcessUnclassifiedLicenses()
        {
            List<Guid>  someLicenses = new List<Guid>();
            // When long running processes are disabled, nothing is classified and no demand work
            // item is queued.
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.LogInfo("License Assignment is disabled. See 'talnerex.LicenseManager-disableLCM' setting in SPS.config.");
                return someLicenses.ToArray();
            }

            FragmentInfoCollection someFragments = GetUnassignedLicenses();

            LogHelper.LogInfo(string.Format("License Assignment: {0} unclassified License(s) was found", someFragments.Count));


            foreach (FragmentInfo aFragment in someFragments)
            {
                try
                {
                    // ClassifyLicense takes the object id, while the result list collects the
                    // fragment id of the same license.
                    if (ClassifyLicense(aFragment.ObjectId) != LicenseClassificationResult.NotAssigned)
                    {
                        someLicenses.Add(aFragment.FragmentId);
                    }

                    // The state is set to Processed/Classified even when the result was
                    // NotAssigned. If ClassifyLicense throws, this line is skipped, and the error
                    // is logged without stopping the remaining licenses.
                    StateManager.Instance.SetState<LicenseState, LicenseStateReason>(DataSchemaHelper.SPSAssetTypeLicenseId, aFragment.ObjectId, LicenseState.Processed, LicenseStateReason.Classified);
                }
                catch (Exception e)
                {
                    LogHelper.LogError(string.Format("License Assignment: Exception occurred during processing License '{0}':  {1}", aFragment.FragmentId, e), e);
                }
            }

            LogHelper.LogInfo(string.Format("License Assignment: {0} License(s) was classified successfully", someLicenses.Count));
            // Queued after every run that passes the configuration check, even when nothing was
            // classified. The empty id array and InventoryFilterType.All cover all allocations.
            BizLogicProcessManager.Instance.Queue.Add(new CloudSubscriptionDemandsManagerWorkItem(new InventoryEventArgs(FragmentIdType.Allocation, new Guid[0], InventoryFilterType.All), DemandAction.All));
            return someLicenses.ToArray();
        }

        public virtual LicenseClassificationResult ClassifyLicense(Guid licenseObjId)
        {
            LogHelper.LogDebug(string.Format("License Assignment: Processing License '{0}'", licenseObjId));

            // A null request means no license row exists for this id, which counts as not assigned
            // rather than an error.
            ObjectRequest anObjReq = GetLicenseDbObject(licenseObjId);
            if (anObjReq == null)
                return LicenseClassificationResult.NotAssigned;

            // Reads the columns selected in GetLicenseDbObject under their aliases, such as
            // OrderNumber and OU.
            DataRow aLicenseData = anObjReq.SpsObject["SPSAssetClassLicense"];

            string aSKU = ConvertHelper.ParseString(aLicenseData["OrderNumber"], string.Empty);
            LogHelper.LogDebug("License Assignment: License SKU: '" + aSKU + "'");

            // Without a SKU there is nothing to match against, so the license stays unclassified.
            if (string.IsNullOrEmpty(aSKU))
                return LicenseClassificationResult.NotAssigned;

            Guid licOU = ConvertHelper.ParseGuid(aLicenseData["OU"], Guid.Empty);
            // The tenant unit derived from the license's OU scopes the catalog search in
            // GetLicenseCatalogItems.
            Guid aTenantID = MultiTenancyManager.Instance.GetTenantOrganizationalUnit(licOU);

            DataTable someFoundCatalogItems = GetLicenseCatalogItems(aSKU, aTenantID, licenseObjId);

            DataRow aActualCatalogItem = GetActualCatalogItem(licenseObjId, someFoundCatalogItems);

            // A matched row without a software id cannot be assigned, so nothing is written in
            // that case.
            if (aActualCatalogItem == null || ConvertHelper.ParseGuid(aActualCatalogItem["SoftwareID"], Guid.Empty) ==  Guid.Empty)
            {
                return LicenseClassificationResult.NotAssigned;
            }

            LicenseType aLicenseTypeFromClassification = (LicenseType)ConvertHelper.ParseInt(aLicenseData["Type"], 0);
            // If the catalog row gives no type, the license's current type is the fallback, so a
            // mismatch is only raised when the catalog states a different type.
            LicenseType aLicenseTypeFromInstance = (LicenseType)ConvertHelper.ParseInt(aActualCatalogItem["LicenseType"], (int)aLicenseTypeFromClassification);

            // The catalog data is saved before the mismatch check. A type conflict therefore still
            // leaves the license assigned and updated with the catalog's type.
            ApplyCatalogItemData(anObjReq.SpsObject, aActualCatalogItem).Update();

            if (aLicenseTypeFromInstance != aLicenseTypeFromClassification)
            {
                ComplienceRuleHelper.RaiseCREvent(ComplienceRuleHelper.LicenseTypeDoesNotMatch, SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeLicense"), licenseObjId);
            }

            return LicenseClassificationResult.Assigned;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Parameters are encoded.")]
        private DataTable GetLicenseCatalogItems(string sku,  Guid ou, Guid licenseObjId)
        {
            string aWhereClause = @"
				    Obsolete <> 1 
                    AND SoftwareTemplate.Obsolete <> 1 
                    AND	SKU = N'" + ConvertHelper.EncodeDbString(sku) + "'";

            // With company codes in use, catalog items are limited to software in the tenant's OU,
            // or to templates that have no software yet.
            if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
            {
                aWhereClause += string.Format("AND (SoftwareTemplate.Software.T(SPSCommonClassBase).OU = '{0}' OR SoftwareTemplate.Software.ID IS NULL)", ou);
            }

            FragmentRequestReport aCatalogItemReq = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName("LISLicenseCatalogItemClassBase"),
                @"ID AS CatalogItemID,
                    Name As LicenseName,
                    LicenseModel As LicenseModel,
                    Type As LicenseType,
                    Language,
                    SoftwareTemplate AS SoftwareTemplateID,					
					SoftwareTemplate.Software.ID AS SoftwareID");
            aCatalogItemReq.Where = aWhereClause;
            aCatalogItemReq.Load();
            DataTable aReasult = aCatalogItemReq.DataSet.Tables[aCatalogItemReq.SelectTableName];

            if (aReasult.Rows.Count > 0)
            {
                return aReasult;
            }
            else
            {
                // The fallback copies from an existing classified license instead of a catalog
                // item. CatalogItemID is selected as NULL, so ClassifiedUsing is not set for such
                // a match.
                FragmentRequestBase aLicenseCatalogReq = new FragmentRequestBase(
                "SPSAssetClassLicense", ColumnSelectOption.OnlyOnce,
                @"
				T(SPSAssetClassBase).Name AS LicenseName, Language, LicenseModel, 
				Type AS LicenseType,                                      					
				Software.ID AS SoftwareID,	
                Software.Template.ID AS SoftwareTemplateID,                    	                    	
				Software.Name AS SoftwareProductName,
				NULL AS CatalogItemID,
				T(SPSAssetClassBase).ObjectId AS LicenseObjectId");
                // Excludes the license being classified when an id is given, so it cannot match
                // itself.
                aLicenseCatalogReq.Where = $"Software IS NOT NULL AND T(SPSAssetClassOrder).ManufacturerOrderNumber = N'{ConvertHelper.EncodeDbString(sku)}' AND Software.T(SPSCommonClassBase).OU = '{ou}' " +
                (licenseObjId != Guid.Empty ? $"AND [Expression-ObjectID] <> '{licenseObjId}'" : string.Empty);
                aLicenseCatalogReq.SuppressSecurityColumns = true;
                aLicenseCatalogReq.SuppressTypeIDHelperColumn = true;
                // At most one row is returned, so GetActualCatalogItem sees either zero rows or
                // one row on this path.
                aLicenseCatalogReq.TopClause = 1;
                aLicenseCatalogReq.Load();
                return aLicenseCatalogReq.DataSet.Tables[aLicenseCatalogReq.SelectTableName];
            }

        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Parameters are encoded.")]
        private Guid GetLicensePool(Guid ou, Guid location, Guid costCentre)
        {
 
            string aWhereClause = $"EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSCostCenterClassBase] as lpr, lpr.ID, lpr.UsageCostCenters = base.ID AND lpr.LicensePools = '{costCentre}')) " +
                $"AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSOrgUnitClassBase] as lpr4, lpr4.ID, lpr4.UsageOrgUnits = base.ID AND lpr4.LicensePools = '{ou}')) " +
                $"AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSLocationClassBase] as lpr2, lpr2.ID, lpr2.UsageLocations = base.ID AND lpr2.LicensePools = '{location}')) ";

            DataRowCollection dataRows = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicensePoolClassBaseId, "ID", aWhereClause).Rows;
            // Only a single matching pool is used. With zero or several matches the result is
            // Guid.Empty, and ApplyCatalogItemData then leaves LicensePool unchanged.
            if (dataRows.Count == 1)
            {
                return ConvertHelper.ParseGuid(dataRows[0]["ID"]);
            }
            else
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the catalog item that was effectively referenced by the license.
        /// </summary>
        /// <remarks>
        /// The algorithm receives a list of potentially matching Catalog Items.
        /// If there is more than one matching Catalog Item, the first one is returned as long as all of them refer to the same Software Product; otherwise a conflict is raised.
        /// </remarks>
        private DataRow GetActualCatalogItem(Guid licenseObjId, DataTable catalogItemTable)
        {
            LogHelper.WriteLog(string.Format("License Assignment: {0} catalog items were found", catalogItemTable.Rows.Count), LogType.DEBUG);
            if (catalogItemTable.Rows.Count == 0)
            {
                return null;
            }

            if (catalogItemTable.Rows.Count == 1)
            {
                return catalogItemTable.Rows[0];
            }

            // Collects one row per distinct SoftwareTemplateID, so the check below counts distinct
            // templates.
            SoftwareProductMap productMap = new SoftwareProductMap("SoftwareTemplateID");

            for (int i = 0; i < catalogItemTable.Rows.Count; i++)
            {
                DataRow aRow = catalogItemTable.Rows[i];

                Guid aSoftwareTemplateId =  ConvertHelper.ParseGuid(aRow["SoftwareTemplateID"]);
                if (!productMap.Contains(aSoftwareTemplateId))
                {
                    productMap.Add(aRow);
                }
            }

            // For example, rows with templates A, A and A give a count of 1, and the first row is
            // returned. Rows with templates A, A and B give a count of 2, which raises the
            // ambiguity event and returns null.
            if (productMap.Count == 1)
            {
                LogHelper.LogDebug("License Assignment: Duplicate matches with the same Software Product were found -> Ok");
                return catalogItemTable.Rows[0];
            }

            LogHelper.LogDebug("License Assignment: Multiple matches with different Software Product were found -> Conflict");
            ComplienceRuleHelper.RaiseCREvent(ComplienceRuleHelper.AmbiguousLicenseSKU, SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeLicense"), licenseObjId);
            return null;
        }

        /// <summary>
        /// Returns all licenses that had not yet been classified.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "No parameters.")]
        private FragmentInfoCollection GetUnassignedLicenses()
        {
            FragmentInfoCollection someFragments = new FragmentInfoCollection();
            // get all of the licenses that have no software assignment
            FragmentRequestBase aReq = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.OnlyOnce, "ID AS ID, [Expression-ObjectID] as ObjID, T(SPSCommonClassBase).TypeID AS TypeID");
            // Unclassified here means a license that has an order number to match on but no
            // software set yet.
            aReq.Where = "Software IS NULL AND T(SPSAssetClassOrder).ManufacturerOrderNumber IS NOT NULL";
            aReq.Load();
            DataTable someLicenses = aReq.DataSet.Tables[aReq.SelectTableName];

            foreach (DataRow dataRow in someLicenses.Rows)
            {
                Guid aLicenseFragment = (Guid)dataRow["ID"];
                Guid aLicenseType = (Guid)dataRow["TypeID"];
                Guid aLicenseId = (Guid)dataRow["ObjID"];
                // The object id, fragment id and type id are later read back as ObjectId and
                // FragmentId in ProcessUnclassifiedLicenses.
                someFragments.Add(aLicenseId, aLicenseFragment, aLicenseType);
            }

            return someFragments;
        }

        /// <summary>
        /// Creates a reference on an ObjectRequest for the specified License.
        /// </summary>
        private ObjectRequest GetLicenseDbObject(Guid licenseObjId)
        {
            // ForUpdate lets ClassifyLicense call Update on the same object after
            // ApplyCatalogItemData changes it.
            ObjectRequest aRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.ForUpdate);

            // The OU, CostCenter, Location and OrderNumber aliases are the names the other methods
            // use to read these columns.
            string aColumnSelect = "Software, ClassifiedUsing, Type, LicenseModel, Language, LicensePool," +
                "T(SPSCommonClassBase).OU as OU," +
                "T(SPSCommonClassBase).CostCenter as CostCenter," +
                "T(SPSCommonClassBase).Location as Location," +
                "T(SPSAssetClassOrder).ManufacturerOrderNumber as OrderNumber";
            FragmentRequestBase fragmentRequest = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"), ColumnSelectOption.OnlyOnce | ColumnSelectOption.AddPrimaryKey, aColumnSelect);
            aRequest.FragmentRequestList.Add(fragmentRequest);
            // The asset base fragment supplies the Name column that ApplyCatalogItemData
            // overwrites with the catalog's license name.
            FragmentRequestBase assetBaseRequest = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase"), ColumnSelectOption.OnlyOnce | ColumnSelectOption.AddPrimaryKey, "Name");
            aRequest.FragmentRequestList.Add(assetBaseRequest);
            aRequest.Load();
            // The license fragment decides whether the object exists, so an id that does not
            // belong to a license yields null.
            if (fragmentRequest.DataSet.Tables[fragmentRequest.ClassName].Rows.Count == 0)
            {
                return null;
            }

            return aRequest;
        }

        /// <summary>
        /// Copies the data of the specified CatalogItem-DataRow onto the <see cref="SPSObject"/>.
        /// </summary>
        private SPSObject ApplyCatalogItemData(SPSObject licenseObj, DataRow catalogItemRow)
        {
            DataRow commonRow = licenseObj["SPSAssetClassBase"];
            DataRow licRow = licenseObj["SPSAssetClassLicense"];


            Guid anOU = ConvertHelper.ParseGuid(licRow["OU"], Guid.Empty);
            Guid aLocation = ConvertHelper.ParseGuid(licRow["Location"], Guid.Empty);
            Guid aCostCenter = ConvertHelper.ParseGuid(licRow["CostCenter"], Guid.Empty);
            // The GetLicensePool argument is evaluated before ParseGuid runs, so the pool query
            // runs even when the license already has a pool. Its result is used only when the
            // license has none.
            Guid aLicensePool = ConvertHelper.ParseGuid(licRow["LicensePool"], GetLicensePool(anOU, aLocation, aCostCenter));
            Guid aSWREleaseId = ConvertHelper.ParseGuid(catalogItemRow["SoftwareID"], Guid.Empty);


            LogHelper.LogDebug(string.Format("License Assignment: Assign License to software '{0}'", aSWREleaseId));

            commonRow["Name"] = ConvertHelper.ParseString(catalogItemRow["LicenseName"], string.Empty);
            licRow["Software"] = aSWREleaseId;
            licRow["Type"] = (LicenseType)ConvertHelper.ParseInt(catalogItemRow["LicenseType"], 0);
            licRow["LicenseModel"] = ConvertHelper.ParseGuid(catalogItemRow["LicenseModel"], Guid.Empty);
            licRow["Language"] = ConvertHelper.ParseInt(catalogItemRow["Language"], 0);
            // An empty pool result leaves the existing LicensePool value in place rather than
            // clearing it.
            if (aLicensePool != Guid.Empty)
            {
                licRow["LicensePool"] = aLicensePool;
            }

            // Only rows from the catalog item query carry a real CatalogItemID, so a fallback
            // license match leaves ClassifiedUsing as it was.
            if (catalogItemRow["CatalogItemID"] != DBNull.Value)
            {
                licRow["ClassifiedUsing"] = catalogItemRow["CatalogItemID"];
            }

            return licenseObj;
        }

        /// <summary>
        /// Holds the one instance in a static readonly field that is created by the type's static
        /// initialization.
        /// </summary>
        private class SingletonProvider
        {
            internal static readonly LicenseClassification _instance = new LicenseClassification();
        }
    }
}
