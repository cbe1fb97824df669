using System;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Command
{
    /// <summary>
    /// Delete Object in the SPSDataEngine,with the SPS Query Language which allows to 
    /// delete Objects via nested properties parsing.
    /// </summary>
    public class DeleteQueryCommand : UpdateCommand
    {
        private readonly ObjectClass _targetClass;

        private BaseExpression _whereExpression;
        private readonly string _whereString;

        /// <summary>
        /// Passed to the delete as the row limit. It stays at zero unless a caller sets it.
        /// </summary>
        public int TopClause { get; set; }
        /// <summary>
        /// Constructor a new DeleteQueryCommand for a given classID in the SPSDataEngine, that defines 
        /// which objects should be deleted.
        /// <seealso cref="SPSDataEngine" />
        /// </summary>
        /// <param name="deleteClassID">classID of the Class as defined in the SPSDataEngine</param>
        /// <param name="whereString">whereClause that limits the effect of the DeleteQuery</param>
        public DeleteQueryCommand(Guid deleteClassID, string whereString)
            : this(deleteClassID, whereString, SPSDataEngine.Instance().GetSchemaManagerForActualContext())
        { }

        /// <summary>
        /// Fails with ClassIDNotFound before anything else if the class is unknown to the given
        /// schema manager.
        /// </summary>
        internal DeleteQueryCommand(Guid deleteClassID, string whereString, SchemaManager schemaManager)
            : base(schemaManager)
        {

            if (!schemaManager.ContainsClass(deleteClassID))
            {
                throw new SPSDataEngineException(typeof(DeleteQueryCommand), "ClassIDNotFound", deleteClassID);
            }

            this._targetClass = schemaManager.GetClass(deleteClassID);
            this._whereString = whereString;
        }




        /// <summary>
        /// The where string is parsed on every execution, so parameters merged from a parent are
        /// already known when the AST is built.
        /// </summary>
        internal override void ExecuteInternal()
        {
            Profiler.LogDeleteQueryCommandStart(_targetClass.Name, _whereString);
            DateTime start = DateTime.Now;
            
            InitSources();

            CommandBuilder.ExecuteDeleteCommand(_targetClass, _whereExpression, TopClause);

            // Duration is in ticks of 100 ns; for example 15,000,000 ticks is 1.5 seconds.
            long durationTicks = DateTime.Now.Ticks - start.Ticks;

            Profiler.LogDeleteQueryCommandEnd(_targetClass.Name, _whereString, durationTicks);
        }



        /// <summary>
        /// Order matters: parse, then attach schema info for the target class with the parameters,
        /// then build the SQL AST. The AST step needs the field types added before it.
        /// </summary>
        private void InitSources()
        {
            //We need to make sure that all attributes in the expression we 
            //are parsing have actually been defined with enough information 
            //to get all field types properly.
            WhereExpressionParser p = new WhereExpressionParser();

            _whereExpression = p.Parse(_whereString);
            VisitorAddSchemaInfo visitor = new VisitorAddSchemaInfo(_targetClass);
            visitor.SetParameters(AsqlParameters);
            _whereExpression = visitor.AddSchemaInfo(_whereExpression);

            _whereExpression = SqlAstCreatorVisitor.ConstructAst(_whereExpression, AsqlParameters);
        }
    }
}
