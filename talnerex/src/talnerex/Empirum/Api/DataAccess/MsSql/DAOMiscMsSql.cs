/*
 * Answers lookups against the SQL Server Empirum tables: software existence and listing, client
 * IDs, the configuration group a user or computer belongs to, a group by name under a parent, and
 * a computer's key phrase. Every method opens its own connection from the factory and binds values
 * as SqlCommand parameters. Single-row lookups read one row and then try a second, handling none
 * and several differently: GetClientID returns false on none, while the group lookups throw.
 * Software rows come from the base GetSoftwareStatement and are mapped by FillSoftware.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using Valnonex.Resources;
using talnerex.Empirum.Api.DataAccess;
using talnerex.SPS.Contracts.Connectors.Empirum;
using talnerex.SPS.Utility;

namespace talnerex.Empirum.Api.DataAccess.MsSql
{
    class DAOMiscMsSql : DAOMisc
    {
        public override bool IsSoftwareExists(string softwareID)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM Software WHERE SoftwareID = @SoftwareID", conn);
                cmd.Parameters.AddWithValue("@SoftwareID", softwareID);
                // COUNT(*) returns an SQL int, so the scalar unboxes directly to int.
                int ret = (int)cmd.ExecuteScalar();
                return ret > 0;
            }
        }

        public override List<Software> ListSoftware(string softwareNameWildcard, string packageNameWildcard, bool? discontinued)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                SqlCommand cmd = new SqlCommand(GetSoftwareStatement() + @" WHERE SoftwareName like @Software AND PackageName like @Package", conn);
                // Null means match all; otherwise a trailing % makes a prefix match, e.g. Off
                // becomes Off% and matches Office. Wildcards typed by the caller, such as _, stay
                // active.
                softwareNameWildcard = softwareNameWildcard == null ? "%" : softwareNameWildcard + "%";
                packageNameWildcard = packageNameWildcard == null ? "%" : packageNameWildcard + "%";
                cmd.Parameters.AddWithValue("@Software", softwareNameWildcard);
                cmd.Parameters.AddWithValue("@Package", packageNameWildcard);
                if (discontinued.HasValue)
                {
                    // Appended only when a value is given, so null leaves both discontinued and
                    // active software in the list.
                    cmd.CommandText += " AND Discontinue = @Discontinued";
                    cmd.Parameters.AddWithValue("@Discontinued", discontinued.Value);
                }

                List<Software> ret = new List<Software>();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            Software soft = new Software();
                            FillSoftware(soft, reader);
                            ret.Add(soft);
                        }
                        catch (InvalidCastException e)
                        {
                            // A cast failure on any row aborts the whole list and is rethrown as
                            // EmpirumInvalidDataException.
                            throw new EmpirumInvalidDataException(e);
                        }
                    }
                }
                return ret;
            }
        }

        public override bool GetClientID(string clientName, string domain, bool isUser, out int clientID)
        {
            // The out parameter must be set on every path, so a not-found result reports 0.
            clientID = 0;

            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                string stm;
                // Users and computers live in different tables with different ID columns, but both
                // match on name plus domain.
                if (isUser)
                {
                    stm = @"SELECT ID
FROM EmpUser
WHERE UserID = @ClientName AND Domain = @Domain";
                }
                else
                {
                    stm = @"SELECT client_ID
FROM Clients
WHERE Name = @ClientName AND Domain = @Domain";
                }

                SqlCommand cmd = new SqlCommand(stm, conn);
                cmd.Parameters.AddWithValue("@ClientName", clientName);
                cmd.Parameters.AddWithValue("@Domain", domain);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return false;

                    clientID = (int)reader[0];

                    // Name plus domain must identify one client; a second row throws even though
                    // clientID already holds the first ID.
                    if (reader.Read())
                    {
                        throw new InvalidOperationException(_res.GetTypeString(isUser ? "Exception.MoreThenOneUser" : "Exception.MoreThenOneComputer", clientName, domain));
                    }
                }

                return true;
            }
        }

        public override ConfigGroup GetClientGroup(string clientName, string domain, bool isUser)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                string stm;
                // Group membership comes from separate link tables for users and computers, joined
                // to TreeDefinition for the group name.
                if (isUser)
                {
                    stm = @"SELECT grp.TreeID, tree.Name
FROM CompConfGrUser grp
	INNER JOIN TreeDefinition tree ON grp.TreeID = tree.ID
	INNER JOIN EmpUser usr ON grp.IDEmpUser = usr.ID
WHERE usr.UserID = @ClientName AND usr.Domain = @Domain";
                }
                else
                {
                    stm = @"SELECT grp.TreeID, tree.Name
FROM CompConfGrComp grp
	INNER JOIN TreeDefinition tree ON grp.TreeID = tree.ID
	INNER JOIN Clients cl ON grp.ComputerID = cl.client_ID
WHERE cl.Name = @ClientName AND cl.Domain = @Domain";
                }

                SqlCommand cmd = new SqlCommand(stm, conn);
                cmd.Parameters.AddWithValue("@ClientName", clientName);
                cmd.Parameters.AddWithValue("@Domain", domain);

                ConfigGroup group = null;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Unlike GetClientID, a missing client or a client without a group throws
                    // rather than returning a flag.
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(_res.GetTypeString(isUser ? "NoGroupUser" : "NoGroupComputer", domain, clientName));
                    }

                    group = new ConfigGroup();

                    // TreeID must be a uniqueidentifier for this cast to succeed.
                    group.ID = (Guid)reader[0];
                    group.Name = reader[1].ToString();

                    if (reader.Read())
                    {
                        throw new InvalidOperationException(_res.GetTypeString(isUser ? "SeveralGroupUser": "SeveralGroupComputer", domain, clientName));
                    }
                }

                return group;
            }
        }

        public override ConfigGroup GetConfigGroup(Guid parent, string name)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

                // With Guid.Empty no Parent filter is applied, so the name is matched across every
                // group in the tree and a name reused in two branches fails as more than one.
                if (parent != Guid.Empty)
                {
                    cmd.CommandText = @"SELECT [ID], Name FROM Treedefinition
WHERE Parent = @ParentID AND [Name] = @Name";
                    cmd.Parameters.AddWithValue("@ParentID", parent);
                }
                else
                {
                    cmd.CommandText = @"SELECT [ID], Name FROM Treedefinition
WHERE [Name] = @Name";
                }
                cmd.Parameters.AddWithValue("@Name", name);

                ConfigGroup ret = null;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Zero rows and several rows raise different exception types:
                    // InvalidOperationException here, EmpirumInvalidDataException below.
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException(_res.GetTypeString("NoConfigGroupFound", name));
                    }

                    try
                    {
                        ret = new ConfigGroup();
                        ret.ID = (Guid)reader[0];
                        ret.Name = reader[1].ToString();
                    }
                    catch (InvalidCastException e)
                    {
                        throw new EmpirumInvalidDataException(e);
                    }

                    if (reader.Read())//more than 1 row is an error
                    {
                        throw new EmpirumInvalidDataException(_res.GetTypeString("MoreThanOneGroupFound", name));
                    }
                }


                return ret;
            }
        }

        public override string GetKeyPhrase(int computerID)
        {
            using (SqlConnection conn = (SqlConnection)Factory.OpenConnection())
            {
                // The batch first resolves the variable ID from its designation; if none exists
                // the SELECT never runs, ExecuteScalar gets no result and returns null.
                const string stm = @"declare @varID int

select @varID = VarID
from DefCompPkgVar
where Designation = '{0}'

if @varID is not null
begin
	select top 1 VarValue
	from dbo.fn_CompVariables(@varID)
	where client_id = @ComputerID
end";

                // Only the fixed designation is formatted into the text; the computer ID goes in
                // as a parameter.
                SqlCommand cmd = new SqlCommand(string.Format(stm, "EMPIRUM_RC_KEY_PHRASE"), conn);
                cmd.Parameters.AddWithValue("@ComputerID", computerID);
                object ret = cmd.ExecuteScalar();
                // Null comes back both when nothing was found and when VarValue is NULL in the
                // row; top 1 picks one value if several match.
                return ret == DBNull.Value ? null : (string)ret;
            }
        }

        public override void FillSoftware(Software soft, DbDataReader reader)
        {
            // SoftwareID is parsed as a Guid and stored as its string form.
            soft.ID = ConvertHelper.ParseGuid(reader["SoftwareID"]).ToString();
            soft.Name = ConvertHelper.ParseString(reader["SoftwareName"]);
            soft.PackageName = ConvertHelper.ParseString(reader["PackageName"]);
            soft.Description = ConvertHelper.ParseString(reader["Description"]);
            // Only the value 1 counts as discontinued; any other number gives false.
            soft.Discontinued = (ConvertHelper.ParseInt(reader["Discontinue"]) == 1);
            soft.AllowUninstallation = ConvertHelper.ParseBool(reader["AllowUninstallation"]);
            // Category comes from the constant 0 AS Category column in GetSoftwareStatement when
            // rows come from ListSoftware.
            soft.Category = ConvertHelper.ParseInt(reader["Category"]);
        }

        #region Resources

        private static readonly ResHelper _res = GRM.GetHelper(typeof(DAOMisc));

        #endregion
    }
}
