/*
 * Gives user controls that show one data row null-safe column readers: a caller assigns Data, and
 * each helper reads through DataHelper, returning an empty string or default(T) when no row is
 * set.
 */
using System.Data;
using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI
{
   public abstract class BaseComputerUserControl : BaseUserControl
   {
      private DataRow _data;
      public DataRow Data
      {
         get { return _data; }
         set { _data = value; }
      }

      protected string GetValue(string columnName)
      {
         return (_data != null && !string.IsNullOrEmpty(columnName)) ? DataHelper.GetRowValue(_data, columnName) : string.Empty;
      }

      protected T GetValue<T>(string columnName)
      {
         return (_data != null && !string.IsNullOrEmpty(columnName)) ? DataHelper.GetRowValue<T>(_data, columnName) : default(T);
      }

      protected string GetDataLocalDateString(string columnName)
      {
         var returnString = string.Empty;
         // Checking IsNull first keeps a database null away from the local-date conversion, so a
         // missing row or a null column yields an empty string instead of a formatted date.
         if (_data != null && !_data.IsNull(columnName))
         {
            returnString = DataHelper.GetRowLocalDate(_data, columnName).ToString();
         }
         return returnString;
      }
   }
}
