/*
 * Plain record linking a data column's name and type to a property name.
 */
using System;

namespace talnerex.Portal.UI.Components
{
    public class PropertyMapping
    {
        public string ColumnName { get; set; }
        public Type ColumnType { get; set; }
        public string PropertyName { get; set; }
    }
}
