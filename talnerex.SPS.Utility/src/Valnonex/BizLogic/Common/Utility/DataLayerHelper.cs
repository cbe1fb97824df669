using System.Configuration;
using Valnonex.Common;

namespace Valnonex.BizLogic.Common.Utility
{
    /// <summary>
    /// Data layer switches of the business logic.
    /// </summary>
    public static class DataLayerHelper
    {
        /// <summary>
        /// Whether big catalog queries run without statement recompiling (appSettings key
        /// "SuppressRecompile"; off when not set).
        /// </summary>
        public static bool UseSuppressRecompile()
        {
            return ConvertHelper.ParseBool(ConfigurationManager.AppSettings["SuppressRecompile"], false);
        }
    }
}
