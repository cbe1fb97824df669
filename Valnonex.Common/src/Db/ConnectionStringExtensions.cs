/*
 * Fluent setters for ConnectionString. Each one assigns a single property and returns the same
 * instance, so calls can be chained, and a null instance makes every step return null.
 * SetAttribute picks one of those properties by enum value, so every property side effect still
 * applies, such as credential cleanup and the Server and Database alias rules.
 */
using System;

namespace Valnonex.Common.Db
{
    public static class ConnectionStringExtensions
    {
        public static ConnectionString SetServer(this ConnectionString instance, string serverUri)
        {
            // Null instance flows through the chain and returns null rather than throwing.
            if (instance == null) return null;

            // With no Data Source key the value goes to Server as given; when Data Source exists,
            // "." is stored as "localhost".
            instance.Server = serverUri;

            return instance;
        }


        public static ConnectionString SetDatabase(this ConnectionString instance, string database)
        {
            if (instance == null) return null;

            instance.Database = database;

            return instance;
        }

        public static ConnectionString SetLogin(this ConnectionString instance, string login)
        {
            if (instance == null) return null;

            instance.Login = login;

            return instance;
        }

        public static ConnectionString SetPassword(this ConnectionString instance, string password)
        {
            if (instance == null) return null;

            instance.Password = password;

            return instance;
        }

        public static ConnectionString SetIntegratedSecurity(this ConnectionString instance, bool enabled)
        {
            if (instance == null) return null;

            // Enabling integrated security drops any User ID and Password already set, but
            // SetLogin or SetPassword called afterwards add them back without any check, so call
            // order changes the result.
            instance.IntegratedSecurity = enabled;

            return instance;
        }



        public static ConnectionString SetAttribute(this ConnectionString instance,
            ConnectionStringAttribute attribute, object value)
        {
            if (instance == null) return null;

            switch (attribute)
            {
                case ConnectionStringAttribute.IntegratedSecurity:
                    // Anything other than a boxed true, including the string "true", disables
                    // integrated security.
                    instance.IntegratedSecurity = value is bool && (bool)value;
                    
                    break;
                case ConnectionStringAttribute.Login:
                    // A non-string value throws InvalidCastException here.
                    instance.Login = (string)value;
                    break;

                case ConnectionStringAttribute.Password:
                    // A null value passes the cast and removes the key from the builder.
                    instance.Password = (string)value;
                    break;

                case ConnectionStringAttribute.Server:
                    instance.Server =  (string)value;
                    break;

                case ConnectionStringAttribute.Database:
                    instance.Database =  (string)value;
                    break;

                case ConnectionStringAttribute.TrustServerCertificate:
                    instance.TrustServerCertificate = value is bool && (bool)value;
                    break;

                default:
                    // Reached for any value without a case here, including integers cast to the
                    // enum.
                    throw new ArgumentOutOfRangeException(nameof(attribute));
            }

            return instance;

        }
    }
}
