/*
 * Base for global-configuration readers that are bound to one data class name. LoadDataTable loads
 * every column of that class and accepts an optional hook that can adjust the request before Load
 * runs. Subclasses implement Reload and set IsInitialized.
 */
using System;
using System.Data;
using Valnonex.Common.Configuration;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public abstract class BaseConfigurationAttributes : IGlobalConfigurationReader, IConfigurationDataLayerReader
    {
        public string ClassName { get; }
        public bool IsInitialized { get; protected set; }
        protected BaseConfigurationAttributes(string dbTableName)
        {
            ClassName = dbTableName;
        }

        protected DataTable LoadDataTable(Action<FragmentRequestBase> configureRequest = null)
            => LoadDataTable(ClassName, configureRequest);

        /// <summary>
        /// The callback runs before Load, so it is where filters are added. The returned table is
        /// the one named by the request's SelectTableName.
        /// </summary>
        protected static DataTable LoadDataTable(string dbTableName, Action<FragmentRequestBase> configureRequest = null)
        {
            var request = new FragmentRequestBase(dbTableName, ColumnSelectOption.All);
            configureRequest?.Invoke(request);
            request.Load();
            return request.DataSet.Tables[request.SelectTableName];
        }

        public abstract void Reload();
    }
}
