/*
 * Carries one source demand record. Id, target, language and license model are readonly and set
 * once by the constructor. Org unit, cost center and location stay writable so the dimension path
 * can replace one of them after construction.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule.DemandsCreation
{
	internal class SourceDemandInfo
	{
		public SourceDemandInfo(Guid id, Guid target, int language, Guid licenseModel, Guid organizationalUnit, Guid costCenter, Guid location)
		{
			Id = id;
			Target = target;
			Language = language;
			LicenseModel = licenseModel;
			OrganizationalUnit = organizationalUnit;
			CostCenter = costCenter;
			Location = location;
		}

		public readonly Guid Id;

		public readonly Guid Target;

		public readonly int Language;

		public readonly Guid LicenseModel;

        public Guid OrganizationalUnit;

        public Guid CostCenter;

        public Guid Location;
    }
}
