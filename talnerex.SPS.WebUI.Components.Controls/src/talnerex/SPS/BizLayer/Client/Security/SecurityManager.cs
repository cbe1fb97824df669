using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.BizLayer.Client.Security
{
    /// <summary>What the current user may do, as the web UI asks it.</summary>
    public class SecurityManager
    {
        private static readonly SecurityManager _instance = new SecurityManager();

        public static SecurityManager Instance
        {
            get { return _instance; }
        }

        /// <summary>The user may create objects of the type in at least one set of dimensions.</summary>
        public bool CanCreate(Guid typeId)
        {
            PermissionInfo permissions = PermissionInfo.GetAllowedDimensions(typeId);
            return permissions.AllowedDimensions.Count > 0;
        }

        /// <summary>
        /// The user may use the tabulator (navigation tab, quick start item): its record
        /// (SPSContentClassTabulator) loads under the user's read security.
        /// </summary>
        public bool IsTabAllowed(Guid tabulatorId)
        {
            var request = new FragmentRequestBase("SPSContentClassTabulator", ColumnSelectOption.Basic, "");
            request.Where = string.Format("[Expression-ObjectID] = '{0}'", tabulatorId);
            request.Load();
            return request.DataSet.Tables.Count > 0 && request.DataSet.Tables[0].Rows.Count > 0;
        }
    }
}
