/*
 * Carries a security type, a view name and three GUID lists for allowed, unrestricted and denied
 * types.
 */
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Security
{
    internal class SqlReadSecurity : ISqlReadSecurity
    {
        internal SqlReadSecurity(SqlSecurityType type, string viewName) : this(type, viewName, null, null)
        {
        }

        /// <summary>
        /// Null arrays give empty lists, and the arrays are copied into new lists. Because
        /// deniedTypes is a params array, omitting it yields an empty array rather than null, so
        /// the short constructor leaves all three lists empty.
        /// </summary>
        internal SqlReadSecurity(SqlSecurityType type, string viewName, Guid[] allowedTypes, Guid[] unrestrictedTypes, params Guid[] deniedTypes)
        {
            this.Type = type;

            this.ViewName = viewName;
            this.AllowedTypes = new List<Guid>();
            if (allowedTypes != null)
            {
                this.AllowedTypes.AddRange(allowedTypes);
            }

            this.UnrestrictedTypes = new List<Guid>();
            if (unrestrictedTypes != null)
            {
                this.UnrestrictedTypes.AddRange(unrestrictedTypes);
            }

            this.DeniedTypes = new List<Guid>();
            if (deniedTypes != null)
            {
                this.DeniedTypes.AddRange(deniedTypes);
            }
        }

        public SqlSecurityType Type { get; }

        public string ViewName { get; }

        public List<Guid> AllowedTypes { get; }

        public List<Guid> DeniedTypes { get; }

        public List<Guid> UnrestrictedTypes { get; }
    }
}
