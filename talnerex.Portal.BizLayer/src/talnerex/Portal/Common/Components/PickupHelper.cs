using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI.WebControls;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Display strings of the portal's pickup values (payment methods, approval states, ...), as
    /// the common pickup helper gives them.
    /// </summary>
    public static class PickupHelper
    {
        public static string GetDisplayString(string pickupName, int value)
        {
            return Valnonex.BizLogic.Common.PickupHelper.PickupHelper.GetDisplayString(pickupName, value);
        }

        /// <summary>
        /// The display string of every value of TEnum, from the pickup's row with that Value; a
        /// value the pickup lacks gets its own name.
        /// </summary>
        public static Dictionary<TEnum, string> GetPickupNames<TEnum>(string pickupName) where TEnum : struct
        {
            var result = new Dictionary<TEnum, string>();
            DataTable pickup = talnerex.SPS.DataLayer.PickupBroker.Instance.GetPickupDataTable(pickupName);
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                if (result.ContainsKey(value))
                {
                    continue;
                }
                int number = Convert.ToInt32(value);
                string name = null;
                if (pickup != null)
                {
                    foreach (DataRow row in pickup.Rows)
                    {
                        if (row["Value"] is int rowValue && rowValue == number)
                        {
                            name = row["DisplayString"] as string;
                            break;
                        }
                    }
                }
                result.Add(value, name ?? value.ToString());
            }
            return result;
        }

        /// <summary>
        /// Adds an item per visible pickup row (text from textField, value from valueField) to the list,
        /// after the items it already has; where and sort go to the pickup query (empty: none), rows whose
        /// value is in excludedValues are left out.
        /// </summary>
        public static void FillDropDownListFromPickupClass(ListControl list, string pickupName, string where = null, string sort = null,
            ICollection<string> excludedValues = null, string textField = "DisplayString", string valueField = "Value")
        {
            FillList(list, talnerex.SPS.DataLayer.PickupBroker.Instance.GetPickupDataTable(pickupName,
                string.IsNullOrEmpty(where) ? null : where, string.IsNullOrEmpty(sort) ? null : sort), excludedValues, textField, valueField);
        }

        /// <summary>
        /// Adds an item per pickup row, hidden rows included.
        /// </summary>
        public static void FillDropDownListFromPickupClassWithoutConditions(ListControl list, string pickupName)
        {
            FillList(list, talnerex.SPS.DataLayer.PickupBroker.Instance.GetPickupAllDataTable(pickupName), null, "DisplayString", "Value");
        }

        private static void FillList(ListControl list, DataTable pickup, ICollection<string> excludedValues, string textField, string valueField)
        {
            foreach (DataRow row in pickup.Rows)
            {
                string value = Convert.ToString(row[valueField], CultureInfo.InvariantCulture);
                if (excludedValues != null && excludedValues.Contains(value))
                {
                    continue;
                }
                list.Items.Add(new ListItem(Convert.ToString(row[textField], CultureInfo.CurrentCulture), value));
            }
        }
    }
}
