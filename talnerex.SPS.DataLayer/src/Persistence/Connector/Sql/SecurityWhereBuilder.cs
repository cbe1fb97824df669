/*
 * Produces SQL predicate text that limits an object class's rows to those the current user may
 * read, to a set of type ids, or to both. AppendWhereReadRestriction is the entry point. When
 * security applies, RestrictionStatement gets the SQL security description from the
 * SecurityManager and turns it into EXISTS checks against a security view, a type filter, or
 * "1=0". When that yields nothing, the explicit restrict-to type ids are used instead. The result
 * is appended with AND to the caller's where text. GetSecured lets expression builders lower their
 * own security flag to Secured.Not when the query is not secured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class SecurityWhereBuilder
    {
        private readonly ObjectClass _queryObjectClass;
        private readonly bool _useArchiveSchema;
        private readonly Guid[] _restrictToTypeIds;
        private readonly SPSParameterCollection _parameters;
        /// <summary>
        /// Applies the restriction even when IsSecuredQuery is false. The class must still be
        /// securable.
        /// </summary>
        public bool ForceSecurity { get; set; }

        public SecurityWhereBuilder(ObjectClass queryObjectClass, bool useArchiveSchema, Guid[] restrictToTypeIds, SPSParameterCollection parameters)
        {
            _queryObjectClass = queryObjectClass;
            _useArchiveSchema = useArchiveSchema;
            _restrictToTypeIds = restrictToTypeIds;
            _parameters = parameters;
            ForceSecurity = false;
        }

        internal void AppendWhereReadRestriction(StringBuilder whereBuilder, string baseTableAlias, IsSecured isSecuredQuery, string schema)
        {
            // Uses the current user's fragment id as the identity for the read check.
            AppendWhereReadRestriction(whereBuilder, baseTableAlias, isSecuredQuery, SecurityHelper.GetCurrentUserFragmentId, schema);
        }

        internal void AppendWhereReadRestriction(StringBuilder whereBuilder, string baseTableAlias, IsSecured isSecuredQuery, Guid userFragmentId, string schema)
        {
            string whereStatement = null;

            SecurityManager securityManager = _queryObjectClass.SchemaManager.SecurityManager;
            // Security applies when the query is secured or forced, and the class is securable.
            if ((IsSecuredQuery(isSecuredQuery) || ForceSecurity) && SecurityHelper.IsSecurable(_queryObjectClass))
            {
                whereStatement = RestrictionStatement(baseTableAlias, schema, securityManager, userFragmentId, _parameters);
            }
            // The type-id fallback runs only when security produced no text. For example, an
            // unsecured query with restrictToTypeIds {A, B} gets just a type filter for A and B.
            if (string.IsNullOrEmpty(whereStatement) && _restrictToTypeIds != null && _restrictToTypeIds.Length > 0)
            {
                whereStatement = GetRestrictedTypeIdStatement(baseTableAlias, _restrictToTypeIds);
            }
            if (!string.IsNullOrEmpty(whereStatement))
            {
                if (whereBuilder.Length > 0)
                    whereBuilder.Append(" AND ");
                whereBuilder.Append(whereStatement);
            }
        }

        internal string RestrictionStatement(string baseAlias, string schema, SecurityManager schemaManagerSecurityManager, Guid userFragmentId, SPSParameterCollection parameters = null)
                    {
                        // Explicit restrict-to ids replace the class's own used-in type ids when
                        // asking for the security description.
                        var usedInTypeIds = _restrictToTypeIds != null && _restrictToTypeIds.Length > 0 ? _restrictToTypeIds : SchemaHelper.GetUsedInTypeIds(_queryObjectClass);
                        string securityStatement = null;

                        var sqlSecurity = schemaManagerSecurityManager.GetSqlSecurity(usedInTypeIds, userFragmentId);
                        // Builds a filter for types readable without the view check: unrestricted
                        // types minus denied types, each narrowed to the class's used-in types.
                        var typeRestrictedStatement = GetRestrictedTypeIdStatement(baseAlias, GetAffectedTypes(sqlSecurity.UnrestrictedTypes), GetAffectedTypes(sqlSecurity.DeniedTypes));
                        if (sqlSecurity.Type == SqlSecurityType.ViewBased)
                        {
                            string userId;
                            // The user id is written as a parameter name only when the
                            // collection's CurrentUserID holds this same id. Otherwise it is
                            // written as a quoted literal.
                            if (parameters != null)
                            {
                                var parameterValue = parameters.GetParameterValue("CurrentUserID");
                                if (userFragmentId.Equals(parameterValue))
                                {
                                    userId = parameters.GetParameterName("CurrentUserID");
                                }
                                else
                                {
                                    userId = $"'{userFragmentId}'";
                                }
                            }
                            else
                            {
                                userId = $"'{userFragmentId}'";
                            }

                            var affectedTypes = GetAffectedTypes(sqlSecurity.AllowedTypes);
                            // No allowed types gives "1=0". Six or more give a single EXISTS with
                            // a TypeID IN list. One to five give one EXISTS per type, joined with
                            // OR, such as "(EXISTS(... TypeID='a') OR EXISTS(... TypeID='b'))".
                            securityStatement = affectedTypes.Length == 0
                                            ? "1=0" //no objects are visible, query needs to be stopped
                                            : affectedTypes.Length > 5
                                                    ? "EXISTS(SELECT * FROM [" + schema + "].[" + sqlSecurity.ViewName + "] WHERE [Read]=1 AND ObjectID " + GetSecurityObjectIdStatement(baseAlias) + " AND UserID=" + userId + " AND " + GetSecurityTypeIdStatement(sqlSecurity.AllowedTypes) + ")"
                                                    : "("+string.Join(" OR ", affectedTypes.Select(allowedType => "EXISTS(SELECT * FROM [" + schema + "].[" + sqlSecurity.ViewName + "] WHERE [Read]=1 AND " + $"ObjectID {GetSecurityObjectIdStatement(baseAlias)} AND UserID={userId} AND TypeID='{allowedType}')"))+")";

                            // Rows of unrestricted types pass without the view check.
                            if (!String.IsNullOrEmpty(typeRestrictedStatement))
                            {
                                securityStatement = $"({securityStatement} OR ({typeRestrictedStatement}))";
                            }
                        }
                        else if (sqlSecurity.Type == SqlSecurityType.TypeRestricted)
                        {
                            // Can be empty when no type filter is needed.
                            // AppendWhereReadRestriction then falls back to the restrict-to ids.
                            securityStatement = typeRestrictedStatement;
                        }
                        else if (sqlSecurity.Type == SqlSecurityType.Deny)
                        {
                            securityStatement = "1=0"; //no objects are visible, query needs to be stopped
                        }
                        // Stays null for any other security type, which also leads to the
                        // restrict-to fallback.
                        return securityStatement;
                    }

        internal bool IsSecuredQuery(IsSecured isSecuredQuery)
        {
            // All three must hold: the query asks for security, the class needs read security, and
            // the current user is secured.
            return isSecuredQuery == IsSecured.Secured &&
                SecurityHelper.NeedsReadSecurity(_queryObjectClass) && SecurityHelper.IsSecuredUser;
        }

        internal Secured GetSecured(Secured secured, IsSecured isSecuredQuery)
        {
            // A non-secured query always downgrades the requested level to Secured.Not.
            if (IsSecuredQuery(isSecuredQuery) || ForceSecurity)
                return secured;
            return Secured.Not;
        }


        /// <summary>
        /// Returns no filter when nothing is denied and the allowed ids match the class's used-in
        /// type table exactly.
        /// </summary>
        private string GetRestrictedTypeIdStatement(string tableAlias, Guid[] usedInTypeIds, Guid[] deniedTypeIds)
        {
            if ((deniedTypeIds == null || deniedTypeIds.Length == 0) && AreTheSameTypes(usedInTypeIds, _queryObjectClass.UsedInTypeTable))
                return "";

            string allowed = GetRestrictedTypeIdStatement(tableAlias, usedInTypeIds);
            string denied = GetRestrictedTypeIdStatement(tableAlias, deniedTypeIds);

            // An empty allowed filter means nothing may be read, giving "1=0". With allowed {A}
            // and denied {B} the result is "<A filter> AND NOT (<B filter>)".
            if (allowed == "")
                return "1=0";
            else if (denied == "")
                return allowed;
            else
                return allowed + " AND NOT (" + denied + ")";
        }

        /// <summary>
        /// Treats the two as equal when their counts match and each contains every id of the other.
        /// </summary>
        private bool AreTheSameTypes(ICollection<Guid> usedInTypeIds, SchemaClassTable<ObjectType> usedInTypeTable)
        {
            if (usedInTypeIds.Count == usedInTypeTable.Count)
            {
                if (usedInTypeIds.Any(usedInTypeId => !usedInTypeTable.Contains(usedInTypeId)))
                {
                    return false;
                }

                if (usedInTypeTable.Select(t => t.ID).Any(id => !usedInTypeIds.Contains(id)))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the filter in one of three schema forms: a TypeID IN list, used-in columns tested
        /// with IS NOT NULL and joined by OR, or "1=1" for a type-class request. With ids a and b
        /// on alias T-0, the first form gives " [T-0].TypeID IN ('a','b')". Null or empty ids give
        /// an empty string.
        /// </summary>
        private string GetRestrictedTypeIdStatement(string tableAlias, Guid[] usedInTypeIds)
        {
            StringBuilder expression = new StringBuilder();
            StringBuilder statementBuilder = new StringBuilder();
            if (usedInTypeIds != null && usedInTypeIds.Length != 0)
            {
                string localAlias = tableAlias;

                // Language-class queries filter on a separate "-LC" alias, which the EXISTS below
                // joins back to the base row.
                if (SchemaHelper.NeedsLanguageClassQuery(_queryObjectClass))
                {
                    localAlias = tableAlias + "-LC";
                }

                bool first = true;
                foreach (Guid usedInTypeId in usedInTypeIds)
                {
                    if (SchemaHelper.NeedTypeIdRestriction(_queryObjectClass))
                    {
                        if (!first)
                            statementBuilder.Append(",");
                        first = false;
                        statementBuilder.AppendFormat("'{0}'", usedInTypeId);
                    }
                    else if (SchemaHelper.NeedUsedInTypeRestriction(_queryObjectClass))
                    {
                        string usedInTypeColumn = SchemaHelper.GetUsedInTypeColumn(_queryObjectClass, usedInTypeId);
                        // Types without a used-in column are skipped. If every type is skipped, no
                        // filter is written.
                        if (string.IsNullOrEmpty(usedInTypeColumn))
                        {
                            continue;
                        }
                        if (!first)
                            statementBuilder.Append(" OR " );
                        first = false;
                        statementBuilder.AppendFormat("[{0}].{1} IS NOT NULL", localAlias, usedInTypeColumn);
                    }
                }

                if (SchemaHelper.NeedTypeIdRestriction(_queryObjectClass))
                {
                    expression.AppendFormat(" [{0}].TypeID IN ({1})", localAlias, statementBuilder);
                }
                else if (SchemaHelper.NeedUsedInTypeRestriction(_queryObjectClass))
                {
                    if (statementBuilder.Length != 0)
                    {
                        expression.AppendFormat("({0})", statementBuilder);
                    }
                }
                else if (SchemaHelper.IsTypeClassRequest(_queryObjectClass, usedInTypeIds))
                {
                    expression.Append("1=1");
                }

                // An EXISTS is produced only if the loop wrote at least one entry. Otherwise a
                // language-class query gets an empty string, even where "1=1" was built.
                if (SchemaHelper.NeedsLanguageClassQuery(_queryObjectClass))
                {
                    if (statementBuilder.Length != 0)
                    {
                        return $" EXISTS(SELECT * FROM [{SchemaHelper.GetBaseTableDatabase(_queryObjectClass)}].[{SchemaHelper.GetBaseTableDatabaseSchema(_queryObjectClass, _useArchiveSchema)}].[{SchemaHelper.GetLanguageClassBaseTable(_queryObjectClass)}] [{localAlias}] WHERE [{localAlias}].ID = [{tableAlias}].[{SchemaHelper.GetLanguageClassOwnerColumn(_queryObjectClass)}] AND ({expression}))";
                    }
                    return "";
                }
            }
            return expression.ToString();
        }

        private string GetSecurityTypeIdStatement(List<Guid> allowedTypes)
        {
            StringBuilder security = new StringBuilder();
            // No allowed types, or none that belong to the class, gives " 1=0 ".
            if (allowedTypes.Count == 0)
            {
                security.Append(" 1=0 ");
            }
            else
            {
                var affectedTypes = GetAffectedTypes(allowedTypes);
                if (affectedTypes.Length != 0)
                {
                    security.Append(" TypeID IN (");
                    // Despite its name, this flag turns true once an id has been written, so a
                    // comma goes before every id after the first.
                    bool first = false;
                    foreach (var affectedType in affectedTypes)
                    {
                        if (first)
                            security.Append(",");
                        first = true;
                        security.AppendFormat("'{0}'", affectedType);

                    }
                    security.Append(") ");
                }
                else
                {
                    security.Append(" 1=0 ");
                }
            }
            return security.ToString();
        }


        /// <summary>
        /// Matches the view's ObjectID to the row's object id column. For language-class queries
        /// the object id is looked up in the language class base table through the owner column.
        /// </summary>
        private string GetSecurityObjectIdStatement(string tableAlias)
        {
            if (SchemaHelper.NeedsLanguageClassQuery(_queryObjectClass))
            {
                return
                    $" IN (SELECT [{SchemaHelper.GetObjectIdColumn(_queryObjectClass)}] FROM [{SchemaHelper.GetBaseTableDatabase(_queryObjectClass)}].[{SchemaHelper.GetBaseTableDatabaseSchema(_queryObjectClass, _useArchiveSchema)}].[{SchemaHelper.GetLanguageClassBaseTable(_queryObjectClass)}] WHERE ID = [{tableAlias}].[{SchemaHelper.GetLanguageClassOwnerColumn(_queryObjectClass)}])";
            }
            else
            {
                return "= [" + tableAlias + "].[" + SchemaHelper.GetObjectIdColumn(_queryObjectClass) + "]";
            }
        }

        /// <summary>
        /// Keeps the class's used-in type ids that are in the given set, in the class's order. For
        /// example, class types {A, B, C} with allowed {C, A, X} give [A, C]. A class with no
        /// used-in types gives an empty array.
        /// </summary>
        private Guid[] GetAffectedTypes(ICollection<Guid> allowedTypes)
        {
            List<Guid> typeList = new List<Guid>();
            Guid[] usedInTypeIds = SchemaHelper.GetUsedInTypeIds(_queryObjectClass);
            if (usedInTypeIds != null && usedInTypeIds.Length != 0)
            {
                typeList.AddRange(usedInTypeIds.Where(allowedTypes.Contains));
            }
            return typeList.ToArray();
        }
    }
}
