/*
 * Loads a user's security rules from SQL Server through the inherited _transaction, which supplies
 * the connection, the SqlTransaction and the command timeout that every query here runs under.
 * Each query method follows the same path: it creates a command, binds the user as the Guid
 * parameter @CurrentUserID, attaches the transaction, and reads the rows into its own result type.
 * Attribute rules come back as read and write deny maps. Object-type rules come back as four-way
 * access tuples. Read dimension rules come back as counts per type and column.
 */
using System;
using System.Collections.Concurrent;
using 
System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using SpsSecurityHelper = talnerex.SPS.DataLayer.Security.SecurityHelper;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    internal class SqlSecurityQueryConnector
        : SqlConnectorBase, ISecurityQueryConnector
    {
        AttributeSecurityDenyRules ISecurityQueryConnector.QueryAttributeSecurity()
        {
            // The UserID that this object takes from the current-user helper is the value bound
            // below, so this query always runs for the caller and not for a given id.
            var userdefinedList = new AttributeSecurityDenyRules(SpsSecurityHelper.GetCurrentUserFragmentId);
            using (DbCommand dbCmd = _transaction.DbConnection.CreateCommand())
            {
                var userIdParam = dbCmd.CreateParameter();
                userIdParam.ParameterName = "@CurrentUserID";
                userIdParam.DbType = DbType.Guid;
                userIdParam.Value = userdefinedList.UserID;
                userIdParam.Direction = ParameterDirection.Input;
                dbCmd.Parameters.Add(userIdParam);
                
                // The batch returns two result sets, read first and then write. A rule row is
                // returned when none of its reader or writer roles either has the current user as
                // a member or carries the fixed role id. Such rows are the attributes the user is
                // denied.
                dbCmd.CommandText =
                    @"SELECT arcb.AttributeId, arcb.[Expression-ObjectId] FROM PLSCAttributeRuleClassBase arcb
WHERE NOT EXISTS(SELECT * FROM [SchemaRelation-PLSCAttributeRuleClassBase-Reader-2SPSSecurityClassRole] sa LEFT JOIN 
[SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] su
 ON sa.AttributeReadAccess = su.Members
 WHERE (su.MemberOf = @CurrentUserID OR sa.AttributeReadAccess = '6167BCDB-9A7D-4736-B215-4218FB64360D')
 AND sa.Reader = arcb.ID);
SELECT arcb.AttributeId, arcb.[Expression-ObjectId] FROM PLSCAttributeRuleClassBase arcb
WHERE NOT EXISTS(SELECT * FROM [SchemaRelation-PLSCAttributeRuleClassBase-Writer-2SPSSecurityClassRole] sa LEFT JOIN 
[SchemaRelation-SPSSecurityClassRole2SPSUserClassBase] su
 ON sa.AttributeWriteAccess = su.Members
 WHERE (su.MemberOf = @CurrentUserID OR sa.AttributeWriteAccess = '6167BCDB-9A7D-4736-B215-4218FB64360D')
 AND sa.Writer = arcb.ID)
";

                dbCmd.CommandTimeout = _transaction.CommandTimeout;
                dbCmd.Transaction = _transaction.SqlTransaction;

                using (DbDataReader reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first row for an AttributeId is kept. Later duplicates are
                        // skipped so that Add never meets an existing key.
                        if (!userdefinedList.DenyRead.ContainsKey(reader.GetGuid(0)))
                        {
                            userdefinedList.DenyRead.Add(reader.GetGuid(0), reader.GetGuid(1));
                        }
                    }

                    // This switches to the write result set. The loops depend on the read set
                    // coming first in the batch.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        if (!userdefinedList.DenyWrite.ContainsKey(reader.GetGuid(0)))
                        {
                            userdefinedList.DenyWrite.Add(reader.GetGuid(0), reader.GetGuid(1));
                        }
                    }
                    reader.Close();
                }
            }

            return userdefinedList;
        }

        /// <summary>
        /// Returns one entry per ObjectTypeId from the view for this user. Add throws if the view
        /// yields the same ObjectTypeId twice.
        /// </summary>
        IDictionary<Guid, AccessTupel> ISecurityQueryConnector.QueryDimensionRulesNoCommonClass(Guid userId)
        {
            var returnValue = new Dictionary<Guid, AccessTupel>();
            using (DbCommand dbCmd = _transaction.DbConnection.CreateCommand())
            {
                var userIdParam = dbCmd.CreateParameter();
                userIdParam.ParameterName = "@CurrentUserID";
                userIdParam.DbType = DbType.Guid;
                userIdParam.Direction = ParameterDirection.Input;
                userIdParam.Value = userId;
                dbCmd.Parameters.Add(userIdParam);

                dbCmd.CommandText = @"SELECT [ObjectTypeId], [ReadAccess], [WriteAccess], [InsertAccess], [DeleteAccess]
				FROM [dbo].[uvw_PLSC_Access_NoDimensionClass]
					WHERE UserId=@CurrentUserID";

                dbCmd.CommandTimeout = _transaction.CommandTimeout;
                dbCmd.Transaction = _transaction.SqlTransaction;

                using (DbDataReader reader = dbCmd.ExecuteReader(CommandBehavior.SingleResult))
                {
                    while (reader.Read())
                    {
                        // The four int columns are read, write, insert and delete, in that order,
                        // and each one is mapped through GetAccess.
                        returnValue.Add(reader.GetGuid(0),
                            new AccessTupel(GetAccess(reader.GetInt32(1)),
                                GetAccess(reader.GetInt32(2)),
                                GetAccess(reader.GetInt32(3)),
                                GetAccess(reader.GetInt32(4))
                            )
                        );
                    }
                    reader.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Maps the stored int to an Access value. -1 gives Deny and 1 gives Grant. Any other
        /// value, 0 included, gives NotSet.
        /// </summary>
        private Access GetAccess(int fromDb)
        {
            switch (fromDb)
            {
                case -1:
                    return Access.Deny;
                case 1:
                    return Access.Grant;
                default:
                    return Access.NotSet;
            }
        }
        /// <summary>
        /// Reads every column of the view. Type and UserId are treated as keys, and each remaining
        /// column is stored under its name as an int count.
        /// </summary>
        ReadDimensionRules ISecurityQueryConnector.QueryReadDimensionRules(Guid userId)
        {
            var returnValue = new ReadDimensionRules();
            using (DbCommand dbCmd = _transaction.DbConnection.CreateCommand())
            {
                var userIdParam = dbCmd.CreateParameter();
                userIdParam.ParameterName = "@CurrentUserID";
                userIdParam.DbType = DbType.Guid;
                userIdParam.Direction = ParameterDirection.Input;
                userIdParam.Value = userId;
                dbCmd.Parameters.Add(userIdParam);

                dbCmd.CommandText =
                    @"SELECT * FROM [uvw_PLSC_Access_Read_Dimension_Count]
WHERE UserId=@CurrentUserID";

                dbCmd.CommandTimeout = _transaction.CommandTimeout;
                dbCmd.Transaction = _transaction.SqlTransaction;

                using (DbDataReader reader = dbCmd.ExecuteReader(CommandBehavior.SingleResult))
                {
                    // GetOrdinal throws if the view lacks either column. That guard keeps the
                    // FieldCount - 2 array size below valid.
                    int typeOrd = reader.GetOrdinal("Type");
                    int userIdOrd = reader.GetOrdinal("UserId");
                    int[] others = new int[reader.FieldCount - 2];
                    int otherIndex = 0;
                    // Collects the ordinals of the remaining columns once, before any row is read.
                    // For example, with columns UserId, Type, A and B, others holds the ordinals
                    // of A and B.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (i == typeOrd || i == userIdOrd)
                        {
                            continue;
                        }
                        others[otherIndex] = i;
                        otherIndex++;
                    }
                    while (reader.Read())
                    {
                        foreach (int i in others)
                        {
                            // With the columns A and B, each row makes two Add calls: (Type, "A",
                            // count) and (Type, "B", count).
                            returnValue.Add(reader.GetGuid(typeOrd), reader.GetName(i), reader.GetInt32(i));
                        }
                    }

                    reader.Close();
                }
            }

            return returnValue;
        }
    }
}
