using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.Engines.Workers.History
{
    /// <summary>
    /// Display texts of logged changes: the attribute's (culture) name; for a pickup attribute the
    /// pickup's DisplayString of the stored Value; for a relation the names of the related objects.
    /// </summary>
    public static class HistoryHelper
    {
        /// <summary>The attribute's culture name, else its name; <paramref name="unknownName"/> for an attribute the schema lacks.</summary>
        public static string GetAttributeDisplayName(Guid attributeID, string unknownName)
        {
            SPSReaderAttribute reader = SPSDataEngineSchemaReader.GetReaderAttribute(attributeID);
            if (reader == null)
                return unknownName;
            string name = reader.CultureInfo();
            return string.IsNullOrEmpty(name) ? reader.Name : name;
        }

        public static void GetDisplayValue(ScalarLog log, SPSReaderAttribute reader, out string oldValue, out string newValue)
        {
            oldValue = GetScalarDisplayValue(log.OldValue, reader);
            newValue = GetScalarDisplayValue(log.NewValue, reader);
        }

        /// <summary>The removed and the added related object's name; <paramref name="deletedText"/> for one that no longer exists.</summary>
        public static void GetDisplayValue(RelationLog log, SPSReaderAttribute reader, string deletedText, out string removedValue, out string addedValue)
        {
            Guid classId = reader == null ? Guid.Empty : reader.ReferencedClassID;
            removedValue = GetObjectName(classId, log.OldValueID, deletedText);
            addedValue = GetObjectName(classId, log.NewValueID, deletedText);
        }

        private static string GetScalarDisplayValue(string value, SPSReaderAttribute reader)
        {
            int pickupValue;
            if (reader == null || reader.PickupAttribute != PickupAttribute.Pickup || !int.TryParse(value, out pickupValue))
                return value ?? string.Empty;
            string display = PickupBroker.Instance.GetPickupValueString(reader.ReferencedClassName, "DisplayString", "Value", pickupValue);
            return string.IsNullOrEmpty(display) ? value : display;
        }

        private static string GetObjectName(Guid classId, Guid objectId, string deletedText)
        {
            if (objectId == Guid.Empty)
                return string.Empty;
            string name = new DisplayExpressionGetter(Guid.Empty, classId, objectId, false).GetObjectName(false);
            return string.IsNullOrEmpty(name) ? deletedText : name;
        }
    }
}
