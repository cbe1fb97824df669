using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.WebUI.Components.Utility.Validation
{
    /// <summary>
    /// Checks an object before it is saved: every attribute its schema does not allow to be null must hold a
    /// value in each row of the object's class tables. Errors lists "Class.Attribute" of each empty one.
    /// </summary>
    public class DataValidationManager
    {
        private readonly SPSObject _object;

        public DataValidationManager(SPSObject spsObject)
        {
            _object = spsObject;
            Errors = new List<string>();
        }

        public List<string> Errors { get; private set; }

        public bool ValidateObject()
        {
            Errors.Clear();
            foreach (DataTable table in _object.ObjectDataSet.Tables)
            {
                if (!SPSDataEngineSchemaReader.ClassExists(table.TableName))
                    continue;
                foreach (SPSReaderAttribute attribute in SPSDataEngineSchemaReader.ClassAttributeCollection(table.TableName))
                {
                    if (attribute.AllowNull != AttributeAllowNull.NotAllowNull || !table.Columns.Contains(attribute.Name))
                        continue;
                    foreach (DataRow row in table.Rows)
                    {
                        if (row.RowState != DataRowState.Deleted && (row.IsNull(attribute.Name) || (row[attribute.Name] is string && ((string)row[attribute.Name]).Length == 0)))
                        {
                            Errors.Add(table.TableName + "." + attribute.Name);
                            break;
                        }
                    }
                }
            }
            return Errors.Count == 0;
        }
    }

    /// <summary>The object failed validation; the message lists the attributes that are empty.</summary>
    [Serializable]
    public class DataValidationException : Exception
    {
        public DataValidationException(List<string> errors)
            : base("Values missing: " + string.Join(", ", errors))
        {
            Errors = errors;
        }

        public List<string> Errors { get; private set; }
    }
}
