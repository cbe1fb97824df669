/*
 * Builds an optional SQL check statement that a data command runs either before or after its
 * change, to find target rows the current user may not delete, write, insert or read. Each Visit
 * overload forwards to CreateSecurityStatement. That method first asks the security manager for
 * the user's access to the whole type: Grant clears both statements, Deny throws, and any other
 * result leads to a row-level query. The query returns one row when a target row has no matching
 * entry in the access view for the current user. The text lands in PreCheckCommand or
 * PostCheckCommand, chosen by the command's PrePostSecurity value, and "CurrentUserID" is added to
 * the shared parameter collection when it is missing.
 */
using System;
using System.Text;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql {
    internal class DataCommandSecurityCheckSqlBuilder: DataCommandVisitor {
        /// <summary>
        /// Holds the check text to run before the command, or null when no pre-check applies; every
        /// path through CreateSecurityStatement overwrites it.
        /// </summary>
        private string _preCheckCommand;
        /// <summary>
        /// Holds the check text to run after the command, or null; at most one of the two fields is
        /// non-null after a visit.
        /// </summary>
        private string _postCheckCommand;

        /// <summary>
        /// Shared with the caller, so the CurrentUserID parameter and any parameters from the
        /// where-expression builder are added to the caller's command.
        /// </summary>
        private readonly SPSParameterCollection _parameters;

        public DataCommandSecurityCheckSqlBuilder(SPSParameterCollection parameters) {
            _parameters = parameters;
            _preCheckCommand = null;
            _postCheckCommand = null;
        }

        public override void Visit(DataCommandDataTableUpdate instruction) {
            CreateSecurityStatement( instruction );
        }

        public override void Visit(DataCommandDataTableInsert instruction) {
            CreateSecurityStatement( instruction );
        }

        public override void Visit(DataCommandDataTableDelete instruction) {
            CreateSecurityStatement( instruction );
        }

        public override void Visit(DataCommandQueryDelete instruction) {
            CreateSecurityStatement( instruction );
        }

        public override void Visit(DataCommandQueryUpdate instruction) {
            CreateSecurityStatement( instruction );
        }

        /// <summary>
        /// The base DataCommand overload takes the same path, so any command type reaching this
        /// visitor gets a check built from its own PrePostSecurity value.
        /// </summary>
        public override void Visit(DataCommand instruction) {
            CreateSecurityStatement( instruction );
        }

        public string PreCheckCommand {
            get { return _preCheckCommand;  }
        }

        public string PostCheckCommand {
            get { return _postCheckCommand; }
        }

        /// <summary>
        /// Writes both result fields on every path except the Deny throw, so a builder reused
        /// across commands never keeps text from an earlier command.
        /// </summary>
        private void CreateSecurityStatement(DataCommand instruction) {
            if (instruction.CheckPrePostSecurity != DataCommand.PrePostSecurity.NoCheck && SecurityHelper.IsSecuredUser) {
                // An empty TypeId skips the type-wide lookup, so the row-level query is always
                // built for such commands.
                if ( instruction.TypeId != Guid.Empty) {
                    var securityRes = instruction.BaseClass.SchemaManager.SecurityManager.GetNoDimensionSecurity( instruction.TypeId, SecurityHelper.GetCurrentUserFragmentId);
                    // Stays NotSet for any PrePostSecurity value without a case below, which also
                    // leads to the row-level query.
                    var accessRes = Access.NotSet;

                    switch (instruction.CheckPrePostSecurity) {
                        case DataCommand.PrePostSecurity.CheckPreDelete:
                        case DataCommand.PrePostSecurity.CheckPostDelete:
                            accessRes = securityRes.Delete;
                            break;
                        case DataCommand.PrePostSecurity.CheckPreWrite:
                        case DataCommand.PrePostSecurity.CheckPostWrite:
                            accessRes = securityRes.Write;
                            break;
                        case DataCommand.PrePostSecurity.CheckPreInsert:
                        case DataCommand.PrePostSecurity.CheckPostInsert:
                            accessRes = securityRes.Insert;
                            break;
                        case DataCommand.PrePostSecurity.CheckPreRead:
                            accessRes = securityRes.Read;
                            break;
                    }

                    //If the current user is granted access to the whole object type
                    //then there is no need for executing the check statements
                    if (accessRes == Access.Grant) {
                        _preCheckCommand = null;
                        _postCheckCommand = null;
                        return;
                    } //if user is totally denied access to this object type then throw an exception
                    else if (accessRes == Access.Deny){
                        throw new SPSSecurityException(typeof(SqlUpdateConnector), "SecurityTable", instruction.TableName);
                    }
                }

                //CurrentUserId parameter may not be part in the query
                if (!_parameters.Contains("CurrentUserID")) {
                    _parameters.Add(System.Data.DbType.Guid, SecurityHelper.GetCurrentUserFragmentId, "CurrentUserID", null);
                }

                var checkCommand = new StringBuilder();
                // The target table gets the alias ST, which the access subquery, the where
                // expression and the key self-join all refer to.
                checkCommand.AppendFormat("SELECT TOP 1 1 AS Result FROM [{0}].[{1}] AS ST WHERE ", instruction.DBSchemaName, instruction.TableName);
                switch (instruction.CheckPrePostSecurity) {
                    case DataCommand.PrePostSecurity.CheckPreDelete:
                    case DataCommand.PrePostSecurity.CheckPostDelete:
                        // GetSecurityBaseStatement supplies the ObjectID comparison against ST,
                        // either a direct equality or an IN subquery through the language base
                        // table.
                        checkCommand.AppendFormat("NOT EXISTS(SELECT * FROM [{0}].uvw_PLSC_Access_Delete WHERE ObjectID {1} AND UserID={2})", instruction.DBSchemaName, GetSecurityBaseStatement(instruction, "ST"), _parameters.GetParameterName("CurrentUserID") );
                        break;
                    case DataCommand.PrePostSecurity.CheckPreWrite:
                    case DataCommand.PrePostSecurity.CheckPostWrite:
                        checkCommand.AppendFormat("NOT EXISTS(SELECT * FROM [{0}].uvw_PLSC_Access_Write WHERE ObjectID {1} AND UserID={2})", instruction.DBSchemaName, GetSecurityBaseStatement(instruction, "ST"), _parameters.GetParameterName("CurrentUserID"));
                        break;
                    case DataCommand.PrePostSecurity.CheckPreInsert:
                    case DataCommand.PrePostSecurity.CheckPostInsert:
                        checkCommand.AppendFormat("NOT EXISTS(SELECT * FROM [{0}].uvw_PLSC_Access_Insert WHERE ObjectID {1} AND UserID={2})", instruction.DBSchemaName, GetSecurityBaseStatement(instruction, "ST"), _parameters.GetParameterName("CurrentUserID"));
                        break;
                    case DataCommand.PrePostSecurity.CheckPreRead:
                        // The read check alone also limits the access rows to the command's type
                        // IDs, when GetSecurityTypeIdStatement returns a non-empty filter.
                        checkCommand.AppendFormat("NOT EXISTS(SELECT * FROM [{0}].uvw_PLSC_Access_Read WHERE ObjectID {1} AND UserID={2} {3})", instruction.DBSchemaName, GetSecurityBaseStatement(instruction, "ST"), _parameters.GetParameterName("CurrentUserID"), GetSecurityTypeIdStatement(instruction));
                        break;
                    case DataCommand.PrePostSecurity.NoCheck:
                        break;
                }


                //add normal where clauses to join the tables in update or
                //some where clauses of the delete instruction
                var expr = new QueryCreation.ExpressionStatementBuilder( instruction.TableName, instruction.DBName,  instruction.DBSchemaName, "ST", _parameters, QueryCreation.DbContext.Add);
                if (instruction.SecurityCheckWhereExpression != null) {
                    checkCommand.Append(" AND ");
                    expr.BuildStatement(instruction.SecurityCheckWhereExpression, checkCommand);
                }

                // Self-join on the primary key column through a second alias SI.
                checkCommand.AppendFormat(" AND EXISTS(SELECT * FROM [{0}].[{1}] SI WHERE SI.[{2}] = ST.[{2}])", instruction.DBSchemaName, instruction.TableName, instruction.PrimaryKeyDbColumn);

                // The Pre values fill only the pre-check and the Post values fill only the
                // post-check; the default branch covers NoCheck and any other value.
                switch (instruction.CheckPrePostSecurity) {
                    case DataCommand.PrePostSecurity.CheckPreDelete:
                    case DataCommand.PrePostSecurity.CheckPreWrite:
                    case DataCommand.PrePostSecurity.CheckPreInsert:
                    case DataCommand.PrePostSecurity.CheckPreRead:
                        _preCheckCommand = checkCommand.ToString();
                        _postCheckCommand = null;
                        break;
                    case DataCommand.PrePostSecurity.CheckPostDelete:
                    case DataCommand.PrePostSecurity.CheckPostWrite:
                    case DataCommand.PrePostSecurity.CheckPostInsert:
                        _preCheckCommand = null;
                        _postCheckCommand = checkCommand.ToString();
                        break;
                    default:
                        _preCheckCommand = null;
                        _postCheckCommand = null;
                        break;
                }
            }
            else {
                _preCheckCommand = null;
                _postCheckCommand = null;
            }
        }

        /// <summary>
        /// Example with ObjectIdColumn "OID" and alias "ST": the plain case gives "= ST.[OID]", and
        /// the language-class case gives " IN (SELECT [OID] FROM [schema].[base] WHERE ID =
        /// ST.[owner])", using LanguageClassBaseTable and LanguageClassOwnerColumn.
        /// </summary>
        private string GetSecurityBaseStatement(DataCommand updateInstruction, string tableAlias) {
            var builder = new StringBuilder();
            if (updateInstruction.NeedsLanguageClassQuery) {
                builder.AppendFormat(" IN (SELECT [{0}] FROM [{1}].[{2}] WHERE ID = {3}.[{4}])", updateInstruction.ObjectIdColumn, updateInstruction.DBSchemaName, updateInstruction.LanguageClassBaseTable, tableAlias, updateInstruction.LanguageClassOwnerColumn);
                return builder.ToString();
            }
            else {
                return "= " + tableAlias + ".[" + updateInstruction.ObjectIdColumn + "]";
            }
        }

        /// <summary>
        /// Returns an empty string when UsedInTypeIds is null, empty or holds 14 or more entries;
        /// with two IDs g1 and g2 it returns " AND TypeID IN ('g1','g2') ".
        /// </summary>
        private string GetSecurityTypeIdStatement(DataCommand updateInstruction) {
            var builder = new StringBuilder();
            var types = updateInstruction.UsedInTypeIds;
            if (types != null && types.Length != 0 && types.Length < 14) {
                builder.Append(" AND TypeID IN (");
                var start = true;
                foreach(var type in types){
                    if (!start) {
                        builder.Append(",");
                    }
                    start = false;
                    builder.AppendFormat("'{0}'"  ,type);
                }
                builder.Append(") ");
            }

            return builder.ToString();
        }
    }
}
