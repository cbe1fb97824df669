/*
 * Builds an Oracle connection string from the server, user and password once in the constructor
 * and opens each new OracleConnection from it. It also formats an OPENROWSET clause that carries
 * the same credentials around a remote statement.
 */
using System;
using System.Data.Common;

namespace talnerex.Empirum.Api.DataAccess.Oracle {
	using System.Data.OracleClient;

	internal class DAOConnectionOracle : DAOConnection  {
		private String _server;
		private String _user;
		private String _password;
		private String _connString;

		public DAOConnectionOracle(String server , String user , String password) {
			this._server = server;
			this._user = user;
			this._password = password;
			// Null arguments become empty strings before they go into the builder.
			this._connString = new DbConnectionStringBuilder { { "Data source" , this._server ?? String.Empty } , { "user id" , this._user ?? String.Empty } , { "password" , this._password ?? String.Empty } }.ConnectionString;
		}


		protected override DbConnection GetConnection() {
			return new OracleConnection(this._connString);
		}

		/// <summary>
		/// Only user and password pass through CheckInvalidSymbols; the server and the remote
		/// statement go into the clause unchanged.
		/// </summary>
		public override string BuildOpenRowsetStatement(string remoteStatement) {
			return string.Format(@"OPENROWSET('MSDAORA', '{0}';'{1}';'{2}','{3}')",
				_server,
				CheckInvalidSymbols(_user),
				CheckInvalidSymbols(_password),
				remoteStatement);
		}
	}
}
