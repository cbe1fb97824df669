/*
 * Supplies SQL Server connectors for the data layer. It maps SPS attribute types and .NET types to
 * SQL Server type names and DbType values, and hands out typed connectors bound to the current
 * transaction. It also probes the server for its language list, version and ANSI session options.
 * AttachTransaction must run before GetConnector, because GetConnector reads the stored
 * transaction. CheckAnsiSettings fills the _ansi flags that AttachTransaction copies into each new
 * SQL transaction. Every connector handed out is kept so Dispose can release those that are
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;

using Valnonex.Resources;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
	internal class SqlConnectorCreator : IConnectorCreator, IDisposable
	{
		#region CONSTANTS

		/// <summary>
		/// Returned by the ConnectorType property to identify this creator.
		/// </summary>
		public const string ConnectorTypeName = "SQLServer";

		#endregion CONSTANTS

		/// <summary>
		/// Static, so it is shared by every instance and replaced as a whole on each
		/// InitLanguageTable call. It stays null until that call, and then NameForCulture returns
		/// null for every culture.
		/// </summary>
		private static SortedDictionary<int, string> _lcidToName;

		private string _connectString;
		private string _connectorName;
		private string _databaseName;
		private string _databaseSchema;
		private string _historyDatabaseName;

		/// <summary>
		/// Set only by AttachTransaction. GetConnector dereferences it, so calling GetConnector
		/// first throws.
		/// </summary>
		private SPSTransaction _transaction;

		/// <summary>
		/// A value type filled by CheckAnsiSettings. Assigning it into a new transaction or a clone
		/// hands over a snapshot, so later changes here do not reach those copies.
		/// </summary>
		private Ansi _ansi;

		/// <summary>
		/// Matches by exact type equality, so nullable or derived types fall through to Object; for
		/// example typeof(int?) yields DbType.Object. DBNull maps to AnsiString.
		/// </summary>
		internal static DbType GetDbTypeForDotnetType(Type dotNetType)
		{
			if(dotNetType == typeof(string))
				return DbType.String;
			if(dotNetType == typeof(Guid))
				return DbType.Guid;
			if(dotNetType == typeof (int))
				return DbType.Int32;
			if(dotNetType == typeof(DateTime))
				return DbType.DateTime;
			if(dotNetType == typeof(Int64))
				return DbType.Int64;
			if(dotNetType == typeof(float))
				return DbType.Single;
			if(dotNetType == typeof(Byte[]))
				return DbType.Binary;
			if (dotNetType == typeof (byte))
				return DbType.Byte;
			if (dotNetType == typeof (decimal))
                return DbType.Decimal;
            if (dotNetType == typeof (DBNull))
                return DbType.AnsiString;
            if (dotNetType == typeof(bool))
                return DbType.Boolean;

			return DbType.Object;
		}

		/// <summary>
		/// Gives only the base type name for nvarchar, varchar, decimal and varbinary; the max
		/// types carry their length. BoolType maps to tinyint while BitType maps to bit. Unlisted
		/// types become nvarchar.
		/// </summary>
		internal static string GetSqlTypeForSPSType(AttributeType spsType)
		{
			switch(spsType)
			{
				case AttributeType.StringType:
					return "nvarchar";
				case AttributeType.StringTypeShort:
					return "varchar";
				case AttributeType.LongType:
					return "bigint";
				case AttributeType.IntType:
					return "int";
				case AttributeType.GuidType:
				case AttributeType.ExpressionGuidType:
					return "uniqueidentifier";
				case AttributeType.FloatType:
					return "float";
				case AttributeType.DateType:
					return "datetime";
				case AttributeType.BlobType:
					return "varbinary(max)";
				case AttributeType.TextType:
					return "nvarchar(max)";
				case AttributeType.BoolType:
					return "tinyint";
				case AttributeType.DecimalType:
					return "decimal";
				case AttributeType.Currency:
					return "decimal";
				case AttributeType.CurrencyCode:
					return "nvarchar";
				case AttributeType.BitType:
					return "bit";
				case AttributeType.VarBinaryType:
					return "varbinary";
				default:
					return "nvarchar";
			}
		}
		
		/// <summary>
		/// Fixed-width types reset size to 0, and Blob, Text and VarBinary set it to -1. String,
		/// short string, currency code and unknown types leave the caller's value alone. For
		/// example, StringType with size 50 yields String and size stays 50; BlobType yields Binary
		/// with size -1.
		/// </summary>
		internal static DbType GetDbTypeForSPSType(AttributeType spsType, ref int size)
		{
			switch(spsType)
			{
				case AttributeType.StringType:
					return DbType.String;
				case AttributeType.StringTypeShort:
					return DbType.AnsiString;
				case AttributeType.LongType:
					size = 0;
					return DbType.Int64;
				case AttributeType.IntType:
					size = 0;
					return DbType.Int32;
				case AttributeType.GuidType:
				case AttributeType.ExpressionGuidType:
					size = 0;
					return DbType.Guid;
				case AttributeType.FloatType:
					size = 0;
					return DbType.Single;
				case AttributeType.DateType:
					size = 0;
					return DbType.DateTime;
				case AttributeType.BlobType:
					size = -1;
					return DbType.Binary;
				case AttributeType.TextType:
					size = -1;
					return DbType.String;
				case AttributeType.BoolType:
					size = 0;
					return DbType.Byte;
				case AttributeType.DecimalType: 
					size = 0;
					return DbType.Decimal;
				case AttributeType.Currency:
					size = 0;
					return DbType.Decimal;
				case AttributeType.CurrencyCode:
					return DbType.String;
				case AttributeType.BitType:
					size = 0;
					return DbType.Boolean;
				case AttributeType.VarBinaryType:
					size = -1;
					return DbType.Binary;
				default:
					return DbType.Object;
			}
		}

		/// <summary>
		/// Builds a new connector on every call; SchemaCreator and SchemaSecurity both yield a
		/// schema creator bound to the database name.
		/// </summary>
		public T GetConnector<T>(ConnectorType type) where T : IConnector
		{
			IConnector connector;

			switch(type)
			{
				case ConnectorType.SchemaCreator:
					connector = new SqlSchemaCreatorConnector(_databaseName);
					break;
				case ConnectorType.SchemaSecurity:
					connector = new SqlSchemaCreatorConnector(_databaseName);
					break;
				case ConnectorType.QuerySecurity:
					connector = new SqlSecurityQueryConnector();
					break;
				case ConnectorType.Select:
					connector = new SqlSelectConnector();
					break;
				case ConnectorType.Update:
					connector = new SqlUpdateConnector();
					break;
				case ConnectorType.UpdateQuery:
					connector = new SqlUpdateQueryConnector();
					break;
				case ConnectorType.StaticQuery:
					connector = new SqlStaticQueryConnector();
					break;
				default:
					throw new ApplicationException("Unknown ConnectorType argument");
			}

			// Checked after construction, so a connector that fails this test is neither
			// registered nor attached to a transaction.
			if(!(connector is T))
			{
				throw new ApplicationException("Mismatch ConnectorType argument to result");
			}

			// Register all open connectors
			_connectors.Add(connector);

			T tConnector = (T)connector;
			// Every connector shares the one SQL transaction created or reused in
			// AttachTransaction.
			tConnector.AttachTransaction(_transaction.ConnectorTransaction);
			return tConnector;
		}

		/// <summary>
		/// Copies configuration and the current ANSI snapshot, but not the transaction or the
		/// connector list. The clone needs its own AttachTransaction before GetConnector.
		/// </summary>
		IConnectorCreator IConnectorCreator.Clone()
		{
			return new SqlConnectorCreator()
			{
				_connectorName = _connectorName,
				_connectString = _connectString,
				_databaseName = _databaseName,
				_databaseSchema = _databaseSchema,
				_historyDatabaseName = _historyDatabaseName,
				_ansi = _ansi
			};
		}

		/// <summary>
		/// Reads all server languages over a separate connection from the connect string. When an
		/// LCID repeats, the first row read wins.
		/// </summary>
		void IConnectorCreator.InitLanguageTable()
		{
			ExternalDataProvider.RunWithinConnection(
				(connection) =>
				{
					DbCommand commandLang = connection.CreateCommand();
					commandLang.CommandText = "SELECT alias, lcid FROM sys.syslanguages";
					// Assigned before reading, so a failed read leaves an empty or partial table
					// in place for all instances.
					_lcidToName = new SortedDictionary<int, string>();
					using (DbDataReader reader = commandLang.ExecuteReader())
					{
						while (reader.Read())
						{
							if (!_lcidToName.ContainsKey(reader.GetInt32(1)))
								_lcidToName.Add(reader.GetInt32(1), reader.GetString(0));
						}
					}
				}, _connectString, null, true);
		}

		/// <summary>
		/// Lookup order: the exact LCID, then the culture's primary language with sublanguage
		/// 0x400, then the parent LCID, then the parent plus 0x400, then the invariant culture.
		/// </summary>
		string IConnectorCreator.NameForCulture(CultureInfo culture)
		{
			if (_lcidToName != null)
			{
				//read the main language from LCID Id
				int mainCult = (culture.LCID & 0xff) + 0x400;
                //if found apply the LCID to SQL Language name
				if (_lcidToName.ContainsKey(culture.LCID))
					return _lcidToName[culture.LCID];

                if (_lcidToName.ContainsKey(mainCult))
					return _lcidToName[mainCult];

                if (_lcidToName.ContainsKey(culture.Parent.LCID))
                    return _lcidToName[culture.Parent.LCID];

                // For a neutral parent such as LCID 0x07, this tries 0x0407.
                if (_lcidToName.ContainsKey(culture.Parent.LCID + 0x400))
                    return _lcidToName[culture.Parent.LCID + 0x400];

				//fall back to the language of the invariant culture
				if (_lcidToName.ContainsKey(CultureInfo.InvariantCulture.LCID))
					return _lcidToName[CultureInfo.InvariantCulture.LCID];
			}
			// Reached when the table was never loaded or no candidate matched.
			return null;
		}

		/// <summary>
		/// Reads the engine edition and the server version string in one connection, then
		/// classifies them.
		/// </summary>
		SqlCompatibilityLevel IConnectorCreator.CheckServerVersion()
		{
			string version = null;
			object edition = null;

			ExternalDataProvider.RunWithinConnection(
				(connection) =>
				{
					IQueryCommand queryCommand = new CommandFabric().GetCommand(connection, null);
					edition = queryCommand.ExecuteScalar("SELECT ServerProperty('EngineEdition')", null);
					version = connection.ServerVersion;
				}, _connectString, null, true);

			// Azure SQL Server returns edition == 8
			if (edition is int && (int)edition == 8)
			{
				return SqlCompatibilityLevel.Sql2022;
			}

			if (version != null)
			{
				// Only the major and minor parts are used; for example "10.50.1600" gives 10 and
				// 50, which maps to Sql2008R2.
				string[] parts = version.Split(new char[] { '.' });
				int first = 0;
				int second = 0;

				// A parse failure keeps whatever was already parsed. "11" sets first to 11 and
				// then fails on the missing minor part, so second stays 0; an unparsable major
				// stays 0 and maps to Unknown.
				try { first = int.Parse(parts[0]); second = int.Parse(parts[1]); }
				catch { }

				switch (first)
				{
					case 9:
						return SqlCompatibilityLevel.Sql2005;

					case 10:
						return (second == 0)
							? SqlCompatibilityLevel.Sql2008
							: SqlCompatibilityLevel.Sql2008R2;
					case 11:
						return SqlCompatibilityLevel.Sql2012;
					case 12:
						return SqlCompatibilityLevel.Sql2014;
					case 13:
						return SqlCompatibilityLevel.Sql2016;
					case 14:
						return SqlCompatibilityLevel.Sql2017;

					case 15:
						return SqlCompatibilityLevel.Sql2019;
					case 16:
						return SqlCompatibilityLevel.Sql2022;
					default:
						// Majors above 16 (for example 17) give HigherUnknown; majors below 9 give
						// Unknown.
						if (first > 15)
							return SqlCompatibilityLevel.HigherUnknown;
						else
							return SqlCompatibilityLevel.Unknown;
				}
			}
			return SqlCompatibilityLevel.Unknown;
		}

		/// <summary>
		/// First turns on the database-level ARITHABORT setting if it is off, then records the
		/// session's ANSI options into _ansi.
		/// </summary>
		void IConnectorCreator.CheckAnsiSettings()
		{
			ExternalDataProvider.RunWithinConnection(
				(connection) =>
				{
					// Check for ARITHABORT. Change database setting if not enabled

					IQueryCommand queryCommand = new CommandFabric().GetCommand(connection, null);

					string databaseName = connection.Database ?? string.Empty;
					// Single quotes are doubled because the name is embedded in a string literal.
					int isArithAbortEnabled = (int)queryCommand.ExecuteScalar("SELECT DatabasePropertyEx('" + databaseName.Replace("'", "''") + "','IsArithmeticAbortEnabled')", null);
					if (isArithAbortEnabled == 0)
					{
						// Closing brackets are doubled because the name sits inside a bracketed
						// identifier.
						queryCommand.ExecuteNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET ARITHABORT ON", null);
					}

					// Check for various options

					DbCommand checkOptionsCommand = connection.CreateCommand();
					checkOptionsCommand.CommandText = "DBCC USEROPTIONS";
					// Case-insensitive keys, so option names match whatever case the server
					// reports.
					var userOptions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
					using (DbDataReader reader = checkOptionsCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							// Dictionary.Add throws if the output repeats an option name.
							userOptions.Add(reader.GetString(0), reader.GetString(1));
						}
					}
					string option;
					// Options missing from the output leave their flag unchanged. The lambda
					// writes to the instance's own _ansi field, so the setters change it in place
					// rather than a copy.
					if (userOptions.TryGetValue("ansi_warnings", out option))
					{
						_ansi.Warnings = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("ansi_nulls", out option))
					{
						_ansi.Nulls = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("arithabort", out option))
					{
						_ansi.ArithAbort = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("ansi_padding", out option))
					{
						_ansi.Padding = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("quoted_identifier", out option))
					{
						_ansi.QuotedIdentifier = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("concat_null_yields_null", out option))
					{
						_ansi.ConcatNull = option.ToUpper() == "SET";
					}
					if (userOptions.TryGetValue("numeric_roundabort", out option))
					{
						_ansi.NumericRoundAbort = option.ToUpper() == "SET";
					}
				}, _connectString, null, true);
		}

		/// <summary>
		/// On first attach, creates a SQL transaction that carries the ANSI snapshot, user data,
		/// history context and a link back to this creator. Otherwise it reuses the existing SQL
		/// transaction and only refreshes its history context. In both cases the SPS transaction is
		/// stored for GetConnector.
		/// </summary>
		public void AttachTransaction(SPSTransaction transaction)
		{
			// Attach a new transaction to our connector. this means also putting a new history context there
			if (transaction.ConnectorTransaction == null)
			{
				// When we can attach this transaction to an already running one we do not create a transaction at this stage but on the first connector that writes
				SPSTransactionSql newTransaction = new SPSTransactionSql()
				{
					Ansi = _ansi,
					ConnectString = _connectString,
					UserID = transaction.UserID,
					UserClassID = transaction.UserClassID,
					UserName = transaction.UserName,
					HistoryContext = transaction.HistoryContext,
					ConnectorCreator = this,
					IgnoreHistoryContext = transaction.IgnoreHistoryContext,
					CommandTimeout = transaction.CommandTimeout,

					SimpleTransaction = transaction.SimpleTransaction,

					};

				// Linked before BeginTransaction, so the SPS transaction already points at it when
				// the database transaction starts.
				transaction.ConnectorTransaction = newTransaction;

				// Start a new transaction when SPS transaction is already running
				if (transaction.IsTransactionRunning)
				{
					// If the SPS transaction is not running yet, nothing is started here.
					newTransaction.BeginTransaction(transaction.IsolationLevel, transaction.TransactionScope);
				}
			}
			else
			{
				// This transaction was attached to a running transaction in the specified database. We now have to set the current history context for our connector
				// Watch out for extac reference match here! History context could be the same object testing for string equality does not suffice
				// We do not relace the history context when transaction is set to not be written to Database
				if (!transaction.IgnoreHistoryContext && (object)transaction.ConnectorTransaction.HistoryContext != (object)transaction.HistoryContext)
				{
					// Called only when the history context is a different object, so an equal but
					// separate string still causes a replacement.
					transaction.ConnectorTransaction.SetNewHistoryContext(transaction.HistoryContext);
				}
			}

			_transaction = transaction;
		}

		string IConnectorCreator.ConnectorType
		{
			get { return ConnectorTypeName; }
		}

		string IConnectorCreator.ConnectString
		{
			get { return _connectString; }
			set { _connectString = value; }
		}

		string IConnectorCreator.ConnectorName
		{
			get { return _connectorName; }
			set { _connectorName = value; }
		}

		string IConnectorCreator.DatabaseName
		{
			get { return _databaseName; }
			set { _databaseName = value; }
		}

		string IConnectorCreator.DatabaseSchema
		{
			get { return _databaseSchema; }
			set { _databaseSchema = value; }
		}

		string IConnectorCreator.HistoryDatabaseName
		{
			get { return _historyDatabaseName; }
			set { _historyDatabaseName = value; }
		}

		/// <summary>
		/// Holds seven session option flags; all are false until CheckAnsiSettings reads them from
		/// the server.
		/// </summary>
		internal struct Ansi
		{
			bool _warnings;
			bool _nulls;
			bool _padding;
			bool _arithAbort;
			bool _concatNull;
			bool _quotedIdentifier;
			bool _numericRoundAbort;

			internal bool Warnings
			{ 
				get { return _warnings; }
				set { _warnings = value; }
			}
			internal bool Nulls
			{
				get { return _nulls; }
				set { _nulls = value; }
			}
			internal bool Padding
			{
				get { return _padding; }
				set { _padding = value; }
			}
			internal bool ArithAbort
			{
				get { return _arithAbort; }
				set { _arithAbort = value; }
			}
			internal bool ConcatNull
			{
				get { return _concatNull; }
				set { _concatNull = value; }
			}
			internal bool QuotedIdentifier
			{
				get { return _quotedIdentifier; }
				set { _quotedIdentifier = value; }
			}
			internal bool NumericRoundAbort
			{
				get { return _numericRoundAbort; }
				set { _numericRoundAbort = value; }
			}
		}

		#region IDisposable Members

		// We need to remember all open connectors for the case the user does not call Dispose() in all of them.
		private readonly List<IConnector> _connectors = new List<IConnector>();

		/// <summary>
		/// Makes repeated Dispose calls do nothing.
		/// </summary>
		private bool _isDisposed = false;

		/// <summary>
		/// Disposes only the connectors that implement IDisposable and leaves the list and the
		/// transaction untouched.
		/// </summary>
		public void Dispose()
		{
			if(_isDisposed == false)
			{
				_isDisposed = true;

				foreach (var disposable in _connectors.OfType<IDisposable>())
				{
					disposable.Dispose();
				}
			}
		}

		#endregion
	}
}
