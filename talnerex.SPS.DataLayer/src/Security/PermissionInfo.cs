using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// Read permissions of a user as SQL, for statements written by hand (stored procedures,
    /// direct commands): the same row restriction the data layer appends to its own queries.
    /// Also the dimensions (org unit, location, cost center) in which a user may create objects of a type:
    /// a user who is not secured, or whose rules grant insert on the type without dimension rules, may create
    /// it anywhere (one set of empty dimensions, callers fill the global ones); denied, or left to dimension
    /// rules: no set.
    /// </summary>
    public class PermissionInfo
    {
        public PermissionInfo(Guid typeId, List<DimensionSet> allowedDimensions)
        {
            TypeId = typeId;
            AllowedDimensions = allowedDimensions;
        }

        public Guid TypeId { get; private set; }

        public List<DimensionSet> AllowedDimensions { get; private set; }

        public static PermissionInfo GetAllowedDimensions(Guid typeId)
        {
            if (!SecurityHelper.IsSecuredUser)
                return new PermissionInfo(typeId, new List<DimensionSet> { new DimensionSet(Guid.Empty, Guid.Empty, Guid.Empty) });
            return GetAllowedDimensions(typeId, SecurityHelper.GetCurrentUserFragmentId);
        }

        public static PermissionInfo GetAllowedDimensions(Guid typeId, Guid userId)
        {
            var dimensions = new List<DimensionSet>();
            SecurityManager securityManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext().SecurityManager;
            AccessTupel access = securityManager != null ? securityManager.GetNoDimensionSecurity(typeId, userId) : null;
            if (access == null || access.Insert == Access.Grant)
                dimensions.Add(new DimensionSet(Guid.Empty, Guid.Empty, Guid.Empty));
            return new PermissionInfo(typeId, dimensions);
        }

        /// <summary>
        /// The restriction for the current user.
        /// </summary>
        public static string GetSecurityWhereCondition(string className, Guid[] typeIds, string tableAlias) =>
            GetSecurityWhereCondition(className, typeIds, tableAlias, SecurityHelper.GetCurrentUserFragmentId);

        /// <summary>
        /// The SQL condition on the table alias that keeps the rows of the class (limited to the
        /// given types, all types of the class when none) that the user may read; empty when the
        /// class needs no read security or security is not in force, "1=0" when nothing may be read.
        /// </summary>
        public static string GetSecurityWhereCondition(string className, Guid[] typeIds, string tableAlias, Guid userFragmentId)
        {
            var schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
            var objectClass = schemaManager.GetClass(className);
            if (objectClass == null)
                throw new SPSDataEngineException(typeof(PermissionInfo), "ClassNameNotFound", new object[] { className });

            if (!schemaManager.IsSecurityInitialized || schemaManager.SecurityManager == null
                || !SecurityHelper.IsSecurable(objectClass) || !SecurityHelper.NeedsReadSecurity(objectClass))
                return string.Empty;

            var builder = new SecurityWhereBuilder(objectClass, false, typeIds, null);
            return builder.RestrictionStatement(tableAlias, "dbo", schemaManager.SecurityManager, userFragmentId) ?? string.Empty;
        }
    }
}
