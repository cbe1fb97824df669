using System;
using System.Collections.Generic;
using System.Globalization;
using talnerex.SPS.DataLayer.Persistence;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Adds the order and range extensions.
    /// </summary>
    public class FragmentRequestExtensionOrdered : FragmentRequestExtension
    {
        private int _count;
        private int _start;
        private string[] _orderBy;

        /// <summary>
        /// Adds the column in ascending order when it is not already among the sort columns,
        /// compared without regard to case, so paging gets a stable order. Null or empty input
        /// returns null. Example: {"Name","DESC"} with "ID" gives {"Name","DESC","ID","ASC"}.
        /// </summary>
        internal static string[] AddColumnToOrderBy(string[] orderBy, string columnName)
        {
            string[] result = null;
            if (orderBy != null && orderBy.Length > 0)
            {
                var columnInOrderByColumns = false;
                // Only even indexes hold column names; odd ones hold directions.
                for (var i = 0; i < orderBy.Length; i += 2)
                    if (orderBy[i] != null)
                        if (string.Compare(orderBy[i], columnName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            columnInOrderByColumns = true;
                            break;
                        }

                if (columnInOrderByColumns == false)
                {
                    result = new string[orderBy.Length + 2];
                    orderBy.CopyTo(result, 0);
                    result[orderBy.Length] = columnName;
                    result[orderBy.Length + 1] = "ASC";
                }
                else
                {
                    // Returns a copy in both cases, so the caller's array is never the one
                    // returned.
                    result = new string[orderBy.Length];
                    orderBy.CopyTo(result, 0);
                }
            }

            return result;
        }
        
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestExtensionOrdered"/> class.
        /// </summary>
        public FragmentRequestExtensionOrdered()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestExtensionOrdered"/> class.
        /// </summary>
        /// <param name="pageSize">Number of Rows to calculate for the Result. -1 for all results</param>
        /// <param name="startFrom">Begin row to calculate</param>
        /// <param name="orderBy">array of columns to order by, every second item should be asc or desc</param>
        public FragmentRequestExtensionOrdered(int pageSize, int startFrom, params string[] orderBy)
        {
            this._count = pageSize;
            this._start = startFrom;
            this._orderBy = orderBy;
        }

        #endregion constructor

        #region public

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return this._count;
            }

            set
            {
                this._count = value;
            }
        }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public int Start
        {
            get
            {
                return this._start;
            }

            set
            {
                this._start = value;
            }
        }

        /// <summary>
        /// Gets or sets the order by.
        /// </summary>
        /// <value>The order by.</value>
        public string[] OrderBy
        {
            get
            {
                return this._orderBy;
            }

            set
            {
                this._orderBy = value;
            }
        }

        #endregion public

        internal override void AddAdditionalPropertiesToExpressionQuery(ExpressionQuery fragmentExpressionQuery)
        {
            base.AddAdditionalPropertiesToExpressionQuery(fragmentExpressionQuery);
            // With ID present it serves as a tie-breaker, so rows cannot move between pages when
            // sort values are equal.
            if (fragmentExpressionQuery.ColumnExpressions.Contains("ID"))
                fragmentExpressionQuery.AddOrderBy(
                    this._count, this._start, FragmentRequestExtensionOrdered.AddColumnToOrderBy(this._orderBy, "ID"));
            else
                fragmentExpressionQuery.AddOrderBy(this._count, this._start, this._orderBy);
        }
    }
}
