using System;
using System.Data;
using System.Linq;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.Persistence.Contracts
{
    public static class DbProviderExtensions
    {
        /// <summary>
        /// Runs a service call of the UI in one transaction of the provider: completed when the
        /// call returns, rolled back when it throws.
        /// </summary>
        public static T RunInUiTransaction<T>(this IDbProvider dbProvider, Func<T> action)
        {
            if (dbProvider == null)
                throw new ArgumentNullException(nameof(dbProvider));
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            using (var scope = dbProvider.GetTransactionScope())
            {
                var result = action();
                scope.Complete();
                return result;
            }
        }

        /// <summary>
        /// The rows of the query, each projected to a value.
        /// </summary>
        public static T[] GetData<T>(this IDbProvider dbProvider, string tableName, string columns, string whereExpression, Func<DataRow, T> projection)
        {
            return dbProvider.GetData(tableName, columns, whereExpression).Rows.Cast<DataRow>().Select(projection).ToArray();
        }

        /// <summary>
        /// The rows of the query with the options' condition, in the options' order (columns of
        /// the result) and at most Top of them (0: all), each projected to a value.
        /// </summary>
        public static T[] GetData<T>(this IDbProvider dbProvider, string tableName, string columns, QueryOptions options, Func<DataRow, T> projection)
        {
            DataTable table = dbProvider.GetData(tableName, columns, options?.WhereExpression);
            var view = table.DefaultView;
            if (options?.OrderBy != null && options.OrderBy.Length > 0)
                view.Sort = string.Join(", ", options.OrderBy.Select(order => $"[{order.Column}] {(order.Type == OrderType.Desc ? "DESC" : "ASC")}"));
            var rows = view.Cast<DataRowView>().Select(rowView => rowView.Row);
            if (options != null && options.Top > 0)
                rows = rows.Take(options.Top);
            return rows.Select(projection).ToArray();
        }
    }

    /// <summary>
    /// Condition, order and row limit of a query of the provider.
    /// </summary>
    public class QueryOptions
    {
        public int Top { get; set; }

        public Order[] OrderBy { get; set; }

        public string WhereExpression { get; set; }
    }

    /// <summary>
    /// A column a query result is ordered by.
    /// </summary>
    public class Order
    {
        public string Column { get; set; }

        public OrderType Type { get; set; }
    }

    public enum OrderType
    {
        Asc,
        Desc
    }
}
