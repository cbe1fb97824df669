/*
 * Fills an object from a DataRow by matching column names to property names, ignoring case. A
 * property whose type is a class marked with DataContractAttribute is filled by a recursive call
 * that uses the property name as a column prefix, so nested objects read columns such as
 * Customer_Name. Null cells are skipped, which leaves the property at its existing value.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using AutoMapper;

namespace Valnonex.Common.DomainModel.Adapter
{
    public class FromDataRowTypeConverter<T> : ITypeConverter<DataRow, T>
        where T : class
    {
        public T Convert(DataRow source, T destination, ResolutionContext context)
        {
            return FromDataRow(typeof(T), source, destination) as T;
        }

        private static object FromDataRow(Type type, DataRow dataRow, object returnObject, string prefix = null)
        {
            // With no destination object, a new instance is created, which needs a public
            // parameterless constructor.
            if (returnObject == null)
            {
                returnObject = Activator.CreateInstance(type);
            }

            try
            {
                var emptyPrefix = string.IsNullOrEmpty(prefix);
                foreach (var p in type.GetProperties())
                {
                    foreach (DataColumn c in dataRow.Table.Columns)
                    {
                        var name = c.ColumnName;

                        if (dataRow[name] == DBNull.Value)
                            continue;

                        // Under a prefix, only columns that start with it are considered. This
                        // test is case-sensitive, while the name tests below ignore case.
                        if (!emptyPrefix && !name.StartsWith(prefix))
                            continue;

                        if ((name.StartsWith(prefix + p.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            if (p.PropertyType.IsClass && p.PropertyType.GetCustomAttributes(typeof(DataContractAttribute), false).Length > 0)
                            {
                                p.SetValue(returnObject, FromDataRow(p.PropertyType, dataRow, null, prefix + p.Name), null);
                                break;
                            }
                        }
                       

                        // Strips the prefix and one following character. For prefix Customer and
                        // column Customer_Name, the cut starts at 0 + 8 + 1 = 9, giving Name.
                        var pname = emptyPrefix ? name : name.Substring(name.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) + prefix.Length + 1);
                        if (string.Compare(p.Name, pname, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (p.PropertyType.IsEnum)
                            {
                                // The cell is unboxed as int, so enum properties need an Int32
                                // column.
                                p.SetValue(returnObject, (int)dataRow[name]);
                            }
                            else
                            {
                                var t = p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) ? Nullable.GetUnderlyingType(p.PropertyType) : p.PropertyType;
                                // A string cell holding a Guid is parsed. If parsing fails, the
                                // value falls through to ChangeType.
                                if (t == typeof(Guid) && dataRow[name] is string propGuidValue)
                                {
                                    if (Guid.TryParse(propGuidValue, out var g))
                                    {
                                        p.SetValue(returnObject, g, null);
                                        break;
                                    }
                                }
                                p.SetValue(returnObject, System.Convert.ChangeType(dataRow[name], t), null);
                            }
                            break;
                        }
                    }
                }
                return returnObject;
            }
            catch (MissingMethodException) //case empty constructor
            {
                // A MissingMethodException raised inside the loop, including one from a nested
                // type's creation, makes the whole object at this level null.
                return null;
            }
        }
    }
}
