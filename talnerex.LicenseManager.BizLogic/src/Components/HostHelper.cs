using System;
using System.Data;
using Valnonex.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic
{
    /// <summary>
    /// Finds the account of a user and the computer of a host by their names.
    /// </summary>
    internal static class HostHelper
    {
        /// <summary>
        /// The ID of the account named like the identity; Guid.Empty when there is none.
        /// </summary>
        public static Guid ResolveUser(IdentityInfo identity)
        {
            return FindByName("SPSAccountClassBase", "ID", identity.Name);
        }

        /// <summary>
        /// The object id of the computer named like the host; Guid.Empty when there is none.
        /// Hosts are only looked up here, never created.
        /// </summary>
        public static Guid GetHostId(IdentityInfo identity, bool create)
        {
            if (create)
                throw new NotSupportedException("Hosts are not created here.");
            return FindByName("SPSComputerClassBase", "[Expression-ObjectID]", identity.Name);
        }

        private static Guid FindByName(string className, string idColumn, string name)
        {
            if (string.IsNullOrEmpty(name))
                return Guid.Empty;
            var request = new FragmentRequestBase(className, ColumnSelectOption.List, idColumn + " AS Id");
            request.SuppressSecurityColumns = true;
            request.Where = "Name = @Name";
            request.AsqlParameters.Add("@Name", name);
            request.Load();
            DataTable table = request.DataSet.Tables[request.SelectTableName];
            return table.Rows.Count == 0 ? Guid.Empty : ConvertHelper.ParseGuid(table.Rows[0]["Id"], Guid.Empty);
        }
    }
}
