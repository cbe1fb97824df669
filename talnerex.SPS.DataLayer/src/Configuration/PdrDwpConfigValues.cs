using System;
using System.Globalization;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Configuration
{
    /// <summary>
    /// Reads single values of the data layer configuration class (key/value rows) of a schema.
    /// </summary>
    internal class PdrDwpConfigValues
    {
        internal const string ClassName = "PDRDwpConfigurationClass";

        private readonly SchemaManager _schemaManager;

        internal PdrDwpConfigValues(SchemaManager schemaManager)
        {
            _schemaManager = schemaManager;
        }

        /// <summary>
        /// The value of the key as an int; the default when the schema lacks the class, the key is
        /// not set or its value is no number.
        /// </summary>
        internal int GetValue(string key, int defaultValue)
        {
            string value = GetString(key);
            int result;
            return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        internal string GetString(string key)
        {
            if (_schemaManager == null || !_schemaManager.ContainsClass(ClassName))
                return null;
            object value = DirectDbCommand.ExecuteScalar(command =>
            {
                command.CommandText = "SELECT [Value] FROM [dbo].[" + _schemaManager.GetClass(ClassName).MainTableName + "] WHERE [Key] = @Key";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@Key";
                parameter.Value = key;
                command.Parameters.Add(parameter);
            });
            return value == null || value == DBNull.Value ? null : value.ToString();
        }
    }
}
