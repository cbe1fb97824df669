using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Rows kept one per software product: the key column names the product of a row.
    /// </summary>
    public class SoftwareProductMap : List<DataRow>
    {
        private readonly string _keyColumn;

        public SoftwareProductMap(string keyColumn)
        {
            _keyColumn = keyColumn;
        }

        public bool Contains(Guid product)
        {
            return IndexOf(product) >= 0;
        }

        /// <summary>
        /// Position of the row of the product, or -1.
        /// </summary>
        public int IndexOf(Guid product)
        {
            return FindIndex(row => ConvertHelper.ParseGuid(row[_keyColumn], Guid.Empty) == product);
        }
    }
}
