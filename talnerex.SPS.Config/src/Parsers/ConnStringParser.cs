/*
 * Reads and edits parts of OLE DB connection strings through OleDbConnectionStringBuilder. An
 * indexer looks a key up directly and then through a fixed alias table, so "Server" and "Data
 * Source", or "Database" and "Initial catalog", reach whichever spelling the string already uses.
 * Typed properties for server, database and credentials sit on that indexer. Static helpers wrap
 * each get or set in a parse, change and serialize round trip.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace talnerex.SPS.Config.Parsers
{
  /// <summary>
  /// Carries credential values between the parser's Credentials getter and setter; when the getter
  /// sets IsWindows, it leaves Login and Pwd null.
  /// </summary>
  public class ConnCredentials
  {
    private bool _isWindows;

    public bool IsWindows
    {
      get { return _isWindows; }
      set { _isWindows = value; }
    }

    private string _login;

    public string Login
    {
      get { return _login; }
      set { _login = value; }
    }

    private string _pwd;

    public string Pwd
    {
      get { return _pwd; }
      set { _pwd = value; }
    }
  }

  public class ConnStringParser
  {
    public const string PROVIDER = "Provider";
    public const string DATA_SOURCE = "Data Source";
    public const string INITIAL_CATALOG = "Initial catalog";
    public const string USER_ID = "User ID";
    public const string USER_PWD = "Password";
    public const string INTERGRATED_SECURITY = "Integrated Security";
    public const string PERSIST_SECURITY = "Persist Security Info";
    public const string APPLICATION_NAME = "Application Name";

    public const string VALUE_SSPI = "SSPI";
    public const string VALUE_PROVIDER_OLAP = "MSOLAP.3";
    public const string VALUE_PROVIDER_NATIVE = "SQLNCLI.1";
    public const string VALUE_PROVIDER_NATIVE10 = "SQLNCLI10.1";
    private const string SERVER = "Server";
    private const string DATABASE = "Database";

    /// <summary>
    /// Holds the parsed key and value pairs; ToString serializes them back into a connection
    /// string.
    /// </summary>
    private OleDbConnectionStringBuilder _builder;
    /// <summary>
    /// Shared, case-insensitive alias table built once in the static constructor; each entry points
    /// to its partner, so lookups work in both directions.
    /// </summary>
    private static Dictionary<string, string> _keyMapping;

    static ConnStringParser()
    {
      _keyMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      _keyMapping.Add(DATA_SOURCE, SERVER);
      _keyMapping.Add(SERVER, DATA_SOURCE);
      _keyMapping.Add(INITIAL_CATALOG, DATABASE);
      _keyMapping.Add(DATABASE, INITIAL_CATALOG);
    }

    public ConnStringParser()
    {
      _builder = new OleDbConnectionStringBuilder();
    }

    public ConnStringParser(string connString)
    {
      _builder = new OleDbConnectionStringBuilder(connString);
    }

    public string ServerName
    {
      // Drops a named-instance suffix: "db01\SQLEXPRESS" gives "db01", and a plain "db01" comes
      // back as it is.
      get { return Server.Split('\\')[0]; }
    }

    public string this[string key]
    {
      get
      {
        object value = null;

        // An exact key wins, and only when it is absent is the alias tried, so "Server=x" answers
        // a request for "Data Source" with "x".
        if (_builder.ContainsKey(key))
        {
          value = _builder[key];
        }
        else if (_keyMapping.ContainsKey(key) && _builder.ContainsKey(_keyMapping[key]))
        {
          value = _builder[_keyMapping[key]];
        }
        // Null when neither spelling is present.
        return (string)value;
      }
      set
      {
        // Writes follow the same order: existing key, then existing alias, else the key as given
        // is added. On "Server=a", setting "Data Source" changes the Server entry instead of
        // adding a second server entry.
        if (_builder.ContainsKey(key))
        {
          _builder[key] = value;
        }
        else
        {
          if (_keyMapping.ContainsKey(key) && _builder.ContainsKey(_keyMapping[key]))
          {
            _builder[_keyMapping[key]] = value;
          }
          else
          {
            _builder[key] = value;
          }
        }
      }
    }

    public string ConnectionString
    {
      get { return ToString(); }
    }


    public override string ToString()
    {
      return _builder.ToString();
    }

    public string Database
    {
      get { return this[INITIAL_CATALOG]; }
      set { this[INITIAL_CATALOG] = value; }
    }

    public string Server
    {
      get { return this[DATA_SOURCE]; }
      set { this[DATA_SOURCE] = value; }
    }

    public ConnCredentials Credentials
    {
      get
      {
        ConnCredentials credentials = new ConnCredentials();

        // Either "SSPI" or "true", compared case-insensitively, means Windows authentication, and
        // then login and password are not read.
        if (String.Compare(this[INTERGRATED_SECURITY], VALUE_SSPI, true) == 0 ||
            String.Compare(this[INTERGRATED_SECURITY], "true", true) == 0)
        {
          credentials.IsWindows = true;
          return credentials;
        }
        credentials.IsWindows = false;
        credentials.Login = this[USER_ID];
        credentials.Pwd = this[USER_PWD];

        return credentials;
      }
      set
      {
        // Assigning null through the indexer removes that key from the builder, so Windows mode
        // drops user and password and SQL mode drops Integrated Security.
        if (value.IsWindows)
        {
          this[INTERGRATED_SECURITY] = VALUE_SSPI;
          this[USER_ID] = null;
          this[USER_PWD] = null;
        }
        else
        {
          this[INTERGRATED_SECURITY] = null;
          this[USER_ID] = value.Login;
          this[USER_PWD] = value.Pwd;
        }
      }
    }

    /// <summary>
    /// Clears only the three credential keys; server, database and all other entries stay.
    /// </summary>
    public void RemoveCredentials()
    {
      this[INTERGRATED_SECURITY] = null;
      this[USER_ID] = null;
      this[USER_PWD] = null;
    }


    /// <summary>
    /// Each static helper parses its own copy of the string, changes one part and returns the
    /// serialized result; the caller's string is left as it is.
    /// </summary>
    public static ConnCredentials GetCredentials(string connString)
    {
      ConnStringParser csParsed = new ConnStringParser(connString);

      return csParsed.Credentials;
    }

    public static string SetCredentials(string connString, ConnCredentials credentials)
    {
      ConnStringParser csParser = new ConnStringParser(connString);
      csParser.Credentials = credentials;
      return csParser.ToString();
    }

    public static string RemoveCredentials(string connString)
    {
      ConnStringParser csParser = new ConnStringParser(connString);
      csParser.RemoveCredentials();

      return csParser.ToString();
    }

    public static string GetServer(string connString)
    {
      ConnStringParser csParser = new ConnStringParser(connString);
      return csParser.Server;
    }

    public static string SetServer(string connString, string server)
    {
      ConnStringParser csParsed = new ConnStringParser(connString);
      csParsed.Server = server;
      return csParsed.ToString();
    }

    public static string GetDBName(string connString)
    {
      ConnStringParser csParser = new ConnStringParser(connString);
      return csParser.Database;
    }

    public static string SetDBName(string connString, string dbName)
    {
      ConnStringParser csParser = new ConnStringParser(connString);
      csParser.Database = dbName;
      return csParser.ToString();
    }

    /// <summary>
    /// Writes straight into a new builder without the alias lookup, so the output always uses "Data
    /// Source" and "Initial catalog". Login and password are added only when integratedSecurity is
    /// false, and Application Name is always set.
    /// </summary>
    public static string CreateConnectionString(string server, string database, string login, string password, bool integratedSecurity, string applicationName)
    {
      OleDbConnectionStringBuilder csBuilder = new OleDbConnectionStringBuilder();
      csBuilder[DATA_SOURCE] = server;
      csBuilder[INITIAL_CATALOG] = database;

      if (integratedSecurity)
      {
        csBuilder[INTERGRATED_SECURITY] = VALUE_SSPI;
      }
      else
      {
        csBuilder[USER_ID] = login;
        csBuilder[USER_PWD] = password;
      }

      csBuilder[APPLICATION_NAME] = applicationName;

      return csBuilder.ToString();
    }
  }
}
