/*
 * Static helpers answer schema questions during SQL generation. The class can be given directly,
 * through a security function expression's ForObjectClass, or through a query's QueryObjectClass.
 * Most helpers first resolve a language class to its owning class through
 * SchemaManager.GetClass(OwnerOfLanguageClassID). The caller then gets the owner's type IDs,
 * object ID column and restriction flags. Other helpers return table, database and schema names
 * and the column for a used-in type. CustomChangeAllowed decides whether changing objects of a
 * class needs a data protection check.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;

namespace talnerex.SPS.DataLayer.Persistence
{
    internal class SchemaHelper
    {
        internal static Guid[] GetUsedInTypeIds(SecurityFunctionOperatorExpression expression)
        {
            return GetUsedInTypeIds(expression.ForObjectClass);
        }

        /// <summary>
        /// Returns the IDs of the types a class is used in, or null when there are none. For a type
        /// class, the ID of its own configuration item is used. A non-empty UsedInTypeTable
        /// replaces that ID with all table entries, in table order. Example: a type class with two
        /// used-in entries yields just those two IDs, not three.
        /// </summary>
        internal static Guid[] GetUsedInTypeIds(IDataDefinition requestedClass)
        {
            // A language class has no type IDs of its own, so the result for its owning class is
            // returned, recursively.
            if (requestedClass.ClassType == ObjectClassType.LanguageClass)
            {
                return GetUsedInTypeIds(requestedClass.SchemaManager.GetClass(requestedClass.OwnerOfLanguageClassID));
            }

            Guid[] result = null;
            if (requestedClass.IsTypeClass)
            {
                result = new Guid[1] { requestedClass.DefinedConfigurationItem.ID };
            }

            if (requestedClass.UsedInTypeTable.Count > 0)
            {
                result = new Guid[requestedClass.UsedInTypeTable.Count];
                int i = 0;
                foreach (IConfigurationItem ci in requestedClass.UsedInTypeTable)
                {
                    result[i] = ci.ID;
                    ++i;
                }
            }

            return result;
        }

        internal static bool NeedsLanguageClassQuery(SecurityFunctionOperatorExpression expression)
        {
            return NeedsLanguageClassQuery(expression.ForObjectClass);
        }

        internal static bool NeedsLanguageClassQuery(ExpressionQuery expressionQuery)
        {
            return NeedsLanguageClassQuery(expressionQuery.QueryObjectClass);
        }

        internal static bool NeedsLanguageClassQuery(IDataDefinition requestedClass)
        {
            // Only the class itself is checked, not its owner.
            return requestedClass.ClassType == ObjectClassType.LanguageClass;
        }

        internal static string GetLanguageClassBaseTable(SecurityFunctionOperatorExpression expression)
        {
            return GetLanguageClassBaseTable(expression.ForObjectClass);
        }

        internal static string GetLanguageClassBaseTable(ExpressionQuery expressionQuery)
        {
            return GetLanguageClassBaseTable(expressionQuery.QueryObjectClass);
        }

        /// <summary>
        /// Returns the MainTableName of the class named by OwnerOfLanguageClassID, not the main
        /// table of the given class.
        /// </summary>
        internal static string GetLanguageClassBaseTable(IDataDefinition queryObjectClass)
        {
            var languageController = queryObjectClass.SchemaManager.GetClass(queryObjectClass.OwnerOfLanguageClassID);
            return languageController.MainTableName;
        }

        /// <summary>
        /// All three overloads return the fixed column name "Owner" and never read their argument.
        /// </summary>
        internal static string GetLanguageClassOwnerColumn(SecurityFunctionOperatorExpression expression)
        {
            // Eigentlich ja immer Owner
            return "Owner";
        }

        internal static string GetLanguageClassOwnerColumn(IDataDefinition requestedClass)
        {
            return "Owner";
        }

        internal static string GetLanguageClassOwnerColumn(ExpressionQuery expressionQuery)
        {
            return "Owner";
        }

        internal static string GetObjectIdColumn(SecurityFunctionOperatorExpression expression)
        {
            return GetObjectIdColumn(expression.ForObjectClass);
        }

        internal static string GetObjectIdColumn(ExpressionQuery expressionQuery)
        {
            return GetObjectIdColumn(expressionQuery.QueryObjectClass);
        }

        /// <summary>
        /// Chooses, by class type, the column that object IDs are compared with. Example: a
        /// language class owned by a CustomTypeClass resolves to its owner and yields "ID". A
        /// CustomClass yields "Expression-ObjectID".
        /// </summary>
        internal static string GetObjectIdColumn(IDataDefinition objectClass)
        {
            switch (objectClass.ClassType)
            {
                case ObjectClassType.CustomCommonClass:
                    // Anhand der UsedInType kann festgestellt werden, ob das Attribut an ObjectIdColumn im Objekt vorhanden ist
                    return "UsedInType";
                case ObjectClassType.SimpleCustomCommonClass:
                case ObjectClassType.SimpleCustomTypeClass:
                    return "ID";
                case ObjectClassType.CustomTypeClass:
                    return "ID";
                case ObjectClassType.CustomClass:
                    // Die Ergebnistabelle wird jedoch mit der Expression verknüpft, deswegen sollte hier die dort angegebene Spalte zum Vergleich herangezogen werden
                    return "Expression-ObjectID";
                case ObjectClassType.LanguageClass:
                    // ein Language-Classed kann wie Objekt bzw. Typen-Class verwendet werden
                    return GetObjectIdColumn(objectClass.SchemaManager.GetClass(objectClass.OwnerOfLanguageClassID));
                default:
                    // Class types outside the six handled cases, such as BasicSchemaTypeClass or
                    // ViewBasedClass, end up here.
                    throw new SPSDataEngineException(typeof(SchemaHelper), "IllegalClassTypeInSecuritycontext");
            }
        }

        /// <summary>
        /// True for CustomCommonClass, SimpleCustomCommonClass and SimpleCustomTypeClass, and for a
        /// language class owned by one of these. CustomTypeClass and CustomClass give false.
        /// </summary>
        internal static bool NeedTypeIdRestriction(IDataDefinition queryClass)
        {
            if (queryClass.ClassType == ObjectClassType.CustomCommonClass ||
                queryClass.ClassType == ObjectClassType.SimpleCustomCommonClass ||
                queryClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                return true;
            }
            else if (queryClass.ClassType == ObjectClassType.LanguageClass)
            {
                var controllingClass = queryClass.SchemaManager.GetClass(queryClass.OwnerOfLanguageClassID);
                if (controllingClass.ClassType == ObjectClassType.CustomCommonClass ||
                    controllingClass.ClassType == ObjectClassType.SimpleCustomCommonClass ||
                    controllingClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True only for CustomClass or a language class owned by one. Its type set does not
        /// overlap with that of NeedTypeIdRestriction, so the two never both return true for the
        /// same class.
        /// </summary>
        internal static bool NeedUsedInTypeRestriction(IDataDefinition queryClass)
        {
            if (queryClass.ClassType == ObjectClassType.CustomClass)
            {
                return true;
            }
            else if (queryClass.ClassType == ObjectClassType.LanguageClass)
            {
                var controllingClass = queryClass.SchemaManager.GetClass(queryClass.OwnerOfLanguageClassID);
                if (controllingClass.ClassType == ObjectClassType.CustomClass)
                    return true;
            }

            return false;
        }

        internal static string GetBaseTableDatabase(SecurityFunctionOperatorExpression expression)
        {
            return expression.ForObjectClass.MainTableDatabaseName;
        }

        /// <summary>
        /// Unlike most helpers here, neither this overload nor the ones around it resolve a
        /// language class to its owner.
        /// </summary>
        internal static string GetBaseTableDatabase(IDataDefinition objectClass)
        {
            return objectClass.MainTableDatabaseName;
        }

        internal static string GetBaseTableDatabaseSchema(SecurityFunctionOperatorExpression expression)
        {
            return expression.ForObjectClass.MainTableDatabaseSchema;
        }


        /// <summary>
        /// Returns false when a change must go through the data protection check and true when it
        /// may skip it. Checked classes are CustomClass, BasicSchemaTypeClass and ViewBasedClass. A
        /// language class is also checked when its "Owner" attribute relates to one of the first
        /// two. A null class skips the check.
        /// </summary>
        internal static bool CustomChangeAllowed(IDataDefinition objectClass)
        {
            // nicht immer Datenschutzprüfen, da z.B. Custom-Attribute in Life bei der Auswertung von Custom-Relationen
            // selbst neue Objekte anlegt, bei der noch kein User existiert (und der Datenschutz daher versagt).
            // Wir müssen hier also selektieren, in welchen Fällen die Datenschutzprüfung stattfinden soll
            bool changeRestricted = objectClass != null && (objectClass.ClassType == ObjectClassType.CustomClass || objectClass.ClassType == ObjectClassType.BasicSchemaTypeClass ||
                // In diesem Falle wird das Language-Class Objekt im Bezug zum eigentlichen Custom-Attribut geprüft. Der Update-Level-Datenschutz ist
                // somit per Definition Teil des Datenschutzes des Custom-Attributes - vgl. SchemaDataController.LoadSelectCommand
                (objectClass.ClassType == ObjectClassType.LanguageClass && objectClass.AttributeTable.Contains("Owner") &&
                    (objectClass.AttributeTable["Owner"].RelationOtherSide.ClassType == ObjectClassType.CustomClass ||
                     objectClass.AttributeTable["Owner"].RelationOtherSide.ClassType == ObjectClassType.BasicSchemaTypeClass)
                ));

            // Sonderfall: Wir müssen auch dann einen Datenschutzvergleich anstellen, wenn eine ViewBased-Class geändert wird.
            // Mit ihren Rechten werden dann die Datenschutztabellen aktualisiert
            bool isViewBasedClass = objectClass != null && objectClass.ClassType == ObjectClassType.ViewBasedClass;
            // Example: changing a CustomClass returns false, so the check runs. The data
            // protection class itself returns true, but only while the engine is not protected.
            if (changeRestricted || isViewBasedClass)
            {
                // These check only are needed since there is no way to tell the data engine any special cases
                if (!SPSDataEngine.Instance().IsProtected && objectClass.ID == DataProtectionLoader.ClassId)
                {
                    return true;
                }
                return false;
            }
            // Every other class type, for example CustomTypeClass, skips the check.
            return true;
        }

        /// <summary>
        /// With useArchiveSchema set, the fixed schema name "Archive" is returned instead of the
        /// class's MainTableDatabaseSchema.
        /// </summary>
        internal static object GetBaseTableDatabaseSchema(IDataDefinition queryObjectClass, bool useArchiveSchema)
        {
            if (useArchiveSchema)
            {
                return "Archive";
            }

            return queryObjectClass.MainTableDatabaseSchema;
        }

        /// <summary>
        /// Resolves a language class to its owner and looks typeId up in the owner's
        /// UsedInTypeTable. It returns that entry's column name, or null when the type is not in
        /// the table.
        /// </summary>
        internal static string GetUsedInTypeColumn(IDataDefinition queryClass, Guid typeId)
        {
            // prüfen, ob die Sprachklasse ein ObjectID-Column besitzt
            if (queryClass.ClassType == ObjectClassType.LanguageClass)
            {
                queryClass = queryClass.SchemaManager.GetClass(queryClass.OwnerOfLanguageClassID);
            }

            if (!queryClass.UsedInTypeTable.Contains(typeId))
            {
                return null;
            }

            var configurationItem = queryClass.UsedInTypeTable[typeId];
            return configurationItem.GetUsedInTypeColumnName(queryClass);
        }

        /// <summary>
        /// True only for a type class whose own configuration item ID appears in usedInTypeIds.
        /// Example: with IDs {A, B} and a class defining B, the result is true. A non-type class
        /// returns false without reading the array. For a type class the array must not be null, or
        /// the foreach throws.
        /// </summary>
        internal static bool IsTypeClassRequest(IDataDefinition queryClass, Guid[] usedInTypeIds)
        {
            // Vergleich, ob Typen-Abfrage (Nicht nur für "echte" Typen-Abfragen, sondern auch Abfragen, bei denen die IDs von Realisierungsklassen angegeben werden)
            if (queryClass.IsTypeClass)
            {
                foreach (var usedTypedId in usedInTypeIds)
                {
                    if (usedTypedId == queryClass.DefinedConfigurationItem.ID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
