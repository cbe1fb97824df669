/*
 * Holds the settings for one grid list column as a plain mutable record (a display name, the data
 * set column it reads, an attribute type, a currency flag and a format string) with no logic of
 * its own.
 */
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer.Client;
using Valnonex.ServiceManager.BizLogic;
using Valnonex.Web.UI.Controls;
using Valnonex.Contracts.ServiceManagement;
using talnerex.SPS.BizLayer.Common;
using talnerex.Portal.Common;
using talnerex.Portal.UI;
using System.Web.Caching;
using System.Data.SqlClient;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.WebUI.Resources;
using System.Data.SqlTypes;
using System.Web;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Each property is a plain get/set over its own field, so nothing checks or links the values;
    /// a FormatString need not match DataType.
    /// </summary>
    public class GridLayoutListColumn
    {
        /// <summary>
        /// The string fields stay null until assigned, so reading DisplayName, DataSetColumnName or
        /// FormatString on a new instance yields null.
        /// </summary>
        private string _displayName;
        private string _dataSetColumnName;
        private AttributeType _dataType;
        /// <summary>
        /// Starts false, so a column counts as non-currency until IsCurrencyDataType is set.
        /// </summary>
        private bool _isCurrencyDataType = false;
        private string _formatString;
        
        
        public string DisplayName { set { _displayName = value; } get { return _displayName; } }
        public string DataSetColumnName { set { _dataSetColumnName = value; } get { return _dataSetColumnName; } }
        public AttributeType DataType { set { _dataType = value; } get { return _dataType; } }
        public bool IsCurrencyDataType { set { _isCurrencyDataType = value; } get { return _isCurrencyDataType; } }
        public string FormatString { set { _formatString = value; } get { return _formatString; } }
        
    }
}
