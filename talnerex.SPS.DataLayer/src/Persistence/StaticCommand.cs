/*
 * Sends reads, dataset fills, security-rule queries and product-version reads and writes to a
 * connector that the base class's GetConnector resolves for a data connector and a connector type.
 * Every call uses the null-conditional operator, so if GetConnector yields null, value-returning
 * methods return null and void methods do nothing. The product-version methods ignore any
 * caller-supplied connector and always use the schema manager's default data connector, passing
 * its database schema and name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence
{
    class StaticCommand : CommandBuilder
    {
        public StaticCommand(SchemaManager schemaManager, SPSTransaction spsTransaction)
            : base(schemaManager, spsTransaction)
        {
        }

        #region Internal methods

        /// <summary>
        /// Callers must be ready for a null reader when no select connector is resolved.
        /// </summary>
        internal DbDataReader ExecuteReader(SchemaDataConnector dataConnector, DbCommand dbCommand,
            CommandBehavior behavior = CommandBehavior.Default)
        {
            var connector = GetConnector<ISelectConnector>(dataConnector, ConnectorType.Select);
            return connector?.ExecuteReader(dbCommand, behavior);
        }

        /// <summary>
        /// The startRecord and maxRecords values, whose defaults are -1 and 0, are passed through
        /// unchanged, together with a new SPSParameterCollection created on each call.
        /// </summary>
        internal void FillDataSet(SchemaDataConnector dataConnector, DbCommand sqlCommand, IMaterializer result, int startRecord = -1, int maxRecords = 0)
        {
            var connector = GetConnector<ISelectConnector>(dataConnector, ConnectorType.Select);
            connector?.FillDataSet(sqlCommand, result, new SPSParameterCollection(), startRecord, maxRecords);
        }


        /// <summary>
        /// Uses the QuerySecurity connector type, which is also used by the two dimension-rule
        /// queries below.
        /// </summary>
        internal AttributeSecurityDenyRules QueryAttributeSecurity(SchemaDataConnector dataConnector)
        {
            var connector = GetConnector<ISecurityQueryConnector>(dataConnector, ConnectorType.QuerySecurity);
            return connector?.QueryAttributeSecurity();
        }

        internal ReadDimensionRules QueryReadDimensionRules(SchemaDataConnector dataConnector, Guid userId)
        {
            var connector = GetConnector<ISecurityQueryConnector>(dataConnector, ConnectorType.QuerySecurity);
            return connector?.QueryReadDimensionRules(userId);
        }


        internal IDictionary<Guid, AccessTupel> QueryDimensionRulesNoCommonClass(SchemaDataConnector dataConnector, Guid userId)
        {
            var connector = GetConnector<ISecurityQueryConnector>(dataConnector, ConnectorType.QuerySecurity);
            return connector?.QueryDimensionRulesNoCommonClass(userId);
        }

        internal string GetProductVersion()
        {
            var connector = GetConnector<IStaticQueryConnector>(_schemaManager.DefaultDataConnector, ConnectorType.StaticQuery);
            return connector?.GetProductVersion(_schemaManager.DefaultDataConnector.DatabaseSchema, _schemaManager.DefaultDataConnector.DatabaseName);
        }

        /// <summary>
        /// Writes through the same default connector, schema and database that GetProductVersion
        /// reads from, so a value set here is looked up in the same place.
        /// </summary>
        internal void SetProductVersion(string version)
        {
            var connector = GetConnector<IStaticQueryConnector>(_schemaManager.DefaultDataConnector, ConnectorType.StaticQuery);
            connector?.SetProductVersion(version, _schemaManager.DefaultDataConnector.DatabaseSchema, _schemaManager.DefaultDataConnector.DatabaseName);
        }
        #endregion
    }
}
