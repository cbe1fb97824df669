/*
 * Oracle versions of the software, client and configuration-group lookups. Each method opens its
 * own connection from Factory and runs a query with ":"-prefixed bind parameters. Lookups that
 * expect exactly one row throw when they find none or more than one. ListSoftware appends filters
 * to GetSoftwareStatement and maps rows through FillSoftware. IsSoftwareExists and GetConfigGroup
 * cast Factory to DAOOracleFactory for ID lookups, so the factory must be that type.
 */
using System.Collections.Generic;

using talnerex.SPS.Utility;

using ConfigGroup = talnerex.SPS.Contracts.Connectors.Empirum.ConfigGroup;


namespace talnerex.Empirum.Api.DataAccess.Oracle {

	using System;
	using System.Data.OracleClient;

	using Valnonex.Resources;

	internal class DAOMiscOracle : DAOMisc {

		/// <summary>
		/// Messages are looked up under the DAOMisc type, and one helper is shared by all
		/// instances.
		/// </summary>
		private static readonly ResHelper _res = GRM.GetHelper( typeof ( DAOMisc ) );

		public override bool IsSoftwareExists(String softwareID) {
			// A software ID exists when the factory lookup returns a non-empty string.
			String queriedID = (( DAOOracleFactory ) Factory).QueryIDByString(softwareID , "Software" , "SoftwareID");
			return !String.IsNullOrEmpty( queriedID );
		}

		public override List<Software> ListSoftware(String softwareNameWildcard, String packageNameWildcard, bool? discontinued) {
			using ( OracleConnection conn = ( OracleConnection ) Factory.OpenConnection() ) {
				OracleCommand cmd = new OracleCommand( this.GetSoftwareStatement() + " WHERE SoftwareName like :Software AND PackageName like :Package" , conn );

				// A null wildcard matches every row; otherwise it becomes a prefix match, so "Off"
				// becomes "Off%".
				softwareNameWildcard = softwareNameWildcard == null ? "%" : softwareNameWildcard + "%";
				packageNameWildcard = packageNameWildcard == null ? "%" : packageNameWildcard + "%";

				cmd.Parameters.AddWithValue(":Software" , softwareNameWildcard);
				cmd.Parameters.AddWithValue(":Package" , packageNameWildcard);

				// With null the Discontinue filter is left off; true binds 1 and false binds 0.
				if ( discontinued != null ) {
					cmd.CommandText += " AND Discontinue = :Discontinued";
					cmd.Parameters.AddWithValue(":Discontinued" , ( Boolean ) discontinued ? 1 : 0);
				}

				List<Software> result = new List<Software>();
				using ( OracleDataReader reader = cmd.ExecuteReader() ) {
					while ( reader.Read() ) {
						try {
							Software soft = new Software();

							this.FillSoftware(soft , reader);

							result.Add(soft);
						} catch ( InvalidCastException e ) {
							throw new EmpirumInvalidDataException(e);
						}
					}
				}

				return result;
			}
		}

		public override bool GetClientID(String clientName, String domain, bool isUser, out int clientID) {
			// clientID stays 0 whenever the method returns false.
			clientID = 0;
			using ( OracleConnection conn = ( OracleConnection ) Factory.OpenConnection() ) {
				string statement;
				// Users are looked up in EmpUser by UserID, and computers in Clients by Name.
				if ( isUser ) {
					statement = "SELECT ID\r\nFROM EmpUser\r\nWHERE UserID = :ClientName AND Domain = :Domain";
				}
				else {
					statement = "SELECT client_ID\r\nFROM Clients\r\nWHERE Name = :ClientName AND Domain = :Domain";
				}

				OracleCommand cmd = new OracleCommand(statement , conn);
				#region - Substitute Parameters -
				cmd.Parameters.AddWithValue(":ClientName" , clientName);
				cmd.Parameters.AddWithValue(":Domain" , domain);
				#endregion

				using ( OracleDataReader reader = cmd.ExecuteReader() ) {
					if ( reader.Read() == false ) return false;

					// Oracle numbers come back boxed as decimal, so they are unboxed to decimal
					// before the int conversion; a value outside int range throws
					// OverflowException.
					clientID = ( int ) ( decimal ) reader[0];
					// A second row means the name and domain match more than one client, so the
					// lookup fails even though clientID has already been set.
					if ( reader.Read() ) {
						throw new InvalidOperationException(_res.GetTypeString(isUser ? "Exception.MoreThenOneUser" : "Exception.MoreThenOneComputer" , clientName , domain));
					}
				}

				return true;
			}
		}

