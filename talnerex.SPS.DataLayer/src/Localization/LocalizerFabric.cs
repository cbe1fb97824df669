/*
 * Chooses a localizer for one class of the DataSet according to the current UI culture. The
 * class's table is found by the class name, and its companion table through the child relation
 * "<table>.CIValues". When either table is missing, or the UI culture is the engine's invariant
 * culture, it returns a bare EmptyLocalizer. Otherwise it returns a NeutralLocalizer or a
 * SpecificLocalizer, with both tables and the class definition already set.
 */
using System.Data;
using Valnonex.Contracts.Platform;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Localization
{
    public class LocalizerFabric
    {
        private readonly DataSet _localizableData;

        public LocalizerFabric(DataSet localizableData)
        { 
            _localizableData = localizableData;
        }

        public EmptyLocalizer GetLocalizer(ObjectClass baseClass, SPSTransaction transaction = null)
        {
            var currrentCulture = System.Globalization.CultureInfo.CurrentUICulture;
            var dataEngine = SPSDataEngine.Instance();
            var isInvariantCulture = dataEngine.IsInvariantCulture(currrentCulture);

            var baseTable = BaseTable(baseClass);
            var ciTable = CiTable(baseTable);

            // The EmptyLocalizer returned here has no tables or definition set, which is harmless
            // because its hooks never touch them.
            if (isInvariantCulture || baseTable == null || ciTable == null)
            {
                return new EmptyLocalizer(_localizableData);
            }

            // This is true when the culture's parent is the invariant culture and the culture
            // itself is not flagged as neutral.
            var isNeutralCulture = dataEngine.IsInvariantCulture(currrentCulture.Parent) && !currrentCulture.IsNeutralCulture;

            if (isNeutralCulture)
            {
                return new NeutralLocalizer(_localizableData)
                {
                    BaseTable = baseTable,
                    CiTable = ciTable,
                    DataDefinition = baseClass,
                };
            }

            return new SpecificLocalizer(_localizableData)
            {
                BaseTable = baseTable,
                CiTable = ciTable,
                DataDefinition = baseClass,
            };
        }

        private DataTable BaseTable(ObjectClass baseClass)
        {
            if (_localizableData.Tables.Contains(baseClass.Name))
            {
                return _localizableData.Tables[baseClass.Name];
            }
            return null;
        }

        private DataTable CiTable(DataTable baseTable)
        {
            if (baseTable == null)
            {
                return null;
            }
            // For a base table named "Product", the relation looked up is "Product.CIValues", and
            // its child table is returned.
            var relationName = baseTable.TableName + ".CIValues";
            return !baseTable.ChildRelations.Contains(relationName) ? null : baseTable.ChildRelations[relationName].ChildTable;
        }
    }
}
