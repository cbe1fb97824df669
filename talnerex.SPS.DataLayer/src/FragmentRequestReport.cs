using System.Data;
using Valnonex.Common;
using talnerex.SPS.DataLayer.Persistence;
using static talnerex.SPS.DataLayer.Persistence.Connector.DataCommand;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer {
    /// <summary>
    ///A FragmentRequest for selecting without set.MAX_ROWS Limitation.
    /// This FragmentRequest is used to select data read-only
    /// selecting without set.MAX_ROWS limitation, standard security and filter applied
    ///  Do not ask for InstanceId (ID), Timestamp, TypeID columns.
    /// </summary>
    public class FragmentRequestReport : FragmentRequestBase {
        /// <summary>
        /// Executes a select according to the parameters again the central schema.
        /// </summary>
        /// <param name="classId">the identifier of class of start object, should be in the restrictToTypeIds</param>
        /// <param name="columns">The additional columns only comma delimiter!</param>
        /// <param name="where">Additional techical where clause.
        /// Be sure put no user input strings into this expression or test very well!</param>
        /// <param name="count">Max count.</param>
        /// <param name="start">First index of object which would be evaluated.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="restrictToTypeIds">By datalayer not interpreted, common is to delivered as it is to BackendNet,</param>
        /// <returns>The result of the query as System.Data.DataTable</returns>
        public  static DataTable BasicLoad(System.Guid classId, string columns, string where,
                                          int count, int start, string[] orderBy, System.Guid[] restrictToTypeIds) {
            // Retry is applied only when no transaction is active; each try runs in its own scope,
            // which commits only when the load returns without error.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () => {
                DataTable dt;
                using (var scope = new SPSTransactionScope()) {
                    dt = BasicLoad(classId, columns, @where, count, start, orderBy, restrictToTypeIds, SPSTransaction.Current);
                    scope.Complete();
                }
                return dt;
            }
                );
        }
        /// <summary>
        /// Executes a select according to the parameters again the central schema.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <param name="columns">The additional columns.</param>
        /// <param name="where">Additional techical where clause.
        /// Be sure put no user input strings into this expression or test very well!</param>
        /// <param name="count">The count.</param>
        /// <param name="start">The start.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="restrictToTypeIds">restrictToTypeIds.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>The result of the query as System.Data.DataTable</returns>

        public static DataTable BasicLoad(System.Guid classId, string columns, string where,
            int count, int start, string[] orderBy, System.Guid[] restrictToTypeIds, SPSTransaction transaction) {
            // count, start and orderBy reach the query through the ordering extension, as in the
            // base class's BasicLoad.
            var request = new FragmentRequestReport(classId, columns);
            request.AddExtension(new FragmentRequestExtensionOrdered(count, start, orderBy));
            return BasicLoad(request, where, restrictToTypeIds, transaction);
        }


        /// <summary>
        /// Executes a select according to the parameters again the central schema.
        /// </summary>
        /// <param name="classId">the identifier of class of start object, should be in the restrictToTypeIds</param>
        /// <param name="columns">The additional columns only comma delimiter!</param>
        /// <param name="where">Additional techical where clause.
        /// Be sure put no user input strings into this expression or test very well!</param>
        /// <returns>The result of the query as System.Data.DataTable</returns>
        public static DataTable SimpleLoad(System.Guid classId, string columns, string where) {
            // Same retry and own-scope pattern as BasicLoad.
            return TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, () => {
                DataTable dt;
                using (var scope = new SPSTransactionScope()) {
                    dt = SimpleLoad(classId, columns, where, SPSTransaction.Current);
                    scope.Complete();
                }
                return dt;
            }
                );
        }
        /// <summary>
        /// Executes a select according to the parameters again the central schema.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <param name="columns">The additional columns.</param>
        /// <param name="where">Additional techical where clause.
        /// Be sure put no user input strings into this expression or test very well!</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>The result of the query as System.Data.DataTable</returns>
        public static DataTable SimpleLoad(System.Guid classId, string columns, string where, SPSTransaction transaction) {
            // Always runs with security applied.
            return SimpleLoad(new FragmentRequestReport(classId, columns), @where, transaction, IsSecured.Secured);
        }

        /// <summary>
        /// Create a FragmentRequestReport from the given class ID and additional selection columns.
        /// </summary>
        /// <param name="classId">The class ID.</param>
        /// <param name="additionalColumns">The additional selection columns comma delimited.</param>
        public FragmentRequestReport(System.Guid classId, string additionalColumns)
            : base(classId, ColumnSelectOption.List, additionalColumns) {
        }


        /// <summary>
        /// Construktor for constructing from a given string serialisation.
        /// </summary>
        /// <param name="value">The string that represents the serialized.</param>
        /// <param name="pos">The current read position.</param>
        internal FragmentRequestReport(string value, ref int pos)
            : base(value, ref pos) {
        }

        /// <summary>
        /// Gets a value indicating whether [report only query].
        /// </summary>
        /// <value><c>true</c> if [report only query]; otherwise, <c>false</c>.</value>
        internal override bool ReportOnlyQuery {
            // Marks the request as read-only report output.
            get { return true; }
        }

        internal override void AddTableExtendedProperties() {
            base.AddTableExtendedProperties();
            var dt = DataSet.Tables[SelectTableName];
            if (dt == null) return;
            // Callers see the result table as read-only; nothing is set when the select table is
            // absent.
            dt.ExtendedProperties["TableAccessType"] = DataItemPropertyHelper.TableType.ReadOnly.ToString();
        }

        /// <summary>
        /// Prepares the build command.
        /// </summary>
        internal override void PrepareBuildCommand() {
            // The caller's where text is used as the final where expression before the base builds
            // the command.
            WhereExpressionFinal = WhereExpression;

            base.PrepareBuildCommand();
        }
    }
}
