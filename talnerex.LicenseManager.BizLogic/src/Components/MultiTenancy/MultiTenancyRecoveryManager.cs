/*
 * Repairs multi-tenancy state for organizational units and for custom software records.
 * ReEnableTenants first disables tenant units found nested with other tenants, then re-enables
 * every other tenant unit through MultiTenancyManager. CleanUp queues removal work items for
 * application and software records whose global or tenant ownership does not agree with their
 * GlobalSoftware link. NormalizationCustomSoftwareProduct makes sure each custom software has a
 * global record and a linked copy in each tenant unit. Virtual hooks run before and after
 * ReEnableTenants and CleanUp so subclasses can extend them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.MultiTenancy
{
	public class MultiTenancyRecoveryManager : IMultiTenancyRecoveryManager
	{
		#region Singleton

		/// <summary>
		/// Holds the single instance in a static readonly field, so it is created once by this
		/// nested type's initializer.
		/// </summary>
		private class SingletoneProvider
		{
			public SingletoneProvider() { }
			internal static readonly MultiTenancyRecoveryManager _instance = new MultiTenancyRecoveryManager();
		}

		/// <summary>
		/// Protected so subclasses can exist, but Instance only ever returns the object built by
		/// SingletoneProvider.
		/// </summary>
		protected MultiTenancyRecoveryManager() { }

		public static MultiTenancyRecoveryManager Instance
		{
			get { return SingletoneProvider._instance; }
		}

		#endregion

		/// <summary>
		/// Selected column expression; the result column is read back without brackets as
		/// "Expression-ObjectId".
		/// </summary>
		private const string _objectId = "[Expression-ObjectId]";

		protected virtual void OnReEnableTenants()
		{
		}

		protected virtual void OnReEnableTenantsComplete()
		{
		}

		public void ReEnableTenants()
		{
			OnReEnableTenants();

			// Must run first: units it disables are excluded below, so nested tenants are not
			// enabled again right away.
			var exceptCompanyCodes = DisableNestedTenancy();
			// The MoveNext check avoids building an IN condition from an empty list; with no
			// nested tenants the filter is just "IsTenant = 1".
			var exceptCompanyCodesCondition = exceptCompanyCodes.GetEnumerator().MoveNext()
				? DataLayerHelper.BuildInCondition("And [Expression-ObjectId] Not ", exceptCompanyCodes)
				: string.Empty;
			DataTable companyCodes = FragmentRequestBase.SimpleLoad(GetClassId("SpsOrgUnitClassBase"), _objectId, string.Format("IsTenant = 1 {0}", exceptCompanyCodesCondition));
			var companyCodeIds = new List<Guid>();
			// A null load skips EnableTenants entirely, while an empty table still calls it with
			// an empty array.
			if (companyCodes != null)
			{
				foreach (DataRow companyCodeRow in companyCodes.Rows)
				{
					companyCodeIds.Add((Guid)companyCodeRow["Expression-ObjectId"]);
				}

				MultiTenancyManager.Instance.EnableTenants(new MultiTenancyInfo(companyCodeIds.ToArray()));
			}

			OnReEnableTenantsComplete();
		}

		/// <summary>
		/// Selects applications not reported as global software yet owned by a unit that is neither
		/// the global unit nor a tenant, and applications reported as global software but owned by
		/// the global unit. Each one is queued as a removal work item, not deleted here.
		/// </summary>
		protected virtual void RemoveInvalidTenantFingerprints()
		{
			DataTable invalidApps = FragmentRequestBase.SimpleLoad(GetClassId("SpsApplicationClassBase"), _objectId, string.Format(@"(ReportAs.GlobalSoftware IS NULL AND T(SpsCommonClassBase).OU <> '{0}' And T(SpsCommonClassBase).OU.IsTenant = 0)
							 OR (ReportAs.GlobalSoftware IS NOT NULL AND T(SpsCommonClassBase).OU = '{0}')", LicenseTransfer.GlobalOrgUnitID));

			if (invalidApps != null)
			{
				foreach (DataRow invalidAppRow in invalidApps.Rows)
				{
					BizLogicProcessManager.Instance.Add(new RemoveSpsObjectWorkItem(GetTypeId("SpsApplicationType"),
					                                                                (Guid)invalidAppRow["Expression-ObjectId"]));
				}
			}
		}

		/// <summary>
		/// Same ownership rule as for applications, applied to software records through their own
		/// GlobalSoftware column.
		/// </summary>
		protected virtual void RemoveInvalidTenantSoftwares()
		{
			DataTable invalidApps = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, _objectId, string.Format(@"(GlobalSoftware IS NULL AND T(SpsCommonClassBase).OU <> '{0}' AND T(SpsCommonClassBase).OU.IsTenant = 0)
						     OR (GlobalSoftware IS NOT NULL AND T(SpsCommonClassBase).OU = '{0}')", LicenseTransfer.GlobalOrgUnitID));

			if (invalidApps != null)
			{
				foreach (DataRow invalidAppRow in invalidApps.Rows)
				{
					BizLogicProcessManager.Instance.Add(new RemoveSpsObjectWorkItem(DataSchemaHelper.SPSSoftwareTypeId,
					                                                                (Guid)invalidAppRow["Expression-ObjectId"]));
				}
			}
		}

		public virtual void NormalizationCustomSoftwareProduct()
		{
			// Nothing is done unless company codes are in use.
			if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
			{
				var loadScripts = new string[2];
				// Only custom software is handled: records with no template, and with a license
				// model and manufacturer set.
				var condition = "Template IS NULL AND LicenseModel IS NOT NULL AND Manufacturer IS NOT NULL";
				// First pass: globally owned custom software for which at least one tenant unit
				// has no copy linked to it.
				loadScripts[0] = condition + string.Format(@" AND T(SPSCommonClassBase).OU = '{0}' 
						AND EXISTS(Subquery(SPSOrgUnitClassBase as ou, ou.ID, ou.IsTenant = 1 
							AND NOT EXISTS(Subquery(SPSSoftwareClassBase as soft, soft.ID, soft.GlobalSoftware = base.ID AND soft.T(SPSCommonClassBase).OU = ou.ID)) ))", LicenseTransfer.GlobalOrgUnitID);
				// Second pass: tenant-owned custom software not yet linked to a global record.
				loadScripts[1] = condition + string.Format(" AND GlobalSoftware IS NULL AND T(SPSCommonClassBase).OU <> '{0}'", LicenseTransfer.GlobalOrgUnitID);

				foreach (var loadScript in loadScripts)
				{
					DataTable dtSoftware = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "[Expression-ObjectID] as ObjId", loadScript);
					if (dtSoftware != null)
					{
						LogHelper.Log.Debug("Copy Custom Software: Found {0} Custom Software(s) for creating duplicates in activated Company Codes.", dtSoftware.Rows.Count);
						foreach (DataRow rowSoftware in dtSoftware.Rows)
						{
							// Each record is handled on its own, so a failure is logged and the
							// loop goes on with the next record.
							try
							{
								var softwareObjId = ConvertHelper.ParseGuid(rowSoftware["ObjId"]);
								LogHelper.Log.Debug("Copy Custom Software: Run creating software duplicates in activated Company Codes base on Custom Software '{0}'.", softwareObjId);
								NormalizationCustomSoftwareProduct(softwareObjId);
							}
							catch (Exception ex)
							{
								LogHelper.Log.Error("Error during Copy Custom Software", ex);
							}
						}
					}
				}
			}
		}

		public virtual void NormalizationCustomSoftwareProduct(Guid softwareObjId)
		{
			// Reads the attributes that CreateSoftwareCopy needs to match or build copies, plus
			// Template, GlobalSoftware and owning unit (CC).
			var sofwareReaderData = ObjectReader.GetValues(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, @"RelatedSPSSoftwareClassBase.ID as ID, RelatedSPSSoftwareClassBase.Template as Template, 
				RelatedSPSSoftwareClassBase.GlobalSoftware as GlobalSoftware, RelatedSpsCommonClassBase.OU as CC, 
				RelatedSPSSoftwareClassBase.Name as Name, RelatedSPSSoftwareClassBase.Version as Version, 
				RelatedSPSSoftwareClassBase.Manufacturer as Manufacturer, RelatedSPSSoftwareClassBase.ProductFamily as ProductFamily, 
				RelatedSPSSoftwareClassBase.LicenseModel as LicenseModel, RelatedSPSSoftwareClassBase.ProductGroup as ProductGroup");

			var tmplSoftwareId = ConvertHelper.ParseGuid(sofwareReaderData["Template"], Guid.Empty);
			// Software built from a template is left unchanged.
			if (tmplSoftwareId == Guid.Empty)
			{
				var ccSoftwareId = ConvertHelper.ParseGuid(sofwareReaderData["CC"], Guid.Empty);
				var ouID = LicenseTransfer.GlobalOrgUnitID;
				var globSoftwareId = ConvertHelper.ParseGuid(sofwareReaderData["GlobalSoftware"], Guid.Empty);

				// For tenant-owned software, ouID becomes that tenant's unit so it is left out of
				// the copy targets below.
				if (ccSoftwareId != LicenseTransfer.GlobalOrgUnitID)
				{
					ouID = MultiTenancyManager.Instance.GetTenantOrganizationalUnit(ccSoftwareId);

					if (globSoftwareId == Guid.Empty)
					{
						// Finds or creates the global counterpart, then links the tenant record to
						// it through GlobalSoftware.
						globSoftwareId = CreateSoftwareCopy(sofwareReaderData, LicenseTransfer.GlobalOrgUnitID, Guid.Empty);

						var updateCmd = new UpdateQueryCommand(DataSchemaHelper.SPSSoftwareClassBaseId, "GlobalSoftware", string.Format("'{0}' as GlobalSoftware", globSoftwareId), string.Format("[Expression-ObjectID] = '{0}'", softwareObjId));
						updateCmd.Execute();
					}
				}
				else
				{
					// The record is itself the global one, so copies point to its own ID.
					globSoftwareId = ConvertHelper.ParseGuid(sofwareReaderData["ID"], Guid.Empty);
				}

				// Targets are the tenant units plus the global unit, minus ouID, that hold no
				// software whose ID or GlobalSoftware equals globSoftwareId. Example: custom
				// software in tenant A with no link gets global copy G; tenants B and C then each
				// get a copy linked to G.
				DataTable OUs = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSOrgUnitClassBaseId, "ID", string.Format(@"(IsTenant = 1 OR ID = '{0}') AND ID <> '{1}' 
						AND NOT EXISTS(Subquery(SPSSoftwareClassBase as soft, soft.ID, soft.T(SPSCommonClassBase).OU = base.ID AND (soft.Id = '{2}' OR soft.GlobalSoftware = '{2}')))", LicenseTransfer.GlobalOrgUnitID, ouID, globSoftwareId));

				if (OUs != null)
				{
					LogHelper.Log.Debug("Copy Custom Software: Found {0} Company Codes wiwout duplicates for Software '{1}'  (CC - '{2}')", OUs.Rows.Count, softwareObjId, ccSoftwareId);
					foreach (DataRow ouRow in OUs.Rows)
					{
						var ouId = ConvertHelper.ParseGuid(ouRow["ID"]);
						CreateSoftwareCopy(sofwareReaderData, ouId, globSoftwareId);
					}
				}
			}
		}

		protected virtual void OnCleanUp()
		{
		}

		protected virtual void OnCleanUpComplete()
		{
		}

		public void CleanUp()
		{
			OnCleanUp();

			RemoveInvalidTenantFingerprints();

			RemoveInvalidTenantSoftwares();

			OnCleanUpComplete();
		}

		/// <summary>
		/// Loads tenant units that the recursive OUFor subquery finds nested with another tenant
		/// unit, disables them (even when the list is empty), and returns their IDs for
		/// ReEnableTenants to exclude.
		/// </summary>
		internal virtual IEnumerable<Guid> DisableNestedTenancy()
		{
			DataTable ouTable = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSOrgUnitClassBaseId, @"[Expression-ObjectId] as ObjId", @"IsTenant = 1
				And Exists(Subquery(SpsOrgUnitClassBase as o,o.Id, 
				o.IsTenant = 1 And  o.OUFor.T(SpsOrgUnitClassBase).=Recursive(OUFor).T(SpsOrgUnitClassBase).Id = base.Id ))");

			var ouIds = new List<Guid>();
			if (ouTable != null)
			{
				foreach (DataRow ouRow in ouTable.Rows)
				{
					ouIds.Add((Guid)ouRow["ObjId"]);
				}
			}

			MultiTenancyManager.Instance.DisableTenants(new MultiTenancyInfo(ouIds.ToArray()));

			return ouIds;
		}

		/// <summary>
		/// Reuses an existing software with the same Name, Version, Manufacturer and LicenseModel
		/// in the target unit, or else creates one. Returns the ID of the record found or created.
		/// </summary>
		private Guid CreateSoftwareCopy(ObjectReaderResult templateSoftware, Guid ownership, Guid globalSoftware)
		{
			var softwareId = Guid.Empty;

			// Only Name and Version pass through EscapeASQLString; the other values are inserted
			// as read.
			DataTable dt = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "ID", string.Format("Template IS NULL AND Name = '{0}' AND Version = '{1}' AND Manufacturer = '{2}' AND LicenseModel = '{3}' AND T(SPSCommonClassBase).OU = '{4}'",
			                                                                                                               DataLayerHelper.EscapeASQLString(templateSoftware["Name"]),
			                                                                                                               DataLayerHelper.EscapeASQLString(templateSoftware["Version"]),
			                                                                                                               templateSoftware["Manufacturer"], templateSoftware["LicenseModel"], ownership));
			if (dt != null && dt.Rows.Count > 0)
			{
				// If several records match, the first row is used.
				softwareId = (Guid)dt.Rows[0]["ID"];
				// A found tenant copy is relinked to the given global record; a found global
				// record is returned unchanged.
				if (ownership != LicenseTransfer.GlobalOrgUnitID && globalSoftware != Guid.Empty)
				{
					var updateCmd = new UpdateQueryCommand(DataSchemaHelper.SPSSoftwareClassBaseId, "GlobalSoftware", string.Format("'{0}' as GlobalSoftware", globalSoftware), string.Format("[ID] = '{0}'", softwareId));
					updateCmd.Execute();
				}
			}
			else
			{
				// The new object's ID is a sequential GUID.
				var newSoftwareId = SequentialGuid.NewSqlGuid();
				var software = ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), newSoftwareId);
				// New copies start as not to be licensed and without automatic approval.
				software["SPSSoftwareClassBase"]["ToLicense"] = false;
				software["SPSSoftwareClassBase"]["AutomaticApproval"] = false;

				var attributes = new NameValueCollection();
				attributes.Add("Name", templateSoftware["Name"]);
				attributes.Add("Version", templateSoftware["Version"]);
				attributes.Add("Manufacturer", templateSoftware["Manufacturer"]);
				attributes.Add("ProductFamily", templateSoftware["ProductFamily"]);
				attributes.Add("LicenseModel", templateSoftware["LicenseModel"]);
				// ProductGroup is parsed to an int, falling back to 0.
				attributes.Add("ProductGroup", ConvertHelper.ParseInt(templateSoftware["ProductGroup"], 0));

				// OU and GlobalSoftware are set only for tenant copies with a global link; global
				// copies get no explicit OU here.
				if (ownership != LicenseTransfer.GlobalOrgUnitID && globalSoftware != Guid.Empty)
				{
					software["SPSSoftwareClassBase"]["GlobalSoftware"] = globalSoftware;
					software["SpsCommonClassBase"]["OU"] = ownership;
				}

				SoftwareClassBaseHelper.Instance.Attributes.UpdateAttributes(software, attributes);
				
				software.Update();

				LogHelper.Log.Debug("Copy Custom Software: Software '{0}, ver . {1}' is successfully created (CC - '{2}')", templateSoftware["Name"], templateSoftware["Version"], ownership);
				
				softwareId = (Guid)software["SPSSoftwareClassBase"]["ID"];
			}

			return softwareId;
		}

		/// <summary>
		/// Resolves a schema class ID from its name.
		/// </summary>
		private static Guid GetClassId(string className)
		{
			return SPSDataEngineSchemaReader.ClassGetIDFromName(className);
		}

		/// <summary>
		/// Resolves a schema type ID from its name.
		/// </summary>
		private static Guid GetTypeId(string className)
		{
			return SPSDataEngineSchemaReader.TypeGetIDFromName(className);
		}
	}
}