		public override ConfigGroup GetClientGroup(string clientName, string domain, bool isUser) {
			using (var conn = (OracleConnection)Factory.OpenConnection()) {
				string cmdText;
				if (isUser) {
					cmdText = @"SELECT grp.TreeID, tree.Name
FROM CompConfGrUser grp
	INNER JOIN TreeDefinition tree ON grp.TreeID = tree.ID
	INNER JOIN EmpUser usr ON grp.IDEmpUser = usr.ID
WHERE usr.UserID = :ClientName AND usr.Domain = :Domain";
				} else {
					cmdText = @"SELECT grp.TreeID, tree.Name
FROM CompConfGrComp grp
	INNER JOIN TreeDefinition tree ON grp.TreeID = tree.ID
	INNER JOIN Clients cl ON grp.ComputerID = cl.client_ID
WHERE cl.Name = :ClientName AND cl.Domain = :Domain";
				}
				var cmd = new OracleCommand(cmdText, conn);
				cmd.Parameters.AddWithValue(":ClientName", clientName);
				cmd.Parameters.AddWithValue(":Domain", domain);

				ConfigGroup result = null;
				using (OracleDataReader reader = cmd.ExecuteReader()) {
					if (!reader.Read()) {
						// These messages take domain before clientName, the reverse of the order
						// in GetClientID.
						throw new InvalidOperationException(_res.GetTypeString(isUser ? "NoGroupUser" : "NoGroupComputer", domain, clientName));
					}

					result = new ConfigGroup();
					// TreeID is turned into text and parsed as a Guid, so a value in any other
					// form makes the Guid constructor throw FormatException.
					result.ID = new Guid(reader[0].ToString());
					result.Name = reader[1].ToString();

					if (reader.Read()) {
						throw new InvalidOperationException(_res.GetTypeString(isUser ? "SeveralGroupUser" : "SeveralGroupComputer", domain, clientName));
					}
				}
				return result;
			}
		}

		public override ConfigGroup GetConfigGroup(Guid parent, string name) {
			using (OracleConnection conn = (OracleConnection)Factory.OpenConnection()) {
				OracleCommand cmd = new OracleCommand();
				cmd.Connection = conn;
				// Guid.Empty searches by name across the whole tree; otherwise the parent Guid is
				// first turned into its stored ID form.
				if (parent != Guid.Empty) {
					string idParent = ((DAOOracleFactory)Factory).QueryIDByGuid(parent, "TreeDefinition", "ID");
					cmd.CommandText = @"SELECT ID, Name FROM Treedefinition
WHERE Parent = :ParentID AND Name = :Name";
					cmd.Parameters.AddWithValue(":ParentID", idParent);
				} else {
					cmd.CommandText = @"SELECT ID, Name FROM Treedefinition
WHERE Name = :Name";
				}
				cmd.Parameters.AddWithValue(":Name", name);
				
				ConfigGroup result = null;
				using (OracleDataReader rdr = cmd.ExecuteReader()) {
					if (!rdr.Read()) {
						throw new InvalidOperationException(_res.GetTypeString("NoConfigGroupFound", name));
					}
					try {
						result = new ConfigGroup();
						result.ID = new Guid(rdr[0].ToString());
						result.Name = rdr[1].ToString();
					} catch (InvalidCastException ex) {
						throw new EmpirumInvalidDataException(ex);
					}

					// A duplicate name under the same parent is reported as invalid data, not as
					// InvalidOperationException.
					if (rdr.Read()) {
						throw new EmpirumInvalidDataException(_res.GetTypeString("MoreThanOneGroupFound", name));
					}
				}
				return result;
			}
		}

		public override string GetKeyPhrase(int computerID) {
			using (OracleConnection conn = (OracleConnection)Factory.OpenConnection()) {
				// The variable designation is a fixed literal compared with Like; only the
				// computer ID is a bind parameter.
				string cmdText = String.Format(@"Select Compvariables.VARVALUE 
From Compvariables 
Where Client_ID = :ComputerID And Compvariables.VARID =
	(Select VarID 
	From DefCompPkgVar 
	Where Designation Like '{0}')", "EMPIRUM_RC_KEY_PHRASE");
				OracleCommand cmd = new OracleCommand(cmdText, conn);
				cmd.Parameters.AddWithValue(":ComputerID", computerID);

				// ExecuteScalar returns null when no row matches, and the cast then yields null,
				// so a missing variable and a NULL value both return null.
				object value = cmd.ExecuteScalar();

				if (value == DBNull.Value) {
					return null;
				} else {
					return (string)value;
				}
			}
		}

		public override void FillSoftware(Software soft, System.Data.Common.DbDataReader reader) {
			soft.ID = ConvertHelper.ParseString( reader["SoftwareID"] );
			soft.Name = ConvertHelper.ParseString(reader["SoftwareName"], null);
			soft.PackageName = ConvertHelper.ParseString(reader["PackageName"], null);
			soft.Description = ConvertHelper.ParseString(reader["Description"], null);
			// A flag is true only when its decimal value is exactly 1, so a stored 2 reads as
			// false.
			soft.Discontinued = ConvertHelper.ParseDecimal(reader["Discontinue"], 0) == 1;
			soft.AllowUninstallation = ConvertHelper.ParseDecimal(reader["AllowUninstallation"], 0) == 1;
			soft.Category = ConvertHelper.ParseInt(reader["Category"], 0);
		}
	}
}
