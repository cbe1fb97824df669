/*
 * Holds an expression template, the prefix used for its parameters, a schema entity id, and a
 * lazily created parameter list.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ObjectExpression
    {
        private List<ObjectExpressionParameter> _parameters;

        public string ExpressionTemplate { get; set; }
        public string ParametersPrefix{ get; set; }
        public Guid SchemaEntityId { get; set;}
		
        public ObjectExpression() { }

        public ObjectExpression(string parametersPrefix)
        {
            ParametersPrefix = parametersPrefix;
        }

        public List<ObjectExpressionParameter> Parameters
        {
            get
            {
                // Reading Parameters never yields null: a null backing list, including one
                // assigned through the setter, is replaced by a new empty list on first read.
                if (_parameters == null)
                {
                    _parameters = new List<ObjectExpressionParameter>();
                }
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }
    }
}
