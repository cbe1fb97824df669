using System;
using System.Data;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Queries of a class addressed by its class id.
    /// </summary>
    public static class ClassIdExtensions
    {
        /// <summary>
        /// The columns of the class's fragments that match the condition (see FragmentRequestBase.SimpleLoad).
        /// </summary>
        public static DataTable SimpleLoad(this Guid classId, string columns, string where) =>
            FragmentRequestBase.SimpleLoad(classId, columns, where);
    }
}
