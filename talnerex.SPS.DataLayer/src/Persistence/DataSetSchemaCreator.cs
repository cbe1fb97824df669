/*
 * Creates or extends a DataSet table from a query's column expressions. Each named expression
 * becomes a typed column with length, nullability, default and caption taken from the expression,
 * and may become a single-column primary key. Each column also gets the extended properties that
 * DataItemPropertyHelper reads back. An existing table or column is reused, so repeated calls with
 * overlapping expressions only add the missing columns. A computed Expression-TypeID Guid column
 * is added when a type-case column is present.
 */
using System;
using System.Data;

using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence
{
    internal class DataSetSchemaCreator
    {
        private readonly DataSet _dataSet;
        /// <summary>
        /// Defaults to true; DataSetMaterializer.Prepare sets it to false for report-only queries.
        /// The property is write-only.
        /// </summary>
        private bool _mustCreatePrimaryKey;

        internal DataSetSchemaCreator(DataSet dataSet)
        {
            _dataSet = dataSet;
            _mustCreatePrimaryKey = true;
        }

        internal bool MustCreatePrimaryKey
        {
            set
            {
                _mustCreatePrimaryKey = value;
            }
        }

        internal void AddExpressionsToDataSet(string tableName, ExpressionTable columnExpressions)
        {
            DataTable table = null;
            int index = _dataSet.Tables.IndexOf(tableName);
            if (index == -1)
            {
                table = _dataSet.Tables.Add(tableName);
            }
            else
            {
                table = _dataSet.Tables[index];
            }

            foreach (BaseExpression expression in columnExpressions)
            {
                // Every expression needs a column name. Columns added before an unnamed expression
                // stay in the table when this throws.
                if (expression.DataSetColumnName == null)
                {
                    throw ExpressionParserException.BuildException("AsMissing");
                }

                if (!(table.Columns.Contains(expression.DataSetColumnName)))
                {
                    DataColumn newColumn =
                        table.Columns.Add(expression.DataSetColumnName, BaseExpression.GetAttributeTypeDotNetType(expression.AttributeType));
                    SetColumnProperties(expression, newColumn);

                    // Each qualifying key column replaces PrimaryKey, so with key expressions A
                    // and B the key ends as {B} while A stays Unique. Computed expressions never
                    // become keys.
                    if ((expression.PrimaryKey == AttributePrimaryKey.PrimaryKey
                        || expression.PrimaryKey == AttributePrimaryKey.PrimaryKeyNotClustered) && _mustCreatePrimaryKey && !expression.IsExpression)
                    {
                        newColumn.Unique = true;
                        table.PrimaryKey = new DataColumn[] { newColumn };
                    }

                    AddExtendedProperties(expression, newColumn);
                }
            }

            // Process type filter
            if (table.Columns.Contains("Expression-TypeCase")
                && !table.Columns.Contains("Expression-TypeID") )
            {
                // Converts the type-case value to a Guid when it is not null. The column gets the
                // read-only marker, just as computed columns do in AddExtendedProperties.
                string expressionString = "IIF([Expression-TypeCase] IS NOT NULL, CONVERT([Expression-TypeCase], System.Guid),null)";
                DataColumn typeidColumns = new DataColumn("Expression-TypeID", typeof(Guid), expressionString);
                typeidColumns.ExtendedProperties.Add(DataItemPropertyHelper.ColumnAttributeReadOnly, "1");

                table.Columns.Add(typeidColumns);
            }
        }

        /// <summary>
        /// MaxLength is set only for string and varbinary types. A column allows null when it is
        /// computed, AllowNull is nonzero or it is Restricted. A Guid default equal to Guid.Empty
        /// is not copied, so such columns get no default.
        /// </summary>
        private static void SetColumnProperties(BaseExpression expression, DataColumn newColumn)
        {
            if (expression.AttributeType == AttributeType.StringType || expression.AttributeType == AttributeType.VarBinaryType)
            {
                newColumn.MaxLength = expression.AttributeLength;
            }
            if ((expression.IsExpression == true || expression.AllowNull != 0)
                || expression.Restricted == true)
            {
                newColumn.AllowDBNull = true;
            }
            else
            {
                newColumn.AllowDBNull = false;
            }
            if (expression.DefaultValue != null)
            {
                if (!(expression.AttributeType == AttributeType.GuidType && ((Guid)expression.DefaultValue) == Guid.Empty))
                {
                    newColumn.DefaultValue = expression.DefaultValue;
                }
            }
            newColumn.Caption = expression.DisplayName;
        }

        /// <summary>
        /// The attribute GUID is written only for non-computed expressions with a non-empty ID.
        /// Computed or untyped columns get the read-only marker and the others their column name.
        /// The LCID comes from the culture the engine stores for the current UI culture, as text
        /// that GetColumnLCID parses back.
        /// </summary>
        private static void AddExtendedProperties(BaseExpression expression, DataColumn newColumn)
        {
            if (expression.ID != Guid.Empty && expression.IsExpression == false)
            {
                newColumn.ExtendedProperties.Add(DataItemPropertyHelper.ColumnAttributeGuid, expression.ID.ToString());
            }
            if (expression.IsExpression == true || expression.AttributeType == AttributeType.Expression
                || expression.AttributeType == AttributeType.Unknown || expression.AttributeType == AttributeType.ExpressionGuidType)
            {
                newColumn.ExtendedProperties.Add(DataItemPropertyHelper.ColumnAttributeReadOnly, "1");
            }
            else
            {
                newColumn.ExtendedProperties.Add(DataItemPropertyHelper.ColumnAttributeName, expression.DataSetColumnName);
            }
            newColumn.ExtendedProperties.Add(DataItemPropertyHelper.ColumnLCID, SPSDataEngine.Instance().GetCultureUsedToStore(System.Threading.Thread.CurrentThread.CurrentUICulture).LCID.ToString());
        }
    }
}
