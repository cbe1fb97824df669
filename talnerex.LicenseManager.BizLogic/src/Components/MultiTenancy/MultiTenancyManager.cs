using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Components.MultiTenancy
{
	/// <summary>
	/// Manages Company Code (tenant)-related operations
	/// </summary>
	public class MultiTenancyManager : IMultiTenancyManager
	{
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static MultiTenancyManager Instance
		{
			get
			{
				// The nested static class creates the instance on first access, and the CLR type
				// initializer makes that creation happen once.
				return SingletoneProvider._instance;
			}
		}

		/// <summary>
		/// The singleton provider.
		/// </summary>
		private static class SingletoneProvider
		{
			/// <summary>
			/// The _instance
			/// </summary>
			internal static readonly MultiTenancyManager _instance = new MultiTenancyManager();
		}

		/// <summary>
		/// Gets the global applications of a tenant to be processed.
		/// </summary>
		private delegate Guid[] GetTenantApplications(Guid tenant, int batchSize);

		/// <summary>
		/// The process manager variable
		/// </summary>
		private IBizlogicProcessManager _processManager;

		/// <summary>
		/// The Company Code used flag variable
		/// </summary>
		private bool? _isCompanyCodeUsed = null;

	    /// <summary>
		/// Initializes a new instance of the MultiTenancyManager class
		/// </summary>
		protected MultiTenancyManager()
		{
		}

		/// <summary>
		/// Gets or sets the process manager to use
		/// </summary>
		public virtual IBizlogicProcessManager BizlogicProcessManager
		{
			get 
			{
				// When nothing is set, the shared process manager is used. Setting null restores
				// that default.
				return _processManager ?? BizLogicProcessManager.Instance;
			}
			set 
			{
				_processManager = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether Company Code (tenant) is used
		/// </summary>
		public bool IsCompanyCodeUsed
		{
			get 
			{
				if (!_isCompanyCodeUsed.HasValue)
				{
					// TopClause 1 is enough because only whether any tenant row exists matters.
					var reader = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSOrgUnitClassBase"), "ID") { Where = "ISTenant = 1", TopClause = 1, SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true };
					reader.Load();
					// The result is cached for the life of the singleton. Only EnableTenant and
					// DisableTenant clear it. A tenant flag changed by any other path is not seen
					// until then.
					_isCompanyCodeUsed = (reader.DataSet.Tables[reader.SelectTableName].Rows.Count > 0);
				}
                return _isCompanyCodeUsed.Value;
			}
		}

		/// <summary>
		/// Gets the parent organizational unit that acts as a Company Code (tenant) for an organizational unit
		/// </summary>
		/// <param name="ou">The organizational unit to get the tenant for</param>
		/// <returns>The ID of the Company Code (tenant), or LicenseTransfer.GlobalOrgUnitID if no tenant is assigned</returns>
		public Guid GetTenantOrganizationalUnit(Guid ou)
		{
			// If no tenant OU is found at or above the given OU, the result stays the global OU
			// id.
			Guid result = LicenseTransfer.GlobalOrgUnitID;
			DataTable tmpSelect = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSOrgUnitClassBase"),
				"ID",
				String.Format("ISTenant = 1 AND Recursive(OUFor).T(SPSOrgUnitClassBase).ID = '{0}'",
				ou));
			if (tmpSelect.Rows.Count > 0)
			{
				// Only the first row is taken. When nested tenants both match, which one wins
				// depends on row order.
				result = ConvertHelper.ParseGuid(tmpSelect.Rows[0]["ID"]);
			}
			return result;
		}

		/// <summary>
		/// Creates the demands for all optional LIS services
		/// </summary>
		internal virtual void CreateDemands()
		{
			InventoryDemandsManager.Instance.CreateDemands();
			ServiceBookingDemandsManager.Instance.CreateDemands();
			ServiceBookingDemandsManager.Instance.ApproveDemands();
			ADDemandsManager.Instance.CreateDemands();
		}

		/// <summary>
		/// Removes invalid demands - demands that don't belong to the company code that their owner belongs to
		/// </summary>
		internal virtual void RemoveInvalidDemands()
		{
			// Demands on tenant software copies, where GlobalSoftware is set, are removed when the
			// demand owner's OU is not under any tenant OU.
			string whereGlobal = @"
					Software.GlobalSoftware IS NOT NULL 
					AND Software.T(SPSCommonClassBase).OU NOT IN 
                    SUBQUERY(SPSOrgUnitClassBase as ou, ou.ID, 
                            ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU)";
			LicenseDemand.LicenseDemandManager.Instance.RemoveDemands(whereGlobal);

			// Demands on template-based global software are removed when the owner's OU is under a
			// tenant, because that owner should now use the tenant copy.
			string whereTenant = @"
					Software.GlobalSoftware IS NULL 
					AND Software.Template IS NOT NULL
                    AND EXISTS(SUBQUERY(SPSOrgUnitClassBase as ou, ou.ID, 
                            ou.ISTenant = 1 AND ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU))";
			LicenseDemand.LicenseDemandManager.Instance.RemoveDemands(whereTenant);
		}

		/// <summary>
		/// Creates the tenant fingerprints.
		/// </summary>
		/// <param name="tenant">The tenant.</param>
		internal virtual void CreateTenantFingerprints(Guid tenant)
		{
			// Installations are first pointed back at global applications so the two queries below
			// see global applications with tenant installations. Tenant copies are then created,
			// and only after that are the installations pointed at those copies.
			RelocateInstallationsToGlobal(tenant);
			
			LogHelper.Log.Debug("Company Code: Creating tenant-specific applications for installations with independent ownership...");
			// Independent ownership, where the installation's own OU is set, runs before computer
			// ownership, where the installation's OU is null and ownership comes from its common
			// OU. Both use the same batch loop.
			CreateNewFingerprintsFromInventory(tenant, GetGlobalApplicationsForInstallationsWithIndependentOwnership);
			LogHelper.Log.Debug("Company Code: Creating tenant-specific applications for installations with computer ownership...");
			CreateNewFingerprintsFromInventory(tenant, GetGlobalApplicationsForComputerInventory);
			
			// reassign installations
			RelocateInstallationsToTenant(tenant);
		}

        /// <summary>
        /// Gets the global applications for installations with independent ownership.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        /// <param name="batchSize">Size of the batch.</param>
        /// <returns>The the global applications for installations.</returns>
        private Guid[] GetGlobalApplicationsForInstallationsWithIndependentOwnership(Guid tenant, int batchSize)
        {
            var returnArray = new System.Collections.Generic.List<Guid>();
            // find global applications for installations with independent ownership and different OU from the tenant OU with no fingerprint
            var strSQLisGlobalAppWithInvInDependentOwnership = string.Format(@"
					EXISTS(SUBQUERY(SPSInventoryClassApplication AS invApp, invApp.ID, 
						invApp.ReportedApplication = base.ID 
						AND invApp.ReportedApplication.T(SPSCommonClassBase).OU <> '{0}'
                        AND (invApp.OU.T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '{1}']) 					
					))
					AND NOT EXISTS(SUBQUERY(SPSApplicationClassBase AS app, app.ID, 
						app.GlobalApp = base.ID AND app.T(SPSCommonClassBase).OU = '{0}'
					))", tenant, DataSchemaHelper.SPSOrgUnitTypeId);

            var reader = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId, "[Expression-ObjectId] as ObjectId");
            reader.TopClause = batchSize;
            reader.SuppressSecurityColumns = true;
            reader.SuppressTypeIDHelperColumn = true;
            reader.Where = strSQLisGlobalAppWithInvInDependentOwnership;
            reader.Load();
            var data = reader.DataSet.Tables[reader.SelectTableName];
            foreach (DataRow row in data.Rows)
            {
                returnArray.Add(ConvertHelper.ParseGuid(row["ObjectId"]));
            }
            return returnArray.ToArray();
        }

        /// <summary>
        /// Gets the global applications for computer inventory.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        /// <param name="batchSize">Size of the batch.</param>
        /// <returns>The the global applications for computer inventory.</returns>
        private Guid[] GetGlobalApplicationsForComputerInventory(Guid tenant, int batchSize)
        {
            var returnArray = new System.Collections.Generic.List<Guid>();
            // find global applications for installations with OU based on computer (OU = null)
            var strSQLisGlobalAppWithInv = string.Format(@"
					EXISTS(SUBQUERY(SPSInventoryClassApplication as invApp, invApp.ID, 
							invApp.ReportedApplication = base.Id 
							AND invApp.ReportedApplication.T(SPSCommonClassBase).OU <> '{0}'
							AND (invApp.T(SPSCommonClassBase).OU.T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '{1}'] 
							AND invApp.OU IS NULL)							
						))
						AND NOT EXISTS(SUBQUERY(SPSApplicationClassBase AS app, app.ID, 
							app.GlobalApp = base.ID AND app.T(SPSCommonClassBase).OU = '{0}'
						))", tenant, DataSchemaHelper.SPSOrgUnitTypeId);

            var reader = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId, "[Expression-ObjectId] as ObjectId");
            reader.TopClause = batchSize;
            reader.SuppressSecurityColumns = true;
            reader.SuppressTypeIDHelperColumn = true;
            reader.Where = strSQLisGlobalAppWithInv;
            reader.Load();
            var data = reader.DataSet.Tables[reader.SelectTableName];
            foreach (DataRow row in data.Rows)
            {
                returnArray.Add(ConvertHelper.ParseGuid(row["ObjectId"]));
            }
            return returnArray.ToArray();
        }

        /// <summary>
        /// Creates the new fingerprints from inventory.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        /// <param name="func">The function.</param>
        private void CreateNewFingerprintsFromInventory(Guid tenant, GetTenantApplications func)
        {
            const int batchSize = 500;
            var batchCount = 1;
            int currentBatchCount;

            // The loop ends only when the query returns no rows. Each processed application gets a
            // tenant copy, and the query's NOT EXISTS on GlobalApp for this tenant then excludes
            // it. With 1200 matching applications the batches are 500, 500, 200, and a fourth
            // empty query stops the loop. An exception from CreateTenantFingerprint propagates and
            // leaves the earlier batches in place.
            do
            {
                // query 'batchSize' Global Fingerprints into process
                var tmpData = func.Invoke(tenant, batchSize);
                currentBatchCount = tmpData.Length;
                if (currentBatchCount > 0)
                {
                    LogHelper.Log.Info("Company Code: batch #{0}, {1} Applications were found for processing for tenant '{2}'", batchCount, currentBatchCount, tenant);

                    var itemCount = 1;
                    foreach (var globalAppObjId in tmpData)
                    {
                        LogHelper.Log.Info("Company Code: #{0}.{1} processing Application '{2}'", batchCount, itemCount, globalAppObjId);
                        CreateTenantFingerprint(globalAppObjId, tenant);
                        itemCount++;
                    }
                    LogHelper.Log.Info("Company Code: #{0}, {1} Applications were processed for tenant '{2}'.", batchCount, currentBatchCount, tenant);

                    batchCount++;
                }
            } while (currentBatchCount > 0);
        }

        /// <summary>
        /// Creates the tenant fingerprint.
        /// </summary>
        /// <param name="globalAppObjId">The global application object id.</param>
        /// <param name="tenant">The company code (tenant) id.</param>
        /// <returns>The new fingerprint.</returns>
        public SPSObject CreateTenantFingerprint(Guid globalAppObjId, Guid tenant)
        {
            // Loading by type id and object id throws if the object is missing. The caller passes
            // ids taken from the query.
            var globalAppObj = new ObjectRequest(DataSchemaHelper.SPSApplicationTypeId, globalAppObjId);
            globalAppObj.Load();

            // The copy keeps every attribute of the global application except the ones reset
            // below. GlobalApp points back to the source and the OU becomes the tenant, which is
            // what the NOT EXISTS checks rely on.
            var fp = DataLayerHelper.CopyObject(globalAppObj.SpsObject);
            // set attributes
            fp["SpsApplicationClassBase"]["GlobalApp"] = globalAppObj.SpsObject["SpsApplicationClassBase"]["ID"];
            fp["SpsApplicationClassBase"]["ReportAs"] = DBNull.Value;
            fp["SpsApplicationClassBase"]["ClassifiedUsing"] = DBNull.Value;
            fp["SPSApplicationClassState"]["Reason"] = DBNull.Value;
            fp["SPSApplicationClassState"]["State"] = DBNull.Value;
            fp["SpsCommonClassBase"]["OU"] = tenant;

			// Saving and activation happen inside one named process context with a fresh id.
			using (ProcessContext context = ProcessManager.Instance.CreateContext("Create tenant Fingerprint", Guid.NewGuid()))
            {
				fp.Update();
				BizLogicStateManager.Instance.ActivateFingerprint(context, fp.ObjectID);
            }
            return fp;
        }

        /// <summary>
        /// Reassigns the installations to global.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        internal virtual void RelocateInstallationsToGlobal(Guid tenant)
        {
            LogHelper.Log.Debug("Company Code: Reassigning installations to global applications for installations with independent ownership...");
            ReassignInstallationsToGlobalWithIndependentOwnership(tenant);
            LogHelper.Log.Debug("Company Code: Reassigning installations to global applications for installations with computer ownership...");
            ReassignInstallationsToGlobalForComputerInventory(tenant);
        }

        /// <summary>
        /// Reassigns the installations to global for computer inventory.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        private void ReassignInstallationsToGlobalForComputerInventory(Guid tenant)
        {
			// Reassign all installations from tenant's to global Applications, as those installations do not have the tenant's app
			// as reported application for their computer, but for the specific installations
			var tmpUpdateGlobalApp = new UpdateQueryCommand(
                DataSchemaHelper.SPSInventoryClassApplicationId,
                "ReportedApplication",
				"ISNULL(ReportedApplication.GlobalApp, ReportedApplication) as ReportedApplication",
				String.Format(@"
						ReportedApplication.T(SPSCommonClassBase).OU <> '{0}'
						AND OU IS NULL
						AND T(SPSCommonClassBase).OU IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID,  
							baseOU.=T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745']) ",
				    tenant
				    ));
			// ReportedApplication.GlobalApp is used without ISNULL here because the condition
			// already restricts rows to tenant applications, whose GlobalApp is set when they are
			// created by CreateTenantFingerprint.
			var tmpUpdateTenantApp = new UpdateQueryCommand(
                DataSchemaHelper.SPSInventoryClassApplicationId,
				"ReportedApplication",
                "ReportedApplication.GlobalApp as ReportedApplication",
                string.Format(@"ReportedApplication.T(SPSCommonClassBase).OU = '{0}'
						AND OU IS NULL
						AND T(SPSCommonClassBase).OU NOT IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID,  
							baseOU.=T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745']) ",
                    tenant));
            // Both updates run as one command. The first sends installations outside the tenant
            // back to the global application. The second handles installations that point at a
            // tenant application but whose computer OU is not under the tenant.
            tmpUpdateGlobalApp.Add(tmpUpdateTenantApp);
            DataLayerHelper.ExecuteCommand(tmpUpdateGlobalApp);
		}

        /// <summary>
        /// Reassigns the installations to global with independent ownership.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        private void ReassignInstallationsToGlobalWithIndependentOwnership(Guid tenant)
        {
			// Reassign all installations from tenant's to global Applications.
			var tmpUpdateGlobalApp = new UpdateQueryCommand(
                DataSchemaHelper.SPSInventoryClassApplicationId,
                "ReportedApplication",
				"ISNULL(ReportedApplication.GlobalApp, ReportedApplication) as ReportedApplication",
				String.Format(@"
						ReportedApplication.T(SPSCommonClassBase).OU <> '{0}'
						AND OU IS NOT NULL
						AND OU IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID,  
							baseOU.=T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745'])",
				    tenant
					));
			var tmpUpdateTenantApp = new UpdateQueryCommand(
                DataSchemaHelper.SPSInventoryClassApplicationId,
				"ReportedApplication",
				"ISNULL(ReportedApplication.GlobalApp, ReportedApplication) as ReportedApplication",
				String.Format(@"
						ReportedApplication.T(SPSCommonClassBase).OU = '{0}'
						AND OU IS NOT NULL
						AND OU NOT IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID,  
							baseOU.=T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745'])",
					tenant
				    ));
            // The pair covers installations with their own OU. Outside-tenant rows revert to the
            // global application, and rows on a tenant application whose OU lies outside the
            // tenant tree revert as well.
            tmpUpdateGlobalApp.Add(tmpUpdateTenantApp);
            DataLayerHelper.ExecuteCommand(tmpUpdateGlobalApp);
		}

		/// <summary>
		/// Reassigns the installations to tenant.
		/// </summary>
		/// <param name="tenant">The tenant.</param>
		internal virtual void RelocateInstallationsToTenant(Guid tenant)
		{
			LogHelper.Log.Debug("Company Code: Reassigning installations to tenant-specific applications for installations with independent ownership...");
			ReassignInstallationsToTenantWithIndependentOwnership(tenant);

			LogHelper.Log.Debug("Company Code: Reassigning installations to tenant-specific applications for installations with computer ownership...");
			ReassignInstallationsToTenantForComputerInventory(tenant);
		}

        /// <summary>
        /// Reassigns the installations to tenant for computer inventory.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        private void ReassignInstallationsToTenantForComputerInventory(Guid tenant)
        {
			// Computer-owned installations have a null OU, so the owner is the common OU of the
			// inventory object. The path LIKE prefix test matches the tenant's own path and every
			// descendant path.
			var removeGlobalReferencesCmd = new DirectDbCommand(string.Format(@"
					update 
						SPSInventoryClassApplication
					set
						ReportedApplication = tenantApp.Id
					from 
						SPSInventoryClassApplication inv
					inner join 
						SpsCommonClassBase compCommon 
						on inv.[Expression-ObjectId] = compCommon.[Expression-ObjectId]
					inner join
						SPSApplicationClassBase globalApp 
						on inv.ReportedApplication = globalApp.Id
					inner join
						SPSApplicationClassBase tenantApp 
						on tenantApp.GlobalApp = globalApp.Id
					inner join 
						SpsCommonClassBase tenantCommon 
						on tenantApp.[Expression-ObjectId] = tenantCommon.[Expression-ObjectId] And tenantCommon.Ou = '{0}'
					inner join	
						[Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath
						on tenantPath.IdBase = tenantCommon.Ou						
					where
						inv.OU IS NULL
						AND ReportedApplication <> tenantApp.Id
						AND EXISTS(
							select pathHelper.IdBase from [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper
							inner join SpsOrgUnitClassBase ou on ou.Id = pathHelper.IdBase
							where 
								pathHelper.path like tenantPath.[Path]+'%' AND
								compCommon.OU = ou.Id
							)",
				tenant));
            DataLayerHelper.ExecuteCommand(removeGlobalReferencesCmd);
		}

        /// <summary>
        /// Reassigns the installations to tenant with independent ownership.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        private void ReassignInstallationsToTenantWithIndependentOwnership(Guid tenant)
        {
			// This is the same update as the computer-owned variant, except that ownership is
			// tested on the installation's own OU.
			var removeGlobalReferencesCmd = new DirectDbCommand(string.Format(@"
					update 
						SPSInventoryClassApplication
					set
						ReportedApplication = tenantApp.Id
					from 
						SPSInventoryClassApplication inv					
					inner join
						SPSApplicationClassBase globalApp 
						on inv.ReportedApplication = globalApp.Id
					inner join
						SPSApplicationClassBase tenantApp 
						on tenantApp.GlobalApp = globalApp.Id
					inner join 
						SpsCommonClassBase tenantCommon 
						on tenantApp.[Expression-ObjectId] = tenantCommon.[Expression-ObjectId] And tenantCommon.Ou = '{0}'
					inner join	
						[Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath
						on tenantPath.IdBase = tenantCommon.Ou						
					where
						inv.OU IS NOT NULL
						AND ReportedApplication <> tenantApp.Id
						AND EXISTS(
							select pathHelper.IdBase from [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper
							inner join SpsOrgUnitClassBase ou on ou.Id = pathHelper.IdBase
							where 
								pathHelper.path like tenantPath.[Path]+'%' AND
								inv.OU = ou.Id
							)",
				tenant));
            DataLayerHelper.ExecuteCommand(removeGlobalReferencesCmd);
		}

		/// <summary>
		/// Creates the software templates for the tenant.
		/// </summary>
		/// <param name="tenant">The org unit that will be related to the new software</param>
		internal virtual void CreateTenantSoftwareProducts(Guid tenant)
		{
            const int batchSize = 500;
            var failedTemplates = new System.Collections.Generic.HashSet<Guid>();
            var batchCount = 1;
            int currentBatchCount;

            do
            {
                // query 'batchSize' Software Templates into process
				var getDataCmd = new FragmentRequestReport(DataSchemaHelper.LISSoftwareProductClassBaseId, "ID AS ID, [Expression-ObjectID] AS ObjID");
                getDataCmd.TopClause = batchSize + failedTemplates.Count;
                getDataCmd.SuppressSecurityColumns = true;
                getDataCmd.SuppressTypeIDHelperColumn = true;
				// Candidate templates exclude PIDs starting with IGN, obsolete templates and
				// templates that already have software in this tenant. They must already have a
				// global software. The NOT EXISTS check is what makes the batch loop advance.
				getDataCmd.Where = string.Format(@"
						NOT PID LIKE 'IGN%'
						AND Obsolete = 0
						AND NOT EXISTS(SUBQUERY(SPSSoftwareClassBase AS S1, S1.ID, S1.Template = base.ID AND S1.T(SPSCommonClassBase).OU = '{0}')) 
						AND EXISTS(SUBQUERY(SPSSoftwareClassBase AS S2, S2.ID, S2.Template = base.ID AND S2.GlobalSoftware IS NULL))", tenant);
                getDataCmd.Load();
                var dataTable = getDataCmd.DataSet.Tables[getDataCmd.SelectTableName];
                var rows = dataTable.Rows.Cast<DataRow>().Where(r => !failedTemplates.Contains((Guid)r["ObjID"])).ToArray();
                currentBatchCount = rows.Length;

                if (currentBatchCount > 0)
                {
                    LogHelper.Log.Info("Company Code: batch #{0}, {1} new Software Template(s) were found for tenant '{2}'", batchCount, currentBatchCount, tenant);

                    var itemCount = 0;
                    foreach (DataRow dr in rows)
                    {
						var templateObjId = (Guid)dr["ObjID"];
						// Only ArgumentException is caught and logged, so that one template does
						// not stop the batch. Any other exception ends the whole run.
						try
						{
							LogHelper.Log.Debug("Company Code: #{0}.{1} creating new Software from Template '{2}' for tenant '{3}'", batchCount, itemCount, templateObjId, tenant);
							var newTenantSwId = LisCatalog.Instance.CreateSoftwareFromTemplate(templateObjId, tenant);

							// add reference to LIS Global Software Product for optimization purposes
							var addGlobalLisCmd = new DirectDbCommand(string.Format(@"INSERT INTO SPSSoftwareClassRelevantLicenseModels(CreatedByLIS, LicenseModel, UsedInTypeSPSSoftwareType)
									SELECT DISTINCT 
									glm.CreatedByLIS, glm.LicenseModel, ts.[Expression-ObjectID] 
									FROM SPSSoftwareClassRelevantLicenseModels glm
									INNER JOIN SPSSoftwareClassBase gs ON gs.UsedInTypeSPSSoftwareType = glm.UsedInTypeSPSSoftwareType
									INNER JOIN SPSSoftwareClassBase ts ON ts.GlobalSoftware = gs.ID AND ts.ID = '{0}'
								", newTenantSwId));
							addGlobalLisCmd.Execute();
						}
						catch (ArgumentException ae)
						{
							LogHelper.Log.Debug("Company Code: Unable to create Software from Template '{0}' for tenant '{1}': {2}", templateObjId, tenant, ae);
							failedTemplates.Add(templateObjId);
						}
						itemCount++;
                    }
                    LogHelper.Log.Info("Company Code: #{0}, {1} new Software Template(s) were processed for tenant '{2}'.", batchCount, currentBatchCount, tenant);

                    batchCount++;
                }
            } while (currentBatchCount > 0);
        }
	
    	/// <summary>
		/// Makes an Organizational Unit a Company Code (tenant).
		/// Moves software, licenses, maintenances and activities to the tenant
		/// </summary>
		/// <param name="tenancyInfo">The details required to enable the tenants</param>
		public void EnableTenants(MultiTenancyInfo tenancyInfo)
		{
			OnEnableTenants(tenancyInfo);

			// IsTenant is set for all OUs in one update before any work item is queued. The work
			// items and their query conditions rely on the flag.
			var tmpCommand = new UpdateQueryCommand(DataSchemaHelper.SPSOrgUnitClassBaseId, 
                "IsTenant", 
                "1 as IsTenant", 
                DataLayerHelper.BuildInCondition("[Expression-ObjectId]", tenancyInfo.TenantObjIds));
			tmpCommand.Execute();

			// each tenant gets processed as a work item
			foreach (var o in tenancyInfo.TenantObjIds)
			{
				// Each tenant is enabled later by a work item, not inside this call.
				// OnEnableTenantsComplete therefore runs before the tenants are actually
				// processed.
				BizLogicProcessManager.Instance.Add(new EnableTenantWorkItem(o));
			}

			OnEnableTenantsComplete(tenancyInfo);
		}

		/// <summary>
		/// Makes an Organizational Unit a Company Code (tenant).
		/// Moves software, licenses, maintenances and activities to the tenant.
		/// </summary>
		/// <param name="tenantObjId">The tenant organizational unit object id.</param>
		internal void EnableTenant(Guid tenantObjId)
		{
			// The cached flag is cleared first so the next read of IsCompanyCodeUsed queries the
			// database again. EnableTenants has already set IsTenant before the work item runs.
			_isCompanyCodeUsed = null;

            var tenantId = GetTenantIdFromObjId(tenantObjId);
			LogHelper.LogInfo(string.Format("Company Code: Enable tenancy for OU - '{0}'.", tenantId));

            // Order matters. Tenant software must exist before the template step and before
            // licenses and contracts are moved to it. Fingerprints are created before demands are
            // rebuilt.
            CreateTenantSoftwareProducts(tenantId);
            new Processes.LisUpdate.ProcessSteps.ProcessUpdatedSoftwareTemplatesStep().Execute();
			CreateTenantFingerprints(tenantId);

			MoveLicensesToTenant(tenantId);
			MoveLicenseAggrementsToTenant(tenantId);

			// remove demands for objects that do not belong to their enterprise anymore (have been moved to a Company Code)
			RemoveInvalidDemands();
			CreateDemands();
		}

        /// <summary>
        /// Moves the license aggrements to the tenant.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        protected virtual void MoveLicenseAggrementsToTenant(Guid tenant)
        {
            // Contract links on global software are moved to the tenant copy when the contract's
            // owner OU is the tenant or below it. Contracts owned outside the tenant keep the
            // global link.
            var moveAggrementToTenantAppCmd = new DirectDbCommand(string.Format(@"
					update 
						[SchemaRelation-SpsSoftwareClassBase2SpsContractClassBase] 
					set
						Contracts = tenantSoft.Id
					from 
						[SchemaRelation-SpsSoftwareClassBase2SpsContractClassBase] globalSoft2contract
					inner join
						SpsSoftwareClassBase globalSoft 
						on globalSoft2contract.Contracts = globalSoft.Id
					inner join
						SpsSoftwareClassBase tenantSoft 
						on tenantSoft.GlobalSoftware = globalSoft.Id
					inner join 
						SpsCommonClassBase tenantCommon 
						on tenantSoft.[Expression-ObjectId] = tenantCommon.[Expression-ObjectId] And tenantCommon.Ou = '{0}'
					inner join	
						[Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath
						on tenantPath.IdBase = tenantCommon.Ou
						
					inner join 
						SpsContractClassBase globalSoftContract
						on 	globalSoftContract.Id = globalSoft2contract.CoveredSoftware
					inner join	
						SpsCommonClassBase globalSoftContractCommon
						on globalSoftContractCommon.[Expression-ObjectId] = globalSoftContract.[Expression-ObjectId]
						
					where
						exists(
							select pathHelper.IdBase from [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper
							inner join SpsOrgUnitClassBase ou on ou.Id = pathHelper.IdBase
							where 
								pathHelper.path like tenantPath.[Path]+'%' And
								globalSoftContractCommon.OU = ou.Id
							)",
                tenant));
            moveAggrementToTenantAppCmd.Execute();
        }

        /// <summary>
        /// Moves the licenses to tenant.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        protected virtual void MoveLicensesToTenant(Guid tenant)
		{
            var processId = Guid.NewGuid();
			// Step one tags every license whose owner OU is the tenant or below it and whose
			// software is not itself a tenant copy. The tag is state ToBeRequestedCreated, reason
			// WaitingToBeCreated and a fresh processId as SourceProcess. The later commands find
			// their rows only through that processId, so all three must share it.
			var updateUnassignedLicenses = new UpdateQueryCommand(
                DataSchemaHelper.SPSAssetClassLicenseStateId, 
                "State, Reason, SourceProcess",
				string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", AssetClassLicenseStateValidityType.ToBeRequestedCreated,
					AssetClassLicenseStateLocationType.WaitingToBeCreated, processId),
				string.Format(@"T(SpsAssetClassLicense).Software.GlobalSoftware is null
					AND T(SPSCommonClassBase).OU IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou, ou.Child, ou.Parent = '{0}')", 
                    tenant));

			// The assignments of the tagged licenses are removed before the software is switched.
			// The commands run in the order they were added.
			updateUnassignedLicenses.Add(License.Assignment.UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));
			// The license's software is swapped to the tenant copy whose GlobalSoftware is the
			// current software. Only licenses tagged with this processId are touched. A license
			// with no tenant copy of its software keeps the global software but stays tagged.
			var tmpCmd = new DirectDbCommand(string.Format(@"
					update 
						SpsAssetClassLicense
					set
						Software = tenantSoft.Id
					from 
						SpsAssetClassLicense license
					inner join
						SpsSoftwareClassBase globalSoft 
						on license.Software = globalSoft.Id
					inner join
						SpsSoftwareClassBase tenantSoft 
						on tenantSoft.GlobalSoftware = globalSoft.Id
					inner join SpsCommonClassBase tenantSoftCommon
						on tenantSoftCommon.[Expression-ObjectId] = tenantSoft.[Expression-ObjectId]
						And tenantSoftCommon.OU = '{1}'
					inner join 
						SPSAssetClassLicenseState licenseCommon 
						on licenseCommon.[Expression-ObjectId] = license.[Expression-ObjectId]
					where
						licenseCommon.SourceProcess = '{0}'", processId, tenant));
			updateUnassignedLicenses.Add(tmpCmd);
			updateUnassignedLicenses.Execute();

			// Licenses are activated after the single Execute above, so they see the tenant
			// software. A null second argument is passed as it stands.
			BizlogicProcessManager.ActivateLicenseWithinProcess(processId, null);
		}

		/// <summary>
		/// Occurs before the enable tenants action.
		/// </summary>
		/// <param name="tenancyInfo">The details required to enable the tenants.</param>
		protected virtual void OnEnableTenants(MultiTenancyInfo tenancyInfo)
		{
		}

		/// <summary>
		/// Occurs after the enable tenants action.
		/// </summary>
		/// <param name="tenancyInfo">The details required to enable the tenants.</param>
		protected virtual void OnEnableTenantsComplete(MultiTenancyInfo tenancyInfo)
		{
		}

        /// <summary>
        /// Deletes the tenant softwares.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        internal virtual void DeleteTenantSoftwares(Guid tenant)
        {
			// A null result is treated as nothing to delete.
			var tenantSoftData = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "[Expression-ObjectId] as ObjectId", string.Format("T(SPSCommonClassBase).OU = '{0}'", tenant));
			if (tenantSoftData != null)
			{
				// delete all tenant software, a work item shall take care of this
				LogHelper.Log.Debug(string.Format("Company Code: {0} Softwares will be deleted for tenant - '{1}'", tenantSoftData.Rows.Count, tenant));
				foreach (DataRow dr in tenantSoftData.Rows)
				{
					// Software is only queued for removal. It is still present when DisableTenant
					// continues with demand rebuilding.
					BizLogicProcessManager.Instance.Add(new RemoveSpsObjectWorkItem(DataSchemaHelper.SPSSoftwareTypeId, (Guid)dr["ObjectId"]));
				}
			}
        }

        /// <summary>
        /// Deletes the tenant fingerprints.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        internal virtual void DeleteTenantFingerprints(Guid tenant)
        {
			var tenantFpData = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSApplicationClassBaseId, "[Expression-ObjectId] as ObjectId", string.Format("T(SPSCommonClassBase).OU = '{0}'", tenant));
			if (tenantFpData != null)
			{
				// each fingerprint gets processed as a work item
				LogHelper.Log.Debug("Company Code: {0} Fingerprints will be deleted for tenant - '{1}'", tenantFpData.Rows.Count, tenant);
				foreach (DataRow dr in tenantFpData.Rows)
				{
					// before deleting the fingerprint, relate the installations from it to the GlobalApp of the application
					var fp = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSApplicationTypeId, (Guid)dr["ObjectId"]);
					var updateDirectReferences = new UpdateQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId,
						"ReportedApplication",
						string.Format("'{0}' as ReportedApplication", fp["SpsApplicationClassBase"]["GlobalApp"]),
						string.Format("ReportedApplication = '{0}'", fp["SpsApplicationClassBase"]["ID"]));

					// The redirect and the delete share one transaction, so installations are
					// never left pointing at a deleted fingerprint. Without GlobalApp, the
					// fingerprint is still deleted and its installations are not redirected.
					using (var trans = new SPSTransactionScope())
					{
						if (fp["SpsApplicationClassBase"]["GlobalApp"] != DBNull.Value)
						{
							updateDirectReferences.Execute();
						}
						fp.Delete();
						trans.Complete();
					}
				}
			}
        }
		
		/// <summary>
        /// Makes a Company Code (tenant) a normal organizational unit.
        /// Moves software, licenses, maintenances and activities from the tenant
        /// </summary>
        /// <param name="tenancyInfo">The details required to disable the tenants</param>
        public void DisableTenants(MultiTenancyInfo tenancyInfo)
        {
            OnDisableTenants(tenancyInfo);

            // each tenant gets processed as a work item
            foreach (var o in tenancyInfo.TenantObjIds)
            {
                BizLogicProcessManager.Instance.Add(new DisableTenantWorkItem(o));
            }

            OnDisableTenantsComplete(tenancyInfo);
        }

		/// <summary>
		/// Makes a Company Code (tenant) a normal organizational unit.
		/// Moves software, licenses, maintenances and activities from the tenant
		/// </summary>
		/// <param name="tenantObjId">The tenant organizational unit object id.</param>
		internal void DisableTenant(Guid tenantObjId)
		{
			var tenantId = GetTenantIdFromObjId(tenantObjId);

			LogHelper.Log.Info("Company Code:  disable tenancy for org unit - '{0}'.", tenantId);

			// Licenses, appointments, tasks, contracts and order templates are moved off tenant
			// software before fingerprints and software are deleted. They still need the
			// tenant-to-global links to find their targets.
			MoveLicensesFromTenant(tenantId);
			MoveAppointmentsFromTenant(tenantId);
			MoveTasksFromTenant(tenantId);
			MoveLicenseAggrementsFromTenant(tenantId);
			MoveRequisitionTemplatesFromTenant(tenantId);

			DeleteTenantFingerprints(tenantId);
			DeleteTenantSoftwares(tenantId);

			// reset the Flag for the organizational unit
			ResetTenantFlagFromOU(tenantId);

			_isCompanyCodeUsed = null;

			// remove demands for objects that do not belong to their enterprise anymore(were related to other Company Code / OU)
			RemoveInvalidDemands();
			CreateDemands();
		}
		
		/// <summary>
		/// Moves the requisition templates from tenant.
		/// </summary>
		/// <param name="tenant">The tenant.</param>
		protected virtual void MoveRequisitionTemplatesFromTenant(Guid tenant)
		{
			// The OU name, or its ObjectId when IDName is null, prefixes the text so moved items
			// stay recognizable. Single quotes are doubled because the value is placed inside a
			// quoted literal. For example, O'Neil becomes O''Neil.
			var ouName = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.SPSOrgUnitClassBaseId, tenant, "ISNULL(IDName, ObjectId)");
			var updateReqMaintenanceCmd = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSOrderTemplateClassBase"), 
				"OrderText", 
				string.Format("'{0}' + ' - ' + OrderText as OrderText", Convert.ToString(ouName).Replace("'", "''")),
				string.Format(@"Targets.T(SpsCommonClassBase).Ou = '{0}'
						AND Targets.T(SpsSoftwareClassBase).GlobalSoftware.Id is not null", tenant));
			var moveReqMaintenanceCmd = new DirectDbCommand(string.Format(@"
						update 
							[SchemaRelation-SPSOrderTemplateClassBase2SPSOrderTemplateClassEntry]
						set
							RequisitionTemplates = globalSoftEntry.Id
						from 
							[SchemaRelation-SPSOrderTemplateClassBase2SPSOrderTemplateClassEntry] template2tenantSoftEntry
						inner join
							SPSOrderTemplateClassEntry tenantSoftEntry 
							on template2tenantSoftEntry.RequisitionTemplates = tenantSoftEntry.Id
						inner join
							SpsCommonClassBase 	tenantSoftCommon
							on tenantSoftCommon.[Expression-ObjectId] = tenantSoftEntry.[Expression-ObjectId]
							   And tenantSoftCommon.OU = '{0}'
						inner join 
							SpsSoftwareClassBase tenantSoft 
							on tenantSoft.[Expression-ObjectId] = tenantSoftEntry.[Expression-ObjectId]
						inner join
							SpsSoftwareClassBase globalSoft 
							on tenantSoft.GlobalSoftware = globalSoft.Id
						inner join 
							SPSOrderTemplateClassEntry globalSoftEntry 
							on globalSoftEntry.[Expression-ObjectId] = globalSoft.[Expression-ObjectId]",
				tenant));
			// The text update is added first and runs before the move, because its condition finds
			// rows by the tenant software they still reference.
			updateReqMaintenanceCmd.Add(moveReqMaintenanceCmd);
			updateReqMaintenanceCmd.Execute();
		}

		/// <summary>
		/// Moves the license aggrements from the tenant.
		/// </summary>
		/// <param name="tenant">The tenant.</param>
		protected virtual void MoveLicenseAggrementsFromTenant(Guid tenant)
		{
			// This reverses the enable-time contract move. Links from tenant software go back to
			// its global software when the contract's owner OU lies under the tenant path.
			var moveAggrementFromTenantAppCmd = new DirectDbCommand(string.Format(@"
						update 
							[SchemaRelation-SpsSoftwareClassBase2SpsContractClassBase] 
						set
							Contracts = globalSoft.Id
						from 
							[SchemaRelation-SpsSoftwareClassBase2SpsContractClassBase] tenantSoft2contract
						inner join
							SpsSoftwareClassBase tenantSoft 
							on tenantSoft2contract.Contracts = tenantSoft.Id
						inner join
							SpsSoftwareClassBase globalSoft 
							on tenantSoft.GlobalSoftware = globalSoft.Id
						inner join 
							SpsCommonClassBase tenantCommon 
							on tenantSoft.[Expression-ObjectId] = tenantCommon.[Expression-ObjectId] And tenantCommon.Ou = '{0}'
						inner join	
							[Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath
							on tenantPath.IdBase = tenantCommon.Ou
							
						inner join 
							SpsContractClassBase globalSoftContract
							on 	globalSoftContract.Id = tenantSoft2contract.CoveredSoftware
						inner join	
							SpsCommonClassBase globalSoftContractCommon
							on globalSoftContractCommon.[Expression-ObjectId] = globalSoftContract.[Expression-ObjectId]
							
						where
							exists(
								select pathHelper.IdBase from [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper
								inner join SpsOrgUnitClassBase ou on ou.Id = pathHelper.IdBase
								where 
									pathHelper.path like tenantPath.[Path]+'%' And
									globalSoftContractCommon.OU = ou.Id
								)",
				tenant));
			moveAggrementFromTenantAppCmd.Execute();
		}

		/// <summary>
		/// Moves the tasks from tenant.
		/// </summary>
		/// <param name="tenant">The tenant.</param>
		protected virtual void MoveTasksFromTenant(Guid tenant)
		{
			var ouName = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.SPSOrgUnitClassBaseId, tenant, "ISNULL(IDName, ObjectId)");
			var updateTaskCmd = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"),
				"Subject", 
                string.Format("'{0}' + ' - ' + Subject as Subject", Convert.ToString(ouName).Replace("'", "''")),
				string.Format(@"ConfigurationItems[TypeID = '{0}' AND OU = '{1}']
						AND ConfigurationItems.T(SpsSoftwareClassBase).GlobalSoftware.Id IS NOT NULL", DataSchemaHelper.SPSSoftwareTypeId, tenant));
			var moveTaskCmd = new DirectDbCommand(string.Format(@"
						update 
							[SchemaRelation-SpsCommonClassBase2SPSActivityClassBase]
						set
							Tasks = globalSoftCommon.Id
						from 
							[SchemaRelation-SpsCommonClassBase2SPSActivityClassBase] Activity2tenantSoftCommon
						inner join
							SpsCommonClassBase tenantSoftCommon 
							on Activity2tenantSoftCommon.Tasks = tenantSoftCommon.Id
							   And tenantSoftCommon.OU = '{0}'
						inner join 
							SpsSoftwareClassBase tenantSoft 
							on tenantSoftCommon.[Expression-ObjectId] = tenantSoft.[Expression-ObjectId]
						inner join
							SpsSoftwareClassBase globalSoft 
							on tenantSoft.GlobalSoftware = globalSoft.Id
						inner join 
							SpsCommonClassBase globalSoftCommon 
							on globalSoftCommon.[Expression-ObjectId] = globalSoft.[Expression-ObjectId]",
				tenant));
			// Subjects are prefixed before the move. After the move the tasks no longer reference
			// tenant software and the condition would match nothing.
			updateTaskCmd.Add(moveTaskCmd);
			updateTaskCmd.Execute();
		}

		/// <summary>
		/// Moves the appointments from tenant.
		/// </summary>
		/// <param name="tenant">The Company Code (tenant).</param>
		protected virtual void MoveAppointmentsFromTenant(Guid tenant)
		{
			var ouName = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.SPSOrgUnitClassBaseId, tenant, "ISNULL(IDName, ObjectId)");
			var updateAppointmentCmd = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("CTMAppointmentClassBase"),
				"Subject", 
				string.Format("'{0}' + ' - ' + Subject as Subject", Convert.ToString(ouName).Replace("'", "''")),
				string.Format(@"Topics[TypeID = '{0}' And Ou = '{1}']
						And Topics.T(SpsSoftwareClassBase).GlobalSoftware.Id is not null", DataSchemaHelper.SPSSoftwareTypeId, tenant));
			var moveAppointmentCmd = new DirectDbCommand(string.Format(@"
						update 
							[SchemaRelation-CTMAppointmentClassBase2SpsCommonClassBase]
						set
							Appointments = globalSoftCommon.Id
						from 
							[SchemaRelation-CTMAppointmentClassBase2SpsCommonClassBase] appoint2tenantSoftCommon
						inner join
							SpsCommonClassBase tenantSoftCommon 
							on appoint2tenantSoftCommon.Appointments = tenantSoftCommon.Id
							   And tenantSoftCommon.OU = '{0}'
						inner join 
							SpsSoftwareClassBase tenantSoft 
							on tenantSoftCommon.[Expression-ObjectId] = tenantSoft.[Expression-ObjectId]
						inner join
							SpsSoftwareClassBase globalSoft 
							on tenantSoft.GlobalSoftware = globalSoft.Id
						inner join 
							SpsCommonClassBase globalSoftCommon 
							on globalSoftCommon.[Expression-ObjectId] = globalSoft.[Expression-ObjectId]",
				tenant));
			// The same ordering applies here. Subjects are changed while appointments still point
			// at tenant software.
			updateAppointmentCmd.Add(moveAppointmentCmd);
			updateAppointmentCmd.Execute();
		}

		/// <summary>
		/// Moves the licenses from the tenant.
		/// </summary>
		/// <param name="tenant">The Company Code (tenant).</param>
		protected virtual void MoveLicensesFromTenant(Guid tenant)
		{
			// update the software of all licenses for this tenant
			// move the tenant software to the global software
			var updateTenantLicensesCmd = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SpsAssetClassLicense"),
				"Software",
				"Software.GlobalSoftware.Id as Software",
				string.Format(@"Software.T(SpsCommonClassBase).OU = '{0}'", tenant));
			updateTenantLicensesCmd.Execute();
		}

		/// <summary>
		/// Occurs before the disable tenants action.
		/// </summary>
		/// <param name="tenancyInfo">The details required to disable the tenants.</param>
		protected virtual void OnDisableTenants(MultiTenancyInfo tenancyInfo)
		{
		}

		/// <summary>
		/// Occurs after the disable tenants action.
		/// </summary>
		/// <param name="tenancyInfo">The details required to disable the tenants.</param>
		protected virtual void OnDisableTenantsComplete(MultiTenancyInfo tenancyInfo)
		{
		}

		/// <summary>
		/// Gets the tenant id from its object id.
		/// </summary>
		/// <param name="tenantObjId">The tenant object id.</param>
		/// <returns>The tenant id.</returns>
		private static Guid GetTenantIdFromObjId(Guid tenantObjId)
		{
			// The cast throws if the org unit has no related class row.
			return (Guid)talnerex.SPS.DataLayer.DataReader.ObjectReader.GetValue(DataSchemaHelper.SPSOrgUnitTypeId, tenantObjId, "RelatedSpsOrgUnitClassBase.Id");
		}

		/// <summary>
		/// Resets the tenant flag of an organizational unit.
		/// </summary>
		/// <param name="tenant">The tenant id.</param>
		private static void ResetTenantFlagFromOU(Guid tenant)
		{
			var updateOuCmd = new UpdateQueryCommand(DataSchemaHelper.SPSOrgUnitClassBaseId, "IsTenant", "0 as IsTenant",
				string.Format("[ID] = '{0}'", tenant));
			updateOuCmd.Execute();
		}
    }
}
