/*
 * Writes an object's property values into an existing DataRow, matching column names to property
 * names and ignoring case. A property whose type is a class marked with DataContractAttribute is
 * written by a recursive call into the same row, with the property name as a column prefix. Enums
 * are stored as int, and other values are converted to the column's DataType.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

using AutoMapper;

namespace Valnonex.Common.DomainModel.Adapter
{
    public class ToDataRowTypeConverter<T> : ITypeConverter<T, DataRow>
        where T : class
    {
        public DataRow Convert(T source, DataRow destination, ResolutionContext context)
        {
            // The row must already exist, because its table's columns decide what gets written.
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            return ToDataRow(typeof(T), destination, source);
        }

        private static DataRow ToDataRow(Type type, DataRow dataRow, object source, string prefix = null)
        {
            if (source == null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                foreach (var fnIt in type.GetProperties())
                {
                    foreach (DataColumn c in dataRow.Table.Columns)
                    {
                        var cname = c.ColumnName;

                        // Under a prefix, a column no longer than the prefix can't hold a nested
                        // name, so it is skipped.
                        if (!string.IsNullOrEmpty(prefix) && cname.Length <= prefix.Length)
                            continue;

                        if (cname.StartsWith(fnIt.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            if (fnIt.PropertyType.IsClass &&
                                fnIt.PropertyType.GetCustomAttributes(typeof(DataContractAttribute), false).Length > 0)
                            {
                                var v = fnIt.GetValue(source, null);
                                if (v != null)
                                {
                                    ToDataRow(fnIt.PropertyType, dataRow, v, prefix + fnIt.Name);
                                }
                                // Stops scanning columns for this property once the nested object
                                // is handled, even when that object was null.
                                break;
                            }
                        }
                        // As on the reading side, the prefix and one separator character are
                        // removed, so Customer_Name under prefix Customer gives Name.
                        var pname = string.IsNullOrEmpty(prefix) ? cname : cname.Substring(cname.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length + 1);
                        if (string.Compare(fnIt.Name, pname, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            var v = fnIt.GetValue(source, null);
                            // A null property value leaves the column unchanged, and the scan
                            // continues.
                            if (v != null)
                            {
                                if (v.GetType().IsEnum)
                                {
                                    // Unboxing to int works for enums whose underlying type is
                                    // int.
                                    dataRow[cname] = (int)v;
                                }
                                else
                                {
                                    dataRow[cname] = System.Convert.ChangeType(v, dataRow.Table.Columns[cname].DataType);
                                }
                                break;
                            }
                        }
                    }
                }

                return dataRow;
            }
            catch (MissingMethodException) //case empty constructor
            {
                return null;
            }
        }
    }
}
