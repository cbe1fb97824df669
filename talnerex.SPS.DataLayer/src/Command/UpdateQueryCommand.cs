/*
 * Updates target-class rows in place with values computed by expressions, via the data layer's
 * query parser instead of loading objects. The constructor checks only that the target class
 * exists and that the target list is not empty; it keeps the raw strings. ExecuteInternal runs
 * InitSources, which turns the targets into attributes of the target class and the sources and
 * where condition into SQL trees. One visitor, bound to the target class and the command's
 * AsqlParameters, resolves all three. CommandBuilder.ExecuteUpdateWithQuery then runs the update,
 * between a profiler start and end entry.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Command
{
    /// <summary>
    /// Updates attributes of all rows of a class that match a where condition with values computed
    /// by source column expressions ("expression AS name"); targets and sources match by position.
    /// </summary>
    public class UpdateQueryCommand : UpdateCommand
    {
        /// <summary>
        /// Check: every source column must give one value per row. NotCheck: no such test.
        /// </summary>
        public enum UniqueError
        {
            /// <summary>
            /// The public constructor always picks Check; NotCheck can only come through the
            /// internal constructor.
            /// </summary>
            Check,
            NotCheck
        }

        private readonly ObjectClass _targetClass;
        private readonly string _targetAttributesString;
        private readonly string _sourceColumnsString;
        private readonly string _whereString;
        private readonly UniqueError _uniqueError;

        /// <summary>
        /// Null until InitSources runs at execution time; they are rebuilt from the stored strings
        /// on every execution.
        /// </summary>
        private IAttribute[] _targetAttributes;
        private List<BaseExpression> _sourceColumns;
        private BaseExpression _whereExpression;

        /// <summary>
        /// Handed unchanged to CommandBuilder.ExecuteUpdateWithQuery as its row limit argument.
        /// </summary>
        public int TopClause { get; set; }

        public UpdateQueryCommand(Guid targetClassID, string targetAttributes, string sourceColumns, string whereString)
            : this(targetClassID, targetAttributes, sourceColumns, whereString, UniqueError.Check, SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
        }

        internal UpdateQueryCommand(Guid targetClassID, string targetAttributes, string sourceColumns, string whereString, UniqueError uniqueError, SchemaManager schemaManager)
            : base(schemaManager)
        {
            // An empty source list is not tested here; such a command can be built and fails only
            // when it runs, in InitSources.
            if (!schemaManager.ContainsClass(targetClassID))
            {
                throw new SPSDataEngineException(typeof(UpdateQueryCommand), "TargetClassIDNotFound", targetClassID);
            }
            if (string.IsNullOrEmpty(targetAttributes))
            {
                throw new SPSDataEngineException(typeof(UpdateQueryCommand), "TargetAttributesEmpty");
            }
            _targetClass = schemaManager.GetClass(targetClassID);
            _targetAttributesString = targetAttributes;
            _sourceColumnsString = sourceColumns;
            _whereString = whereString;
            _uniqueError = uniqueError;
        }

        private void InitSources()
        {
            if (string.IsNullOrEmpty(_sourceColumnsString))
            {
                throw new SPSDataEngineException(typeof(UpdateQueryCommand), "SourceColumnsEmpty");
            }

            // Parsing waits until execution, so any AsqlParameters set on the command before it
            // runs are applied to targets, sources and the where condition.
            var parser = new ColumnExpressionParser();
            ExpressionTable targets = parser.Parse(_targetAttributesString);
            var visitor = new VisitorAddSchemaInfo(_targetClass);
            visitor.SetParameters(AsqlParameters);

            _targetAttributes = new IAttribute[targets.Count];
            for (int i = 0; i < targets.Count; i++)
            {
                var attributeExpression = visitor.AddSchemaInfo(targets[i]) as AttributeExpression;
                // A target must resolve to a plain attribute of the target class; an expression
                // that reaches into another class through a child expression, or that does not
                // bind to an attribute, is rejected.
                if (attributeExpression == null || attributeExpression.ChildExpression != null || attributeExpression.ObjectAttribute == null)
                {
                    throw new SPSDataEngineException(typeof(UpdateQueryCommand), "TargetAttributeBasicList");
                }
                _targetAttributes[i] = attributeExpression.ObjectAttribute;
            }

            ExpressionTable sources = parser.Parse(_sourceColumnsString);
            // Example: targets "A, B" with sources "X AS a" give 1 source against 2 targets and
            // fail here.
            if (sources.Count != _targetAttributes.Length)
            {
                throw new SPSDataEngineException(typeof(UpdateQueryCommand), "TargetSourceColumnsCount");
            }
            _sourceColumns = new List<BaseExpression>(sources.Count);
            for (int i = 0; i < sources.Count; i++)
            {
                BaseExpression column = visitor.AddSchemaInfo(sources[i]);
                // A source that can yield several values per target row is refused in Check mode,
                // since one row can take only one value per attribute.
                if (_uniqueError == UniqueError.Check && column.HasUniqueResults == HasUniqueResults.NotUnique)
                {
                    throw new SPSDataEngineException(typeof(UpdateQueryCommand), "SourceColumnsUniqueResult");
                }
                _sourceColumns.Add(SqlAstCreatorVisitor.ConstructAst(column, AsqlParameters));
            }

            // The where condition goes through the same visitor, so its attribute names also
            // resolve against the target class.
            _whereExpression = new WhereExpressionParser().Parse(_whereString);
            _whereExpression = visitor.AddSchemaInfo(_whereExpression);
            _whereExpression = SqlAstCreatorVisitor.ConstructAst(_whereExpression, AsqlParameters);
        }

        internal override void ExecuteInternal()
        {
            Profiler.LogUpdateQueryCommandStart(_targetClass.Name, _sourceColumnsString, _targetAttributesString, _whereString);
            // If InitSources or the update throws, the end entry is not written.
            DateTime start = DateTime.Now;

            InitSources();

            CommandBuilder.ExecuteUpdateWithQuery(_targetClass, _targetAttributes, _sourceColumns, _whereExpression, TopClause);

            Profiler.LogUpdateQueryCommandEnd(_targetClass.Name, _sourceColumnsString, _targetAttributesString, _whereString, DateTime.Now.Ticks - start.Ticks);
        }
    }
}
