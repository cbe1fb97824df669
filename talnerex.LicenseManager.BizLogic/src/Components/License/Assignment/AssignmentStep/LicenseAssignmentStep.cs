/*
 * Serves as the base for license-centred assignment steps. The public entry points take a license
 * or its id and hand it to the inherited Assign. The overrides here load a license by id and
 * forward assignment to the abstract AssignDemands hook that each concrete step implements.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep
{
	public abstract class LicenseAssignmentStep : AssignmentStep<LicenseAssignmentInfo>
	{
		public Int32 AssignLicenseDemands(LicenseAssignmentInfo license, ProcessContext ctx)
		{
			return Assign(license, ctx);
		}

		public Int32 AssignLicenseDemands(Guid licenseObjId, ProcessContext ctx)
		{
			return Assign(licenseObjId, ctx);
		}

		protected override LicenseAssignmentInfo GetObjectForAssignment(Guid objectId)
		{
			// The license is looked up by id only, with an empty string and a default demand info
			// as the remaining arguments.
			return LicenseAssignmentInfoProvider.Instance.GetLicenseAssignmentInfo(objectId, String.Empty, default(LicenseDemandAssignmentInfo));
		}

		protected override Int32 AssignObjects(LicenseAssignmentInfo license, ref Int32 assignedCount, ProcessContext ctx)
		{
			return AssignDemands(license, ref assignedCount, ctx);
		}

		protected abstract Int32 AssignDemands(LicenseAssignmentInfo license, ref Int32 assignedCount, ProcessContext ctx);
	}
}
