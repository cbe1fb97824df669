/*
 * Wraps `DbConnectionStringBuilder` with typed properties and maps each property to a keyword
 * through the `Keywords` enum, whose ordinal indexes `_keywords`. Assigning the whole string,
 * through a constructor or `Value`, runs `MeasureValues` to normalize the credentials. It then
 * optionally strips TrustServerCertificate. `Validate` gathers all problems into one message, and
 * `ToString` masks the password. Serialization stores the connection string as a single string
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace Valnonex.Common.Db
{
    /// <summary>
    /// <para>This class adds some useful characteristics to <see cref="DbConnectionStringBuilder"/>.</para>
    /// <para>Namely:</para>
    /// <para>-Strong typed properties.</para>
    /// <para>-Support for type <see cref="System.Boolean"/> for those string representations of boolean states.</para>
    /// <para>-Validation.</para>
    /// <para>-Debugger support.</para>
    /// </summary>
    /// <remarks>
    /// https://msdn.microsoft.com/en-us/library/System.Data.SqlClient.SqlConnection.ConnectionString(v=vs.110).aspx
    /// </remarks>
    [Serializable]
    [DebuggerDisplay("{Value}")]
    public sealed class ConnectionString :  ISerializable, IEquatable<ConnectionString>
    {
        private readonly DbConnectionStringBuilder _builder;
        /// <summary>
        /// Order must match the `Keywords` enum one-to-one, because `GetAt` and `SetAt` index this
        /// array by enum ordinal; for example, `Keywords.Password` is 7, which selects "Password".
        /// </summary>
        private readonly string[] _keywords =
        {
            "Data Source", "Failover Partner", "AttachDbFilename", "Initial Catalog", "Integrated Security",
            "Persist Security Info", "User ID", "Password", "Enlist", "Pooling", "Min Pool Size", "Max Pool Size",
            "Asynchronous Processing", "Connection Reset", "MultipleActiveResultSets", "Replication",
            "Connect Timeout", "Encrypt", "TrustServerCertificate", "Load Balance Timeout", "Network Library",
            "Packet Size", "Type System Version", "Application Name", "Current Language", "Workstation ID",
            "User Instance", "Context Connection", "Transaction Binding", "ApplicationIntent", "MultiSubnetFailover",
            "ConnectRetryCount", "ConnectRetryInterval", "File Name", "OLE DB Services", "Provider", "Server", "Connection Timeout",
            "Database"
        };

        /// <summary>
        /// Adding a member here requires adding its keyword text at the same position in
        /// `_keywords`.
        /// </summary>
        private enum Keywords
        {
            DataSource,
            FailoverPartner,
            AttachDBFilename,
            InitialCatalog,
            IntegratedSecurity,
            PersistSecurityInfo,
            UserID,
            Password,
            Enlist,
            Pooling,
            MinPoolSize,
            MaxPoolSize,
            AsynchronousProcessing,
            ConnectionReset,
            MultipleActiveResultSets,
            Replication,
            ConnectTimeout,
            Encrypt,
            TrustServerCertificate,
            LoadBalanceTimeout,
            NetworkLibrary,
            PacketSize,
            TypeSystemVersion,
            ApplicationName,
            CurrentLanguage,
            WorkstationID,
            UserInstance,
            ContextConnection,
            TransactionBinding,
            ApplicationIntent,
            MultiSubnetFailover,
            ConnectRetryCount,
            ConnectRetryInterval,
            FileName,
            OleDbServices,
            Provider,
            Server,
            ConnectionTimeout,
            Database
        }


        /// <summary>
        /// Gets or sets a value indicating whether [no trust server certificate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [no trust server certificate]; otherwise, <c>false</c>.
        /// </value>
        public bool NoTrustServerCertificate { get; set; }


        public string Server
        {
            get
            {
                // Prefers Data Source and falls back to the Server key when Data Source is missing
                // or empty.
                var value = GetAt<string>(Keywords.DataSource);

                if (string.IsNullOrEmpty(value))
                    value = GetAt<string>(Keywords.Server);

                return value;
            }

            set
            {
                // If no Data Source key exists, the value goes to the Server key unchanged; only
                // the Data Source branch maps "." to "localhost".
                if (GetAt(Keywords.DataSource) == null)
                {
                    SetAt(Keywords.Server, value);
                    return;
                }

                SetAt(Keywords.DataSource, value == "." ? "localhost" : value);
            }
        }


        public string Database
        {
            get
            {
                var value = GetAt<string>(Keywords.InitialCatalog);

                if (string.IsNullOrEmpty(value))
                    value = GetAt<string>(Keywords.Database);

                return value;
            }

            set
            {
                // Same rule as `Server`: writes Database when Initial Catalog is absent, otherwise
                // overwrites Initial Catalog.
                if (GetAt<string>(Keywords.InitialCatalog) == null)
                {
                    SetAt(Keywords.Database, value);
                    return;
                }

                SetAt(Keywords.InitialCatalog, value);
            }
        }


        public bool IntegratedSecurity
        {
            get
            {
                var value = GetAt<string>(Keywords.IntegratedSecurity);
                // Reading "SSPI" rewrites the stored value to "true" as a side effect. "yes" and
                // "no" are matched ignoring case. Other text goes through `GetAt<bool>`, so a
                // missing key gives false, "True" gives true, and unparsable text throws.
                if (!string.IsNullOrWhiteSpace(value) && value.Equals("SSPI", StringComparison.OrdinalIgnoreCase))
                {
                    SetAt(Keywords.IntegratedSecurity, "true");
                    return true;
                }

                if (!string.IsNullOrWhiteSpace(value) && value.Equals("yes", StringComparison.OrdinalIgnoreCase))
                    return true;

                if (!string.IsNullOrWhiteSpace(value) && value.Equals("no", StringComparison.OrdinalIgnoreCase))
                    return false;

                return GetAt<bool>(Keywords.IntegratedSecurity);
            }
            set
            {
                SetAt(Keywords.IntegratedSecurity, value);

                // Re-normalizes after the change: true drops User ID and Password, while false
                // removes the Integrated Security key entirely.
                MeasureValues();
            }
        }


        public bool TrustServerCertificate
        {
            get => GetAt<bool>(Keywords.TrustServerCertificate);
            set => SetAt(Keywords.TrustServerCertificate, value);
        }


        public string Login
        {
            get => GetAt<string>(Keywords.UserID);
            set => SetAt(Keywords.UserID, value);
        }


        public string Password
        {
            get => GetAt<string>(Keywords.Password);
            set => SetAt(Keywords.Password, value);
        }


        public bool PersistSecurityInfo
        {
            get => GetAt<bool>(Keywords.PersistSecurityInfo);
            set => SetAt(Keywords.PersistSecurityInfo, value);
        }


        public bool AsynchronousProcessing
        {
            get => GetAt<bool>(Keywords.AsynchronousProcessing);
            set => SetAt(Keywords.AsynchronousProcessing, value);
        }


        public bool MultipleActiveResultSets
        {
            get => GetAt<bool>(Keywords.MultipleActiveResultSets);
            set => SetAt(Keywords.MultipleActiveResultSets, value);
        }


        public int ConnectTimeout
        {
            // A missing key yields 0, because `GetAt` returns default(T).
            get => GetAt<int>(Keywords.ConnectTimeout);
            set => SetAt(Keywords.ConnectTimeout, value);
        }


        public string ApplicationName
        {
            get => GetAt<string>(Keywords.ApplicationName);
            set => SetAt(Keywords.ApplicationName, value);
        }


        public string OleProvider
        {
            get => GetAt<string>(Keywords.Provider);
            set => SetAt(Keywords.Provider, value);
        }


        internal DbConnectionStringBuilder Builder => _builder;




        public string Value
        {
            get
            {
                // The removal is applied on every read so that a `NoTrustServerCertificate` set
                // after parsing still takes effect.
                EnsureTrustServerCertificateIsSet();

                return _builder.ConnectionString;
            }
            set
            {
                // Replaces all keys at once, then normalizes credentials and applies the
                // certificate flag, the same steps the string constructor uses.
                _builder.ConnectionString = value;

                MeasureValues();            
                EnsureTrustServerCertificateIsSet();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConnectionString"/> is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // True when either side is missing: no catalog under Database or Initial Catalog,
                // or no server under Data Source or Server. For example, "Server=x" alone counts
                // as empty.
                return (string.IsNullOrWhiteSpace(GetAt<string>(Keywords.Database)) &&
                          string.IsNullOrWhiteSpace(GetAt<string>(Keywords.InitialCatalog))) ||
                       (string.IsNullOrWhiteSpace(GetAt<string>(Keywords.DataSource)) &&
                        string.IsNullOrWhiteSpace(GetAt<string>(Keywords.Server)));
            }
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionString"/> class.
        /// <para>Recommended for fluent syntax.</para>
        /// </summary>
        public ConnectionString()
        {
            _builder = new DbConnectionStringBuilder();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionString"/> class.
        /// <para>Parses the connectionString param in search for tokens known for the framwork.</para>
        /// </summary>
        /// <param name="connectionString">The connectionString.</param>
        public ConnectionString(string connectionString)
            : this()
        {
            Guard.NullArgument(connectionString, "connectionString", false);

            _builder.ConnectionString = connectionString;

            MeasureValues();
            EnsureTrustServerCertificateIsSet();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionString"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public ConnectionString(ConnectionString source)
            : this()
        {
            Guard.NullArgument(source, "source");

            // Copies only the text; `MeasureValues` is not rerun, and `NoTrustServerCertificate`
            // starts at false on the copy.
            _builder.ConnectionString = source._builder.ConnectionString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionString"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="ctx">The CTX.</param>
        public ConnectionString(SerializationInfo info, StreamingContext ctx) : this()
        {
            Guard.NullArgument(info, "info");

            // Reads back the "ConStr" entry written by `GetObjectData`.
            _builder.ConnectionString = info.GetString("ConStr");
        }


        
        private void EnsureTrustServerCertificateIsSet()
        {
            // Acts only when the flag is true; otherwise the builder is left as parsed.
            if (NoTrustServerCertificate)
            {
                if (Builder.ContainsKey("TrustServerCertificate"))
                {
                    Builder.Remove("TrustServerCertificate");
                }

                return;
            }
        }

        private void MeasureValues()
        {
            // Trace: "Integrated Security=SSPI;User ID=u;Password=p" reads as true through the
            // SSPI rewrite, so the builder ends up as "Integrated Security=true". With integrated
            // security off and a blank User ID, both credential keys are dropped.
            if (IntegratedSecurity)
            {
                _builder.Remove("User ID");
                _builder.Remove("Password");
                return;
            }

            _builder.Remove("Integrated Security");

            if (string.IsNullOrWhiteSpace(Login))
            {
                _builder.Remove("User ID");
                _builder.Remove("Password");
            }
        }


        /// <summary>
        /// Validates the specified error message.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool Validate(out string errorMessage)
        {
            var sb = new StringBuilder();

            // Uses the `Server` property, so either Data Source or Server satisfies the check.
            if (string.IsNullOrWhiteSpace(Server))
            {
                sb.AppendLine("Data Source required.");
            }

            // A catalog is required only when no OLE DB Provider is set, and its name is checked
            // with `Validate.DatabaseName` only in that case too.
            if (string.IsNullOrWhiteSpace(OleProvider) && (string.IsNullOrWhiteSpace(Database)))
            {
                sb.AppendLine("Initial Catalog required.");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(OleProvider))
                {
                    if (!Valnonex.Common.Validate.DatabaseName(Database))
                    {
                        sb.AppendLine("Invalid Initial Catalog value.");
                    }
                }
            }

            // Reading `IntegratedSecurity` here can rewrite an "SSPI" value to "true" in the
            // builder.
            if (!IntegratedSecurity)
            {
                if (string.IsNullOrWhiteSpace(Login))
                {
                    sb.AppendLine("UserID is required, if IntegratedSecurity=False.");
                }
            }

            // Each problem is one line ending in a newline; with no problems the message is null
            // and the method returns true.
            errorMessage = sb.Length > 0 ? sb.ToString() : null;

            return string.IsNullOrWhiteSpace(errorMessage);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(ConnectionString other)
        {
            if (other == null) return false;

            // Compares the full builder text ignoring case, so strings that differ only in letter
            // case, including the password, count as equal.
            return _builder.ConnectionString.Equals(other._builder.ConnectionString,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Masks through a separate builder, so the stored password is not changed; output
            // shows "Password=...". A blank or absent password returns the text as is.
            if (_builder.ContainsKey("Password") && !string.IsNullOrWhiteSpace(Password))
            {
                var sb = new DbConnectionStringBuilder();
                sb.ConnectionString = _builder.ConnectionString;
                sb["Password"] = "...";
                return sb.ConnectionString;
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public ConnectionString Clone()
        {
            // Goes through the copy constructor, so the same rules apply: only the text is copied.
            return new ConnectionString(this);
        }


        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="ConnectionString"/>.
        /// <para>Useful for reading values from a configuration file.</para>
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator ConnectionString(string str)
        {
            // A null string converts to a null reference instead of throwing in the constructor's
            // guard.
            if (str == null) return null;

            return new ConnectionString(str);
        }



        #region ISerializable Members

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes an empty string if the builder is missing, so deserialization always finds
            // the "ConStr" entry.
            info.AddValue("ConStr",
                _builder != null ? _builder.ConnectionString : string.Empty);
        }

        #endregion


        #region Private Members

        private object GetAt(Keywords keyword)
        {
            // Returns null for an absent key, which lets the `Server` setter tell "missing" apart
            // from "empty".
            var key = _keywords[(int) keyword];

            if (!_builder.ContainsKey(key)) return null;

            return _builder[key];
        }

        private T GetAt<T>(Keywords keyword)
        {
            var key = _keywords[(int)keyword];

            // An absent key gives default(T): null for strings, false for bool, 0 for int.
            if (!_builder.ContainsKey(key)) return default;

            var val = _builder[key];

            var sVal = val as string;

            if (sVal != null)
            {
                // Text from the parsed string converts with the invariant culture; values stored
                // as objects by `SetAt` convert with the current culture on the next line.
                return (T) Convert.ChangeType(sVal, typeof (T), CultureInfo.InvariantCulture);
            }

            return (T)Convert.ChangeType(val, typeof(T));
        }

        private void SetAt(Keywords keyword, object value)
        {
            var key = _keywords[(int)keyword];

            // Stores the value object as given, and the builder formats it into its text;
            // assigning null removes the key from the builder.
            _builder[key] = value;

        }
        #endregion




    }
}
