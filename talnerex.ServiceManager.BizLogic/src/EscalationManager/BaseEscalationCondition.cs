using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Valnonex.Common;

using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    ///     The base escalation condition.
    /// </summary>
    internal abstract class BaseEscalationCondition
    {
        /// <summary>
        ///     The execute.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        ///     The load data.
        /// </summary>
        /// <param name="columns">
        ///     The columns.
        /// </param>
        /// <param name="whereExpression">
        ///     The where expression.
        /// </param>
        /// <param name="rowConverter">
        ///     The row converter.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable" />.
        /// </returns>
        protected static IEnumerable<T> LoadData<T>(string columns, string whereExpression, Func<DataRow, T> rowConverter)
        {
            // Reads at ReadUncommitted, so rows from transactions that are still open can be seen.
            using (var trans = new SPSTransactionScope(SPSTransactionScopeOption.Required, new SPSTransactionOptions(IsolationLevel.ReadUncommitted)))
            {
                // Select is lazy, so rows are converted only when the caller enumerates the
                // result, which happens after the scope has been disposed.
                var data = FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId, columns, whereExpression).Rows.Cast<DataRow>().Select(rowConverter);
                trans.Complete();
                return data;
            }
        }
    }
}
