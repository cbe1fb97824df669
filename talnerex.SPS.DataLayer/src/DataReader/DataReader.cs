/*
 * Turns an ASQL column list and an optional condition into a query for one object. The columns and
 * the where expression are parsed, the where is anchored to the given object ID, and a report-only
 * fragment request loads the rows. GetValues returns the first result table, or null when it has
 * no rows; GetValue names its single column "Value" and reads it from the first row. When a type
 * alias is given, columns and condition are rewritten to the fixed alias "Base-1", which is bound
 * to the object class, so both resolve against the same base. The nested visitor performs that
 * renaming on attribute expressions.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.DataReader
{
    /// <summary>
    /// Provides access to the SPS base data
    /// </summary>
    public abstract class DataReader
    {
        #region C-TOR
        /// <summary>
        /// Initializes a new instance of the <see cref="DataReader"/> class.
        /// </summary>
        internal DataReader()
        {
            
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="objectClass">The object class.</param>
        /// <param name="objectID">The class id.</param>
        /// <param name="asqlColumns">The asql columns.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <param name="restrictToObjectType">Only return values for this object type.</param>
        /// <returns></returns>
        internal static DataReaderResult GetValues(ObjectClass objectClass, Guid objectID, string asqlColumns, string condition, string typeAlias, ObjectType restrictToObjectType)
        {
            ExpressionTable columns = ParseColumns(asqlColumns, typeAlias, objectClass);
            BaseExpression where = ParseCondition(objectID, condition, typeAlias, objectClass);
            return GetValues(objectClass, columns, @where, restrictToObjectType);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="objectClass">The object class.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="where">The where.</param>
        /// <param name="restrictToObjectType">Restrict which object type to return.</param>
        /// <returns></returns>
        internal static DataReaderResult GetValues(ObjectClass objectClass, ExpressionTable columns, BaseExpression @where, ObjectType restrictToObjectType)
        {
            var request = new DataReaderRequest(objectClass, columns, @where, restrictToObjectType);
            request.Load();
            // An empty table yields null rather than an empty result, which is what lets
            // EvaluateCondition treat null as the object failing the condition.
            if (request.DataSet.Tables[0].Rows.Count == 0)
                // no result
                return null;
            return new DataReaderResult(request.DataSet.Tables[0]);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="objectClass">The object class.</param>
        /// <param name="objectID">The class id.</param>
        /// <param name="asqlColumn">The asql column.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="typeAlias">The type alias.</param>
        /// <param name="restrictToObjectType">Restrict which object type to return.</param>
        /// <returns></returns>
        internal static object GetValue(ObjectClass objectClass, Guid objectID, string asqlColumn, string condition, string typeAlias, ObjectType restrictToObjectType)
        {
            // Appending " AS Value" names the column so it can be read by that name below; for
            // example "Name" becomes "Name AS Value". A comma-separated list parses to more than
            // one column and is rejected.
            ExpressionTable columns = ParseColumns(asqlColumn + " AS Value", typeAlias, objectClass);
            if (columns.Count != 1)
            {
                throw new SPSDataEngineException(typeof (DataReader), "ASQLMoreThanOneColumn");
            }

            BaseExpression @where = ParseCondition(objectID, condition, typeAlias, objectClass);
            DataReaderResult result = GetValues(objectClass, columns, @where, restrictToObjectType);
            if (result != null)
            {
                // Reads the first row only; a database null in that cell comes back as
                // DBNull.Value, not null.
                return result["Value"];
            }
            return null;
        }

        internal static ExpressionTable ParseColumns(string asqlColumns, string typeAlias, ObjectClass objectClass)
        {
            var columnExpressionParser = new ColumnExpressionParser();
            ExpressionTable columns = columnExpressionParser.Parse(asqlColumns);
            // Only with an alias, each top-level column has its alias references renamed and is
            // then given its own alias table mapping "Base-1" to the object class.
            if (!string.IsNullOrEmpty(typeAlias))
            {
                AliasResetVisitor visitor = new AliasResetVisitor(typeAlias, "Base-1");
                foreach (BaseExpression baseExpressionResult in columns)
                {
                    baseExpressionResult.AcceptVisitor(visitor);
                    baseExpressionResult.AliasBaseName = "Base-1";
                    baseExpressionResult.SubQueryAliasTable = new SubQueryAliasTable();
                    baseExpressionResult.SubQueryAliasTable.Add("Base-1", objectClass);
                }
            }
            return columns;
        }

        internal static BaseExpression ParseCondition(Guid itemID, string condition, string typeAlias, ObjectClass objectClass)
        {
            string fullCondition;
            // Example without an alias, for class Order and condition Status=1: ID='<id>' AND
            // EXISTS(SUBQUERY(Order AS T, T.ID, (T[Status=1]) AND T.ID=BASE.ID)). With an alias,
            // the caller's alias names the subquery and the condition is inserted as written.
            // Either way, the condition text is pasted verbatim into the ASQL.
            if (!string.IsNullOrEmpty(condition))
            {
                if (string.IsNullOrEmpty(typeAlias))
                    fullCondition = string.Format("ID='{0}' AND EXISTS(SUBQUERY({1} AS T, T.ID, (T[{2}]) AND T.ID=BASE.ID))", itemID, objectClass.Name, condition);
                else
                    fullCondition = string.Format("[BASE-1].ID='{0}' AND EXISTS(SUBQUERY({1} AS {2}, {2}.ID, ({3}) AND {2}.ID=[BASE-1].ID))", itemID, objectClass.Name, typeAlias, condition);
            }
            else
            {
                // With no condition, the filter is just the ID match, optionally qualified with
                // the base alias.
                fullCondition = string.IsNullOrEmpty(typeAlias) ? "ID='" + itemID + "'" : "[BASE-1].ID='" + itemID + "'";
            }

            var parser = new WhereExpressionParser();            
            BaseExpression whereExpression = parser.Parse(fullCondition);
            // Binds "Base-1" to the object class so the [BASE-1] references in the condition text
            // can resolve.
            if (!string.IsNullOrEmpty(typeAlias))
            {
                var aliasTable = new SubQueryAliasTable();
                aliasTable.Add("Base-1", objectClass);
                whereExpression.AliasBaseName = "Base-1";
                whereExpression.SubQueryAliasTable = aliasTable;
            }
            return whereExpression;
        }

        /// <summary>
        /// Selects the ID column, qualified by the alias if there is one; EvaluateCondition only
        /// checks whether a row came back.
        /// </summary>
        internal static string GetASQLColumnForEvaluate(string typeAlias)
        {
            return !string.IsNullOrEmpty(typeAlias) ? (typeAlias + ".ID") : ("ID");
        }
        #endregion

        #region Non-Public Classes

        /// <summary>
        /// Queries the class by ID with the given column list. Security and type-ID helper columns
        /// are left out, the query is marked secured, distinct is allowed, and results can be
        /// restricted to one object type.
        /// </summary>
        internal class DataReaderRequest : FragmentRequestBase
        {
            internal DataReaderRequest(ObjectClass objectClass, ExpressionTable columns, BaseExpression where, ObjectType restrictToObjectType)
                : base(objectClass.ID, ColumnSelectOption.List, String.Empty)
            {
                SuppressSecurityColumns = true;
                SuppressTypeIDHelperColumn = true;
                ColumnExpressionTable = columns;
                WhereExpressionFinal = @where;
                IsSecured = Security.IsSecured.Secured;
                AllowDistinct = true;
                // Restrict the result to object of a special type.
                RestrictToObjectType = restrictToObjectType;
            }

            /// <summary>
            /// Overridden to do nothing, so the only column setup is the ColumnExpressionTable
            /// assigned in the constructor.
            /// </summary>
            internal override void SetColumnExpressionTable()
            {
                
            }

            /// <summary>
            /// Creates a fresh DataSet for each build; GetValues reads its first table after Load.
            /// </summary>
            internal override void PrepareBuildCommand()
            {
                DataSet = new DataSet();
            }

            internal override bool ReportOnlyQuery
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Renames only attribute expressions that have a child and whose name equals the alias,
        /// such as the T in T.Name; a bare attribute with the same name is left as is.
        /// </summary>
        internal class AliasResetVisitor : VisitorOnlyAttribute
        {
            private readonly string _typeAlias;
            private readonly string _newAlias;

            internal AliasResetVisitor(string typeAlias, string newAlias)
            {
                _typeAlias = typeAlias;
                _newAlias = newAlias;
            }

            /// <summary>
            /// Mutates the expression in place and returns the same instance.
            /// </summary>
            public override BaseExpression Visit(AttributeExpression expression)
            {
                if (expression.ChildExpression != null)
                {
                    if (expression.AttributeName == _typeAlias)
                    {
                        expression.InternalAttributeName = _newAlias;
                        expression.AliasBaseName = _newAlias;
                    }
                }
                return expression;
            }
        }

        #endregion
    }
}
