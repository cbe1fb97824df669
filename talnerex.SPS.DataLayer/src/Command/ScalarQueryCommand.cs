/*
 * Runs a query that returns a single value from a source class. The constructor only checks the
 * class and the column and keeps the raw column and where strings; parsing waits until execution.
 * InitSources parses the column into exactly one expression, adds schema information from the
 * source class and builds the SQL syntax tree, then does the same for an optional where clause.
 * ExecuteInternal passes both to the command builder, stores the value in Result, raises the
 * executed event, and logs start and end with the elapsed time to the profiler.
 */
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Command
{
    #region ScalarQueryCommand

    /// <summary>
    /// This class represents a scalar query returning a single value.
    /// </summary>
    public class ScalarQueryCommand : UpdateCommand
    {
        #region private fields

        /// <summary>
        /// This class resolves the names in the column and where strings, and it is fixed at
        /// construction.
        /// </summary>
        private readonly ObjectClass _sourceClass;

        //not available at constructor
        private BaseExpression _sourceColumn;

        /// <summary>
        /// Stays null when no where string is given, and the command builder then receives null.
        /// </summary>
        private BaseExpression _whereExpression;
        /// <summary>
        /// Holds null until ExecuteInternal has run.
        /// </summary>
        private object _result;

        //may only be set at constructor time
        private readonly string _sourceColumnString;
        private readonly string _whereString;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of the <see cref="ScalarQueryCommand" /> class.
        /// </summary>
        /// <param name="sourceClassID">the class id of the source class</param>
        /// <param name="sourceColumn">The source column.</param>
        /// <param name="sourceWhereString">The where clause.</param>
        public ScalarQueryCommand(Guid sourceClassID, string sourceColumn, string sourceWhereString)
            : this(sourceClassID, sourceColumn, sourceWhereString, SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        {
        }


        /// <summary>
        /// The class id is checked before the column, so an unknown class is reported first. A null
        /// or empty where string is accepted and means no filter.
        /// </summary>
        internal ScalarQueryCommand(Guid sourceClassID, String sourceColumn, String sourceWhereString, SchemaManager schemaManager)
            : base(schemaManager)
        {
            if (!schemaManager.ContainsClass(sourceClassID))
            {
                throw new SPSDataEngineException(typeof(ScalarQueryCommand), "SourceClassIDNotFound");
            }

            if (string.IsNullOrEmpty(sourceColumn))
            {
                throw new SPSDataEngineException(typeof(ScalarQueryCommand), "SourceColumnEmpty");
            }

            _sourceClass = schemaManager.GetClass(sourceClassID);
            _sourceColumnString = sourceColumn;
            _whereString = sourceWhereString;
        }

        #endregion

        #region private methods

        private void InitSources()
        {
            // parse
            ColumnExpressionParser columnParser = new ColumnExpressionParser();
            ExpressionTable sourceColumnTable = columnParser.Parse(this._sourceColumnString);

            // only one element and no aliases possible
            if (sourceColumnTable.Count != 1)
            {
                // Any parse that yields zero or several expressions is rejected, which keeps the
                // query to one value.
                throw new SPSDataEngineException(typeof(ScalarQueryCommand), "SourceColumnOneElement");
            }
            else
            {
                this._sourceColumn = sourceColumnTable[0];
            }

            //add schema information
            VisitorAddSchemaInfo vasi = new VisitorAddSchemaInfo(this._sourceClass);
            vasi.SetParameters(this.AsqlParameters);
            this._sourceColumn = vasi.AddSchemaInfo(this._sourceColumn);

            //construct ast
            this._sourceColumn = SqlAstCreatorVisitor.ConstructAst(this._sourceColumn, this.AsqlParameters);

            // source_where: construct where clause
            if (!String.IsNullOrEmpty(this._whereString))
            {
                // The where clause reuses the same visitor, so its names resolve against the same
                // source class and parameters as the column.
                WhereExpressionParser whereParser = new WhereExpressionParser();
                this._whereExpression = whereParser.Parse(this._whereString);

                //add schema information
                this._whereExpression = vasi.AddSchemaInfo(this._whereExpression);

                //construct ast
                this._whereExpression = SqlAstCreatorVisitor.ConstructAst(this._whereExpression, this.AsqlParameters);
            }
        }

        #endregion

        #region command execution

        internal override void ExecuteInternal()
        {

            Profiler.LogScalarQueryCommandStart(_sourceClass.Name, _sourceColumnString, _whereString);

            // Ticks are 100-nanosecond units, and the logged total is wall-clock time that
            // includes parsing and the handler call.
            long profilingStart = DateTime.Now.Ticks;

            // Parsing runs on each execution, so parameters added after construction are used, and
            // a bad column string fails here rather than in the constructor.
            this.InitSources();
            _result = CommandBuilder.ExecuteScalar(_sourceClass, _sourceColumn, _whereExpression);

            if (executedHandler != null)
            {
                // The handler receives null event arguments, and subscribers read the value from
                // Result.
                executedHandler(this, null);
            }

            long profilingTotal = DateTime.Now.Ticks - profilingStart;
            Profiler.LogScalarQueryCommandEnd(_sourceClass.Name, _sourceColumnString, _whereString, profilingTotal);
        }

        #endregion

        #region public
        /// <summary>
        /// Gets the result of the scalar command, available after calling <see cref="SPSCommand.Execute()" />.
        /// </summary>
        public object Result
        {
            get { return _result; }
        }

        public event ScalarQueryEventHandler executedHandler;
        #endregion
    }
    #endregion
}
