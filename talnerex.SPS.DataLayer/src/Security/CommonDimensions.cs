using System;
using System.Configuration;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// The global org unit, location and cost center that objects without a tenant dimension get: their
    /// fragment ids (appSettings "talnerex.SPS.DataLayer-globalOrgUnitID" / -globalLocationID / -globalCostCenterID;
    /// the org unit defaults to the installation's global org unit) and their object ids, read from the database.
    /// </summary>
    public static class CommonDimensions
    {
        private static Guid? _orgUnitObjectId, _locationObjectId, _costCenterObjectId;

        public static Guid GlobalOrgUnitID => Setting("globalOrgUnitID", "4df735f2-b4bc-4ce8-92ee-60f40fcf5653");

        public static Guid GlobalLocationID => Setting("globalLocationID", null);

        public static Guid GlobalCostCenterID => Setting("globalCostCenterID", null);

        public static Guid GlobalOrgUnitObjectID => (_orgUnitObjectId ?? (_orgUnitObjectId = ObjectId("SPSOrgUnitClassBase", GlobalOrgUnitID))).Value;

        public static Guid GlobalLocationObjectID => (_locationObjectId ?? (_locationObjectId = ObjectId("SPSLocationClassBase", GlobalLocationID))).Value;

        public static Guid GlobalCostCenterObjectID => (_costCenterObjectId ?? (_costCenterObjectId = ObjectId("SPSCostCenterClassBase", GlobalCostCenterID))).Value;

        private static Guid Setting(string name, string defaultValue)
        {
            Guid id;
            return Guid.TryParse(ConfigurationManager.AppSettings["talnerex.SPS.DataLayer-" + name] ?? defaultValue, out id) ? id : Guid.Empty;
        }

        private static Guid ObjectId(string className, Guid fragmentId)
        {
            if (fragmentId == Guid.Empty)
                return Guid.Empty;
            object value = ClassReader.GetValue(className, fragmentId, "[Expression-ObjectID]");
            return value is Guid ? (Guid)value : Guid.Empty;
        }
    }
}
