#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.Extensions;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

#endregion

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment
{
	/// <summary>
	/// Provides license demand assignment data.
	/// </summary>
	public class DemandAssignmentInfoProvider
	{
		/// <summary>
		/// Gets the instance of license demand assignment info provider.
		/// </summary>
		public static DemandAssignmentInfoProvider Instance { get; protected set; } = new DemandAssignmentInfoProvider();

		/// <summary>
		/// Prevents direct instantiation of this class.
		/// </summary>
		DemandAssignmentInfoProvider()
		{
		}

		/// <summary>
		/// Get the demand for the specified license.
		/// </summary>
		/// <param name="licenseInfo">License info</param>
		/// <param name="assignmentType">Type of the assignment.</param>
		/// <param name="licenseUsage">The intended license usage.</param>
		/// <returns>Collection of license assignment infos</returns>
		internal IEnumerable<LicenseDemandAssignmentInfo> GetDemandsForAssignment(LicenseAssignmentInfo licenseInfo,
			AssignmentType assignmentType, LicenseUsage licenseUsage)
		{
			// All non-null filters are joined with AND, so a demand is returned only if every
			// condition below holds for the given license and usage.
			StringBuilder whereExpression = new StringBuilder();
            
            // Restricted assignments to devices
            // --> Demand needs the the device as target
			var oemFilter = GetRestrictedOnDeviceDemandFilter(licenseUsage);
	        
            // Assignment depending on which software name existing demands with different but equal names can fulfilled
			var softwareFilter = GetSoftwareDemandFilter(assignmentType, licenseUsage);

            // Filter depending on the license model
	        var licenseModelFilter = GetLicenseModelDemandFilter(licenseUsage, licenseInfo);

			// Demands that has no software mentioned, they are ignored
			var ignoredDemand = "Ignored = 0";

            // Filter which is responsible for assigning the AVA licenses a third/second time to demands target assets
			var notAllDemandsHaveSameCountOfLicensesMissing =
				"T(LCMLicenseDemandClassState).MissingLicensesCount > 0";

			// Only demands in the Ready state take part, so demands in any other state are never
			// offered for assignment.
			var stateDemandReady =
				string.Format("T(LCMLicenseDemandClassState).State = {0}", (int)LicenseDemandState.Ready);

            // Location/OU of demand
			var organizationalStructureFilter = GetOrganizationalStructureDemandFilter(licenseInfo);
            
            // Exclusive usage filter - demand has to assigned to our owner coming from the exclusive usage relation (only if intended license usage == exclusive)
			var exclusiveDemandFilter = GetExclusiveUsageDemandFilter(licenseUsage);
                        
			whereExpression.AppendFilterWithAndClause(oemFilter);
			whereExpression.AppendFilterWithAndClause(softwareFilter);
			whereExpression.AppendFilterWithAndClause(licenseModelFilter);
			whereExpression.AppendFilterWithAndClause(ignoredDemand);
			whereExpression.AppendFilterWithAndClause(notAllDemandsHaveSameCountOfLicensesMissing);
			whereExpression.AppendFilterWithAndClause(stateDemandReady);
			whereExpression.AppendFilterWithAndClause(organizationalStructureFilter);
			whereExpression.AppendFilterWithAndClause(exclusiveDemandFilter);
			// Must be set before the query runs, because GetDemandsAssignmentInfo picks the
			// alternative-license ordering by reading licenseInfo.AssignmentType.
			licenseInfo.AssignmentType = assignmentType;

            // Guid.Empty means no single demand is requested, so the built where expression and
            // the license parameters are used instead of an object id lookup.
            List<LicenseDemandAssignmentInfo> demands = GetDemandsAssignmentInfo(Guid.Empty, whereExpression.ToString(), licenseInfo).ToList();
			LogHelper.LogDebug($"Assign License to Demand: LicenseID = {licenseInfo.ObjectId} get demand for assignments");
		    return demands;
		}

		/// <summary>
		/// Get the first license demand assignment info upon the given WhereExpression.
		/// </summary>
		/// <param name="demandObjId"> Demand Object Id</param>
		/// <param name="whereExpression">The WhereExpression in the Query</param>
		/// <param name="licenseInfo">License info</param>
		/// <returns>The first matching license demand assignment info</returns>
		internal LicenseDemandAssignmentInfo GetFirstDemandAssignmentInfo(Guid demandObjId, string whereExpression,
			LicenseAssignmentInfo licenseInfo = null)
		{
            // The underlying sequence is lazy, so the query runs here and only the first ordered
            // row is turned into a demand info.
            return GetDemandsAssignmentInfo(demandObjId, whereExpression, licenseInfo).FirstOrDefault();
		}

		/// <summary>
		/// Get the license demand assignment infos upon the given WhereExpression.
		/// </summary>
		/// <param name="demandObjId">Demand Object Id</param>
		/// <param name="whereExpression">The WhereExpression in the Query</param>
		/// <param name="licenseInfo">Assigned license info</param>
		/// <returns>Collection with infos of all matching license demands</returns>
		internal IEnumerable<LicenseDemandAssignmentInfo> GetDemandsAssignmentInfo(Guid demandObjId, string whereExpression, LicenseAssignmentInfo licenseInfo = null)
		{
			// Every column read in CreateDemandInfo and in the ordering must be selected here; a
			// column left out of this list makes the row lookups by name fail.
			var demandRequest = new FragmentRequestReport(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                @"ID, [Expression-ObjectID], [Count],
				LicenseModel, OriginalLicenseModel, LicenseModel.CountExpression as CountExpression,
				Software, Software.Name as SoftwareName, Software.Template.VersionNumeric as VersionNumeric, 
				Anonymous, RecalculateCountAutomatically, 
				LicenseModel.ConsolidationType as ConsolidationType,
				T(LCMLicenseDemandClassState).MissingLicensesCount as MissingLicensesCount, 
				T(LCMLicenseDemandClassState).AssignedLicensesCount as AssignedLicensesCount, 
				Target, 
				Target.T(SPSComputerClassBase).ID as TargetComputer,
				Target.T(SPSAssetClassBase).AssignedUser as AssignedUser,
				T(SPSCommonClassBase).OU.T(LCMDemandEntityClassBase).ID as TargetOU,
				T(SPSCommonClassBase).Location as Location, T(SPSCommonClassBase).OU as OU, T(SPSCommonClassBase).CostCenter as CostCenter, 
				Subquery([Schema-SPSOrgUnitType-SPSCommonClassBase-OU] as ou, ou.Depth, ou.IDBase = base.T(SPSCommonClassBase).OU) as OUDepth,
				Subquery([Schema-SPSLocationType-SPSCommonClassBase-Location] as loc, loc.Depth, loc.IDBase = base.T(SPSCommonClassBase).Location) as LocationDepth,
				Software.T(SpsCommonClassBase).OU as SoftwareOU, Software.GlobalSoftware as GlobalSoftware,Software.LicenseProvider as LicenseProvider");
			// A specific demand id replaces whatever where expression the caller passed, so the
			// caller's filter is ignored in that case.
			if (demandObjId != Guid.Empty)
			{
				whereExpression = "[Expression-ObjectID]=@demandObjId";
				demandRequest.AsqlParameters.Add("@demandObjId", demandObjId);
			}
			else if (null != licenseInfo)
			{
                // A software owned by the global org unit serves as its own global software, so
                // its own id becomes @globalSoftware.
                var globalSoftware = licenseInfo.Software.GlobalSoftware;
                if (licenseInfo.Software.Ownership == LicenseTransfer.GlobalOrgUnitID)
                {
                    globalSoftware = licenseInfo.Software.Id;
                }
                
                // These parameters back the placeholders used by the filter builders (@licenseId,
                // @software, @globalSoftware, @licenseModel, @orgUnits and others); removing one
                // breaks every filter that refers to it.
                demandRequest.AsqlParameters.Add("@licenseId", licenseInfo.Id);
                demandRequest.AsqlParameters.Add("@licenseObjId", licenseInfo.ObjectId);
                demandRequest.AsqlParameters.Add("@software", licenseInfo.Software.Id);
                demandRequest.AsqlParameters.Add("@globalSoftware", globalSoftware);
                demandRequest.AsqlParameters.Add("@softwareOu", licenseInfo.Software.Ownership);
                demandRequest.AsqlParameters.Add("@licenseModel", licenseInfo.LicenseModel);
                demandRequest.AsqlParameters.Add("@locations", licenseInfo.Owner.Locations);
                demandRequest.AsqlParameters.Add("@orgUnits", licenseInfo.Owner.OrgUnits);
                demandRequest.AsqlParameters.Add("@costCenters", licenseInfo.Owner.CostCenters);
            }

			demandRequest.Where = whereExpression;

			// This is a yield method, so the query runs only when the caller first enumerates, not
			// when the method is called.
			demandRequest.Load();

			var demandDataTable = demandRequest.DataSet.Tables[demandRequest.SelectTableName];

			// An empty result ends the sequence with no items rather than returning null.
			if (demandDataTable.Rows.Count == 0)
				yield break;

            // Alternative licenses first serve demands whose software name equals the license's
            // own, then the other names in group order.
            if (licenseInfo != null && licenseInfo.AssignmentType == AssignmentType.AlternativeLicense)
            {
                // Rows are sorted before grouping, and GroupBy keeps that order inside each group.
                // Rows nearest in the org structure come first, then the closest version; for
                // example license version 5 ranks a demand of version 4 (distance 1) ahead of
                // version 8 (distance 3). A missing version counts as 1.
                var groupedDemands =
                    demandDataTable.AsEnumerable()
                        .OrderBy(r => r.GetInt("OUDepth") + r.GetInt("LocationDepth"))
                        .ThenBy(r => Math.Abs(r.GetInt("VersionNumeric", 1) - licenseInfo.Software.VersionNumber))
                        .GroupBy(r => r.GetStringOrEmpty("SoftwareName")).ToList();

                // Group keys are unique after GroupBy, so SingleOrDefault finds at most one group
                // and null means no demand uses the same name.
                var sameNameDemands = groupedDemands.SingleOrDefault(g => g.Key == licenseInfo.Software.Name);
                if (sameNameDemands != null)
                {
                    foreach (var row in sameNameDemands)
                    {
                        yield return CreateDemandInfo(row);
                    }
                }

                // Groups are visited in the order of their first row, so the other names keep the
                // nearest-first ordering.
                foreach (var demandsGroup in groupedDemands)
                {
                    if (demandsGroup.Key == licenseInfo.Software.Name)
                    {
                        // Already handled
                        continue;
                    }
                    foreach (var row in demandsGroup)
                    {
                        yield return CreateDemandInfo(row);
                    }
                }
            }
            else
            {
                // Default path: only the org depth decides the order; demands with equal depth
                // keep the database order.
                var demands =
                    demandDataTable.AsEnumerable().OrderBy(r => r.GetInt("OUDepth") + r.GetInt("LocationDepth"));
                foreach (var row in demands)
                {
                    yield return CreateDemandInfo(row);
                }
            }
        }

		#region Private helper methods

		LicenseDemandAssignmentInfo CreateDemandInfo(DataRow demandRow)
		{
			// Shallower org and location nodes produce a smaller sum, and this sum becomes the
			// pool priority used for ordering.
			var depth = demandRow.GetInt("OUDepth") + demandRow.GetInt("LocationDepth");

			var dataId = demandRow.GetGuid("ID");
			var objId = demandRow.GetGuid("Expression-ObjectID");

			var demandInfo = new LicenseDemandAssignmentInfo(SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseDemandType"), objId, dataId);

		    demandInfo.Owner = new ObjectOwnership(
				demandRow.GetGuidOrDefault("Location"),
				demandRow.GetGuidOrDefault("OU"),
				demandRow.GetGuidOrDefault("CostCenter"))
		    {
		        TargetOu = demandRow.GetGuidOrDefault("TargetOU"),
                LicensePoolPriority = depth
		    };

		    demandInfo.Software = new SoftwareInfo();
			demandInfo.Software.Id = demandRow.GetGuidOrDefault("Software");
			demandInfo.Software.Name = demandRow.GetStringOrEmpty("SoftwareName");
			demandInfo.Software.Ownership = demandRow.GetGuidOrDefault("SoftwareOU");
			// A missing global software falls back to the demand's own software id, matching how a
			// globally owned license treats itself.
			demandInfo.Software.GlobalSoftware = DataRowExtension.GetGuid(demandRow, "GlobalSoftware", demandInfo.Software.Id);
			demandInfo.Software.LicenseProvider = demandRow.GetGuidOrDefault("LicenseProvider");
			// A missing version number defaults to 1, which is the same default used in the
			// version distance ordering.
			demandInfo.Software.VersionNumber = demandRow.GetInt("VersionNumeric", 1);
			demandInfo.Count = demandRow.GetInt("Count", 0);
			demandInfo.MissingCount = demandRow.GetInt("MissingLicensesCount", 0);
			demandInfo.AssignedCount = demandRow.GetInt("AssignedLicensesCount", 0);
			demandInfo.TargetComputer = demandRow.GetGuidOrDefault("TargetComputer");

			demandInfo.LicenseModel = demandRow.GetGuidOrDefault("LicenseModel");
			demandInfo.OriginalLicenseModel = demandRow.GetGuidOrDefault("OriginalLicenseModel");
			demandInfo.Target = demandRow.GetGuidOrDefault("Target");
			demandInfo.Anonymous = demandRow["Anonymous"].ParseBool();
			demandInfo.RecalculateCountAutomatically = demandRow["RecalculateCountAutomatically"].ParseBool();
			demandInfo.CountExpression = demandRow["CountExpression"].ParseString();
			// The raw integer is cast as-is, so a value with no defined enum member is carried
			// through without any check.
			demandInfo.ConsolidationType = (DemandConsolidationType)demandRow["ConsolidationType"].ParseInt();
            demandInfo.AssignedUser = demandRow.GetGuidOrDefault("AssignedUser");

		    return demandInfo;
		}

	    /// <summary>
	    /// Gets the restricted on device demand filter.
	    /// </summary>
	    /// <param name="licenseUsage">The intended license usage.</param>
	    /// <returns>Filter expression for restricted assignment to devices</returns>
	    string GetRestrictedOnDeviceDemandFilter(LicenseUsage licenseUsage)
	    {
            // OEMs have to be bound to a device
	        if ((licenseUsage & LicenseUsage.OEM) == LicenseUsage.OEM)
	        {
		        // Only demands whose target is bound to this license as a restricted device match,
		        // so an OEM license goes only to its own devices.
		        string restrictedOnDeviceFilter =
			        @"Exists(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r, r.id,
									r.RestrictedOnDevices = @licenseId AND r.Licenses = base.Target))";
	            return restrictedOnDeviceFilter;
	        }

            // Normal License are not bound to a device
	        return
		        @"Not Exists(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
									r1.RestrictedOnDevices = @licenseId ))";
	    }

	    /// <summary>
        /// Gets the softwqre demand filter.
        /// </summary>
        /// <param name="assignmentType">Type of the assignment.</param>
        /// <param name="licenseUsage">The intended license usage.</param>
        /// <returns>Filter expression for demand depending on the given software</returns> 
	    string GetSoftwareDemandFilter(AssignmentType assignmentType, talnerex.LicenseManager.BizLogic.Components.License.LicenseUsage licenseUsage)
	    {
            // Default Assignment (use normal license) or relevant assignment (use same or other software)
	        if (assignmentType == AssignmentType.DefaultLicense)
	        {
                if ((licenseUsage & LicenseUsage.LicenseProvider) == LicenseUsage.LicenseProvider)
	            {
	                // With a license provider, matching is by global software and provider instead
	                // of the exact software id.
	                return " Software.=GlobalSoftware = @globalSoftware And Software.LicenseProvider = @softwareOu";
	            }

                // A default assignment only fills demands for exactly the license's software.
                return "Software = @software";
            }
	        
            // Any other assignment type matches demands whose software takes licenses from the
            // license's software.
            if ((licenseUsage & LicenseUsage.LicenseProvider) == LicenseUsage.LicenseProvider)
			{
                return " Software.=LicensesValidFrom.=GlobalSoftware.ID = @globalSoftware And Software.LicenseProvider = @softwareOu";
			}
	        
            return "Software.LicensesValidFrom.ID = @software";
	    }

	    /// <summary>
        /// Gets the license model demand filter.
        /// </summary>
        /// <param name="licenseUsage">The intended license usage.</param>
        /// <param name="licenseInfo">Infos of the license which usage should be demanded.</param>
        /// <returns>Filter expression for demand depending on the given license model</returns> 
	    string GetLicenseModelDemandFilter(LicenseUsage licenseUsage, LicenseAssignmentInfo licenseInfo)
        { 
            // OEM or LicenseProQualif use Category-Licensemodel as demand (not the original one which is normally a non-consolidating one)
            if ((licenseUsage & LicenseUsage.ChangeLicenseModel) == LicenseUsage.ChangeLicenseModel)
		    { 
                // The literal 1 = 0 matches nothing, so an empty list is returned whenever the
                // license model differs from the software's model.
                if(licenseInfo.LicenseModel != licenseInfo.Software.LicenseModel)
                    return "1 = 0";   // OEM/ProQualif-License are able to fulfill only demands that need a license with the license model of the software

                // Either RecalculateCountAutomatically demand with the corresponding license model -or- a demand with the orignial license model
                return @"RecalculateCountAutomatically = 1 AND LicenseModel <> @licenseModel AND OriginalLicenseModel IS NULL
                        AND EXISTS(Subquery(SPSSoftwareClassRelevantLicenseModels as rlm, rlm.ID, 
											rlm.T(SPSSoftwareClassBase).ID = base.Software AND 
											rlm.LicenseModel = @licenseModel ))";
		    }

            // Without a license model change, a demand must already need exactly this license's
            // model.
            return "LicenseModel = @licenseModel";
        }

	    /// <summary>
        /// Gets the exclusive usage demand filter.
        /// </summary>
        /// <param name="licenseUsage">The intended license usage.</param>
        /// <returns>Filter expression for demand depending on exclusive license usage</returns> 
        string GetExclusiveUsageDemandFilter(talnerex.LicenseManager.BizLogic.Components.License.LicenseUsage licenseUsage)
	    {
            // For exclusive usage, the license's exclusive-usage record must name the demand's
            // target, or the target OU when there is no target, and still have count left over.
            if ((licenseUsage & talnerex.LicenseManager.BizLogic.Components.License.LicenseUsage.Exclusive) == talnerex.LicenseManager.BizLogic.Components.License.LicenseUsage.Exclusive)
		    {
                // We have been called for an exclusive usage, so we need to check if there are any demands for this.
				return @"EXISTS(SUBQUERY(SPSAssetClassLicenseExclusiveUsage as r, r.id,
							r.[Expression-ObjectID] = @licenseObjId AND r.ValidForTarget = ISNULL(base.Target, base.T(SPSCommonClassBase).OU.T(LCMDemandEntityClassBase).ID) AND (r.[Count] - r.AssignedCount) > 0))";
            }

            // A null filter adds no condition, so usage that is not exclusive places no
            // restriction on this.
            return null;
	    }

	    /// <summary>
        /// Gets the organizational structure demand filter.
        /// </summary>
        /// <param name="licenseInfo">Infos of the license which usage should be demanded.</param>
        /// <returns>Filter expression for demand depending the location and OU structure</returns> 
        string GetOrganizationalStructureDemandFilter(LicenseAssignmentInfo licenseInfo)
	    {
	        // Starting from empty means an owner with no locations, no org units and a global cost
	        // center adds no organizational condition.
	        var softwareDemandFilter = string.Empty;
	        var owner = licenseInfo.Owner;

	        if (owner.Locations.Length > 0)
	        {
                // Roaming also accepts demands in child locations of the owner's locations, not
                // only the listed locations themselves.
                softwareDemandFilter = licenseInfo.AllowRoamingByLocation ?
                    softwareDemandFilter.AppendFilterWithAndClause("T(SPSCommonClassBase).Location IN SUBQUERY([Schema-PC-SPSLocationType-SPSCommonClassBase-Location] AS loc, loc.Child, loc.Parent IN (@Locations))") :
                    softwareDemandFilter.AppendFilterWithAndClause("T(SPSCommonClassBase).Location In (@locations)");
            }

	        if (owner.OrgUnits.Length > 0)
	        {
                // Roaming also accepts demands in child org units of the owner's org units.
                softwareDemandFilter = licenseInfo.AllowRoamingByOrgUnit ?
                    softwareDemandFilter.AppendFilterWithAndClause("T(SPSCommonClassBase).OU IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou, ou.Child, ou.Parent IN (@orgUnits))") :
                    softwareDemandFilter.AppendFilterWithAndClause("T(SPSCommonClassBase).OU IN (@orgUnits)");
			}

	        // For the CostCenter: Only add filter if License info doesn't have "global" CC
            if (!owner.CostCenters.Contains(LicenseTransfer.GlobalCostCenterID))
	            softwareDemandFilter = softwareDemandFilter.AppendFilterWithAndClause("T(SPSCommonClassBase).CostCenter IN (@costCenters)");


			return softwareDemandFilter;
	    }

	    #endregion

    }
}
