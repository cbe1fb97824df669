/*
 * Describes a query: a base schema entry, its columns and a root where group. Columns and Where
 * are created on first read, so callers can add to them without null checks. An untouched Where
 * produces empty where text.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data.Query
{
    [Serializable]
    public class QueryDefinition
    {
        private QueryColumnCollection _columns;
        private ConditionGroup _where;

        public Contracts.Platform.Schema.DataContracts.SchemaEntry BaseSchemaEntry { get; set; }

        public QueryColumnCollection Columns => this._columns ?? (this._columns = new QueryColumnCollection());
        public ConditionGroup Where => this._where ?? (this._where = new ConditionGroup());
    }
}
